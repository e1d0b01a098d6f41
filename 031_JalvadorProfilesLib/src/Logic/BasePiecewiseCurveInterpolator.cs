/*
 * Provides the shared table generation, point lookup and control-point editing for curves made of
 * segments, with the actual per-segment math supplied by a subclass through
 * GetSegmentInterpolator. Generate checks the control points, sets the logical X range from the
 * sector's move, samples the curve at evenly spaced normalised positions and returns the control
 * points with their lock flags updated. Interpolate converts between normalised t and display x
 * through the ICoordTransform Convert and ConvertBack methods, then asks the segment lookup for
 * the piece that covers x. Insert checks return a message string, where empty means allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Logic
{
    internal abstract class BasePiecewiseCurveInterpolator<T> : CurveInterpolatorBase<T> where T : BasePiecewiseCurve
    {
        /// <summary>
        /// A single segment that computes a profile point from both normalised t and display x.
        /// </summary>
        protected interface IPointInterpolator
        {
            ProfilePoint Interpolate(double t, double x);
            bool IsInRange(double t);
            double Start { get; }

        }
        /// <summary>
        /// Finds the segment covering a display x, or returns null when none does.
        /// </summary>
        protected interface ISegmentInterpolator
        {
            IPointInterpolator FindSegment(double x);
        }

        protected abstract ISegmentInterpolator GetSegmentInterpolator();

        protected BasePiecewiseCurveInterpolator(T sector)
            :base(sector)
        {

        }

        /// <summary>
        /// X-locks the first and last points unless the move is Trapezoidal. Existing X and Y locks
        /// are kept, so this loop only adds locks and never clears them.
        /// </summary>
        protected IEnumerable<ProfileControlPoint> ConvertControlPoints(BasePiecewiseCurve source)
        {
            // update lock state of the first and the last item
            for (int count = source.ControlPoints.Count, i = 0; i < count; i++)
            {
                var item = source.ControlPoints[i];
                bool isFirstOrLast = (i == 0) || (i == (count - 1));
                // Because && binds tighter than ||, an end point is locked when the move is not
                // Trapezoidal, and any point that is already locked stays locked.
                bool xLocked = isFirstOrLast && source.MoveType != MovementType.Trapezoidal || item.IsXLocked;
                bool yLocked = item.IsYLocked;
                item.IsXLocked = xLocked;
                item.IsYLocked = yLocked;
            }
            return source.ControlPoints;
        }

        protected override void Generate(ref ProfilePoint[] positions, ref IEnumerable<ProfileControlPoint> controlPoints)
        {
            using (_sector.SuppressEvents(true))
            {
                int validPoints = 0;
                BasePiecewiseProfileControlPoint previous = null;
                foreach (var item in _sector.ControlPoints)
                {
                    item.PointError = string.Empty;
                }
                for (int i = 0; i < _sector.ControlPoints.Count; i++)
                {
                    var item = _sector.ControlPoints[i];

                    // Points outside [0, 1] or not strictly after the last valid point get an
                    // error message and are skipped as "previous". Unlike the acceleration curve,
                    // invalid points do not stop generation while at least two points are valid.
                    if (item.T < 0.0 || item.T > 1.0)
                    {
                        item.PointError = Localizable.StrXValueOutOfRange;
                    }
                    else if (previous != null && previous.T >= item.T)
                    {
                        item.PointError = Localizable.StrXValueShouldBeGreaterOrEqualThanPreviousPointSXValue;
                    }
                    else
                    {
                        previous = item;
                        validPoints++;
                    }
                }

                MinLogicalX = ProfileHorizontalDimension.FindMinValue(_sector, _sector.Move);
                MaxLogicalX = ProfileHorizontalDimension.FindMaxValue(_sector, _sector.Move);

                // Each point raises a change on "X" because its displayed X depends on the
                // MinLogicalX and MaxLogicalX values just recomputed.
                foreach (var item in _sector.ControlPoints)
                {
                    item.RaiseChangedEvent("X");
                }

                if ((validPoints - 1) < 1)
                {
                    controlPoints = ConvertControlPoints(_sector);
                    positions = new ProfilePoint[] {};
                    return;
                }

                uint tableLength = _sector.TableLength;
                ISegmentInterpolator interpolator = GetSegmentInterpolator();
                var newPositions = new ProfilePoint[tableLength];

                for (uint T = 0; T < tableLength; T++)
                {
                    // Samples are evenly spaced from t = 0 to t = 1 inclusive; with tableLength 5
                    // they are 0, 0.25, 0.5, 0.75 and 1.
                    double t = (double)T / (double)(tableLength - 1);
                    newPositions[T] = Interpolate(t, interpolator);
                }

                positions = newPositions;

                controlPoints = ConvertControlPoints(_sector);
            }
        }

        /// <summary>
        /// Takes a display x, turns it into normalised t with ConvertBack, and builds a new segment
        /// lookup for each call.
        /// </summary>
        protected override ProfilePoint Interpolate(T sector, double x)
        {
            var interpolator = GetSegmentInterpolator();
            var y = 0.0;
            ConvertBack(ref x, ref y);
            return Interpolate(x, interpolator);
        }

        /// <summary>
        /// Converts t back to display x for the segment search and throws ArgumentException when no
        /// segment covers that x.
        /// </summary>
        ProfilePoint Interpolate(double t, BasePiecewiseCurveInterpolator<T>.ISegmentInterpolator interpolator)
        {
            var x = t;
            var y = 0.0;
            Convert(ref x, ref y);
            var segmentInterpolator = interpolator.FindSegment(x);
            if (segmentInterpolator != null)
            {
                return segmentInterpolator.Interpolate(t, x);
            }
            throw new ArgumentException("t");
        }


        /// <summary>
        /// Runs the same check as insertion and discards the computed index and coordinates.
        /// </summary>
        protected override bool CanInsertControlPoint(T sector, double x, double y, ProfilePointType pointType)
        {
            int insertIndex = -1;
            double xInput = x;
            double yInput = y;
            return string.IsNullOrEmpty(InsertControlPointCheckCore(sector, x, y, pointType, out insertIndex, out xInput, out yInput));
        }

        protected virtual string InsertControlPointCheckCore(T sector, double inputX, double inputY, ProfilePointType pointType,
            out int insertIndex, out double x, out double y)
        {
            insertIndex = -1;
            x = inputX;
            y = inputY;
            ICoordTransform transform = this;
            transform.ConvertBack(ref x, ref y);

            double minX = MinLogicalX;
            double maxX = MaxLogicalX;

            // The error message shows the logical range, while the test itself is made on the
            // normalised value.
            if (x < 0.0 || x > 1.0)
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
                // At x = 1 the new point goes before the last point, which keeps the end point
                // last.
                start = sector.ControlPoints.ElementAt(sector.ControlPoints.Count - 2);
            }
            else
            {
                foreach (var controlPoint in sector.ControlPoints)
                {
                    if (controlPoint.T > x)
                        break;
                    start = controlPoint;
                }
            }
            insertIndex = sector.ControlPoints.IndexOf(start);
            if (insertIndex >= 0)
            {
                // When the preceding point starts a line, only a LineEnd may be inserted after it,
                // so a plain point cannot split an existing line pair.
                if (pointType != ProfilePointType.LineEnd && sector.ControlPoints.Count > insertIndex && sector.ControlPoints[insertIndex].Type == ProfilePointType.LineStart)
                {
                    return Localizable.StrCanNotInsertNewPointBetweenExistingLineEnds;
                }
                insertIndex = insertIndex + 1;
                return String.Empty;
            }
            return String.Format(Localizable.StrCanNotInsertControlPointWithTheSpecifiedCoordinates_0_1_, inputX, inputY);
        }

        /// <summary>
        /// Sets the point's Type to Point before recording the undo action, so an undo puts it back
        /// as a plain point. This method does not protect the first or last point.
        /// </summary>
        protected override void RemoveControlPoint(T sector, ProfileControlPoint controlPoint)
        {
            if (sector.ControlPoints.Contains(controlPoint) && controlPoint is BasePiecewiseProfileControlPoint)
            {
                var point = controlPoint as BasePiecewiseProfileControlPoint;
                point.Type = ProfilePointType.Point;
                sector.UndoManager.OnActionExecuted(new ProfileEditAction_RemoveControlPoint(point));
                sector.ControlPoints.Remove(point);
            }
        }

        public override bool CanInsertControlPoints
        {
            get
            {
                return true;
            }
        }
    }


}
