/*
 * A discontinuous, non-smooth acceleration curve built from AccelerationControlPoints. It reports
 * its curve type, components and operator dispatch, and supplies the start value that its first
 * point reads as its acceleration.
 */
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Models
{
    public class AccelerationCurve : TimeLockedIntervalPiecewiseCurve
    {
        public AccelerationCurve(ICurveContainer container)
            : base(container)
        {
            // The two default points are added while events are suppressed.
            using (SuppressEvents(false))
            {
                OutputType = Models.OutputType.Points;

                // Both default points store acceleration 100, but the first one reads the start
                // value instead.
                ControlPoints.Add(new AccelerationControlPoint(this, 0.0, 100.0));
                ControlPoints.Add(new AccelerationControlPoint(this, 1.0, 100.0));
            }
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass
        {
            get
            {
                return CurveType.AccelerationCurve;
            }
        }

        /// <summary>
        /// Acceleration may jump between points, so the curve reports itself as neither continuous
        /// nor smooth.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return false;
            }
        }

        public override bool IsSmooth
        {
            get
            {
                return false;
            }
        }

        public override CurveComponent CurveComponents
        {
            get
            {
                return CurveComponent.SampledOutput | CurveComponent.Spikes | CurveComponent.Interval | CurveComponent.Acceleration;
            }
        }

        public override PointViewModel Request(IPointModel<PointViewModel> model)
        {
            return model.ReturnAcceleration(this);
        }
        #region Overrides to start value

        /// <summary>
        /// Returns FixedStart when the start is fixed. Otherwise it continues from the previous
        /// profile's last acceleration, or 0 when there is no previous profile.
        /// </summary>
        public override double GetStartValue()
        {
            if (StartAt == StartInfo.Fixed)
                return FixedStart;
            else
            {
                var previousProfile = PreviousProfile;
                if (previousProfile != null)
                    return previousProfile.Interpolator.ControlPoints.Last().Acceleration;
                else
                    return 0.0;
            }
        }

        #endregion
    }
}
