/*
 * Acceleration control points for an acceleration curve, plus an abstract adapter for reading and
 * writing one value on a point. Each point stores only an interval length and an acceleration.
 * Speed and position are integrated from the preceding point, so each read walks back through
 * Previous to the first point, which reports zero for both. The first point's acceleration is
 * taken from its owning curve's start value, and assignments to it are dropped.
 */
using System;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    class AccelerationControlPoint : IntervalControlPoint
    {
        public AccelerationControlPoint(AccelerationCurve owner, double delta, double acceleration)
            : base(owner, delta, 0.0, 0.0, acceleration, ProfilePointType.Point, string.Empty, false)
        {
        }

        /// <summary>
        /// Throws NotSupportedException unless the target owner is an AccelerationCurve. Copies the
        /// interval, acceleration, display name and graph-name flag; for a first point the copied
        /// acceleration is the owner's start value.
        /// </summary>
        public override ProfilePoint Copy(Curve owner)
        {
            var profile = owner as AccelerationCurve;
            if (owner is AccelerationCurve == false)
                throw new NotSupportedException();

            return new AccelerationControlPoint(profile, Delta, Acceleration)
            {
                DisplayName = this.DisplayName,
                ShowNameInGraph = this.ShowNameInGraph
            };
        }

        public override string ToString(string delimiter)
        {
            // Each value is followed by the delimiter, including a trailing one after the
            // acceleration.
            return string.Format("{0}{2}{1}{2}",
                SectorWriter.DoubleToString(Delta, "F4"),
                SectorWriter.DoubleToString(Acceleration, "F4"),
                 delimiter);
        }

        public override string ToString(uint id)
        {
            // The id comes first, with semicolons between fields and no trailing separator.
            return string.Format("{0};{1};{2}", id, SectorWriter.DoubleToString(Delta, "F4"),
                SectorWriter.DoubleToString(Acceleration, "F4"));
        }

        public override double Acceleration
        {
            get
            {
                if (!this.IsFirst)
                    return base.Acceleration;
                else
                    return (_owner as AccelerationCurve).GetStartValue();

            }
            set { if(!this.IsFirst)base.Acceleration = value; }
        }

        public override double Speed { 
            get 
            {
                // Constant acceleration over the interval, e.g. previous speed 10, acceleration 2,
                // delta 0.5 gives 10 + 1 = 11.
                if (!this.IsFirst)
                    return this.Previous.Speed + this.Acceleration * this.Delta; 
                else
                    return 0.0;
            }
            // Speed is always derived, so assigned values are discarded.
            set 
            {
            }
        }

        public override double Position {
            get 
            {
                // Constant-acceleration displacement, e.g. previous position 5, previous speed 10,
                // acceleration 2, delta 0.5 gives 5 + 5 + 0.25 = 10.25.
                if (!this.IsFirst)
                    return this.Previous.Position + this.Previous.Speed * this.Delta + 0.5 * this.Acceleration * this.Delta * this.Delta;
                else
                    return 0.0;

            }
            set 
            {
            
            }
        }

    }

    /// <summary>
    /// Abstract accessor for one scalar property on profile or import points, with the property's
    /// name, display name and the curve components it controls.
    /// </summary>
    public abstract class PointViewModel
    {
        public abstract double GetValue(ProfilePoint point);
        public abstract double GetValue(ImportPoint point);
        public abstract void SetValue(ProfilePoint point, double value);
        public abstract void SetValue(ImportPoint point, double value);
        public abstract string PropertyName { get; }
        public abstract string PropertyDisplayName { get; }
        public abstract CurveComponent ControlMask { get; }
    }
}
