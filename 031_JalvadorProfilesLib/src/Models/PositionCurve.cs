/*
 * A continuous, smooth position curve built from PositionControlPoints. It reports its curve type,
 * components and operator dispatch, and supplies the start value that its first point reads as its
 * position.
 */
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Models
{
    public class PositionCurve : TimeLockedIntervalPiecewiseCurve
    {
        public PositionCurve(ICurveContainer container)
            : base(container)
        {
            using (SuppressEvents(false))
            {
                OutputType = Models.OutputType.Points;

                // The defaults are position 0 at delta 0 and position 100 one interval later,
                // added while events are suppressed. The first point shows the start value, not 0.
                ControlPoints.Add(new PositionControlPoint(this, 0, 0));
                ControlPoints.Add(new PositionControlPoint(this, 1, 100));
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
                return CurveType.PositionCurve;
            }
        }

        /// <summary>
        /// Position is reported as continuous and smooth, unlike the acceleration curve.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return true;
            }
        }

        public override bool IsSmooth
        {
            get
            {
                return true;
            }
        }

        public override CurveComponent CurveComponents
        {
            get
            {
                return CurveComponent.SampledOutput | CurveComponent.Spikes | CurveComponent.Interval | CurveComponent.Position;
            }
        }
        public override PointViewModel Request(IPointModel<PointViewModel> model)
        {
            return model.ReturnPosition(this);
        }
        #region Overrides to start value

        /// <summary>
        /// Returns FixedStart when the start is fixed. Otherwise it continues from the previous
        /// profile's last position, or 0 when there is no previous profile.
        /// </summary>
        public override double GetStartValue()
        {
            if (StartAt == StartInfo.Fixed)
                return FixedStart;
            else
            {
                var previousProfile = PreviousProfile;
                if (previousProfile != null)
                    return previousProfile.Interpolator.ControlPoints.Last().Position;
                else 
                    return 0.0;
            }
        }

        #endregion

    }
 }
