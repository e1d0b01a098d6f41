/*
 * Models a two-arm planar parallel mechanism whose two driven joints each carry a passive joint
 * and an end joint, closed by a rigid effector bar. Moving either driven joint raises
 * MovementChanged, which triggers UpdateConstruct; UpdateConstructCore then solves the loop in
 * CalcSlaveAxisAngles as the intersection of two circles in the base plane. From that solution it
 * sets the passive and end joints, shifts any attached CardanShaft groups by how far the effector
 * centre has moved, and drives the auxiliary axes. SetJoints must run first to calibrate the
 * frames, and it stores the reference angles in _zeroAngles that later solutions are measured
 * against.
 */
using System;
using System.Collections.Generic;

using SharpDX;

using Jalvador.MathLib;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// 並聯運動學體
    /// </summary>
    public class ParallelRobot : KinematicGroup.KinematicGroupBase
    {
        /// <summary>
        /// 根軸座
        /// </summary>
        public override Joint Root => Base;
        /// <summary>
        /// 基座
        /// </summary>
        public new Joint Base { get; private set; }
        /// <summary>
        /// 左主動關節
        /// </summary>
        public Joint ActiveL { get; private set; }
        /// <summary>
        /// 右主動關節
        /// </summary>
        public Joint ActiveR { get; private set; }
        /// <summary>
        /// 左被動關節
        /// </summary>
        public Joint PassiveL { get; private set; }
        /// <summary>
        /// 右被動關節
        /// </summary>
        public Joint PassiveR { get; private set; }
        /// <summary>
        /// 左滑塊
        /// </summary>
        public Joint EffectorL { get; private set; }
        /// <summary>
        /// 右滑塊
        /// </summary>
        public Joint EffectorR { get; private set; }

        /// <summary>
        /// 中央軸座枚舉
        /// </summary>
        public IEnumerable<CardanShaft> CentralAxes => _centralAxes;
        /// <summary>
        /// 外部軸座
        /// </summary>
        public IEnumerable<AuxAxisInfo> AuxAxes => _auxAxes;
        /// <summary>
        /// Cached geometry filled by CalcParams: the distance between the two end joints, and the
        /// length of each side link from passive joint to end joint.
        /// </summary>
        private float _effectorLength, _linkLength;
        /// <summary>
        /// _effectorCenter is the world midpoint of the end joints at calibration time, used as the
        /// origin for central-axis translation. _zeroAngles holds the solved left (X) and right (Y)
        /// arm angles of the calibrated pose, in degrees.
        /// </summary>
        private Vector3 _effectorCenter, _zeroAngles;
        /// <summary>
        /// Central and auxiliary axis lists are not copied by CopyTo, so each instance keeps its
        /// own.
        /// </summary>
        private List<CardanShaft> _centralAxes = new List<CardanShaft>();
        private List<AuxAxisInfo> _auxAxes = new List<AuxAxisInfo>();

        /// <summary>
        /// Wraps existing joints into the chain Base → Active → Passive → Effector on each side. It
        /// then captures the current pose as the zero pose, without calling SetJoints.
        /// </summary>
        public ParallelRobot(string name, Joint @base, Joint activeL, Joint activeR, Joint passiveL, Joint passiveR, Joint effectorL, Joint effectorR)
        {
            Name = name;
            Base = @base ?? throw new System.ArgumentNullException(nameof(@base));
            Base.KinematicGroup = this;
            ActiveL = activeL ?? throw new System.ArgumentNullException(nameof(activeL));
            // Only the two driven joints are subscribed, so the passive side follows them and
            // never triggers a solve itself.
            ActiveL.MovementChanged += Active_MovementChanged;
            InitJoint(ActiveL, Base, false);
            ActiveR = activeR ?? throw new System.ArgumentNullException(nameof(activeR));
            ActiveR.MovementChanged += Active_MovementChanged;
            InitJoint(ActiveR, Base, false);
            PassiveL = passiveL ?? throw new System.ArgumentNullException(nameof(passiveL));
            InitJoint(PassiveL, ActiveL, true);
            PassiveR = passiveR ?? throw new System.ArgumentNullException(nameof(passiveR));
            InitJoint(PassiveR, ActiveR, true);
            EffectorL = effectorL ?? throw new System.ArgumentNullException(nameof(effectorL));
            InitJoint(EffectorL, PassiveL, true);
            EffectorR = effectorR ?? throw new System.ArgumentNullException(nameof(effectorR));
            InitJoint(EffectorR, PassiveR, true);
            // Force the length cache to refresh, because the joints may already carry geometry.
            CalcParams(true);
            // Stores the current solution as the reference; if the loop cannot close, _zeroAngles
            // is set to zero.
            CalcSlaveAxisAngles(out _zeroAngles, out var _);
        }

        /// <summary>
        /// 複製拷貝運算
        /// </summary>
        /// <param name="target">拷貝目標</param>
        public void CopyTo(ParallelRobot target)
        {
            // The joint copies run inside a LockPassiveJointUpdateHelper scope on the target,
            // which is disposed once every joint has been copied.
            using (new LockPassiveJointUpdateHelper(target))
            {
                target.Name = Name;
                target._effectorLength = _effectorLength;
                target._effectorCenter = _effectorCenter;
                target._linkLength = _linkLength;
                target._zeroAngles = _zeroAngles;
                // Uses the base-class joint copy, one call per matching role, so the target must
                // already own all seven joints.
                CopyTo(Base, target.Base);
                CopyTo(ActiveL, target.ActiveL);
                CopyTo(ActiveR, target.ActiveR);
                CopyTo(PassiveL, target.PassiveL);
                CopyTo(PassiveR, target.PassiveR);
                CopyTo(EffectorL, target.EffectorL);
                CopyTo(EffectorR, target.EffectorR);
            }
        }

        /// <summary>
        /// 軸名稱設定
        /// </summary>
        /// <param name="name">名稱</param>
        /// <param name="updateAxisNames">更新軸名</param>
        public void SetName(string name, bool updateAxisNames)
        {
            Name = name;
            // When false, only the group name changes and the joint names are kept.
            if (updateAxisNames)
            {
                Base.Name = name + @"_Base";
                ActiveL.Name = name + @"_ActiveL";
                ActiveR.Name = name + @"_ActiveR";
                PassiveL.Name = name + @"_PassiveL";
                PassiveR.Name = name + @"_PassiveR";
                EffectorL.Name = name + @"_EffectorL";
                EffectorR.Name = name + @"_EffectorR";
            }
        }

        /// <summary>
        /// Builds a default skeleton with the same parent chain as the other constructor. It calls
        /// neither CalcParams nor the zero-angle solve, so the cached lengths and _zeroAngles stay
        /// zero until SetJoints runs.
        /// </summary>
        public ParallelRobot(string name, Joint.JointType activeJointType)
        {
            Name = name;
            Base = new Joint(Joint.JointType.Rotary, 360f, 0F, 0F)
            {
                Name = name + @"_Base"
            };
            Base.KinematicGroup = this;
            ActiveL = new Joint(activeJointType, 180f, -180f, 0f) { Name = name + @"_ActiveL" };
            ActiveL.MovementChanged += Active_MovementChanged;
            InitJoint(ActiveL, Base, false);
            ActiveR = new Joint(activeJointType, 180f, -180f, 0f) { Name = name + @"_ActiveR" };
            ActiveR.MovementChanged += Active_MovementChanged;
            InitJoint(ActiveR, Base, false);
            PassiveL = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f) { Name = name + @"_PassiveL" };
            InitJoint(PassiveL, ActiveL, true);
            PassiveR = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f) { Name = name + @"_PassiveR" };
            InitJoint(PassiveR, ActiveR, true);
            EffectorL = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f) { Name = name + @"_EffectorL" };
            InitJoint(EffectorL, PassiveL, true);
            EffectorR = new Joint(Joint.JointType.Rotary, 360f, -360f, 0f) { Name = name + @"_EffectorR" };
            InitJoint(EffectorR, PassiveR, true);
        }

        /// <summary>
        /// Calibrates the mechanism from world points. Every point is first projected onto the
        /// plane through baseOrg normal to baseDir; the frames are then set; finally the zero
        /// movements are chosen so that the given pose reads as zero on every joint.
        /// </summary>
        public void SetJoints(Joint.JointType activeAxisType,
            Vector3 baseDir, Vector3 baseOrg,
            Vector3 activeLOrg, Vector3 activeROrg,
            Vector3 passiveLOrg, Vector3 passiveROrg,
            Vector3 passiveLEnd, Vector3 passiveREnd,
            bool normalizeModel)
        {
            var vecZero = Vector3.Zero;
            // A near-zero plane normal cannot be normalised, so it is rejected before any state is
            // touched.
            if (baseDir.WithinEpsilon(ref vecZero, 0.0001F)) { throw new System.ArgumentException(@"Invalid robot plane vector", nameof(baseDir)); }
            baseDir.Normalize();
            // Projection p − n·((p − baseOrg)·n) removes the out-of-plane part; for example, with
            // n = (0,0,1) and baseOrg at the origin, (2,3,5) becomes (2,3,0).
            activeLOrg -= baseDir * Vector3.Dot(baseDir, activeLOrg - baseOrg);
            activeROrg -= baseDir * Vector3.Dot(baseDir, activeROrg - baseOrg);
            passiveLOrg -= baseDir * Vector3.Dot(baseDir, passiveLOrg - baseOrg);
            passiveROrg -= baseDir * Vector3.Dot(baseDir, passiveROrg - baseOrg);
            passiveLEnd -= baseDir * Vector3.Dot(baseDir, passiveLEnd - baseOrg);
            passiveREnd -= baseDir * Vector3.Dot(baseDir, passiveREnd - baseOrg);
            // 基準轉軸向量
            var dirRefAxis = activeROrg - activeLOrg;
            dirRefAxis.Normalize();
            // dirRotAxis is the in-plane direction perpendicular to the left-to-right axis; it
            // supplies the sign of the arm angle below.
            Vector3.Cross(ref baseDir, ref dirRefAxis, out Vector3 dirRotAxis);
            // 左側Active-Passvie前端鏈桿向量
            var dirFrontLinkL = passiveLOrg - activeLOrg;
            if (dirFrontLinkL.WithinEpsilon(ref vecZero, 0.0001F)) { throw new System.ArgumentException(@"Zero distance between left active and passive origins", nameof(passiveLOrg)); }
            dirFrontLinkL.Normalize();
            // 右側Active-Passvie前端鏈桿向量
            var dirFrontLinkR = passiveROrg - activeROrg;
            if (dirFrontLinkR.WithinEpsilon(ref vecZero, 0.0001F)) { throw new System.ArgumentException(@"Zero distance between right active and passive origins", nameof(passiveROrg)); }
            dirFrontLinkR.Normalize();
            // 左側Active-Passvie後端鏈桿向量
            var dirBackLinkL = passiveLEnd - passiveLOrg;
            if (dirBackLinkL.WithinEpsilon(ref vecZero, 0.0001F)) { throw new System.ArgumentException(@"Zero distance between left passive origin and end", nameof(passiveLEnd)); }
            dirBackLinkL.Normalize();
            // 右側Active-Passvie後端鏈桿向量
            var dirBackLinkR = passiveREnd - passiveROrg;
            if (dirBackLinkR.WithinEpsilon(ref vecZero, 0.0001F)) { throw new System.ArgumentException(@"Zero distance between right passive origin and end", nameof(passiveREnd)); }
            dirBackLinkR.Normalize();
            // The type check comes after all geometry checks but before any joint is changed, so
            // an invalid call leaves the robot untouched.
            if (activeAxisType != Joint.JointType.Rotary && activeAxisType != Joint.JointType.Linear)
            {
                throw new System.ArgumentException(string.Format(Properties.Localizable.StrUnsupportedActiveAxisType_0_ForParallelRobot, activeAxisType), nameof(activeAxisType));
            }

            using (new LockPassiveJointUpdateHelper(this))
            {
                ActiveL.Type = ActiveR.Type = activeAxisType;
                // The base frame sits at the midpoint of the two driven origins and is oriented
                // from the plane normal and the left-to-right axis, so base-local X runs from left
                // to right.
                Base.SetWorldToLocal((activeLOrg + activeROrg) * 0.5F, baseDir, dirRefAxis);
                if (activeAxisType == Joint.JointType.Rotary)
                {
                    ActiveL.SetWorldToLocal(activeLOrg, baseDir, dirFrontLinkL);
                    ActiveR.SetWorldToLocal(activeROrg, baseDir, dirFrontLinkR);
                    if (normalizeModel)
                    {
                        // dotX gives the side of the link relative to dirRotAxis, and dotY gives
                        // the cosine of its angle to the left-to-right axis.
                        Vector3.Dot(ref dirRotAxis, ref dirFrontLinkL, out var dotX);
                        Vector3.Dot(ref dirRefAxis, ref dirFrontLinkL, out var dotY);
                        // Clamping keeps Math.Acos defined when rounding pushes the dot product
                        // slightly past ±1.
                        dotY = BasicFunctions.Clamp(dotY, -1F, 1F);
                        var theta = ((dotX > 0) ? 1 : -1) * Math.Acos(dotY); // rad
                        // Signed theta is turned into a zero offset of −90 − θ. A link along
                        // dirRotAxis gives θ = +90 and an offset of −180, while a link along
                        // −dirRotAxis gives θ = −90 and an offset of 0.
                        ActiveL.ZeroMovement = -90F - MathUtil.RadiansToDegrees((float)theta); // deg
                        ActiveL.MoveTo(0.0F, true);
                        Vector3.Dot(ref dirRotAxis, ref dirFrontLinkR, out dotX);
                        Vector3.Dot(ref dirRefAxis, ref dirFrontLinkR, out dotY);
                        dotY = BasicFunctions.Clamp(dotY, -1F, 1F);
                        theta = ((dotX > 0) ? 1 : -1) * Math.Acos(dotY); // rad
                        ActiveR.ZeroMovement = -90F - MathUtil.RadiansToDegrees((float)theta); // deg
                        ActiveR.MoveTo(0.0F, true);
                    }
                    else
                    {
                        // Without normalisation the driven joints keep their own frame as zero.
                        ActiveL.ZeroMovement = 0F;
                        ActiveL.MoveTo(0.0F, true);
                        ActiveR.ZeroMovement = 0F;
                        ActiveR.MoveTo(0.0F, true);
                    }
                }
                else if (activeAxisType == Joint.JointType.Linear)
                {
                    // Linear driven joints get the same frames but always a zero offset of 0.
                    ActiveL.SetWorldToLocal(activeLOrg, baseDir, dirFrontLinkL);
                    ActiveR.SetWorldToLocal(activeROrg, baseDir, dirFrontLinkR);
                    var moveDistanceL = 0F;
                    var moveDistanceR = 0F;
                    ActiveL.ZeroMovement = moveDistanceL;
                    ActiveL.MoveTo(0.0F, true);
                    ActiveR.ZeroMovement = moveDistanceR;
                    ActiveR.MoveTo(0.0F, true);
                }
            }
            // The passive and end frames all use the left-to-right axis as reference, so the
            // angles solved later in base-local coordinates line up with them.
            PassiveL.SetWorldToLocal(passiveLOrg, baseDir, dirRefAxis);
            PassiveR.SetWorldToLocal(passiveROrg, baseDir, dirRefAxis);
            EffectorL.SetWorldToLocal(passiveLEnd, baseDir, dirRefAxis);
            EffectorR.SetWorldToLocal(passiveREnd, baseDir, dirRefAxis);
            // Lengths are recomputed from the new end-joint base points, and the zero pose is
            // solved from them.
            CalcParams(true);
            // If the loop cannot close with these lengths, the passive and end zero offsets keep
            // their previous values.
            if (CalcSlaveAxisAngles(out _zeroAngles, out var dummy))
            {
                // The angle of the end point as seen in the passive joint's frame is subtracted
                // from the solved arm angle, so the calibrated pose reads as movement zero. A
                // rotary driven joint's own offset is subtracted too, because the passive frame
                // rotates with it.
                var pEnd = Vector3.TransformCoordinate(passiveLEnd, PassiveL.MatWorldToLocal);
                PassiveL.ZeroMovement = (_zeroAngles.X - MathUtil.RadiansToDegrees((float)Math.Atan2(pEnd.Y, pEnd.X))) - ((ActiveL.Type == Joint.JointType.Rotary) ? ActiveL.ZeroMovement : 0F);
                PassiveL.MoveTo(0.0F, true);
                pEnd = Vector3.TransformCoordinate(passiveREnd, PassiveR.MatWorldToLocal);
                PassiveR.ZeroMovement = (_zeroAngles.Y - MathUtil.RadiansToDegrees((float)Math.Atan2(pEnd.Y, pEnd.X))) - ((ActiveR.Type == Joint.JointType.Rotary) ? ActiveR.ZeroMovement : 0F);
                PassiveR.MoveTo(0.0F, true);
                // The end joint's offset cancels the passive joint's offset and the driven joint's
                // offset, so the effector keeps the base orientation.
                EffectorL.ZeroMovement = -PassiveL.ZeroMovement - ((ActiveL.Type == Joint.JointType.Rotary) ? ActiveL.ZeroMovement : 0F);
                EffectorL.MoveTo(0.0F, true);
                EffectorR.ZeroMovement = -PassiveR.ZeroMovement - ((ActiveL.Type == Joint.JointType.Rotary) ? ActiveR.ZeroMovement : 0F);
                EffectorR.MoveTo(0.0F, true);
            }
        }

        /// <summary>
        /// Folds an angle into [−360, 360] by whole turns. For example, −370 becomes −10 and 725
        /// becomes 365 − 360 = 5, while exactly 360 stays 360.
        /// </summary>
        private static float Limit360(float angle)
        {
            for (; angle < -360F; angle += 360); for (; angle > 360F; angle -= 360);
            return angle;
        }

        /// <summary>
        /// Runs after a driven joint moves. If the loop cannot close, nothing is moved and the last
        /// valid pose stays shown.
        /// </summary>
        protected override void UpdateConstructCore()
        {
            if (!CalcSlaveAxisAngles(out var angles, out var effectorCenter)) { return; }
            // The solved world arm angle is made relative to calibration. The driven rotation is
            // removed because the passive joint is its child; for example, an arm at 30° with zero
            // 10° and driven 15° gives a passive move of 5°.
            PassiveL.MoveTo(Limit360(angles.X - _zeroAngles.X - ((ActiveL.Type == Joint.JointType.Rotary) ? ActiveL.Movement : 0F)));
            PassiveR.MoveTo(Limit360(angles.Y - _zeroAngles.Y - ((ActiveR.Type == Joint.JointType.Rotary) ? ActiveR.Movement : 0F)));
            // Undoing the passive and driven rotations keeps each end joint, and so the effector
            // bar, at a constant orientation.
            EffectorL.MoveTo(Limit360(-PassiveL.Movement - ((ActiveL.Type == Joint.JointType.Rotary) ? ActiveL.Movement : 0F)));
            EffectorR.MoveTo(Limit360(-PassiveR.Movement - ((ActiveR.Type == Joint.JointType.Rotary) ? ActiveR.Movement : 0F)));
            // Central axes and then auxiliary axes are updated only after all loop joints have
            // their new movements, so aux references read current values.
            UpdateCentralAxes(ref effectorCenter);
            UpdateAuxAxes();
        }

        /// <summary>
        /// Any change on either driven joint reruns the full construct update.
        /// </summary>
        private void Active_MovementChanged(Joint sender, float movement)
        {
            UpdateConstruct();
        }

        /// <summary>
        /// With force false, the cache is rebuilt only while a length is still zero; both callers
        /// pass true.
        /// </summary>
        private void CalcParams(bool force)
        {
            if (!force && _effectorLength != 0 && _linkLength != 0) { return; }
            // The effector length is measured between the end joints, and the link length only on
            // the left side, so both sides are treated as equal-length links.
            _effectorLength = (EffectorL.BasePoint - EffectorR.BasePoint).Length();
            _effectorCenter = (EffectorL.BasePoint + EffectorR.BasePoint) * 0.5F;
            _linkLength = (PassiveL.BasePoint - EffectorL.BasePoint).Length();
        }

        /// <summary>
        /// Solves the closed loop in base-local XY. It moves each passive origin by its driven
        /// joint, shifts the left point by +half the effector length and the right by −half, and
        /// then finds where circles of radius _linkLength around the two shifted points meet. That
        /// meeting point is the effector centre. Returns false and zeros when no intersection
        /// exists.
        /// </summary>
        private bool CalcSlaveAxisAngles(out Vector3 angles, out Vector3 effectorCenter)
        {
            // Points are taken into driven-joint motion first and then into the base frame, so the
            // solution is independent of where the base sits in the world.
            var matWL = Base.MatWorldToLocal;
            ActiveL.GetTransformation(out var matActiveL);
            ActiveR.GetTransformation(out var matActiveR);
            var pActiveL = PassiveL.BasePoint;
            Vector3.TransformCoordinate(ref pActiveL, ref matActiveL, out pActiveL);
            Vector3.TransformCoordinate(ref pActiveL, ref matWL, out pActiveL);
            var pActiveR = PassiveR.BasePoint;
            Vector3.TransformCoordinate(ref pActiveR, ref matActiveR, out pActiveR);
            Vector3.TransformCoordinate(ref pActiveR, ref matWL, out pActiveR);
            // Shifting by half the effector length turns the two-link-plus-bar problem into two
            // links meeting at one point, the bar centre.
            pActiveL.X += _effectorLength * 0.5F;
            pActiveR.X -= _effectorLength * 0.5F;
            double lX = pActiveL.X, rX = pActiveR.X;
            var dX = lX - rX;
            var dX2 = dX * dX;
            var sX = lX + rX;
            double lY = pActiveL.Y, rY = pActiveR.Y;
            var dY = lY - rY;
            var dY2 = dY * dY;
            var sY = lY + rY;
            var l2Sum = dX2 + dY2;
            var l2Dif = 4d * _linkLength * _linkLength;
            // The solve fails when the shifted points coincide (distance² below 1e-8) or lie
            // farther apart than 2 × link length, the two cases in which the circles do not meet.
            if ((l2Sum < 0.00000001) || (l2Dif < l2Sum))
            {
                angles = effectorCenter = Vector3.Zero;
                return false;
            }
            // The code takes the midpoint and adds the perpendicular (−dY, dX) scaled by u/2,
            // where u = √(4L²/d² − 1). Example: left (−1,0), right (1,0) and L = √2 give d² = 4, u
            // = 1 and E = (0,−1); the other intersection, (0,1), is never chosen.
            var u = Math.Sqrt((l2Dif / l2Sum) - 1d);
            var eX = (sX - (dY * u)) * 0.5d;
            var eY = (sY + (dX * u)) * 0.5d;
            // Calculate arm angles
            var angleL = MathUtil.RadiansToDegrees((float)Math.Atan2(eY - lY, eX - lX));
            var angleR = MathUtil.RadiansToDegrees((float)Math.Atan2(eY - rY, eX - rX));
            angles = new Vector3(angleL, angleR, 0);
            effectorCenter = new Vector3((float)eX, (float)eY, 0);
            return true;
        }

        /// <summary>
        /// Moves each attached CardanShaft by the displacement of the solved effector centre from
        /// its calibrated world position, keeping each one's Hinge4 X axis as the target direction.
        /// </summary>
        private void UpdateCentralAxes(ref Vector3 effectorCenter)
        {
            if (_centralAxes.Count <= 0) { return; }
            // The solved centre is base-local, so it is taken to world space before being compared
            // with the world-space _effectorCenter.
            effectorCenter = Vector3.TransformCoordinate(effectorCenter, Base.MatLocalToWorld);
            var dirT = effectorCenter - _effectorCenter;
            foreach (var cardan in _centralAxes)
            {
                var pos = cardan.Hinge4.BasePoint;
                var dir = cardan.Hinge4.AxisX;
                pos += dirT;
                // Position and direction are assigned together inside one
                // LockPassiveJointUpdateHelper scope per shaft.
                using (new LockPassiveJointUpdateHelper(cardan))
                {
                    cardan.TargetPos = pos;
                    cardan.TargetDir = dir;
                }
            }
        }

        /// <summary>
        /// 移除所有中央軸座
        /// </summary>
        public void ClearCentralAxes()
        {
            if (_centralAxes.Count <= 0) { return; }
            // References are detached before the list is emptied, so removed shafts no longer
            // point at this base.
            foreach (var cardan in _centralAxes) { cardan.Reference = null; }
            _centralAxes.Clear();
        }

        /// <summary>
        /// 增加中央軸座
        /// </summary>
        /// <param name="kgCardan">Cardan運動學群組物件</param>
        public void AddCentralAxis(CardanShaft kgCardan)
        {
            // Adding a shaft twice is ignored, and every added shaft takes this robot's base as
            // its reference.
            if (_centralAxes.Contains(kgCardan)) { return; }
            _centralAxes.Add(kgCardan);
            kgCardan.Reference = Base;
        }

        /// <summary>
        /// Each auxiliary axis is moved to the sum of Scale × Movement + Offset over its
        /// references. For example, refs (0.5, 10, 1) and (2, 3, 0) give 5 + 1 + 6 = 12.
        /// </summary>
        private void UpdateAuxAxes()
        {
            if (_auxAxes.Count <= 0) { return; }
            foreach (var aux in _auxAxes)
            {
                var r = 0F;
                foreach (var refData in aux.Refs)
                {
                    // Offsets add up per reference, so two references each with offset 1
                    // contribute 2 in total.
                    r += (refData.Scale * refData.Axis.Movement) + refData.Offset;
                }
                // An axis with an empty reference array is moved to 0.
                aux.Axis.MoveTo(r);
            }
        }

        /// <summary>
        /// 清空外部軸座
        /// </summary>
        public void ClearAuxAxes()
        {
            // Only the list is emptied; the joints keep the setup that AddAuxAxis gave them
            // through InitJoint.
            _auxAxes.Clear();
        }

        /// <summary>
        /// 增加外部軸座
        /// </summary>
        /// <param name="joint">軸座</param>
        /// <param name="refs">參考軸座資訊</param>
        public void AddAuxAxis(Joint joint, RefAxisInfo[] refs)
        {
            // The joint is initialised against its current parent; if that parent is not a Joint,
            // null is passed. The same joint can be added more than once.
            InitJoint(joint, joint.Parent as Joint, true);
            _auxAxes.Add(new AuxAxisInfo() { Axis = joint, Refs = refs });
        }

        /// <summary>
        /// 外部軸座資訊類別
        /// </summary>
        public struct AuxAxisInfo
        {
            /// <summary>
            /// 軸座物件
            /// </summary>
            public Joint Axis;
            /// <summary>
            /// 軸座參考資訊
            /// </summary>
            public RefAxisInfo[] Refs;
        }

        /// <summary>
        /// 軸座參考資訊類別
        /// </summary>
        public struct RefAxisInfo
        {
            /// <summary>
            /// 參考軸座
            /// </summary>
            public Joint Axis;
            /// <summary>
            /// 偏移量
            /// </summary>
            public float Offset;
            /// <summary>
            /// 放大比率
            /// </summary>
            public float Scale;
        }
    }
}
