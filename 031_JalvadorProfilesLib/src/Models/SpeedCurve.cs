/*
 * Time-locked interval curve built from speed points, output as points, with Position and Speed as
 * its components. A new curve has a first point with Delta 0 and speed 0, and a second with Delta
 * 1 and speed 100. It is continuous but not smooth, since acceleration jumps between segments. The
 * start value is either the fixed start or the last speed of the chained previous profile.
 */
using System.Windows;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Properties;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    public class SpeedCurve : TimeLockedIntervalPiecewiseCurve
    {
        #region Ctor
        public SpeedCurve(ICurveContainer container)
            : base(container)
        {
            using (this.SuppressEvents())
            {
                // Output is fixed to points before the default points are added, with events
                // suppressed.
                this.OutputType = OutputType.Points;
                _controlPoints.Add(new SpeedControlPoint(this, 0.0, 0.0));
                _controlPoints.Add(new SpeedControlPoint(this, 1.0, 100.0));
            }
        }
        #endregion

        #region Overriden Properties

        public override T ApplyOperator<T>(ICurveOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass
        {
            get { return CurveType.SpeedCurve; }
        }

        #endregion

        #region IProfile Members

        public override bool IsContinuous
        {
            get { return true; }
        }

        public override bool IsSmooth
        {
            get { return false; }
        }

        #endregion

        #region IProfileModelRequest<PointViewModel> Members
        /// <summary>
        /// SpeedCurves have (Position, Speed)
        /// </summary>
        public override CurveComponent CurveComponents
        {
            get { return CurveComponent.Position | CurveComponent.Speed; }
        }

        #endregion

        #region IPointModelRequest<PointViewModel> Members

        public override PointViewModel Request(IPointModel<PointViewModel> model)
        {
            // Speed curves answer requests with the model's speed view.
            return model.ReturnSpeed(this);
        }

        public override double GetStartValue()
        {
            if (StartAt == StartInfo.Fixed)
            {
                return FixedStart;
            }
            else
            {
                var previous = PreviousProfile;
                // With no previous profile resolved, the curve starts from 0.
                return (previous != null) ? previous.Interpolator.ControlPoints.Last().Speed : 0.0;
            }
        }

        #endregion
    }
}
