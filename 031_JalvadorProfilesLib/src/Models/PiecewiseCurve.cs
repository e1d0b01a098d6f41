/*
 * Piecewise motion curve whose control points hold absolute positions within a logical X range, 0
 * to 100 by default. A new curve starts with two points, at t 0 and t 1, with positions 0 and 100.
 * Setting ProfileType records undo and, unless the type is Custom or Linear, pushes the segment
 * type down to every control point. Table start, table length and the cam-link input address are
 * checked together, and any overlap is reported through InputError. For setup moves, changing the
 * logical range recomputes the inner points' T values, and CopyTo clones settings and points into
 * another PiecewiseCurve while recording undo entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Models
{
    public class PiecewiseCurve : BasePiecewiseCurve
    {
        #region SegmentType Enum
        /// <summary>
        /// Custom sits at -1, outside the 0-based run. NotSet shares the value 0 with Deg5, so the
        /// two compare equal.
        /// </summary>
        public enum SegmentType
        {
            Custom = -1,
            Deg5 = 0,
            Deg7 = 1,
            Deg9 = 2,
            Sine = 3,
            ModifiedSine = 4,
            Linear = 5,
            /// <summary>
            /// A custom point without a type of its own; its segment is built as a degree-5
            /// polynomial.
            /// </summary>
            NotSet = Deg5,
            /// <summary>
            /// The segment kinds the cam generator's polynomial-degree converter names; this
            /// build's own values, which no interpolator branch handles yet.
            /// </summary>
            Bezier = 6,
            Cubic = 7,
            Piecewise = 8,
            Cosine = 9,
            PequinCubic = 10,
            QuinticSpline = 11,
            SepticSpline = 12
        };
        #endregion

        #region Ctor

        public PiecewiseCurve(ICurveContainer container)
            : base(container)
        {
            // Construction runs with events suppressed, so adding the default points raises no
            // notifications.
            using (this.SuppressEvents())
            {
                base.OutputType = this.OutputType;

                // The default end points are t 0 with position 0 and t 1 with position 100, both
                // with zero speed and acceleration.
                _controlPoints.Add(new PiecewiseProfileControlPoint(this, 0.0, 0.0, 0.0, 0.0, ProfilePointType.Point));
                _controlPoints.Add(new PiecewiseProfileControlPoint(this, 1.0, 100.0, 0.0, 0.0, ProfilePointType.Point));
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
            get { return CurveType.PiecewiseCurve; }
        }

        public override CurveComponent CurveComponents 
        {
            get 
            {
                // Once an override has been set it takes precedence over the base components. No
                // code shown clears it, and CopyTo carries it to the copy.
                return _componentsOverride.HasValue
                             ? _componentsOverride.Value
                             : base.CurveComponents;
            }
        }

        /// <summary>
        /// No undo entry is recorded for this change.
        /// </summary>
        public void OverrideCurveComponents(CurveComponent value)
        {
            _componentsOverride = value;
            this.NotifyPropertyChanged("CurveComponents");
        }

        #endregion

        #region Pesistent Properties

        public SegmentType ProfileType
        {
            get { return _profileType; }
            set
            {
                if (_profileType != value)
                {
                    // The undo action is recorded with the new and old values before the field
                    // changes.
                    _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<SegmentType>(
                        this.GetType().GetProperty("ProfileType"),
                        value,
                        _profileType));

                    _profileType = value;
                    NotifyPropertyChanged("ProfileType");

                    // Custom and Linear leave each point's own CustomSegmentType untouched, so
                    // points may keep mixed types.
                    if (value != PiecewiseCurve.SegmentType.Custom && value != PiecewiseCurve.SegmentType.Linear)
                    {
                        foreach (BasePiecewiseProfileControlPoint cp in ControlPoints)
                        {
                            cp.CustomSegmentType = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear and every type after it are not offered. A new array is built on each read.
        /// </summary>
        public IEnumerable<SegmentType> SupportedProfileTypes
        {
            get
            {
                return new[]
                    {
                        PiecewiseCurve.SegmentType.Deg5,
                        PiecewiseCurve.SegmentType.Deg7,
                        PiecewiseCurve.SegmentType.Deg9,
                        PiecewiseCurve.SegmentType.Sine,
                        PiecewiseCurve.SegmentType.ModifiedSine,
                        PiecewiseCurve.SegmentType.Custom
                     };
            }
        }

        private double _minLogicalX;
        private SegmentType _profileType = PiecewiseCurve.SegmentType.Deg5;
        private double _maxLogicalX = 100.0;

        public override uint TableLength
        {
            get
            {
                return base.TableLength;
            }
            set
            {
                // The check runs against the new length before it is stored. It only sets or
                // clears InputError and never rejects the value.
                ValidateTableRanges(CamLinkInput, _controlPoints.Count, TableStart, value);
                base.TableLength = value;

                using (SuppressEvents())
                {
                    // The table length will influence max Logical X
                    foreach (var cp in ControlPoints)
                    {
                        // Points re-raise X with the curve's events suppressed.
                        cp.RaiseChangedEvent("X");
                    }
                }
            }
        }

        public override void CopyTo(Curve other)
        {
            using (other.SuppressEvents(true))
            {
                // A curve of another class throws ArgumentException, after event suppression on
                // the target has already begun.
                if (!(other is PiecewiseCurve))
                {
                    throw new ArgumentException("other");
                }

                PiecewiseCurve otherCurve = other as PiecewiseCurve;

                otherCurve.OutputType = this.OutputType;
                otherCurve.MoveType = this.MoveType;
                otherCurve.Offset = this.Offset;
                otherCurve.TableStart = this.TableStart;
                otherCurve.TableLength = this.TableLength;

                // Each logical bound gets an undo entry before it is set. The setters also run
                // RecalcControlPointX on the target's old points, which are replaced a few steps
                // later.
                otherCurve._undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(
                    otherCurve.GetType().GetProperty("MinLogicalX"),
                    this.MinLogicalX,
                    otherCurve.MinLogicalX));
                otherCurve.MinLogicalX = MinLogicalX;

                otherCurve._undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(
                    otherCurve.GetType().GetProperty("MaxLogicalX"),
                    this.MaxLogicalX,
                    otherCurve.MaxLogicalX));
                otherCurve.MaxLogicalX = MaxLogicalX;

                otherCurve.CamLinkInput = this.CamLinkInput;

                // This setter can push the segment type onto the target's old points. The copies
                // added below bring their own CustomSegmentType.
                otherCurve.ProfileType = ProfileType;
                // The field is copied directly, so no CurveComponents notification is raised.
                otherCurve._componentsOverride = this._componentsOverride;

                // Needs to be before the control points copy is made
                this.Move.CopyTo(otherCurve.Move);

                // Clone each of the control points
                var previous = otherCurve.ControlPoints.ToList();
                // The old point list, captured just above, is what the undo entry at the end
                // restores.
                otherCurve.ControlPoints.Clear();
                foreach (PiecewiseProfileControlPoint cpA in _controlPoints)
                {
                    var cpB = cpA.Copy(otherCurve) as PiecewiseProfileControlPoint;
                    otherCurve.ControlPoints.Add(cpB);
                }

                otherCurve.UndoManager.OnActionExecuted(new ProfileEditAction_CopyControlPoints(previous));
            }
        }

        public override uint TableStart
        {
            get
            {
                return base.TableStart;
            }
            set
            {
                ValidateTableRanges(CamLinkInput, _controlPoints.Count, value, this.TableLength);
                base.TableStart = value;
            }
        }

        /// <summary>
        /// The setter is internal. An equal value changes nothing and triggers no recalculation.
        /// </summary>
        public override double MinLogicalX
        {
            get { return _minLogicalX; }
            internal set
            {
                // Its always 0 for other move types
                if (_minLogicalX != value)
                {
                    _minLogicalX = value;
                    RecalcControlPointX();
                }
            }
        }

        public override double MaxLogicalX
        {
            get { return _maxLogicalX; }
            internal set
            {
                // Its always 100 for other move types
                if (_maxLogicalX != value)
                {
                    _maxLogicalX = value;
                    RecalcControlPointX();
                }
            }
        }
        
        // Used when the curve is a Setup Cam
        private uint _camLinkInput = 500;
        /// <summary>
        /// Changing the address re-runs the overlap check with the new value, records undo, and
        /// then stores the value. The check does not prevent the change.
        /// </summary>
        public uint CamLinkInput
        {
            get { return _camLinkInput; }
            set
            {
                if (_camLinkInput != value)
                {
                    ValidateTableRanges(value, _controlPoints.Count, TableStart, TableLength);

                    _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<uint>(
                        this.GetType().GetProperty("CamLinkInput"),
                        value,
                        _camLinkInput));

                    _camLinkInput = value;
                    NotifyPropertyChanged("CamLinkInput");
                }
            }
        }

        /// <summary>
        /// The cam-link block spans 10 addresses per control point from camLinkInput, and the
        /// output table spans tableStart to tableStart+tableLength. The two overlap when any end of
        /// either range lies inside the other, bounds included. Example: cam link 500 with 2 points
        /// covers 500 to 520, and a table from 510 of length 100 covers 510 to 610; 510 lies inside
        /// 500 to 520, so the error is set. The uint sums wrap around if they pass uint.MaxValue in
        /// an unchecked context.
        /// </summary>
        private void ValidateTableRanges(uint camLinkInput, int numControlPoints, uint tableStart, uint tableLength)
        {
            var camTableEnd = camLinkInput + (uint)(numControlPoints * 10);
            var tableEnd = tableStart + tableLength;
            if ((camLinkInput >= tableStart && camLinkInput <= tableEnd)
                || (camTableEnd >= tableStart && camTableEnd <= tableEnd)
                || (tableStart >= camLinkInput && tableStart <= camTableEnd)
                || (tableEnd >= camLinkInput && tableEnd <= camTableEnd))
            {
                // There are overlapping ranges
                InputError = Localizable.StrOverlappingCAMLINKInputAndOutputTABLEAddresses;
            }
            else
            {
                // An empty string marks the ranges as valid.
                InputError = string.Empty;
            }
        }
        #endregion

        #region Private Helpers

        private CurveComponent? _componentsOverride = null;

        /// <summary>
        /// Only setup moves are recalculated; for every other move type the method does nothing.
        /// Inner points get T = (X - min) / (max - min). Example: with X reading 50, min 0 and max
        /// 200, T becomes 0.25. Equal bounds give a zero divisor, and the resulting T is infinite
        /// or NaN.
        /// </summary>
        private void RecalcControlPointX()
        {
            if (MoveType == MovementType.SetupMove)
            {
                using (SuppressEvents(true))
                {
					double deltaX = _maxLogicalX - _minLogicalX;
                    foreach (PiecewiseProfileControlPoint cp in this.ControlPoints)
                    {
						// First() and Last() are looked up again on each pass through the loop.
						if (cp == this.ControlPoints.First() || cp == this.ControlPoints.Last())
						{
							// Setting X requires that an existing t value already is set, then X yields the absolute X value from min - max
							// Setting T also sets X absolutes, so the "T" property does not have to change
							// The end points (0 and only 1) should not be recalculated, since they are true end points
							cp.RaiseChangedEvent("X");
						}
						else
						{
							var globalX = cp.X;
							globalX -= _minLogicalX;
							globalX /= deltaX;
							// This sets the X also
							cp.SetT(globalX);
						}

                    }
                }
            }
        }

        #endregion

        #region IProfile Members

        /// <summary>
        /// A piecewise curve reports itself as both continuous and smooth, whatever its points are.
        /// </summary>
        public override bool IsContinuous
        {
            get { return true; }
        }

        public override bool IsSmooth
        {
            get { return true; }
        }

        #endregion
    }
}
