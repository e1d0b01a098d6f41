/*
 * Position control points for a position curve, storing an interval length and a position with
 * speed and acceleration fixed at zero. The first point's position is not its own. It reads the
 * owning curve's start value, so the profile continues from whatever start rule the curve applies.
 * Text output writes the interval and position in the same layouts as the acceleration points.
 */
using System;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    class PositionControlPoint : IntervalControlPoint
    {
        public PositionControlPoint(PositionCurve owner, double delta, double position)
            : base(owner, delta, position, 0.0, 0.0, ProfilePointType.Point, string.Empty, false)
        {
        }

        /// <summary>
        /// Throws NotSupportedException unless the target owner is a PositionCurve. A copied first
        /// point carries the owner's start value as its position.
        /// </summary>
        public override ProfilePoint Copy(Curve owner)
        {
            var profile = owner as PositionCurve;
            if (owner is PositionCurve == false)
                throw new NotSupportedException();

            return new PositionControlPoint(profile, Delta, Position)
            {
                DisplayName = this.DisplayName,
                ShowNameInGraph = this.ShowNameInGraph
            };
        }

        public override string ToString(string delimiter)
        {
                return string.Format("{0}{2}{1}{2}",
                SectorWriter.DoubleToString(this.Delta, "F4"),
                SectorWriter.DoubleToString(this.Position, "F4"),
                 delimiter);
                
        }

        public override string ToString(uint id)
        {
            return string.Format("{0};{1};{2}", id, SectorWriter.DoubleToString(Delta, "F4"),
                SectorWriter.DoubleToString(Position, "F4"));
        }
        /// <summary>
        /// Non-first points use the stored position.
        /// </summary>
        public override double Position
        {
            get 
            {
                if (!this.IsFirst)
                    return base.Position;
                else 
                    return (_owner as PositionCurve).GetStartValue();
            }
            // Writes to the first point are not stored. A change notification is still raised so
            // that anything bound to the value re-reads the start value.
            set
            {
                if (!this.IsFirst)
                    base.Position = value;
                else
                    NotifyPropertyChanged("Position");
            }
        }
    }

}
