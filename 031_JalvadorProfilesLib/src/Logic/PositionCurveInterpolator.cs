/*
 * Edits and evaluates a position curve whose control points give positions at increasing X. Screen
 * clicks are converted to logical coordinates and placed after the control point whose T does not
 * exceed them; removals keep the first point and at least two points. Every edit and removal is
 * recorded with the sector's undo manager. Generate validates the points and fits a cubic spline
 * through them with zero slope at both ends. It then samples the spline into a fixed-length table,
 * taking speed, acceleration and jerk from successive differences between samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    internal class PositionCurveInterpolator : BasePiecewiseCurveInterpolator<PositionCurve>
    {
        /// <summary>
        /// The sector is passed to the base class, which keeps it as _sector for Generate.
        /// </summary>
        public PositionCurveInterpolator(PositionCurve sector)
            : base(sector)
        { }

        /// <summary>
        /// Segment lookup is unused here because Generate is overridden and works on the points
        /// directly.
        /// </summary>
        protected override ISegmentInterpolator GetSegmentInterpolator()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the screen input to logical coordinates and finds the insertion slot. It
        /// returns an empty string on success, or a localized message when the point cannot be
        /// placed.
        /// </summary>
        protected override string InsertControlPointCheckCore(PositionCurve sector, double inputX, double inputY, ProfilePointType pointType, out int insertIndex, out double x, out double y)
        {
            insertIndex = -1;

            x = inputX;
            y = inputY;
            ((ICoordTransform)this).ConvertBack(ref x, ref y);

            var min = MinLogicalX;
            var max = MaxLogicalX;

            if (x < 0)
            {
                return String.Format(
                    Localizable.StrNewPointXCoordinateShouldBeInTheRange_0_1_,
                    min, max);
            }

            // find the segment of the control point

            BasePiecewiseProfileControlPoint segmentControlPoint = null;

            // After the x < 0 return, only x == 0 reaches this branch and places the point after
            // the first control point. x >= 1 places it after the last one; otherwise the point
            // follows the last control point whose T is at most x.
            if (x <= 0)
            {
                segmentControlPoint = sector.ControlPoints.First();
            }
            else if (x >= 1)
            {
                // actually the area is out of the last control point
                segmentControlPoint = sector.ControlPoints.ElementAt(sector.ControlPoints.Count - 1);
            }
            else
            {
                foreach (var controlPoint in sector.ControlPoints)
                {
                    if (controlPoint.T > x)
                    {
                        break;
                    }

                    segmentControlPoint = controlPoint;
                }
            }

            // A negative index means no control point qualified, so the error message below is
            // returned.
            insertIndex = sector.ControlPoints.IndexOf(segmentControlPoint as PositionControlPoint);

            // Moving one past the found point makes insertIndex at least 1, which
            // InsertControlPoint relies on when it reads the preceding point.
            if (insertIndex >= 0)
            {
                // insert after the specified point
                ++insertIndex;

                return string.Empty;
            }

            return String.Format(
                Localizable.StrCanNotInsertControlPointWithTheSpecifiedCoordinates_0_1_,
                inputX, inputY);
        }

        /// <summary>
        /// Throws ApplicationException with the check message when the slot cannot be found; the
        /// out parameters replace x and y with their logical values.
        /// </summary>
        protected override ProfileControlPoint InsertControlPoint(PositionCurve sector, double x, double y, ProfilePointType pointType)
        {
            int insertIndex;
            var inputX = x;
            var inputY = y;
            var checkResult = InsertControlPointCheckCore(sector, x, y, ProfilePointType.Point, out insertIndex, out x, out y);
            if (!string.IsNullOrEmpty(checkResult))
            {
                throw new ApplicationException(checkResult);
            }

            // The new point's first constructor argument is the raw input x minus the X of the
            // control point it follows.
            var dt = inputX - sector.ControlPoints[insertIndex - 1].X;

            // insert the new point
            var newPoint = new PositionControlPoint(sector, dt, y);
            sector.ControlPoints.Insert(insertIndex, newPoint);

            // Recorded after the insertion, with the original screen input, so undo can reverse
            // it.
            sector.UndoManager.OnActionExecuted(new ProfileEditAction_InsertPoint(inputX, inputY, ProfilePointType.LineEnd, newPoint));

            return newPoint;
        }

        /// <summary>
        /// An empty import returns null and leaves the sector unchanged. Otherwise the curve is
        /// rebuilt as an origin point at (0, 0) followed by the imported points in their given
        /// order, and the live collection is returned.
        /// </summary>
        protected override IEnumerable<ProfileControlPoint> ReplaceControlPoints(PositionCurve sector, IEnumerable<ImportPoint> points)
        {
            if (points.Any())
            {
                sector.ControlPoints.Clear();

                sector.ControlPoints.Add(new PositionControlPoint(sector, 0, 0));
                foreach (var point in points)
                {
                    sector.ControlPoints.Add(
                        new PositionControlPoint(sector, point.X, point.Position)
                        {
                            DisplayName = point.DisplayName,
                            ShowNameInGraph = point.ShowNameInGraph
                        });
                }

                sector.UpdateCurve();
                return sector.ControlPoints;
            }

            return null;
        }

        /// <summary>
        /// Does nothing unless the point belongs to this sector and is a position point. The first
        /// point is never removed, and because the count must exceed 2 beforehand, at least two
        /// points always remain.
        /// </summary>
        protected override void RemoveControlPoint(PositionCurve sector, ProfileControlPoint controlPoint)
        {
            if (sector.ControlPoints.Contains(controlPoint) && controlPoint is PositionControlPoint)
            {
                var pointToRemove = controlPoint as PositionControlPoint;

                if (!pointToRemove.IsFirst && sector.ControlPoints.Count > 2)
                {
                    sector.UndoManager.OnActionExecuted(new ProfileEditAction_RemoveControlPoint(pointToRemove));
                    sector.ControlPoints.Remove(pointToRemove);
                }
            }
        }

        /// <summary>
        /// Events are suppressed while control points are updated, and the scope is disposed on
        /// every return path. Each failure path still returns the converted control points, so
        /// their PointError texts can be shown, with an empty positions table.
        /// </summary>
        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            using (_sector.SuppressEvents(true))
            {

                // check the control points
                var numControlPoints = _sector.ControlPoints.Count;
                var numCheckedControlPoints = 0;
                foreach (var controlPoint in _sector.ControlPoints)
                {
                    controlPoint.PointError = String.Empty;
                }

                BasePiecewiseProfileControlPoint prevPoint = null;
                for (int i = 0; i < _sector.ControlPoints.Count; ++i)
                {
                    var controlPoint = _sector.ControlPoints[i];

                    // T must lie in [0, 1] and be strictly greater than that of the last valid
                    // point. Invalid points are flagged and skipped without becoming prevPoint, so
                    // for T values 0, 0.5, 0.4, 0.8 only 0.4 is flagged and 0.8 is compared with
                    // 0.5.
                    if (controlPoint.T < 0 || controlPoint.T > 1)
                    {
                        controlPoint.PointError = Localizable.StrDeltaValueOutOfRange;
                        continue;
                    }

                    if (prevPoint != null && prevPoint.T >= controlPoint.T)
                    {
                        controlPoint.PointError = Localizable.StrDeltaValueShouldBePositive;
                        continue;
                    }

                    prevPoint = controlPoint;
                    ++numCheckedControlPoints;
                }

                MinLogicalX = 0;
                MaxLogicalX = _sector.MaxLogicalX;

                // not all points are correct
                if (numControlPoints != numCheckedControlPoints)
                {
                    // Any flagged point stops generation.
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }

                // A spline needs at least two points.
                if (numControlPoints - 1 < 1)
                {
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }


                var spline = new CubicSpline();
                try
                {
                    var xs = new double[numControlPoints];
                    var ys = new double[numControlPoints];
                    for (int i = 0; i < numControlPoints; i++)
                    {
                        xs[i] = _sector.ControlPoints[i].X;
                        ys[i] = _sector.ControlPoints[i].Position;
                    }

                    // Clamped spline through (X, Position) with first derivative 0 at both ends,
                    // so the curve starts and ends at rest.
                    spline.Solve(xs, ys, CubicSpline.KnownValues.FirstDerivative, 0, 0);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }

                for (int i = 0; i < numControlPoints; i++)
                {
                    // Each control point gets the spline's first and second derivatives at its own
                    // knot index.
                    _sector.ControlPoints[i].Speed = spline.GetFirstDerivativeAt(i);
                    _sector.ControlPoints[i].Acceleration = spline.GetSecondDerivativeAt(i);
                }

                // fill positions
                var tableLength = _sector.TableLength;
                var positionValues = new ProfilePoint[tableLength];


                var nextPointIndex = 0;
                var nextPoint = (_sector.ControlPoints[nextPointIndex] as PositionControlPoint);
                ++nextPointIndex;
                // Seeds for the differences below; if the first sample falls on the first point's
                // X, dt is 0 and these seed values are used as they are.
                var j0 = nextPoint.Jerk;
                var a0 = nextPoint.Acceleration;
                var v0 = nextPoint.Speed;
                var p0 = nextPoint.Position;
                var t0 = nextPoint.X;

                // Samples are spaced evenly in relative time from 0 to 1, for example steps of
                // 0.01 when tableLength is 101, and are scaled by MaxLogicalX to the spline's X
                // range.
                for (uint ix = 0; ix < tableLength; ++ix)
                {
                    // calculate logical (relative) position
                    var tRelative = ix / (double)(tableLength - 1);

                    // calculate physical (absolute) position
                    var tAbsolute = tRelative * MaxLogicalX;

                    // get position at time
                    var position = spline.Interpolate(tAbsolute);

                    // calculate derivatives
                    var dt = tAbsolute - t0;
                    // Backward differences between consecutive samples: speed from positions,
                    // acceleration from speeds and jerk from accelerations, so each derivative
                    // depends on the previous sample's value.
                    var speed = dt != 0 ? (position - p0) / dt : v0;
                    var acceleration = dt != 0 ? (speed - v0) / dt : a0;
                    var jerk = dt != 0 ? (acceleration - a0) / dt : j0;

                    v0 = speed;
                    a0 = acceleration;
                    t0 = tAbsolute;
                    p0 = position;
                    j0 = jerk;

                    // The sample is stored with its relative time, not the absolute X used for
                    // interpolation.
                    positionValues[ix] = new ProfilePoint(tRelative, this, position, speed, acceleration, jerk);
                }

                positions = positionValues;
                controlPoints = ConvertControlPoints(_sector);
            }
        }
    }
}
