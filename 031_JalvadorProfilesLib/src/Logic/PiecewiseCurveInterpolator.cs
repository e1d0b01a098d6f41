/*
 * Builds and edits a piecewise motion profile in which each interval between control points is
 * filled by its own segment interpolator. Initialize turns the sector's control point list into a
 * segment list sorted by start x. It first builds straight segments that end at LineEnd points,
 * writing constant speed and zero acceleration onto their end points. It then builds curved
 * segments between the other points, which read those written values as boundary conditions.
 * FindSegment picks the segment whose closed x range holds a value, and that segment returns
 * position, speed, acceleration and jerk there. Point insertion and import rebuild this segment
 * list to seed new points from the current curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.MathLib;

using ProfilePoint = Jalvador.ProfilesLib.Models.ProfilePoint;
using PiecewiseCurve = Jalvador.ProfilesLib.Models.PiecewiseCurve;
using ProfilePointType = Jalvador.ProfilesLib.Models.ProfilePointType;
using ImportPoint = Jalvador.ProfilesLib.Models.ImportPoint;
using PiecewiseProfileControlPoint = Jalvador.ProfilesLib.Models.PiecewiseProfileControlPoint;
using BasePiecewiseProfileControlPoint = Jalvador.ProfilesLib.Models.BasePiecewiseProfileControlPoint;
using ProfileControlPoint = Jalvador.ProfilesLib.Models.ProfileControlPoint;

namespace Jalvador.ProfilesLib.Logic
{
    /// <summary>
    /// Interpolator for PiecewiseCurve sectors, adding checked control point insertion with undo,
    /// bulk import of points, and the segment builder used to evaluate the curve.
    /// </summary>
    internal class PiecewiseCurveInterpolator : BasePiecewiseCurveInterpolator<PiecewiseCurve>
    {
        public PiecewiseCurveInterpolator(PiecewiseCurve sector) : base(sector)
        {
        }

        /// <summary>
        /// Insert a profile line.
        /// </summary>
        public override bool CanInsertLine => true;

        /// <summary>
        /// Validates and places one new control point and seeds its speed and acceleration from the
        /// curve at that spot. It then records the insert for undo and assigns its segment type,
        /// throwing ApplicationException with the check's message when the point cannot be
        /// inserted.
        /// </summary>
        protected override ProfileControlPoint InsertControlPoint(PiecewiseCurve sector, double x, double y, ProfilePointType pointType)
        {
            int insertPosition = -1;
            // The check may hand back adjusted x and y, so the caller's values are kept here for
            // the undo record.
            double originalX = x;
            double originalY = y;

            // Check if the control point can be inserted.
            string errorMessage = InsertControlPointCheckCore(sector, originalX, originalY, pointType, out insertPosition, out x, out y);

            // Check error.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new ApplicationException(errorMessage);
            }

            // Both stay 0 when no segment's closed range contains the converted x.
            double speed = 0;
            double acceleration = 0;
            double convertedX = x;
            double convertedY = y;

            // The segment lookup uses the converted values, while the ProfilePoint is tagged with
            // the unconverted x as its first argument.
            Convert(ref convertedX, ref convertedY);
            // Rebuilds the whole segment list from the current control points, so the values read
            // are those of the curve before this insert.
            IPointInterpolator segment = GetSegmentInterpolator().FindSegment(convertedX);
            if (segment != null)
            {
                ProfilePoint point = segment.Interpolate(x, convertedX);
                speed = point.Speed;
                acceleration = point.Acceleration;
            }

            PiecewiseProfileControlPoint controlPoint = new PiecewiseProfileControlPoint(sector, x, y, speed, acceleration, pointType);

            // insertPosition comes from the check, so the list keeps the order the check computed.
            sector.ControlPoints.Insert(insertPosition, controlPoint);
            sector.UndoManager.OnActionExecuted(new ProfileEditAction_InsertPoint(originalX, originalY, pointType, controlPoint));
            // A non-Custom profile gives every point the profile's own type. In a Custom profile a
            // LineStart point gets Linear and any other point gets NotSet, which Initialize builds
            // as a polynomial with three boundary values per end.
            if (sector.ProfileType != PiecewiseCurve.SegmentType.Custom)
            {
                controlPoint.CustomSegmentType = sector.ProfileType;
            }
            else
            {
                controlPoint.CustomSegmentType = (pointType == ProfilePointType.LineStart) ? PiecewiseCurve.SegmentType.Linear : PiecewiseCurve.SegmentType.NotSet;
            }
            return controlPoint;
        }

        /// <summary>
        /// Replace the entire profile with the imported points.
        /// </summary>
        protected override IEnumerable<ProfileControlPoint> ReplaceControlPoints(PiecewiseCurve sector, IEnumerable<ImportPoint> points)
        {
            // With fewer than two imported points nothing changes and null is returned. Otherwise
            // the existing first and last control point objects are kept and overwritten, and
            // every point between them is removed and re-inserted from the import.
            if (points.Count() >= 2)
            {
                // Remove all the points, except the first and the last :
                foreach (BasePiecewiseProfileControlPoint point in sector.ControlPoints.ToList())
                {
                    // The loop walks a ToList copy, so removals do not alter the list being
                    // enumerated.
                    if (!point.IsFirst && !point.IsLast)
                    {
                        RemoveControlPoint(point);
                    }
                }

                // Rebuild the first point with the first element of the specified list :
                BasePiecewiseProfileControlPoint ctrlPoint = sector.ControlPoints.First();
                // Both end points are set to plain Point, and the type pass below starts at index
                // 1.
                ctrlPoint.Type = ProfilePointType.Point;
                ctrlPoint.X = points.ElementAt(0).X;
                ctrlPoint.Position = points.ElementAt(0).Position;
                ctrlPoint.Speed = points.ElementAt(0).Speed;
                ctrlPoint.Acceleration = points.ElementAt(0).Acceleration;
                ctrlPoint.DisplayName = points.ElementAt(0).DisplayName;
                ctrlPoint.ShowNameInGraph = points.ElementAt(0).ShowNameInGraph;

                // Rebuild the last point with the last element of the specified list :
                ctrlPoint = sector.ControlPoints.Last();
                ctrlPoint.Type = ProfilePointType.Point;
                ctrlPoint.X = points.ElementAt(points.Count() - 1).X;
                ctrlPoint.Position = points.ElementAt(points.Count() - 1).Position;
                ctrlPoint.Speed = points.ElementAt(points.Count() - 1).Speed;
                ctrlPoint.Acceleration = points.ElementAt(points.Count() - 1).Acceleration;
                ctrlPoint.DisplayName = points.ElementAt(points.Count() - 1).DisplayName;
                ctrlPoint.ShowNameInGraph = points.ElementAt(points.Count() - 1).ShowNameInGraph;

                // Update the curve
                sector.UpdateCurve();

                // Add the other points :
                for (int i = 1; i < points.Count() - 1; i++)
                {
                    // Create a new control point
                    ProfileControlPoint newPoint = sector.Interpolator.InsertControlPoint(points.ElementAt(i).X, points.ElementAt(i).Position, ProfilePointType.Point);
                    // Only a returned point takes the imported speed, acceleration, name and graph
                    // flag, replacing the values seeded from the curve at insert time.
                    if (newPoint != null)
                    {
                        newPoint.Speed = points.ElementAt(i).Speed;
                        newPoint.Acceleration = points.ElementAt(i).Acceleration;
                        newPoint.DisplayName = points.ElementAt(i).DisplayName;
                        newPoint.ShowNameInGraph = points.ElementAt(i).ShowNameInGraph;
                    }
                }

                // Update the types of the points.
                for (int i = 1; i < points.Count() - 1; i++)
                {
                    // Types are applied only after all inner points are inserted, matching import
                    // index i to ControlPoints[i]. A LineStart or LineEnd is downgraded to Point
                    // when CanBeLineStart or CanBeLineEnd is false.
                    BasePiecewiseProfileControlPoint ctrl_point = sector.ControlPoints[i];
                    ProfilePointType pointType = points.ElementAt(i).Type;
                    if (pointType == ProfilePointType.LineStart && !ctrl_point.CanBeLineStart)
                    {
                        pointType = ProfilePointType.Point;
                    }
                    if (pointType == ProfilePointType.LineEnd && !ctrl_point.CanBeLineEnd)
                    {
                        pointType = ProfilePointType.Point;
                    }
                    ctrl_point.Type = pointType;
                }

                return sector.ControlPoints;
            }
            return null;
        }

        /// <summary>
        /// Creates an interpolator which can interpolate
        /// the given segment.
        /// </summary>
        protected override ISegmentInterpolator GetSegmentInterpolator()
        {
            // Builds a new PiecewiseSegmentedCurve on every call, and Initialize also writes speed
            // and acceleration onto control points that bound straight segments.
            return PiecewiseSegmentedCurve.Initialize(_sector.ControlPoints, this, _sector.ProfileType);
        }

        #region PiecewiseSegmentedCurve class.

        /// <summary>
        /// A sequence of interpolated segments.
        /// </summary>
        protected class PiecewiseSegmentedCurve : ISegmentInterpolator
        {
            /// <summary>
            /// Initializes the polygonal sections with the specified points of control.
            /// </summary>
            /// <param name="controlPoints">Array of control position points.</param>
            public static PiecewiseSegmentedCurve Initialize(
                IEnumerable<BasePiecewiseProfileControlPoint> controlPoints,
                CurveInterpolatorBase<PiecewiseCurve> generator, 
                PiecewiseCurve.SegmentType profileType)
            {
                PiecewiseSegmentedCurve generatedSegments = new PiecewiseSegmentedCurve();

                int pointCount = controlPoints.Count();
                BasePiecewiseProfileControlPoint first = null, second = null;

                // Generate the line segments:
                for (int i = 0; i < pointCount;)
                {
                    // First pass: each valid point that is not LineEnd becomes the candidate
                    // start, and a LineEnd closes a straight segment from it. Points with HasError
                    // are skipped in both roles.
                    if (controlPoints.ElementAt(i).Type != ProfilePointType.LineEnd || 
                        controlPoints.ElementAt(i).HasError)
                    {
                        // Remember the last valid point as the first element of the pair:
                        if (!controlPoints.ElementAt(i).HasError)
                        {
                            first = controlPoints.ElementAt(i);
                        }
                    }
                    else
                    {
                        second = controlPoints.ElementAt(i);
                        if (first != null)   // Only the second element exists? Then ignore.
                        {
                            // Compute the slope:
                            Polynomial line = LineCalculator.Calculate(first.X, first.Position, second.X, second.Position);

                            // Create a polygon segment:
                            LineLinearInterpolator segment = new LineLinearInterpolator(first.X, second.X, line, generator);

                            // Update corresponding speed and zero-acceleration
                            first.Speed = second.Speed = segment.Speed;
                            // Both line ends get the line's slope as speed and zero acceleration.
                            // The second pass uses these as polynomial boundary values, which is
                            // why lines are built first.
                            first.Acceleration = second.Acceleration = 0;

                            // Add it to the list of segments:
                            generatedSegments._segments.Add(segment);
                        }
                        // Found a second element, so can be anything else:
                        first = second;
                    }
                    // The for header has no increment; i advances only here.
                    ++i;
                }

                // Iterate again :
                second = null;
                // Second pass pairs curved segments, starting from the first point; an empty list
                // makes First throw InvalidOperationException.
                first = controlPoints.First();

                // Generate segments :
                double[] pL = null, pR = null;
                for (int i = 1; i < pointCount;)
                {
                    // A valid LineEnd point only moves the start forward, so a curved segment
                    // begins where a line ends. Any other valid point ends a curved segment from
                    // the current start.
                    if (controlPoints.ElementAt(i).Type == ProfilePointType.LineEnd || 
                        controlPoints.ElementAt(i).HasError)
                    {
                        // Remember the last valid point as the first element of the pair:
                        if (!controlPoints.ElementAt(i).HasError)
                        {
                            first = controlPoints.ElementAt(i);
                        }
                    }
                    else
                    {
                        second = controlPoints.ElementAt(i);

                        // Get the number of point and the segment type required :
                        uint segCount = 0;
                        PiecewiseCurve.SegmentType segType;

                        // A profile-wide Linear type is rejected here with ArgumentException.
                        if (profileType == PiecewiseCurve.SegmentType.Linear)
                        {
                            // This case cannot be treated here. 
                            // You need to use the Multi-Axis Interpolation Generator instead.
                            throw new ArgumentException("Invalid control points.");
                        }
                        else if (profileType != PiecewiseCurve.SegmentType.Custom)
                        {
                            // Deg5, Sine and ModifiedSine map to 3 boundary values, Deg7 to 4 and
                            // Deg9 to 5; any other type leaves segCount at 0.
                            segType = profileType;
                            if (profileType == PiecewiseCurve.SegmentType.Deg5 ||
                                profileType == PiecewiseCurve.SegmentType.Sine ||
                                profileType == PiecewiseCurve.SegmentType.ModifiedSine)
                            {
                                segCount = 3;
                            }
                            else if (profileType == PiecewiseCurve.SegmentType.Deg7)
                            {
                                segCount = 4;
                            }
                            else if (profileType == PiecewiseCurve.SegmentType.Deg9)
                            {
                                segCount = 5;
                            }
                        }
                        else
                        {
                            // In a Custom profile the start point's CustomSegmentType decides each
                            // segment, so neighbouring segments can differ.
                            segType = first.CustomSegmentType;

                            if (first.CustomSegmentType == PiecewiseCurve.SegmentType.NotSet ||
                                first.CustomSegmentType == PiecewiseCurve.SegmentType.Sine ||
                                first.CustomSegmentType == PiecewiseCurve.SegmentType.ModifiedSine)
                            {
                                segCount = 3;
                            }
                            else if (first.CustomSegmentType == PiecewiseCurve.SegmentType.Deg7)
                            {
                                segCount = 4;
                            }
                            else if (first.CustomSegmentType == PiecewiseCurve.SegmentType.Deg9)
                            {
                                segCount = 5;
                            }
                        }

                        // Create a segment vector of the value specified :
                        if (segType == PiecewiseCurve.SegmentType.NotSet ||
                            segType == PiecewiseCurve.SegmentType.Deg7 ||
                            segType == PiecewiseCurve.SegmentType.Deg9)
                        {
                            // A polynomial type whose count stayed 0, such as a profile-wide
                            // NotSet, throws here.
                            if (segCount < 3)
                            {
                                throw new ArgumentException("Invalid control point segment type.");
                            }

                            // The boundary vectors are reused across segments and reallocated only
                            // when the needed length changes.
                            if (pL == null || pL.Length != segCount)
                            {
                                pL = LinearAlgebra.CreateVector<double>(segCount);
                                pR = LinearAlgebra.CreateVector<double>(segCount);
                            }

                            // Set the boundary controls :
                            pL[0] = first.Position;
                            // Entries 0 to 2 carry position, speed and acceleration at each end,
                            // including speeds written by the line pass.
                            pL[1] = first.Speed;
                            pL[2] = first.Acceleration;
                            pR[0] = second.Position;
                            pR[1] = second.Speed;
                            pR[2] = second.Acceleration;

                            // Create the polynomial :
                            generatedSegments._segments.Add(
                                new PolynomialInterpolator(
                                        first.X,
                                        second.X,
                                        PolynomialCalculator.Calculate(
                                                first.X,
                                                pL,
                                                second.X,
                                                pR),
                                        generator)
                            );
                        }
                        else if (segType == PiecewiseCurve.SegmentType.Sine)
                        {
                            // Sine segment :
                            generatedSegments._segments.Add(
                                new SineInterpolator(first.X, second.X, first.Position, second.Position, generator)
                            );
                        }
                        else if (segType == PiecewiseCurve.SegmentType.ModifiedSine)
                        {
                            // Modified Sine segment :
                            generatedSegments._segments.Add(
                                new ModifiedSineInterpolator(first.X, second.X, first.Position, second.Position, generator)
                            );
                        }
                        else if (segType == PiecewiseCurve.SegmentType.Linear)
                        {
                            // Line segment :
                            generatedSegments._segments.Add(
                                new LineLinearInterpolator(first.X, second.X, LineCalculator.Calculate(first.X, first.Position, second.X, second.Position), generator)
                            );
                        }
                        else
                        {
                            // Any segment type not handled by the branches above reaches this
                            // throw.
                            throw new ArgumentException("Invalid control points specified.");
                        }
                        // The end of this segment becomes the start of the next.
                        first = second;
                    }
                    ++i;
                }

                // Sort the segments:
                generatedSegments._segments.Sort((a, b) => a.Start.CompareTo(b.Start));

                return generatedSegments;
            }

            /// <summary>
            /// Search the specified segment.
            /// </summary>
            public IPointInterpolator FindSegment(double x)
            {
                // Linear scan over closed ranges, so at a shared boundary the segment earlier in
                // start order wins. For example, x = 2 with [0,2] and [2,4] returns [0,2]. Returns
                // null when no segment covers x.
                foreach (IPointInterpolator i in _segments)
                {
                    if (i.IsInRange(x))
                    {
                        return i;
                    }
                }
                return null; // can not find it
            }

            #region private variable.

            private List<IPointInterpolator> _segments = new List<IPointInterpolator>();  ///< A list of generated segments.
            #endregion

            /// <summary>
            /// Position rises by _h over width _beta in three pieces split at ksi 0.125 and 0.875.
            /// Speed, acceleration and jerk are divided by _beta, _beta² and _beta³ because they
            /// are derivatives with respect to x, not ksi.
            /// </summary>
            private class ModifiedSineInterpolator : IPointInterpolator
            {
                private readonly double _start_x;
                private readonly double _end_x;
                private readonly double _start_y;
                private readonly double _end_y;
                private readonly double _h;
                private readonly double _beta;
                private readonly double _beta_pow_2;
                private readonly double _beta_pow_3;

                private CurveInterpolatorBase<PiecewiseCurve> _generator;

                public ModifiedSineInterpolator(
                    double start_x,
                    double end_x,
                    double start_y,
                    double end_y,
                    CurveInterpolatorBase<PiecewiseCurve> generator)
                {
                    _start_x = start_x;
                    _end_x = end_x;
                    _start_y = start_y;
                    _end_y = end_y;
                    // _h is the rise and _beta the width of the segment; the powers are computed
                    // once for Interpolate.
                    _h = _end_y - _start_y;
                    _beta = _end_x - _start_x;
                    _beta_pow_2 = _beta * _beta;
                    _beta_pow_3 = _beta_pow_2 * _beta;
                    _generator = generator;
                }

                public bool IsInRange(double x)
                {
                    // The range is closed at both ends.
                    return _start_x <= x && _end_x >= x;
                }

                public ProfilePoint Interpolate(double t, double x)
                {
                    double pi = Math.PI;

                    // ksi runs from 0 at the start to 1 at the end; xx turns it back into an
                    // offset and m back into the same fraction, so m equals ksi.
                    double ksi = (x - _start_x) / (_end_x - _start_x);
                    double xx = ksi * _beta;
                    double m = xx / _beta;

                    double p = 0;
                    double sp = 0;
                    double a = 0;
                    double j = 0;

                    // Example ksi = 0: t1 = 0, so p = 0 and sp = 0, and after the offset the point
                    // sits at _start_y with zero speed.
                    if (ksi < 0.125)
                    {
                        double t1 = 4.0 * m * pi;
                        double sint1 = Math.Sin(t1);
                        double cost1 = Math.Cos(t1);

                        p = _h * (0.4399008464884426 * m - 0.035006197094472336 * sint1);
                        sp = (0.4399008464884426 * _h / _beta) * (1 - cost1);
                        a = (5.52795707054409 * _h / _beta_pow_2) * sint1;
                        j = (69.46635728872427 * _h / _beta_pow_3) * cost1;
                    }
                    else if (ksi >= 0.125 && ksi <= 0.875)
                    {
                        // The middle piece, for ksi from 0.125 to 0.875 inclusive, uses its own
                        // phase shifted by π/6.
                        double t2 = 4.0 * pi * xx / (3.0 * _beta) - pi / 6.0;
                        double sint2 = Math.Sin(t2);
                        double cost2 = Math.Cos(t2);

                        p = _h * (0.2800495767557787 + 0.4399008464884426 * m - 0.315055773850251 * cost2);
                        sp = (0.4399008464884426 * _h / _beta) * (1 + 3 * sint2);
                        a = (5.52795707054409 * _h / _beta_pow_2) * cost2;
                        j = -(23.155452429574755 * _h / _beta_pow_3) * sint2;
                    }
                    else
                    {
                        // At ksi = 1, t3 = 2π, so the sine term is 0 and the two constants sum to
                        // 1, giving p = _h, which becomes _end_y after the offset.
                        double t3 = 2.0 * pi * (2.0 * m - 1);
                        double cost3 = Math.Cos(t3);
                        double sint3 = Math.Sin(t3);

                        p = _h * (0.5600991535115574 + 0.4399008464884426 * m - 0.035006197094472336 * sint3);
                        sp = (0.4399008464884426 * _h / _beta) * (1 - cost3);
                        a = (5.52795707054409 * _h / _beta_pow_2) * sint3;
                        j = (69.46635728872427 * _h / _beta_pow_3) * cost3;
                    }

                    // The pieces compute the rise relative to the segment start, so the start
                    // height is added last.
                    p += _start_y;
                    return new ProfilePoint(t, _generator, p, sp, a, j);
                }

                /// <summary>
                /// Used to sort the segment list.
                /// </summary>
                public double Start
                {
                    get { return _start_x; }
                }
            }

            /// <summary>
            /// Non uniform sinus shaped section.
            /// </summary>
            private class SineInterpolator : IPointInterpolator
            {
                private double _start_x;
                private double _end_x;
                private double _start_y;
                private double _end_y;

                private CurveInterpolatorBase<PiecewiseCurve> _generator;

                public SineInterpolator(
                    double start_x,
                    double end_x,
                    double start_y,
                    double end_y,
                    CurveInterpolatorBase<PiecewiseCurve> generator)
                {
                    _start_x = start_x;
                    _end_x = end_x;
                    _start_y = start_y;
                    _end_y = end_y;
                    _generator = generator;
                }

                /// <summary>
                /// Check if x is in the range of this section.
                /// </summary>
                public bool IsInRange(double x)
                {
                    return _start_x <= x && _end_x >= x;
                }

                /// <summary>
                /// Interpolates the sinus section.
                /// </summary>
                public ProfilePoint Interpolate(double t, double x)
                {
                    // ksi is mapped back to x, so x keeps its value up to rounding.
                    double ksi = (x - _start_x) / (_end_x - _start_x);
                    x = _start_x + (_end_x - _start_x) * ksi;
                    // angle sweeps 0 to 2π across the segment.
                    double angle = (x - _start_x) * Math.PI * 2.0 / (_end_x - _start_x);
                    // lineCoef is the average slope.
                    double lineCoef = (_end_y - _start_y) / (_end_x - _start_x);
                    // lineFree cancels lineCoef·_start_x so position is measured from the segment
                    // start.
                    double lineFree = -(_end_y - _start_y) * _start_x / (_end_x - _start_x);

                    // Example: x from 0 to 2 and y from 0 to 4 gives slope 2. At x = 1 the angle
                    // is π, so p = 2 and sp = (1 − (−1))·2 = 4.
                    double p = _start_y + (x - (_end_x - _start_x) * Math.Sin(angle) / 2.0 / Math.PI) * lineCoef + lineFree;
                    // Speed is 0 at both ends and peaks at twice the slope in the middle.
                    double sp = (1.0 - Math.Cos(angle)) * lineCoef;
                    double a = (Math.PI * 2.0 * lineCoef * Math.Sin(angle) / (_end_x - _start_x));
                    double j = (lineCoef * Math.Pow(Math.PI * 2.0 / (_end_x - _start_x), 2.0) * Math.Cos(angle));

                    return new ProfilePoint(t, _generator, p, sp, a, j);
                }

                public double Start
                {
                    get { return _start_x; }
                }
            }

            /// <summary>
            /// A polynomial section.
            /// </summary>
            private class PolynomialInterpolator : IPointInterpolator
            {
                private double _start_x;
                private double _end_x;
                Polynomial _position;
                Polynomial _speed;
                Polynomial _acceleration;
                Polynomial _jerk;

                private CurveInterpolatorBase<PiecewiseCurve> _generator;

                public PolynomialInterpolator(
                    double start_x,
                    double end_x,
                    Polynomial polynomial,
                    CurveInterpolatorBase<PiecewiseCurve> generator)
                {
                    _start_x = start_x;
                    _end_x = end_x;
                    _position = polynomial;
                    // The derivatives are taken once here and evaluated at the absolute x, not a
                    // normalized one.
                    _speed = _position.Derivative();
                    _acceleration = _speed.Derivative();
                    _jerk = _acceleration.Derivative();
                    _generator = generator;
                }

                /// <summary>
                /// Check if x is in the range of this section.
                /// </summary>
                public bool IsInRange(double x)
                {
                    return _start_x <= x && _end_x >= x;
                }

                public ProfilePoint Interpolate(double t, double x)
                {
                    return new ProfilePoint(
                        t,
                        _generator,
                        _position.EvaluateAt(x),
                        _speed.EvaluateAt(x),
                        _acceleration.EvaluateAt(x),
                        _jerk.EvaluateAt(x)
                    );
                }

                public double Start
                {
                    get { return _start_x; }
                }
            }

            /// <summary>
            /// A linear section.
            /// </summary>
            private class LineLinearInterpolator : IPointInterpolator
            {
                private double _start_x;
                private double _end_x;
                Polynomial _position;
                double _speed;

                private CurveInterpolatorBase<PiecewiseCurve> _generator;

                public LineLinearInterpolator(
                    double start_x,
                    double end_x,
                    Polynomial polynomial,
                    CurveInterpolatorBase<PiecewiseCurve> generator)
                {
                    _start_x = start_x;
                    _end_x = end_x;
                    _position = polynomial;
                    // A line's derivative is constant, so evaluating it at the start gives the
                    // speed for the whole segment.
                    _speed = _position.Derivative().EvaluateAt(_start_x);
                    _generator = generator;
                }

                /// <summary>
                /// Read by Initialize's first pass to set the speed of both line end points.
                /// </summary>
                public double Speed => _speed;

                /// <summary>
                /// The parameter named t is compared as an x value, like the other IsInRange
                /// methods.
                /// </summary>
                public bool IsInRange(double t)
                {
                    return _start_x <= t && _end_x >= t;
                }

                public ProfilePoint Interpolate(double t, double x)
                {
                    // Acceleration and jerk are 0 on a straight segment.
                    return new ProfilePoint(
                        t,
                        _generator,
                        _position.EvaluateAt(x),
                        _speed,
                        0,
                        0
                    );
                }

                public double Start
                {
                    get { return _start_x; }
                }
            }

        }

        #endregion
    }
}
