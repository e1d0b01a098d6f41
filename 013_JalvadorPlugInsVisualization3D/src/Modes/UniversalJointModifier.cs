/*
 * Builds an editable copy of a universal joint from its three joints, Active, Hinge1 and Hinge2.
 * Each joint is matched to its joint modifier in the context. The copy is built from those
 * modifiers' edited joints and seeded with Target's state, and ApplyToTarget copies it back.
 */
using System.Linq;
using Jalvador.Lib3D.Model;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// 万向手编辑器
    /// </summary>
    internal class UniversalJointModifier : KinematicGroupModifierBase<UniversalJoint>
    {
        public JointModifier ModActive { get; }
        public JointModifier ModHinge1 { get; }
        public JointModifier ModHinge2 { get; }

        public UniversalJointModifier(UniversalJoint universal, ICadRoboEditContext context) : base(universal, context, 3)
        {
            //先把轴编辑了
            ModActive = context.AllJoints.FirstOrDefault(j => j.Target == universal.Active);
            // Either hinge lookup gives null when no modifier wraps that joint, and the copy is
            // then built with a null hinge.
            ModHinge1 = context.AllJoints.FirstOrDefault(j => j.Target == universal.Hinge1);
            ModHinge2 = context.AllJoints.FirstOrDefault(j => j.Target == universal.Hinge2);
            Edited = new UniversalJoint(universal.Name, (Joint)ModActive?.Edited, (Joint)ModHinge1?.Edited, (Joint)ModHinge2?.Edited);
            // The constructor gives the copy its joints, and CopyTo then brings over the rest of
            // Target's current state.
            Target.CopyTo(Edited);
            // JointsEnum lists Active, Hinge1 and Hinge2 in that order, and an entry may be null.
            _jointsEnum.Add(ModActive);
            _jointsEnum.Add(ModHinge1);
            _jointsEnum.Add(ModHinge2);
        }

        /// <summary>
        /// Edits made through Edited reach the model's universal joint only when this is called.
        /// </summary>
        public override void ApplyToTarget()
        {
            Edited.CopyTo(Target);
        }

        public override IKinematiGroupEditMode CreateEditMode()
        {
            //创建编辑模式
            return new PickUniversalJoint(Context, this);
        }
    }
}
