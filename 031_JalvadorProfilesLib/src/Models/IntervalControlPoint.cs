/*
 * Control point placed by its distance (Delta) from the preceding point rather than by an absolute
 * X. X is the running sum of Deltas over the owner's list up to and including this point, and T is
 * that sum divided by the owner's MaxLogicalX. Writing X is turned into a change of Delta. A Delta
 * change records an undo action, stores the value, and then re-raises T and X on every point and
 * MaxLogicalX on the owner, because moving one interval shifts every later point. The first
 * point's Delta and X cannot be changed.
 */
using System;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Properties;
using System.Windows;

namespace Jalvador.ProfilesLib.Models
{
    #region Class - IntervalControlPoint

    public abstract class IntervalControlPoint : BasePiecewiseProfileControlPoint
    {
        #region Constructor

        protected IntervalControlPoint(BasePiecewiseCurve owner, double delta, double position, double speed, double acceleration, ProfilePointType type, string displayName, bool showNameInGraph)
			: base(owner, 0.0, position, speed, acceleration, type, displayName, showNameInGraph)
        {
            _delta = delta;
        }

        #endregion

        #region Member Variables

        private double _delta;

        #endregion

        #region Overriden Properties

        public double Delta
        {
            get { return _delta; }
            set
            {
                // Writes to the first point are silently dropped, so its Delta stays at the value
                // given to the constructor.
                if (!IsFirst)
                {
                    if (value != _delta)
                    {
                        // The undo entry stores the list index, the property, the new value and
                        // the old value, and it is recorded before the field changes.
                        Owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(
                          Owner.ControlPoints.IndexOf(this),
                          this.GetType().GetProperty("Delta"),
                          value,
                          this.Delta));

                        _delta = value;
                        NotifyPropertyChanged("Delta");
						NotifyPropertyChanged("T");
						NotifyPropertyChanged("X");

                        // Every later point's X and T depend on this Delta, so all points are
                        // refreshed, not only this one.
                        UpdateCurve();
                    }
                }
            }
        }
		
        public override double T
        {
            get 
            {
                // Transforms x = (sum of 0..x Delta) / (Total Delta over all control points)
                double sum = 0.0;
                foreach (var cp in Owner.ControlPoints)
                {
                    // Every control point of the owner must be an IntervalControlPoint for this
                    // cast to yield a Delta.
                    sum += (cp as IntervalControlPoint).Delta;
                    if (cp == this) break;
                }

                // Example: Deltas 0, 2 and 3 put the third point at a sum of 5; with MaxLogicalX
                // 10, T is 0.5. A MaxLogicalX of 0 yields infinity, or NaN when the sum is also 0.
                return sum / Owner.MaxLogicalX;
            }
        }

        public override double X
        {
            get 
            {
                // X = sum of 0..x Delta
                double sum = 0.0;
                foreach (var cp in Owner.ControlPoints)
                {
                    sum += (cp as IntervalControlPoint).Delta;
                    if (cp == this) break;
                }

                return sum;
            }
            set 
            {
                if (!this.IsFirst)
                {
                    var currX = this.X;
                    if (value != currX)
                    {
                        // Example: moving X from 5 to 7 gives dx 2, so Delta grows by 2 and every
                        // following point also moves right by 2.
                        var dx = value - currX;

                        Delta += dx; // Calls the Update event
                    }
                }
            }
        }

        /// <summary>
        /// The first point always reports itself locked and ignores attempts to unlock it.
        /// </summary>
        public override bool IsXLocked
        {
            get { return IsFirst; }
            set { if (!IsFirst) base.IsXLocked = value; }
        }

        #endregion

        #region Private Helpers

        private void UpdateCurve()
        {
            // Update NotifyChanged of other computed properties
            foreach (var cp in Owner.ControlPoints)
            {
                cp.RaiseChangedEvent("T");
                cp.RaiseChangedEvent("X");
            }
            // Re-calculate the maximum logical X when deltas change
            Owner.RaiseChangedEvent("MaxLogicalX");
        }

        #endregion
    }

    #endregion
}
