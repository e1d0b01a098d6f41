/*
 * Base for curves whose points are IntervalControlPoints. Its X axis always starts at 0 and ends
 * at the sum of all Deltas, and both setters ignore writes. A curve can start from a fixed value
 * or chain to a previous profile in the same container, stored as an ID and resolved on each read.
 * CopyTo copies settings, then clones the points and records one undo entry for the replaced list.
 * Subclasses supply GetStartValue and the point-model request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Models
{
    public abstract class TimeLockedIntervalPiecewiseCurve : BasePiecewiseCurve, IPointModelRequest<PointViewModel>
    {
        #region Abstract Methods

        public abstract double GetStartValue();

        public abstract PointViewModel Request(IPointModel<PointViewModel> model);

        #endregion

        #region Ctor

        public TimeLockedIntervalPiecewiseCurve(ICurveContainer container)
            : base(container)
        { }

        #endregion

        #region Specialized Public Properties / Methods

        public override void CopyTo(Curve other)
        {
            using (other.SuppressEvents(true))
            {
                if (!(other is TimeLockedIntervalPiecewiseCurve))
                {
                    // Any other curve type is rejected with ArgumentException.
                    throw new ArgumentException("other");
                }

                TimeLockedIntervalPiecewiseCurve otherCurve = other as TimeLockedIntervalPiecewiseCurve;

                otherCurve.OutputType = this.OutputType;
                otherCurve.MoveType = this.MoveType;
                otherCurve.Offset = this.Offset;
                otherCurve.TableStart = this.TableStart;
                otherCurve.TableLength = this.TableLength;

                // The start settings go through plain setters, so no undo entries are recorded for
                // them.
                otherCurve.StartAt = this.StartAt;
                otherCurve.FixedStart = this.FixedStart;
                otherCurve.PreviousProfileID = this.PreviousProfileID;

                // Needs to be before the control points copy is made
                this.Move.CopyTo(otherCurve.Move);

                // Clone each of the control points
                var previous = otherCurve.ControlPoints.ToList();
                otherCurve.ControlPoints.Clear();
                foreach (IntervalControlPoint cpA in _controlPoints)
                {
                    var cpB = cpA.Copy(otherCurve) as IntervalControlPoint;
                    otherCurve.ControlPoints.Add(cpB);
                }

                otherCurve.UndoManager.OnActionExecuted(new ProfileEditAction_CopyControlPoints(previous));
            }
        }

        public override double MinLogicalX
        {
            // Always return 0.0 for SpeedCurves, which means that the f(x) is always scaled from 0...1,
            // and that the T-values will always be equal to X-values
            get { return 0.0; }
            // Writes are ignored because the range is always derived.
            internal set { }
        }

        public override double MaxLogicalX
        {
            // Total "distance" along X - will also define the widt of the visible viewer area, f(x) : 0..MaxLogicalX
            get {
                    // Example: Deltas 0, 1 and 2 give 3. Interval points divide their running sum
                    // by this value to get T.
                    var sum = 0.0;
                    foreach (var cp in ControlPoints)
                    {
                        sum += (cp as IntervalControlPoint).Delta;
                    }
                    return sum;
            }
            internal set { }
        }

        #region StartInfo Enum
        /// <summary>
        /// Fixed is the first member, so a new curve's _startAt defaults to Fixed.
        /// </summary>
        public enum StartInfo
        {
            Fixed,
            Previous
        };
        #endregion

        // Previous StartInfo selector values
        private StartInfo _startAt;
        public StartInfo StartAt
        {
            get { return _startAt; }
            set
            {
                if (_startAt != value)
                {
                    _startAt = value;
                    NotifyPropertyChanged("StartAt");
                }
            }
        }

        private double _fixedStart;
        public double FixedStart
        {
            get { return _fixedStart; }
            set
            {
                if (_fixedStart != value)
                {
                    _fixedStart = value;
                    NotifyPropertyChanged("FixedStart");
                }
            }
        }

        private string _previousProfileID;
        public string PreviousProfileID
        {
            get { return _previousProfileID; }
            set
            {
                if (_previousProfileID != value)
                {
                    _previousProfileID = value;
                    NotifyPropertyChanged("PreviousProfileID");
                    // PreviousProfile is derived from the ID, so it is raised as well.
                    NotifyPropertyChanged("PreviousProfile");
                }
            }
        }

        public Curve PreviousProfile
        {
            get
            {
                // A missing container, an empty ID or an ID not found in the container all yield
                // null.
                if (Container == null || String.IsNullOrEmpty(PreviousProfileID)) return null;
                
                return Container.Curves.FirstOrDefault(c => c.ID == PreviousProfileID);
            }
            set
            {
                // Clearing stores an empty string rather than null.
                if (value == null || String.IsNullOrEmpty(value.ID))
                {
                    PreviousProfileID = string.Empty;
                }
                else
                {
                    if (PreviousProfileID != value.ID)
                    {
                        PreviousProfileID = value.ID;
                    }
                }
            }
        }

        public IEnumerable<Curve> PreviousProfiles
        {
            get
            {
                if (Container == null) return Enumerable.Empty<Curve>();

                // Lists every other time-locked curve in the same container, evaluated lazily each
                // time it is enumerated.
                return Container.Curves.Where(c => c != this && c is TimeLockedIntervalPiecewiseCurve);
            }
        }

        #endregion
    }
}
