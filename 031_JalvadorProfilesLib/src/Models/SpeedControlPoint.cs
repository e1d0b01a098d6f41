/*
 * Interval point of a SpeedCurve that stores only a Delta and a speed; position and acceleration
 * are derived from the neighbouring points. The first point is pinned to speed 0 and position 0.
 * Each later position adds the trapezoid area under the speed line over its Delta, and
 * acceleration is the change in speed divided by Delta. Assignments to Position and Acceleration
 * are discarded.
 */
using System;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Models
{
    internal class SpeedControlPoint : IntervalControlPoint
    {
        #region Ctor
        public SpeedControlPoint(SpeedCurve owner, double delta, double speed)
            : base(owner, delta, 0.0, speed, 0.0, ProfilePointType.Point, string.Empty, false)
        {
        }
        #endregion

        #region IProfileControlPoint Members

        public override ProfilePoint Copy(Curve owner)
        {
            SpeedCurve curve = owner as SpeedCurve;
            if (curve == null)
            {
                // A copy can only belong to a SpeedCurve; any other owner throws
                // NotSupportedException.
                throw new NotSupportedException();
            }
            return new SpeedControlPoint(curve, Delta, Speed)
            {
                DisplayName = DisplayName,
                ShowNameInGraph = ShowNameInGraph
            };
        }

        public override string ToString(string delimiter)
        {
            // Writes Delta and then speed with four decimals, and each is followed by the
            // delimiter, including the last.
            return string.Format("{0}{2}{1}{2}", SectorWriter.DoubleToString(Delta, "F4"), SectorWriter.DoubleToString(Speed, "F4"), delimiter);
        }
        
        public override string ToString(uint id)
        {
            return string.Format("{0};{1};{2}", id, SectorWriter.DoubleToString(Delta, "F4"), SectorWriter.DoubleToString(Speed, "F4"));
        }

        #endregion

        #region Overriden Properties

        public override double Acceleration
        {
            // Rate of change of speed over time
            get
            {
                if (IsFirst)
                {
                    // The first point takes its acceleration from the segment after it. With no
                    // next point it falls back to the curve's start value.
                    if (Next != null)
                    {
                        return Next.Acceleration;
                    }
                    return (Owner as SpeedCurve).GetStartValue();
                }
                else
                {
                    // Example: a previous speed of 0, a speed of 100 and a Delta of 1 give 100. A
                    // Delta of 0 or less yields 0 instead of dividing.
                    return ((Delta > 0.0)
                            ? (Speed - Previous.Speed) / Delta
                            : 0.0);
                }

            }
            set { }
        }

        public override double Speed
        {
            get { return IsFirst ? 0.0 : base.Speed; }
            set
            {
                if (IsFirst)
                {
                    // A write to the first point is dropped, but Speed is re-raised so that
                    // bindings reset to 0.
                    NotifyPropertyChanged("Speed");
                }
                else
                {
                    base.Speed = value;
                }
            }
        }


        public override double Position
        {
            // Example: a previous position of 0, speeds of 0 and 100, and a Delta of 1 give 0 +
            // 0.5 × 100 × 1 = 50. Each point recurses through the Previous chain back to the first
            // point.
            get { return IsFirst ? 0.0 : Previous.Position + 0.5 * (Speed + Previous.Speed) * Delta; }
            set { }
        }

        #endregion
    }
}
