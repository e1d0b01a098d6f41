/*
 * Wraps a three-axis delta robot in an editable copy built from seventeen joint modifiers. Each
 * robot joint is looked up among the context's joint modifiers, and a new Delta3AxisRobot is built
 * from their edited joints and seeded with Target's state. Each central axis is a cardan shaft.
 * The context supplies a CardanShaftModifier for it, and that modifier's edited shaft is attached
 * to the copy. ApplyToTarget copies the copy back and rebuilds the model's central-axis list from
 * the shaft modifiers' model shafts, so the two sides hold matching shafts in the same order.
 */
using System.Linq;
using Jalvador.Lib3D.Model;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Delta3AxisRobot编辑器
    /// </summary>
    internal class Delta3AxisRobotModifier : KinematicGroupModifierBase<Delta3AxisRobot>
    {
        public JointModifier ModBase { get; }
        public JointModifier ModActive1 { get; }
        public JointModifier ModActive2 { get; }
        public JointModifier ModActive3 { get; }
        public JointModifier ModPassive1 { get; }
        public JointModifier ModPassive2 { get; }
        public JointModifier ModPassive3 { get; }
        public JointModifier ModPassive1L { get; }
        public JointModifier ModPassive2L { get; }
        public JointModifier ModPassive3L { get; }
        public JointModifier ModPassive1R { get; }
        public JointModifier ModPassive2R { get; }
        public JointModifier ModPassive3R { get; }
        public JointModifier ModEffector1 { get; }
        public JointModifier ModEffector2 { get; }
        public JointModifier ModEffector3 { get; }
        public JointModifier ModEffector { get; }
        /// <summary>
        /// Holds one modifier per central axis that the context turned into a CardanShaftModifier,
        /// in the model's order. ApplyToTarget uses it to rebuild the model's list.
        /// </summary>
        public ObservableCollectionEx<CardanShaftModifier> CentralAxes { get; } = new ObservableCollectionEx<CardanShaftModifier>();

        /// <summary>
        /// The 17 passed to the base is the capacity of the joint list, matching the seventeen
        /// joints added at the end of this constructor.
        /// </summary>
        public Delta3AxisRobotModifier(Delta3AxisRobot delta, ICadRoboEditContext context) : base(delta, context, 17)
        {
            ModBase = context.AllJoints.FirstOrDefault(j => j.Target == delta.Base);
            ModActive1 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Active1);
            ModActive2 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Active2);
            ModActive3 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Active3);
            ModPassive1 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive1);
            ModPassive2 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive2);
            ModPassive3 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive3);
            ModPassive1L = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive1L);
            ModPassive2L = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive2L);
            ModPassive3L = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive3L);
            ModPassive1R = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive1R);
            ModPassive2R = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive2R);
            ModPassive3R = context.AllJoints.FirstOrDefault(j => j.Target == delta.Passive3R);
            ModEffector1 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Effector1);
            ModEffector2 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Effector2);
            ModEffector3 = context.AllJoints.FirstOrDefault(j => j.Target == delta.Effector3);
            ModEffector = context.AllJoints.FirstOrDefault(j => j.Target == delta.Effector);
            // Any joint whose modifier was not found reaches the constructor as null, because of
            // the null-conditional access.
            Edited = new Delta3AxisRobot(delta.Name,
                (Joint)ModBase?.Edited,
                (Joint)ModActive1?.Edited,
                (Joint)ModActive2?.Edited,
                (Joint)ModActive3?.Edited,
                (Joint)ModPassive1?.Edited,
                (Joint)ModPassive2?.Edited,
                (Joint)ModPassive3?.Edited,
                (Joint)ModPassive1L?.Edited,
                (Joint)ModPassive2L?.Edited,
                (Joint)ModPassive3L?.Edited,
                (Joint)ModPassive1R?.Edited,
                (Joint)ModPassive2R?.Edited,
                (Joint)ModPassive3R?.Edited,
                (Joint)ModEffector1?.Edited,
                (Joint)ModEffector2?.Edited,
                (Joint)ModEffector3?.Edited,
                (Joint)ModEffector?.Edited);
            // The state is copied before central axes are attached, so the axes added below come
            // after whatever this copy brings over.
            Target.CopyTo(Edited);

            // GetOrCreateKinematicGroupModifier may return an existing modifier, so a shaft
            // already being edited elsewhere is shared rather than duplicated. A shaft whose
            // modifier is not a CardanShaftModifier is skipped, and it is then also dropped from
            // the model on ApplyToTarget.
            if (delta.CentralAxes.Any())
            {
                foreach (var cs in delta.CentralAxes)
                {
                    //增加Connector的编辑器
                    if (context.GetOrCreateKinematicGroupModifier(cs) is CardanShaftModifier mod)
                    {
                        // Both lists are filled together, so CentralAxes[i] owns the shaft at
                        // position i in Edited's central axes.
                        CentralAxes.Add(mod);
                        Edited.AddCentralAxis(mod.Edited);
                    }
                }
            }

            // JointsEnum follows this fixed order: base, the three active, passive, left and right
            // passive joints, the three effectors, then the effector. Entries may be null.
            _jointsEnum.Add(ModBase);
            _jointsEnum.Add(ModActive1);
            _jointsEnum.Add(ModActive2);
            _jointsEnum.Add(ModActive3);
            _jointsEnum.Add(ModPassive1);
            _jointsEnum.Add(ModPassive2);
            _jointsEnum.Add(ModPassive3);
            _jointsEnum.Add(ModPassive1L);
            _jointsEnum.Add(ModPassive2L);
            _jointsEnum.Add(ModPassive3L);
            _jointsEnum.Add(ModPassive1R);
            _jointsEnum.Add(ModPassive2R);
            _jointsEnum.Add(ModPassive3R);
            _jointsEnum.Add(ModEffector1);
            _jointsEnum.Add(ModEffector2);
            _jointsEnum.Add(ModEffector3);
            _jointsEnum.Add(ModEffector);
        }

        public override void ApplyToTarget()
        {
            // The copy runs first, and then the axis list is rebuilt from scratch. Any axes the
            // copy brought over are therefore replaced.
            Edited.CopyTo(Target);
            Target.ClearCentralAxes();
            if (CentralAxes.Count > 0)
            {
                foreach (var mod in CentralAxes)
                {
                    // The model gets each shaft modifier's Target, not its Edited shaft. This
                    // keeps the model robot pointing at model shafts; each shaft's own edits are
                    // applied through its own modifier.
                    Target.AddCentralAxis(mod.Target);
                }
            }
        }

        /// <summary>
        /// The pick mode receives this modifier so it can edit Edited and later call ApplyToTarget.
        /// </summary>
        public override IKinematiGroupEditMode CreateEditMode()
        {
            //创建编辑模式
            return new PickDelta3AxisRobot(Context, this);
        }
    }
}
