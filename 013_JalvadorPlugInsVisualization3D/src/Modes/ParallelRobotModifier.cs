/*
 * Wraps a parallel robot in an editable copy. The copy has seven main joints, central axes made of
 * cardan shafts, and auxiliary axes that each follow a weighted set of reference joints. Joints
 * are resolved to the context's joint modifiers, and a new ParallelRobot is built from their
 * edited joints and seeded with Target's state. Central and auxiliary axes are then attached to
 * the copy. Each aux axis and its references are stored here as JointModifiers, so ApplyToTarget
 * can rebuild the model's aux axes from the modifiers' model joints while the copy uses their
 * edited joints.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.Lib3D.Model;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// ParallelRobot编辑器
    /// </summary>
    internal class ParallelRobotModifier : KinematicGroupModifierBase<ParallelRobot>
    {
        public JointModifier ModBase { get; }
        public JointModifier ModActiveL { get; }
        public JointModifier ModActiveR { get; }
        public JointModifier ModPassiveL { get; }
        public JointModifier ModPassiveR { get; }
        public JointModifier ModEffectorL { get; }
        public JointModifier ModEffectorR { get; }

        /// <summary>
        /// Each entry here is the editor of the shaft at the same index in Edited's central axes,
        /// because both are appended together below.
        /// </summary>
        public List<CardanShaftModifier> CentralAxes { get; } = new List<CardanShaftModifier>();
        /// <summary>
        /// Stores each aux axis by modifier rather than by joint, so the same entry maps to Edited
        /// joints now and to Target joints in ApplyToTarget.
        /// </summary>
        public List<AuxAxisInfo> AuxAxes { get; } = new List<AuxAxisInfo>();

        /// <summary>
        /// Only seven joints are added below; the 17 is just the list's starting capacity.
        /// </summary>
        public ParallelRobotModifier(ParallelRobot parallel, ICadRoboEditContext context) : base(parallel, context, 17)
        {
            ModBase = context.AllJoints.FirstOrDefault(j => j.Target == parallel.Base);
            ModActiveL = context.AllJoints.FirstOrDefault(j => j.Target == parallel.ActiveL);
            ModActiveR = context.AllJoints.FirstOrDefault(j => j.Target == parallel.ActiveR);
            ModPassiveL = context.AllJoints.FirstOrDefault(j => j.Target == parallel.PassiveL);
            ModPassiveR = context.AllJoints.FirstOrDefault(j => j.Target == parallel.PassiveR);
            ModEffectorL = context.AllJoints.FirstOrDefault(j => j.Target == parallel.EffectorL);
            ModEffectorR = context.AllJoints.FirstOrDefault(j => j.Target == parallel.EffectorR);
            Edited = new ParallelRobot(parallel.Name,
                (Joint)ModBase?.Edited,
                (Joint)ModActiveL?.Edited,
                (Joint)ModActiveR?.Edited,
                (Joint)ModPassiveL?.Edited,
                (Joint)ModPassiveR?.Edited,
                (Joint)ModEffectorL?.Edited,
                (Joint)ModEffectorR?.Edited);
            Target.CopyTo(Edited);
            _jointsEnum.Add(ModBase);
            _jointsEnum.Add(ModActiveL);
            _jointsEnum.Add(ModActiveR);
            _jointsEnum.Add(ModPassiveL);
            _jointsEnum.Add(ModPassiveR);
            _jointsEnum.Add(ModEffectorL);
            _jointsEnum.Add(ModEffectorR);

            if (parallel.CentralAxes.Any())
            {
                foreach (var cs in parallel.CentralAxes)
                {
                    //增加Connector的编辑器
                    var mod = context.GetOrCreateKinematicGroupModifier(cs) as CardanShaftModifier;
                    // A shaft for which the context returns no CardanShaftModifier is left out of
                    // both the copy and, after ApplyToTarget, the model.
                    if (mod != null)
                    {
                        CentralAxes.Add(mod);
                        Edited.AddCentralAxis(mod.Edited);
                    }
                }
            }
            if (parallel.AuxAxes.Any())
            {
                foreach (var aa in parallel.AuxAxes)
                {
                    // A null axisMod means the aux axis's own joint has no modifier in the
                    // context.
                    var axisMod = context.AllJoints.FirstOrDefault(j => j.Target == aa.Axis);
                    // Any reference whose joint has no modifier is dropped. For example, refs to
                    // joints A (found) and B (not found) give one entry for A, which keeps A's
                    // Offset and Scale.
                    var joins = aa.Refs.Select(rf => new { rf, axis = context.AllJoints.FirstOrDefault(j => j.Target == rf.Axis) }).Where(a => a.axis!=null).Select(a=> new RefAxisInfo { Axis = a.axis, Offset = a.rf.Offset, Scale = a.rf.Scale }).ToArray();
                    // This builds the model-side reference type from the same filtered list,
                    // pointing at each modifier's edited joint, so it lines up entry for entry
                    // with joins.
                    var editedJoins= joins.Select(rf => new Jalvador.Lib3D.Model.ParallelRobot.RefAxisInfo { Axis = (Joint)rf.Axis.Edited, Offset = rf.Offset, Scale = rf.Scale }).ToArray();
                    // The whole aux axis is skipped when its own joint has no modifier, even if
                    // some of its references were resolved.
                    if (axisMod != null)
                    {
                        AuxAxes.Add(new AuxAxisInfo { Axis = axisMod, Refs = joins });
                        Edited.AddAuxAxis((Joint)axisMod.Edited, editedJoins);
                    }
                }
            }
        }

        public override void ApplyToTarget()
        {
            Edited.CopyTo(Target);

            // Central axes are cleared and re-added from the shaft modifiers' model shafts, so the
            // model ends with exactly the shafts held in CentralAxes.
            Target.ClearCentralAxes();
            if (CentralAxes.Count > 0)
            {
                foreach (var mod in CentralAxes)
                {
                    Target.AddCentralAxis(mod.Target);
                }
            }
            // Aux axes are rebuilt the same way: all are cleared, then each kept entry is
            // re-added.
            Target.ClearAuxAxes();
            if (AuxAxes.Count > 0)
            {
                foreach (var mod in AuxAxes)
                {
                    // References are mapped back through each modifier's Target, so the model's
                    // aux axes point at model joints with the stored Offset and Scale.
                    var targetJoins = mod.Refs.Select(rf => new Jalvador.Lib3D.Model.ParallelRobot.RefAxisInfo { Axis = (Joint)rf.Axis.Target, Offset = rf.Offset, Scale = rf.Scale }).ToArray();
                    Target.AddAuxAxis((Joint)mod.Axis.Target, targetJoins);
                }
            }
        }

        public override IKinematiGroupEditMode CreateEditMode()
        {
            //创建编辑模式
            return new PickParallelRobot(Context, this);
        }

        /// <summary>
        /// Pairs an aux axis's joint modifier with the references it follows.
        /// </summary>
        public struct AuxAxisInfo
        {
            public JointModifier Axis;
            public RefAxisInfo[] Refs;
        }
        /// <summary>
        /// Holds one reference joint's modifier and the Offset and Scale that go with it.
        /// </summary>
        public struct RefAxisInfo
        {
            public JointModifier Axis;
            public float Offset;
            public float Scale;
        }
    }
}
