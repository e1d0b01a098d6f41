/*
 * Edits and evaluates a speed curve whose control points give speeds at increasing X. Insertion,
 * import and removal work as for the position curve, with speed taking the place of position.
 * Generate validates the points and integrates piecewise at constant acceleration between
 * neighbouring control points. It fills a table with evenly spaced samples, plus one extra entry
 * at each control point boundary crossed and a closing entry at the last point.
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
    internal class SpeedCurveInterpolator : BasePiecewiseCurveInterpolator<SpeedCurve>
    {
        /// <summary>
        /// The sector is passed to the base class, which keeps it as _sector for Generate.
        /// </summary>
        public SpeedCurveInterpolator(SpeedCurve sector)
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
        /// Converts the screen input to logical coordinates and picks the slot after the control
        /// point whose T is at most x. It returns an empty string on success, or a localized error
        /// message.
        /// </summary>
        protected override string InsertControlPointCheckCore(SpeedCurve sector, double inputX, double inputY, ProfilePointType pointType, out int insertIndex, out double x, out double y)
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

            // After the x < 0 return, only x == 0 reaches this branch; x >= 1 selects the last
            // point.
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

            // A negative index means no point qualified, so the error message below is returned;
            // otherwise the slot after the found point is used, which is at least 1.
            insertIndex = sector.ControlPoints.IndexOf(segmentControlPoint as SpeedControlPoint);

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
        /// Throws ApplicationException with the check message on failure; x and y become logical
        /// values through the out parameters.
        /// </summary>
        protected override ProfileControlPoint InsertControlPoint(SpeedCurve sector, double x, double y, ProfilePointType pointType)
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
            // point it follows.
            var dt = inputX - sector.ControlPoints[insertIndex - 1].X;

            // insert the new point
            var newPoint = new SpeedControlPoint(sector, dt, y);
            sector.ControlPoints.Insert(insertIndex, newPoint);

            // Recorded after the insertion with the original screen input.
            sector.UndoManager.OnActionExecuted(new ProfileEditAction_InsertPoint(inputX, inputY, ProfilePointType.LineEnd, newPoint));

            return newPoint;
        }

        /// <summary>
        /// An empty import returns null and leaves the sector unchanged. Otherwise the curve is
        /// rebuilt as an origin point followed by the imported points with their speeds, and the
        /// live collection is returned.
        /// </summary>
        protected override IEnumerable<ProfileControlPoint> ReplaceControlPoints(SpeedCurve sector, IEnumerable<ImportPoint> points)
        {
            if (points.Any())
            {
                sector.ControlPoints.Clear();

                sector.ControlPoints.Add(new SpeedControlPoint(sector, 0, 0));
                foreach (var point in points)
                {
                    sector.ControlPoints.Add(
                        new SpeedControlPoint(sector, point.X, point.Speed)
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
        /// Ignores points that are not speed points of this sector. The first point is never
        /// removed, and at least two points always remain.
        /// </summary>
        protected override void RemoveControlPoint(SpeedCurve sector, ProfileControlPoint controlPoint)
        {
            if (sector.ControlPoints.Contains(controlPoint) && controlPoint is SpeedControlPoint)
            {
                var pointToRemove = controlPoint as SpeedControlPoint;

                if (!pointToRemove.IsFirst && sector.ControlPoints.Count > 2)
                {
                    sector.UndoManager.OnActionExecuted(new ProfileEditAction_RemoveControlPoint(pointToRemove));
                    sector.ControlPoints.Remove(pointToRemove);
                }
            }
        }

        /// <summary>
        /// Events are suppressed for the whole pass. Every failure path returns an empty table
        /// together with the converted control points, so their error texts stay visible.
        /// </summary>
        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            using (_sector.SuppressEvents(true))
            {

                // Check the control points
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

                    // T must lie in [0, 1] and rise strictly against the last valid point; flagged
                    // points are skipped and do not become prevPoint.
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

                // At least two points are needed to form a segment.
                if (numControlPoints - 1 < 1)
                {
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }


                var tableLength = _sector.TableLength;
                // One slot per sample plus one per control point after the first, covering the
                // intermediate boundary entries and the closing entry. With T values 0, 0.5, 1 and
                // 5 samples, the entries are 0, 0.25, 0.5 (boundary), 0.5, 0.75, 1 and the closing
                // 1, which is 7 = 5 + 3 - 1.
                var positionValues = new ProfilePoint[tableLength + _sector.ControlPoints.Count - 1];

                var nextPointIndex = 0;
                var nextPoint = (_sector.ControlPoints[nextPointIndex] as SpeedControlPoint);
                ++nextPointIndex;
                // The segment start state (speed, position, X, T) begins at the first control
                // point.
                var v0 = nextPoint.Speed;
                var p0 = nextPoint.Position;
                var t0 = nextPoint.X;
                var x0 = nextPoint.T;
                var positionValueIndex = 0u;

                for (uint ix = 0u; ix < tableLength; ++ix)
                {
                    // calculate (linear) position
                    var xRelative = ix / (double)(tableLength - 1);

                    // calculate (absolute) position
                    var x = xRelative * MaxLogicalX;

                    // get next segment
                    // find the next control point based on the new position
                    nextPoint = (_sector.ControlPoints[nextPointIndex] as SpeedControlPoint);
                    // Each crossed control point closes its segment with an entry at its own T.
                    // The next segment then starts from that point's stored Speed, Position and X,
                    // not from integrated values.
                    while (xRelative > nextPoint.T)
                    {
                        CalculatePoint(positionValues, positionValueIndex++, nextPoint.T, nextPoint.T * MaxLogicalX, v0, p0, t0, x0, nextPoint.Speed, nextPoint.Delta);
                        v0 = nextPoint.Speed;
                        p0 = nextPoint.Position;
                        t0 = nextPoint.X;
                        x0 = nextPoint.T;

                        ++nextPointIndex;

                        nextPoint = (_sector.ControlPoints[nextPointIndex] as SpeedControlPoint);
                    }

                    // Every sample is evaluated on the segment that ends at nextPoint.
                    CalculatePoint(positionValues, positionValueIndex++, xRelative, x, v0, p0, t0, x0, nextPoint.Speed, nextPoint.Delta);
                }

                // make up the last point
                CalculatePoint(positionValues, positionValueIndex++, nextPoint.T, nextPoint.T * MaxLogicalX, v0, p0, t0, x0, nextPoint.Speed, nextPoint.Delta);

                positions = positionValues;
                controlPoints = ConvertControlPoints(_sector);
            }
        }

        /// <summary>
        /// The caller passes its t0 (a control point's X) as X0 and its x0 (a T) as T0, so
        /// distances are measured in X. Acceleration is constant per segment: (V - V0) / delta.
        /// Example: V0 = 0, V = 2 and delta = 1 give acceleration 2, and at x - X0 = 0.5 the speed
        /// is 1 and the position is P0 + 0.25. Jerk is always 0.
        /// </summary>
        private void CalculatePoint(ProfilePoint[] buffer, uint targetIndex, double t, double x, double V0, double P0, double X0, double T0, double V, double delta)
        {
            // Acceleration
            var acceleration = (V - V0) / delta;
            var positionPoint = new ProfilePoint(t, this, P0 + V0 * (x - X0) + 0.5 * acceleration * (x - X0) * (x - X0), V0 + acceleration * (x - X0), acceleration, 0);

            buffer[targetIndex] = positionPoint;
        }
    }
}
