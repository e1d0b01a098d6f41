/*
 * Base class for kinematic groups that rebuild their joint construction through
 * UpdateConstructCore. A counter suspends rebuilds. LockPassiveJointUpdateHelper raises it for one
 * group and LockMultipleKinematicGroupUpdateHelper for several. Their Dispose lowers the counter
 * and calls UpdateConstruct, which rebuilds only once the counter is back to zero.
 * GetKinematicGroups collects the groups in a subtree so they can be locked together. InitJoint
 * and CopyTo prepare joints for a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace Jalvador.Lib3D.Model.KinematicGroup
{
    public abstract class KinematicGroupBase : IKinematicGroup
    {
        /// <summary>
        /// Depth of nested locks; nonzero means rebuilds are deferred.
        /// </summary>
        private int _lockPassiveJointUpdateCount;

        public abstract Joint Root { get; }

        public string Name { get; protected set; }
        public IKinematicGroup Owner { get; set; }

        public bool PassiveJointsUpdateLocked { get { return _lockPassiveJointUpdateCount > 0; } }

        /// <summary>
        /// Returns null, not an empty sequence, when neither root nor any traversed node carries a
        /// KinematicGroupBase. The root's own group comes first.
        /// </summary>
        public static IEnumerable<KinematicGroupBase> GetKinematicGroups(ISpatialObject root)
        {
            List<KinematicGroupBase> kgs = null;
            if (root != null)
            {
                var kg = root.KinematicGroup as KinematicGroupBase;
                if (kg != null)
                {
                    kgs = new List<KinematicGroupBase>();
                    kgs.Add(kg);
                }
                // A group attached to several nodes is added once per node, so the result can hold
                // duplicates.
                SpatialObject.TraverseNode<ISpatialObject>(root,
                    (o, ch) =>
                    {
                        var chkg = ch.KinematicGroup as KinematicGroupBase;
                        if (chkg != null)
                        {
                            if (kgs == null)
                                kgs = new List<KinematicGroupBase>();
                            kgs.Add(chkg);
                        }
                        return true;
                    }, true);
            }
            return kgs;
        }

        public void UpdateConstruct()
        {
            // While any lock is held this does nothing. The deferred rebuild runs when the last
            // lock is released.
            if (_lockPassiveJointUpdateCount != 0)
                return;

            UpdateConstructCore();
        }

        /// <summary>
        /// Copies the frame first, then the zero offset, then moves the target to the source's
        /// current movement.
        /// </summary>
        protected void CopyTo(Joint from, Joint to)
        {
            to.Name = from.Name;
            to.SetWorldToLocal(from.BasePoint, from.Axis, from.AxisX);
            to.ZeroMovement = from.ZeroMovement;
            to.MoveTo(from.Movement);
        }

        protected abstract void UpdateConstructCore();

        public void InitJoint(Joint joint, Joint parent, bool slaveJoint = true)
        {
            joint.KinematicGroup = this;

            // The parent is assigned with ParentLocked cleared and then locked again, so the joint
            // ends up locked to this parent whatever its earlier lock state was.
            joint.ParentLocked = false;
            joint.Parent = parent;
            joint.ParentLocked = true;

            joint.SlaveJoint = slaveJoint;
            if (slaveJoint)
            {
                // Slave joints get a full turn in either direction, -360 to 360, as their movement
                // range.
                joint.MinMovement = -360.0f;
                joint.MaxMovement = 360.0f;
            }
        }

        public struct LockPassiveJointUpdateHelper : IDisposable
        {
            private KinematicGroupBase _kg;

            public LockPassiveJointUpdateHelper(KinematicGroupBase kg)
            {
                _kg = kg;
                // A null group is accepted; the helper then does nothing.
                if (_kg != null)
                    _kg._lockPassiveJointUpdateCount++;
            }

            public void Dispose()
            {
                // _kg is cleared before the decrement, so a second Dispose of this same value does
                // nothing. A copy of the struct still holds the group, though, and must not also
                // be disposed.
                var tmpKg = _kg;
                _kg = null;

                if (tmpKg != null)
                {
                    tmpKg._lockPassiveJointUpdateCount--;
                    tmpKg.UpdateConstruct();
                }
            }
        }

        public class LockMultipleKinematicGroupUpdateHelper : IDisposable
        {
            private IEnumerable<KinematicGroupBase> _kinematicGroups;

            public LockMultipleKinematicGroupUpdateHelper(IEnumerable<KinematicGroupBase> kinematicGroups)
            {
                // The sequence is enumerated again in Dispose, so it must yield the same groups
                // both times, as the list from GetKinematicGroups does.
                _kinematicGroups = kinematicGroups;
                if (kinematicGroups != null)
                {
                    foreach (var kg in kinematicGroups)
                        if (kg != null)
                            kg._lockPassiveJointUpdateCount++;
                }
            }

            public void Dispose()
            {
                var tmpKg = _kinematicGroups;
                _kinematicGroups = null;

                if (tmpKg != null)
                {
                    // Duplicates balance out. A group listed twice has its count taken from 2 to
                    // 1, so the first UpdateConstruct is skipped. The second decrement reaches 0,
                    // and the rebuild runs.
                    foreach (var item in tmpKg)
                    {
                        if (item == null)
                            continue;
                        item._lockPassiveJointUpdateCount--;
                        item.UpdateConstruct();
                    }
                }
            }
        }
    }
}
