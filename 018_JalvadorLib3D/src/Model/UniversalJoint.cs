using System;
using SharpDX;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Represents a universal joint.
    /// </summary>
    /// <remarks>
    /// The idea of this joint is based on the observation that actual (hardware, motors and what not) is usually attached to a joint,
    /// and the hinges are determined by the configuration of the actual joint. (Active and two Hinge joints)
    /// The move of an active joint will always have some effect on the hinges.
    /// This is quite different from a general virtual joint model, where the material is decided by user in forward kinematics,
    /// which the system will derive the drives by inverse kinematics.
    /// This design ensures that the system calculates (in inverse kinematics) the movements of the virtual joints (hinges) according to the movements out the drives (active joint).
    /// This make it easier for users to figure out the change of the hinges.
    /// </remarks>
    public class UniversalJoint : KinematicGroup.KinematicGroupBase
    {
        private Joint _reference;
        private Vector3 _targetDir;

        /// <inheritdoc/>
        public override Joint Root => Active;

        /// <summary>
        /// Gets or sets the active joint
        /// </summary>
        public Joint Active { get; private set; }

        /// <summary>
        /// Gets or sets the hinge1, which is the 1st hinge whose direction is on the X-axis of <see cref="Active"/>.
        /// </summary>
        public Joint Hinge1 { get; private set; }
        /// <summary>
        /// Gets or sets the hinge2, which is the 2nd hinge whose direction is on the X-axis of <see cref="Hinge1"/>.
        /// </summary>
        public Joint Hinge2 { get; private set; }

        /// <summary>
        /// Gets or sets the reference joint which is the parent of the structure.
        /// </summary>
        /// <remarks>
        /// If this is null, then the root of the joint chain the active joint belongs to will be used.
        /// </remarks>
        public Joint Reference
        {
            get { return _reference; }
            set
            {
                // Re-solving runs only on a real change, so setting the same reference again costs
                // nothing.
                if (_reference != value)
                {
                    _reference = value;
                    UpdateConstruct();
                }
            }
        }

        public Vector3 TargetDir
        {
            get { return _targetDir; }
            set
            {
                // Exact vector comparison: any change in a component, however tiny, triggers a
                // re-solve.
                if (_targetDir != value)
                {
                    _targetDir = value;
                    UpdateConstruct();
                }
            }
        }


        public UniversalJoint(string name, Joint active, Joint hinge1, Joint hinge2)
        {
            Name = name;
            Active = active ?? throw new ArgumentNullException(nameof(active));
            Active.KinematicGroup = this;
            Active.MovementChanged += OnMovementChanged;
            Hinge1 = hinge1 ?? throw new ArgumentNullException(nameof(hinge1));
            InitJoint(Hinge1, Active, true);
            Hinge2 = hinge2 ?? throw new ArgumentNullException(nameof(hinge2));
            InitJoint(Hinge2, Hinge1, true);

            // The TargetDir setter runs UpdateConstruct, so this goes last, after all three joints
            // are wired. The hinges start out aligned with hinge2's current X axis.
            TargetDir = hinge2.AxisX;
        }
        /// <summary>
        /// TargetDir stays zero here, so UpdateConstructCore leaves the hinges alone until a
        /// direction is assigned.
        /// </summary>
        public UniversalJoint(string namePrefix, Joint.JointType activeJointType)
        {
            Name = namePrefix;
            Active = new Joint(activeJointType, 360, -360, 0);
            Active.Name = namePrefix + "_Active";
            Active.KinematicGroup = this;
            Active.MovementChanged += OnMovementChanged;

            Hinge1 = new Joint(Joint.JointType.Rotary, 360, -360, 0);
            Hinge1.Name = namePrefix + "_Hinge1";
            InitJoint(Hinge1, Active, true);

            Hinge2 = new Joint(Joint.JointType.Rotary, 360, -360, 0);
            Hinge2.Name = namePrefix + "_Hinge2";
            InitJoint(Hinge2, Hinge1, true);
        }

        /// <summary>
        /// Any move of the active joint re-solves both hinge angles so the joint keeps TargetDir.
        /// </summary>
        private void OnMovementChanged(Joint sender, float movement)
        {
            UpdateConstruct();
        }

        public void SetName(string namePrefix, bool updateAxisNames)
        {
            Name = namePrefix;
            if(updateAxisNames)
            {
                Active.Name = namePrefix + "_Active";
                Hinge1.Name = namePrefix + "_Hinge1";
                Hinge2.Name = namePrefix + "_Hinge2";
            }
        }

        /// <summary>
        /// Copies the state of current universal joint to the pased in <paramref name="target"/> joint.
        /// </summary>
        /// <param name="target">The universal joint that is the target of copy.</param>
        public void CopyTo(UniversalJoint target)
        {
            // The lock holds back the target's re-solving while its joints are half copied.
            // TargetDir is assigned last, inside the lock.
            using (var updateLocker = new LockPassiveJointUpdateHelper(target))
            {
                target.Name = this.Name;
                CopyTo(this.Active, target.Active);
                CopyTo(this.Hinge1, target.Hinge1);
                CopyTo(this.Hinge2, target.Hinge2);
                target.TargetDir = this.TargetDir;
            }
        }

        /// <summary>
        /// Sets the parameters of this joint in a single operation.
        /// </summary>
        /// <param name="activeType">The type of the active joint.</param>
        /// <param name="center">The center point in world coordinate system.</param>
        /// <param name="activeDir">The axis direction of the active axe in worl coordinate system. (zero-length vector defaults to motif)</param>
        /// <param name="hinge1Dir">The axis direction of the hinge1 axe in worl coordinate system. (zero-length vector defaults to motif)</param>
        /// <param name="hinge2Dir">The axis direction of the hinge2 axe in worl coordinate system. (zero-length vector defaults to motif)</param>
        /// <param name="passiveDir">The target direction in world coordinate system.</param>
        public void SetJoints(Joint.JointType activeType, Vector3 center, 
            Vector3 activeDir, Vector3 hinge1Dir, Vector3 hinge2Dir, Vector3 passiveDir)
        {
            Active.Type = activeType;
            // All frames and the target are set under one lock so the hinges are not solved
            // against a mix of old and new frames.
            using (var updateLocker = new LockPassiveJointUpdateHelper(this))
            {
                var activeDirNomalized = activeDir;
                activeDirNomalized.Normalize();
                var hinge1DirNomalized = hinge1Dir;
                hinge1DirNomalized.Normalize();
                var hinge2DirNomalized = hinge2Dir;
                hinge2DirNomalized.Normalize();
                var passiveDirNomalized = passiveDir; 
                passiveDirNomalized.Normalize();

                Active.Type = activeType;
                // Each frame takes the next axis in the chain as its second direction, so hinge1
                // lies on the active joint's X and hinge2 on hinge1's X.
                Active.SetWorldToLocal(center, activeDirNomalized, hinge1DirNomalized);
                Hinge1.SetWorldToLocal(center, hinge1DirNomalized, hinge2DirNomalized);
                Hinge2.SetWorldToLocal(center, hinge2DirNomalized, passiveDirNomalized);

                TargetDir = passiveDirNomalized;
            }
        }


        protected override void UpdateConstructCore()
        {
            // A zero target means no direction has been set yet, so the hinges keep their current
            // angles.
            if (_targetDir == Vector3.Zero)
            {
                return;
            }

            // When no angles can be worked out, the hinges are left unmoved rather than set to
            // zero.
            if (!CalcHingeAngles(out float degHinge1, out float degHinge2))
            {
                return;
            }

            Hinge1.MoveTo(degHinge1);
            Hinge2.MoveTo(degHinge2);
        }

        private bool CalcHingeAngles(out float h1, out float h2)
        {
            return CalcHingeAngles(Reference, Active, Hinge1, Hinge2, ref _targetDir, out h1, out h2);
        }
        /// <summary>
        /// Returns false with both angles 0 when targetDir is zero. The caller's vector is passed
        /// by ref but never written to.
        /// </summary>
        public static bool CalcHingeAngles(Joint reference, Joint active, Joint hinge1, Joint hinge2, ref Vector3 targetDir, out float h1, out float h2)
        {
            if (targetDir == Vector3.Zero)
            {
                h1 = h2 = 0;
                return false;
            }

            // 计算相对于reference关节的旋转矩阵
            Matrix3x3 m = Matrix3x3.Identity;
            // This walks from the active joint up its parents until it reaches reference. With a
            // null reference it goes all the way to the chain root. Only rotary joints add to the
            // matrix.
            for (var node = active; node != null && node != reference; node = node.Parent as Joint)
            {
                if (node.Type != Joint.JointType.Rotary)
                {
                    continue;
                }

                // Swapping M12 and M21 transposes the 2x2 block, which inverts a rotation about
                // local Z. Wrapping it in the joint's world/local frames undoes that joint's turn
                // in world space.
                var r = Matrix3x3.Identity;
                r.M11 = node.MatMovement.M11;
                r.M12 = node.MatMovement.M21;
                r.M21 = node.MatMovement.M12;
                r.M22 = node.MatMovement.M22;
                m = (Matrix3x3)node.MatWorldToLocal * r * (Matrix3x3)node.MatLocalToWorld * m;
            }

            Vector3 dir = targetDir;
            dir.Normalize();
            Vector3.Transform(ref dir, ref m, out dir);
            var mat = (Matrix3x3)hinge1.MatWorldToLocal;
            Vector3.Transform(ref dir, ref mat, out var v);
            // NOTES：绕z轴转h1度到达Hinge1的X轴，相当于把dir绕Z轴转回-h1度，如果dir与Hinge1.X轴平行，那么旋转后的向量x分量应该是h1
            var dp = (float)Math.Atan2(-v.X, v.Y);
            h1 = MathUtil.RadiansToDegrees(dp);
            // This removes hinge1's turn from dir before dir is read in hinge2's frame, so h2
            // measures only what is left.
            var mh1 = mat * Matrix3x3.RotationZ(-dp) * (Matrix3x3)hinge1.MatLocalToWorld;
            Vector3.Transform(ref dir, ref mh1, out v);
            mat = (Matrix3x3)hinge2.MatWorldToLocal;
            Vector3.Transform(ref v, ref mat, out v);
            // NOTES：绕z轴转h2度到达Hinge2的X轴，相当于把dir绕Z轴转回-h2度，如果dir与Hinge2.X轴平行，那么旋转后的向量x分量应该是h2
            h2 = MathUtil.RadiansToDegrees((float)Math.Atan2(v.Y, v.X));
            return true;
        }
    }
}
