/*
 * Builds the motion table for an acceleration curve, in which each control point holds a constant
 * acceleration that applies up to that point's normalised position T. Generate checks every
 * control point's T, then walks evenly spaced samples and the control points in step, carrying
 * speed, position and X from the last control point passed into CalculatePoint. Insert, replace
 * and remove edits change the sector's ControlPoints list directly and record undoable actions on
 * the sector's UndoManager. The removal action must be created before the point leaves the list,
 * because it reads the point's index when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Logic
{
    internal class AccelerationCurveInterpolator : BasePiecewiseCurveInterpolator<AccelerationCurve>
    {
        public AccelerationCurveInterpolator(AccelerationCurve sector)
            : base(sector)
        {

        }

        /// <summary>
        /// Throws NotSupportedException, so segment lookup is not available for acceleration
        /// curves; this class overrides Generate and does not use the base class's segment-based
        /// table loop.
        /// </summary>
        protected override BasePiecewiseCurveInterpolator<AccelerationCurve>.ISegmentInterpolator GetSegmentInterpolator()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds where a new point would go and returns an empty string on success or a localised
        /// error message, with insertIndex set to the slot after the control point that precedes
        /// the new X.
        /// </summary>
        protected override string InsertControlPointCheckCore(AccelerationCurve sector, double inputX, double inputY, ProfilePointType pointType, out int insertIndex, out double x, out double y)
        {
            insertIndex = -1;
            x = inputX;
            y = inputY;
            ICoordTransform transform = this;
            // Turns the display coordinates into normalised ones, where x runs from 0 to 1 across
            // the curve.
            transform.ConvertBack(ref x, ref y);

            double minX = MinLogicalX;
            double maxX = MaxLogicalX;

            // Only negative x is refused here; x at or past 1 falls through and is placed after
            // the last control point.
            if (x < 0.0)
            {
                return String.Format(Localizable.StrNewPointXCoordinateShouldBeInTheRange_0_1_, minX, maxX);
            }

            BasePiecewiseProfileControlPoint start = null;
            if (x <= 0.0)
            {
                start = sector.ControlPoints.First();
            }
            else if (x >= 1.0)
            {
                start = sector.ControlPoints.ElementAt(sector.ControlPoints.Count - 1);
            }
            else
            {
                // Keeps the last point whose T is not greater than x; with T values 0, 0.4 and 1
                // and x = 0.5, start becomes the point at 0.4 (index 1), so insertIndex becomes 2.
                foreach (var controlPoint in sector.ControlPoints)
                {
                    if (controlPoint.T > x)
                        break;
                    start = controlPoint;
                }
            }
            // If start is null or is not an AccelerationControlPoint, IndexOf gives -1 and the
            // method returns the "cannot insert" message.
            insertIndex = sector.ControlPoints.IndexOf(start as AccelerationControlPoint);
            if (insertIndex >= 0)
            {
                insertIndex = insertIndex + 1;
                return String.Empty;
            }
            return String.Format(Localizable.StrCanNotInsertControlPointWithTheSpecifiedCoordinates_0_1_, inputX, inputY);
        }

        /// <summary>
        /// Inserts a new acceleration point at the index chosen by InsertControlPointCheckCore and
        /// throws ApplicationException with that method's message if the check fails.
        /// </summary>
        protected override ProfileControlPoint InsertControlPoint(AccelerationCurve sector, double x, double y, ProfilePointType pointType)
        {
            int insertIndex = -1;
            double xInput = x;
            double yInput = y;
            string error = InsertControlPointCheckCore(sector, xInput, yInput, ProfilePointType.Point, out insertIndex, out x, out y);
            if (!string.IsNullOrEmpty(error))
            {
                throw new ApplicationException(error);
            }

            // The new point is stored as an offset from the preceding point's X, using the raw
            // input x rather than the converted one; the y passed on is the converted value.
            double deltaT = xInput - sector.ControlPoints[insertIndex - 1].X;
            var controlPoint = new AccelerationControlPoint(sector, deltaT, y);
            sector.ControlPoints.Insert(insertIndex, controlPoint);
            // The undo action keeps the raw input coordinates, so redoing it repeats the same
            // insert through the interpolator.
            sector.UndoManager.OnActionExecuted(new ProfileEditAction_InsertPoint(xInput, yInput, ProfilePointType.LineEnd, controlPoint));
            return controlPoint;
        }

        /// <summary>
        /// Returns null and leaves the curve unchanged when there are no imported points. Otherwise
        /// it rebuilds the list as an origin point at (0, 0) followed by one point per import,
        /// taking X as the offset and Acceleration as the value.
        /// </summary>
        protected override IEnumerable<ProfileControlPoint> ReplaceControlPoints(AccelerationCurve sector, IEnumerable<ImportPoint> points)
        {
            if (points.Any())
            {
                sector.ControlPoints.Clear();
                sector.ControlPoints.Add(new AccelerationControlPoint(sector, 0.0, 0.0));

                foreach (var item in points)
                {
                    sector.ControlPoints.Add(new AccelerationControlPoint(sector, item.X, item.Acceleration)
                        {DisplayName = item.DisplayName, ShowNameInGraph = item.ShowNameInGraph});
                }
                sector.UpdateCurve();
                return sector.ControlPoints;
            }
            return null;
        }

        /// <summary>
        /// Never removes the first point and never lets the list drop below two points: a list of
        /// three can lose one, a list of two cannot.
        /// </summary>
        protected override void RemoveControlPoint(AccelerationCurve sector, ProfileControlPoint controlPoint)
        {
            if (sector.ControlPoints.Contains(controlPoint) && controlPoint is AccelerationControlPoint)
            {
                var point = controlPoint as AccelerationControlPoint;
                if (!point.IsFirst && sector.ControlPoints.Count > 2)
                {
                    // The action records the point's index when it is constructed, so it has to be
                    // created while the point is still in the list.
                    sector.UndoManager.OnActionExecuted(new ProfileEditAction_RemoveControlPoint(point));
                    sector.ControlPoints.Remove(point);
                }
            }
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            // Events are suppressed while PointError and the other point values are rewritten.
            using (_sector.SuppressEvents(true))
            {
                int count = _sector.ControlPoints.Count;
                foreach (var controlPoint in _sector.ControlPoints)
                {
                    controlPoint.PointError = string.Empty;
                }

                int validPoints = 0;
                BasePiecewiseProfileControlPoint previous = null;
                for (int i = 0; i < _sector.ControlPoints.Count; i++)
                {
                    var item = _sector.ControlPoints[i];

                    // A point is valid only if its T lies in [0, 1] and is strictly greater than
                    // the last valid point's T. A bad point does not become "previous", so later
                    // points are compared with the last good one.
                    if (item.T < 0.0 || item.T > 1.0)
                    {
                        item.PointError = Localizable.StrDeltaValueOutOfRange;
                    }
                    else if (previous != null && previous.T >= item.T)
                    {
                        item.PointError = Localizable.StrDeltaValueShouldBePositive;
                    }
                    else
                    {
                        previous = item;
                        validPoints++;
                    }
                }

                MinLogicalX = 0.0;
                MaxLogicalX = _sector.MaxLogicalX;

                // A single invalid point discards the whole table, so the editor shows the error
                // markers with no plotted curve.
                if (count != validPoints)
                {
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }

                // At least two control points are needed to form one segment.
                if ((count - 1) < 1)
                {
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[0];
                    return;
                }

                uint tableLength = _sector.TableLength;
                // Extra slots beyond the evenly spaced samples hold one exact sample at each
                // control point's T, so the corners at acceleration changes show in the table.
                var newPositions = new ProfilePoint[tableLength + _sector.ControlPoints.Count - 1];

                int m = 0;
                var prev = _sector.ControlPoints[m] as AccelerationControlPoint;
                m++;
                // V0, P0, X0 and T0 describe the state at the start of the current segment; the
                // first control point supplies the initial speed and position.
                double V0 = prev.Speed;
                double P0 = prev.Position;
                double X0 = prev.X;
                double T0 = prev.T;

                uint itemIndex = 0;

                var current = prev;
                for (uint T = 0; T < tableLength; T++)
                {
                    // Sample positions are evenly spaced; with tableLength 101, T = 50 gives t =
                    // 0.5 and currentX = 0.5 × MaxLogicalX.
                    double t = (double)T / (double)(tableLength - 1);
                    double currentX = t * this.MaxLogicalX;

                    current = _sector.ControlPoints[m] as AccelerationControlPoint;

                    // Each control point the sample has passed gets its own sample at that point's
                    // T. The segment's start state then moves to that point's Speed, Position and
                    // X before the next segment's acceleration is used.
                    while (t > current.T)
                    {
                        CalculatePoint(newPositions, itemIndex++, current.T, current.T * this.MaxLogicalX,
                            V0, P0, X0, T0, current.Acceleration);
                        V0 = current.Speed;
                        P0 = current.Position;
                        X0 = current.X;
                        T0 = current.T;
                        m++;
                        current = _sector.ControlPoints[m] as AccelerationControlPoint;
                    }

                    CalculatePoint(newPositions, itemIndex++, t, currentX, V0, P0, X0, T0, current.Acceleration);
                }

                // Adds one more sample at the T of the segment the loop ended in, normally the
                // last control point.
                CalculatePoint(newPositions, itemIndex++, current.T, current.T * this.MaxLogicalX,
                    V0, P0, X0, T0, current.Acceleration);

                positions = newPositions;

                controlPoints = ConvertControlPoints(_sector);

            }
        }

        /// <summary>
        /// Uses constant-acceleration motion measured from the segment start: position = P0 + V0·dx
        /// + ½·a·dx² and speed = V0 + a·dx, with dx = x − X0. For example, P0 = 0, V0 = 2, a = 1
        /// and dx = 2 give position 6 and speed 4. Acceleration is stored as a and the last value
        /// as 0.
        /// </summary>
        private void CalculatePoint(ProfilePoint[] buffer, uint targetIndex, double t, double x, double V0, double P0, double X0, double T0, double a)
        {
            var position = new ProfilePoint(t, this,
                P0 + V0 * (x - X0) + 0.5 * a * (x - X0) * (x - X0),
                V0 + a * (x - X0), a, 0.0);
            buffer[targetIndex] = position;
        }
    }
}
