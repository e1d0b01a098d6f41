/*
 * Builds an editable copy of a cardan shaft and writes it back on demand. Each of the shaft's six
 * joints is matched to the joint modifier in the context that wraps it. A new CardanShaft is then
 * built from those modifiers' edited joints, so edits go to the copy until ApplyToTarget copies
 * them back onto the model.
 */
using System.Linq;
using Jalvador.Lib3D.Model;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// CardanShaft编辑器
    /// </summary>
    internal class CardanShaftModifier : KinematicGroupModifierBase<CardanShaft>
    {
        public JointModifier ModActive { get; }
        public JointModifier ModHinge1 { get; }
        public JointModifier ModHinge2 { get; }
        public JointModifier ModLinear { get; }
        public JointModifier ModHinge3 { get; }
        public JointModifier ModHinge4 { get; }

        public CardanShaftModifier(CardanShaft cardan, ICadRoboEditContext context) : base(cardan, context, 1)
        {
            // FirstOrDefault yields null when no modifier in AllJoints has this joint as its
            // Target, and the same holds for the five lookups below.
            ModActive = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Active);
            ModHinge1 = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Hinge1);
            ModHinge2 = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Hinge2);
            ModLinear = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Linear);
            ModHinge3 = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Hinge3);
            ModHinge4 = context.AllJoints.FirstOrDefault(j => j.Target == cardan.Hinge4);
            // With the null-conditional used by the other editors, a missing joint modifier
            // passes a null joint instead of throwing.
            Edited = new CardanShaft(cardan.Name,
                (Joint)ModActive?.Edited, (Joint)ModHinge1?.Edited, (Joint)ModHinge2?.Edited, (Joint)ModLinear?.Edited, (Joint)ModHinge3?.Edited, (Joint)ModHinge4?.Edited);
            // Copying Target into the freshly built Edited makes the copy start from the shaft's
            // current state instead of the constructor's defaults.
            Target.CopyTo(Edited);
            // JointsEnum exposes the joints in this order: Active, Hinge1, Hinge2, Linear, Hinge3,
            // Hinge4. An entry is null wherever its lookup above found no modifier.
            _jointsEnum.Add(ModActive);
            _jointsEnum.Add(ModHinge1);
            _jointsEnum.Add(ModHinge2);
            _jointsEnum.Add(ModLinear);
            _jointsEnum.Add(ModHinge3);
            _jointsEnum.Add(ModHinge4);
        }

        public override void ApplyToTarget()
        {
            // Until this runs, changes made through Edited stay off the model's shaft.
            Edited.CopyTo(Target);
        }

        public override IKinematiGroupEditMode CreateEditMode()
        {
            //创建编辑模式
            return new PickCardanShaft(Context, this);
        }
    }
}
