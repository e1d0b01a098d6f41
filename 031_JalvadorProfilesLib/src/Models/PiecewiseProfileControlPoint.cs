/*
 * Control point of a PiecewiseCurve, with its position stored as T in the base point. Writing X
 * checks the value against the neighbours. The point must stay strictly between them, except that
 * a LineEnd may pass its previous point and a LineStart its next point, as long as it does not
 * pass the point after that. In that case the two points swap places in the list and swap line
 * types. Accepted values are recorded for undo, and for setup moves dragging the first or last
 * point moves the curve's MinLogicalX or MaxLogicalX instead. Rejected values are logged.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Models
{
    public class PiecewiseProfileControlPoint : BasePiecewiseProfileControlPoint
    {

        #region Constructor

        public PiecewiseProfileControlPoint(PiecewiseCurve owner, double rawX, double position, double speed, double acceleration, ProfilePointType type)
            : base(owner, rawX, position, speed, acceleration, type, string.Empty, false)
        { }

        #endregion

        #region Overriden Properties

        public override double X
        {
            get
            {
                return base.X;
            }
            set
            {
                PiecewiseProfileControlPoint swapWith = null;
                // The old X is captured before any reordering so that the undo entry holds the
                // value from before the change.
                double oldValue = base.X;
                if (ValidateNewX(value, out swapWith))
                {
                    using (Owner.SuppressEvents(true))
                    {
                        if (swapWith != null)
                        {
                            int source = Owner.ControlPoints.IndexOf(this);
                            int destination = Owner.ControlPoints.IndexOf(swapWith);
                            // If either point is not found in the list, the reordering is skipped,
                            // but the X change still goes ahead.
                            if (source != -1 && destination != -1)
                            {
                                // The two points are adjacent, so this makes them trade places in
                                // the list.
                                Owner.ControlPoints.Move(destination, source);
                                // Whichever point ends up with the lower X becomes LineStart.
                                // Example: a LineStart at X 10 with a LineEnd next at X 20, moved
                                // to 25, leaves the neighbour as LineStart and this point as
                                // LineEnd.
                                if (value < swapWith.X)
                                {
                                    _pointType = ProfilePointType.LineStart;
                                    this.NotifyPropertyChanged("Type");
                                    swapWith._pointType = ProfilePointType.LineEnd;
                                    swapWith.NotifyPropertyChanged("Type");
                                }
                                else
                                {
                                    swapWith._pointType = ProfilePointType.LineStart;
                                    swapWith.NotifyPropertyChanged("Type");
                                    _pointType = ProfilePointType.LineEnd;
                                    this.NotifyPropertyChanged("Type");
                                }
                            }
                        }

                        // The index is read after any swap, so it is this point's new position in
                        // the list.
                        Owner.UndoManager.OnActionExecuted(new ProfileEditAction_SetControlPointProperty<double>(
                            Owner.ControlPoints.IndexOf(this),
                            this.GetType().GetProperty("X"),
                            value,
                            oldValue));

                        if (Owner.MoveType != MovementType.SetupMove)
                        {
                            base.X = value;
                        }
                        else
                        {
                            // Adjust the Profile min/max X when the start/end control points are manually adjusted
                            if (this == Owner.ControlPoints.First())
                            {
                                // The first point's own T is not written here; the MinLogicalX
                                // setter recalculates the points instead.
                                Owner.MinLogicalX = value;
                            }
                            else if (this == Owner.ControlPoints.Last())
                            {
                                Owner.MaxLogicalX = value;
                            }
                            else
                            {
                                base.X = value;
                            }
                        }
                    }
                }
                else
                {
                    // The value is logged as invalid, and X is re-raised so that bound views show
                    // the unchanged value again.
                    Logger.LogMessage(LogMessageType.Error, String.Format(Localizable.StrInvalidXValueForControlPoint_0_, value), LogMessageSystemInfo.BusinessLogic);
                    NotifyPropertyChanged("X");
                }
            }
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Returns false for a locked point or an X outside the allowed gap. It returns true with
        /// swapWith set when a line end may hop over its neighbour.
        /// </summary>
        private bool ValidateNewX(double x, out PiecewiseProfileControlPoint swapWith)
        {
            swapWith = null;

            if (IsXLocked) return false;

            if (Owner != null)
            {
                PiecewiseProfileControlPoint previous = null;
                PiecewiseProfileControlPoint next = null;
                int count = Owner.ControlPoints.IndexOf(this);
                if(count<0)
                {
                    // No further validation will be done since this particular object is in the process of being added to the
                    // piecewise profiles list of control points...
                    return true;
                }

                if (this != Owner.ControlPoints.First())
                {
                    previous = Owner.ControlPoints[count - 1] as PiecewiseProfileControlPoint;
                    // Example: points at X 0, 10 and 20, with this LineEnd third. Setting 5 hops
                    // over 10, because 5 lies above 0, and so it swaps. Setting 0 is rejected
                    // because it reaches the point two back, and setting exactly 10 is rejected by
                    // the equality test.
                    if (x <= previous.X)
                    {
                        if (Type == ProfilePointType.LineEnd && x != previous.X)
                        {
                            // The count check keeps the lookup two positions back inside the list.
                            if (count >= 2 && x <= (Owner.ControlPoints[count - 2] as PiecewiseProfileControlPoint).X)
                            {
                                return false;
                            }
                            swapWith = previous;    // This will trigger a reordering of the points
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                if (this != Owner.ControlPoints.Last())
                {
                    next = Owner.ControlPoints[count + 1] as PiecewiseProfileControlPoint;
                    if (x >= next.X)
                    {
                        if (Type == ProfilePointType.LineStart && x != next.X)
                        {
                            // Mirrors the previous-side rule: a LineStart may hop over its next
                            // point only if it stays below the point after that.
                            if (count + 2 < Owner.ControlPoints.Count && x >= (Owner.ControlPoints[count + 2] as PiecewiseProfileControlPoint).X)
                            {
                                return false;
                            }
                            swapWith = next;    // This will trigger a reordering of the points
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true; // Default if all tests pass
            }
            // A point with no owner accepts any X that passes the lock check.
            return true;
        }

        /// <summary>
        /// Writes T directly and raises T and X, bypassing validation and undo.
        /// PiecewiseCurve.RecalcControlPointX uses it.
        /// </summary>
        public void SetT(double t)
        {
            if (_t != t)
            {
                _t = t;
                NotifyPropertyChanged("T");
                NotifyPropertyChanged("X");
            }
        }

        #endregion

        #region Overriden Methods

        public override ProfilePoint Copy(Curve owner)
        {
            // The stored T is passed as the raw X of the copy. The owner is cast to
            // PiecewiseCurve, so a curve of another kind becomes a null owner.
            return new PiecewiseProfileControlPoint(owner as PiecewiseCurve, this._t, _position, _speed, _acceleration, this.Type)
            {
                DisplayName = DisplayName,
                ShowNameInGraph = ShowNameInGraph,
                CustomSegmentType = CustomSegmentType
            };
        }

        public override string ToString(string delimiter)
        {
            // The fields are X, position, speed, acceleration, point type and segment type, in
            // that order, with the delimiter only between them. The motion values are written with
            // four decimals.
            return String.Format("{0}{6}{1}{6}{2}{6}{3}{6}{4}{6}{5}",
                SectorWriter.DoubleToString(X, "F4"),
                SectorWriter.DoubleToString(Position, "F4"),
                SectorWriter.DoubleToString(Speed, "F4"),
                SectorWriter.DoubleToString(Acceleration, "F4"),
                ConvertPoint(this, this.Owner),
                ConvertCustomSegmentType(this, this.Owner),
                delimiter);
        }

        /// <summary>
        /// The fields are separated by a fixed semicolon and start with the id. Unlike the
        /// delimiter form, this form writes T instead of X.
        /// </summary>
        public override string ToString(uint id)
        {
            // T is written in full precision while the motion values use four decimals.
            return string.Format("{0};{1};{2};{3};{4};{5};{6}",
                id,
                SectorWriter.DoubleToString(T),
                SectorWriter.DoubleToString(Position, "F4"),
                SectorWriter.DoubleToString(Speed, "F4"),
                SectorWriter.DoubleToString(Acceleration, "F4"),
                ConvertPoint(this, this.Owner),
                ConvertCustomSegmentType(this, this.Owner));
        }

        #endregion
    }
}
