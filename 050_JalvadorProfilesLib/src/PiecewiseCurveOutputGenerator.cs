/*
 * Turns a piecewise sector's control points into a sampled cam table. Generate checks the order of
 * the points' X values. PiecewiseSegmentedCurve.Initialize then builds straight segments, each
 * ending at a LineEnd, and quintic (penta polynomial) segments over the remaining gaps. Each table
 * index is mapped to a relative X in [0,1], converted, and evaluated on the segment that covers
 * it. The insertion check converts canvas coordinates back to profile space and picks the index
 * after the last point at or before the new X, refusing to split a line pair. Insertion and
 * removal both record undo actions on the sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvadorCommunicationsLibrary.Profiles;
using Jalvador.ProfilesLib.Rendering;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib
{
  class PiecewiseCurveOutputGenerator : OutputGeneratorBase<PiecewiseCurveSector>
  {
    /// <summary>
    /// Common contract for one segment: IsInRange tests a converted X against the segment's bounds,
    /// Interpolate builds the profile point there, and Start is the key used to sort segments.
    /// </summary>
    private interface IPointInterpolator
    { 
      ProfilePoint Interpolate(double relativeX, double x);
      bool IsInRange(double relativeX);

      double Start { get; }
    }

    /// <summary>
    /// Holds the data specifig to z linear or penta polynomial curve.
    /// </summary> 
    class PiecewiseSegmentedCurve
    { 
      /// <summary>
      /// Quintic segment whose position, speed and acceleration come from the polynomial and its
      /// first and second derivatives, each derived once in the constructor so evaluation needs no
      /// further differentiation.
      /// </summary>
      private class PentaPolynomialInterpolator : IPointInterpolator
      { 
        // Start x.
        private double _start_x;

        // End x.
        private double _end_x;

        private Polynomial _position;
        private Polynomial _speed;
        private Polynomial _acceleration;
        OutputGeneratorBase<PiecewiseCurveSector> _generator;

        public PentaPolynomialInterpolator(double start_x, double end_x, Polynomial polynomial, OutputGeneratorBase<PiecewiseCurveSector> generator)
        {
          _start_x = start_x;
          _end_x = end_x;
          _position = polynomial;
          _speed = _position.Derivative();
          _acceleration = _speed.Derivative();
          _generator = generator;
        }

        /// <summary>
        /// Both bounds are inclusive, so an X shared by two neighbouring segments is in range for
        /// both; FindSegment settles this by list order.
        /// </summary>
        public bool IsInRange(double x)
        {
          return (_start_x <= x) && (_end_x >= x);
        }

        /// <summary>
        /// relativeX is only stored on the result, while the polynomials are evaluated at the
        /// converted x.
        /// </summary>
        public ProfilePoint Interpolate(double relativeX, double x)
        {
          return new ProfilePoint(relativeX, _generator, _position.EvaluateAt(x), _speed.EvaluateAt(x), _acceleration.EvaluateAt(x));
        }

        public double Start
        {
          get
          {
            return _start_x;
          }
        }
      }

      /// <summary>
      /// Straight segment: its speed is one constant and its acceleration is always zero.
      /// </summary>
      private class LineLinearInterpolator : IPointInterpolator
      { 
        // Start x.
        private double _start_x;

        // End x.
        private double _end_x;

        private Polynomial _position;
        private double _speed;
        OutputGeneratorBase<PiecewiseCurveSector> _generator;

        public LineLinearInterpolator(double start_x, double end_x, Polynomial polynomial, OutputGeneratorBase<PiecewiseCurveSector> generator)
        {
          _start_x = start_x;
          _end_x = end_x;
          _position = polynomial;
          // The derivative of a straight line is constant, so evaluating it once at the start
          // gives the speed for the whole segment.
          _speed = _position.Derivative().EvaluateAt(_start_x);
          _generator = generator;
        }

        public double Speed
        {
          get
          { 
            return _speed;
          }
        }

        public bool IsInRange(double relativeX)
        {
          return (_start_x <= relativeX) && (_end_x >= relativeX);
        }

        public ProfilePoint Interpolate(double relativeX, double x)
        { 
          return new ProfilePoint(relativeX, _generator, _position.EvaluateAt(x), _speed, 0);
        }


        public double Start 
        { 
          get 
          { 
            return _start_x;
          }
        }
      }

      /// <summary>
      /// Sorted by Start at the end of Initialize, so at a shared boundary FindSegment returns the
      /// segment that starts lower.
      /// </summary>
      List<IPointInterpolator> _segments = new List<IPointInterpolator>();

      /// <summary>
      /// Builds segments in two passes and skips any point with HasError. The order matters: the
      /// line pass writes each line's speed and zero acceleration into both of its end points, and
      /// the quintic pass then uses those values as boundary conditions, so curves meet lines with
      /// matching speed and no acceleration jump.
      /// </summary>
      public static PiecewiseSegmentedCurve Initialize(IEnumerable<PiecewiseCurveSector.PiecewiseProfileControlPoint> controlPoints, OutputGeneratorBase<PiecewiseCurveSector> generator)
      {
        PiecewiseSegmentedCurve ret = new PiecewiseSegmentedCurve();

        int count = controlPoints.Count();
        PiecewiseCurveSector.PiecewiseProfileControlPoint prev = null;
        PiecewiseCurveSector.PiecewiseProfileControlPoint curr = null;
        // Create Interpolators for all line segments.

        // Go until the last control point.
        // It should be Point, because the last line period continues after this point.
        for (int i = 0; i < count; ++i)
        {
          // Only a LineEnd closes a line; any other valid point just becomes the candidate start
          // of the next line.
          if (controlPoints.ElementAt(i).Type != ProfilePointType.LineEnd || controlPoints.ElementAt(i).HasError)
          {
            if (!controlPoints.ElementAt(i).HasError)
              prev = controlPoints.ElementAt(i);
            continue;
          }

          curr = controlPoints.ElementAt(i);
          if (prev != null)
          {
            // Calculate a line segment from the previous point to the current one.
            Polynomial linePolynomial = LineCalculator.Calculate(prev.X, prev.Position, curr.X, curr.Position);

            LineLinearInterpolator interpolator = new LineLinearInterpolator(prev.X, curr.X, linePolynomial, generator);
            // Both end points get the line's slope; for a line through (0.2, 10) and (0.4, 30)
            // that is 20 / 0.2 = 100.
            prev.Speed = curr.Speed = interpolator.Speed;
            prev.Acceleration = curr.Acceleration = 0;
            
            ret._segments.Add(interpolator);
          }

          prev = curr;
        }

        curr = null;
        // The quintic pass starts from the first point, so the span before the first line is
        // covered by a curve.
        prev = controlPoints.First();

        // Create Interpolators for all curve segments.
        // The last control point might be point, because it should be continued from the last segment.
        for (int i = 1; i < count; ++i)
        {
          // A LineEnd starts no curve of its own but becomes prev, so the next curve leaves the
          // line from its end with the speed written in the first pass.
          if (controlPoints.ElementAt(i).Type == ProfilePointType.LineEnd || controlPoints.ElementAt(i).HasError)
          {
            if(!controlPoints.ElementAt(i).HasError)
              prev = controlPoints.ElementAt(i);
            continue;
          }

          curr = controlPoints.ElementAt(i);

          // Each curve matches position, speed and acceleration at both end points; a curve ending
          // at a point that opens a line takes the speed the line pass wrote there.
          PentaPolynomialInterpolator interpolator = new PentaPolynomialInterpolator(prev.X, curr.X, PentaPolynomialCalculator.Calculate(prev.X, prev.Position, prev.Speed, prev.Acceleration, curr.X, curr.Position, curr.Speed, curr.Acceleration), generator);
          ret._segments.Add(interpolator);
          prev = curr;
        }

        // Sort segments by start.
        ret._segments.Sort((IPointInterpolator a, IPointInterpolator b) =>
        {
          return a.Start.CompareTo(b.Start);
        });

        return ret;
      }

      /// <summary>
      /// Linear scan that returns null when X lies outside every segment, for example before the
      /// first valid point.
      /// </summary>
      public IPointInterpolator FindSegment(double x)
      { 
        foreach(IPointInterpolator segment in _segments)
        { 
          if(segment.IsInRange(x))
            return segment;
        }

        return null;
      }
    }

    /// <summary>
    /// Maps a relative table X through the base class Convert into the segments' coordinate space,
    /// then evaluates the segment that covers it; an X outside every segment throws
    /// ArgumentException.
    /// </summary>
    private ProfilePoint Interpolate(double relativeX, PiecewiseSegmentedCurve interpolator)
    {       
      double interpolationInputX = relativeX;
      double interpolationInputY = 0;
      Convert(ref interpolationInputX, ref interpolationInputY);

      // Check where control point lands.
      IPointInterpolator segment = interpolator.FindSegment(interpolationInputX);
      if (segment != null)        
        return segment.Interpolate(relativeX, interpolationInputX);
      throw new ArgumentException("relativeX");
    }

    /// <summary>
    /// Initializes a new <see cref="PiecewiseCurveOutputGenerator"/>.
    /// </summary>
    /// <param name="sector">The profile sector associated with this generator.</param>
    /// <param name="generatePoints"><b>True</b> if table points should be generated.</param>
    public PiecewiseCurveOutputGenerator(PiecewiseCurveSector sector, bool generatePoints)
      : base(sector, new OutputType[] { OutputType.Points, OutputType.CamLink })
    {
      // Without generatePoints the table stays empty until Update is called later.
      if (generatePoints)
        Update();
    }


    /// <summary>
    /// Converts internal piecewise curve control points to profile control points.
    /// </summary>
    /// <param name="source">Collection of internal piecewise control points.</param>
    /// <returns>Collection of converted control points.</returns>
    IEnumerable<ProfileControlPoint> ConvertControlPoints(PiecewiseCurveSector source)
    {
      // The points are updated in place and the same collection is returned.
      int length = source.ControlPoints.Count;
      for (int i = 0; i < length; ++i)
      {
        PiecewiseCurveSector.PiecewiseProfileControlPoint sourcePoint = source.ControlPoints[i];
        bool isFirst = i == 0;
        bool isLast = i == length - 1;

        // Lock point, if it's the first or the last point in piecewise curve and the Movement type is not set to None.
        bool isXLock = (isFirst || isLast) && !(source.MoveType == MovementType.None);

        // Never lock y axis.
        bool isYLock = false;

        // With any movement type other than None, only the first and last points are X-locked; for
        // three points that is index 0 and index 2. Y is never locked.
        sourcePoint.IsXLocked = isXLock;
        sourcePoint.IsYLocked = isYLock;
      }

      return source.ControlPoints;
    }

    /// <summary>
    /// Performs generation of camming table positions and control points.
    /// </summary>
    /// <param name="positions">Generated positions.</param>      
    /// <param name="controlPoints">Control points corresponding to table positions.</param>
    protected override void Generate(PiecewiseCurveSector sector
                                   , ref ProfilePoint[] positions
                                   , ref IEnumerable<ProfileControlPoint> controlPoints
                                   , ref Dictionary<OutputType, ICommandCodeOutput> outputs)
    {
      // Property changes made during generation are queued and raised together when the
      // suppression is disposed.
      using (sector.SuppressEvents(true))
      {
        // The outputs dictionary is rebuilt on every call with one Points and one CamLink output.
        outputs = new Dictionary<OutputType, ICommandCodeOutput>();
        outputs.Add(OutputType.Points, new PointsCodeOutput(sector));
        outputs.Add(OutputType.CamLink, new CamLinkCodeOutput(sector));

        // Check control point validity.
        int validPoints = 0;
        // Holds the last point that passed the check, so an invalid point never becomes the
        // reference for the next one.
        PiecewiseCurveSector.PiecewiseProfileControlPoint validPreviousPoint = null;

        // Clean point errors.
        foreach (PiecewiseCurveSector.PiecewiseProfileControlPoint a in sector.ControlPoints)
          a.PointError = String.Empty;

        // Check point for correct X coordinate.
        for (int i = 0; i < sector.ControlPoints.Count; ++i)
        {
          PiecewiseCurveSector.PiecewiseProfileControlPoint point = sector.ControlPoints[i];
          // Example: for RelativeX 0, 0.5, 0.4, 1 the third point gets the ordering error, 1 is
          // still compared with 0.5 and passes, leaving three valid points. Equal X values also
          // fail because the comparison is >=.
          if (point.RelativeX < 0 || point.RelativeX > 1)
          {
            // Handle error.
            point.PointError = Localizable.StrXValueOutOfRange;
          }
          else if (validPreviousPoint != null && validPreviousPoint.RelativeX >= point.RelativeX)
          {
            // Handle error.
            point.PointError = Localizable.StrXValueShouldBeGreaterOrEqualThanPreviousPointSXValue;
          }
          else
          {
            // Point is layed out correctly.
            validPreviousPoint = point;
            ++validPoints;
          }
        }

        MinTablePointValue = ProfileHorizontalDimension.FindMinValue(sector, sector.Move);
        MaxTablePointValue = ProfileHorizontalDimension.FindMaxValue(sector, sector.Move);

        foreach (PiecewiseCurveSector.PiecewiseProfileControlPoint a in sector.ControlPoints)
          a.RaiseChangedEvent("X");

        // One section needs at least two valid points. With fewer, the control points still get
        // their locks, but the table is empty.
        int section = validPoints - 1;
        if (section < 1)
        {
          controlPoints = ConvertControlPoints(sector);
          positions = new ProfilePoint[0];
          return;
        }

        uint length = sector.TableLength;
        // Receives all control points, including ones with errors, which Initialize skips by
        // HasError.
        PiecewiseSegmentedCurve interpolator = PiecewiseSegmentedCurve.Initialize(sector.ControlPoints, this);
        ProfilePoint[] tablePositions = new ProfilePoint[length];

        // Interpolate positions for every table point.
        for (uint i = 0; i < length; ++i)
        {
          // Spreads samples evenly over [0,1] with both ends included; with the default length of
          // 101, index 50 gives 0.5.
          double relativeX = (double)i / (double)(length - 1);
          // Throws when a sample falls outside every segment.
          tablePositions[i] = Interpolate(relativeX, interpolator);
        }

        positions = tablePositions;
        controlPoints = ConvertControlPoints(sector);
      }
    }

    /// <summary>
    /// Insertion is allowed exactly when the shared check returns an empty message; the index and
    /// converted coordinates are discarded here.
    /// </summary>
    protected override bool CanInsertControlPoint(PiecewiseCurveSector sector, double x, double y, ProfilePointType pointType)
    {
      int insertIndex = -1;
      double xx = x;
      double yy = y;
      string result = InsertControlPointCheckCore(sector, x, y, pointType, out insertIndex, out xx, out yy);
      return String.IsNullOrEmpty(result);
    }

    /// <summary>
    /// Shared by CanInsertControlPoint and InsertControlPoint. On success it returns an empty
    /// string, with insertIndex after the preceding point and x, y in profile coordinates;
    /// otherwise it returns a localized message.
    /// </summary>
    string InsertControlPointCheckCore(PiecewiseCurveSector sector, double inputX, double inputY, ProfilePointType pointType, out int insertIndex, out double x, out double y)
    {
      insertIndex = -1;

      // Input arrives in canvas coordinates, and ConvertBack through the generator's own transform
      // turns it into profile coordinates before any range check.
      ICoordTransform transform = (ICoordTransform)this;
      x = inputX;
      y = inputY;

      //first convert it from canvas coordinates to profile coordinates
      transform.ConvertBack(ref x, ref y);

      double _minTablePointValue = MinTablePointValue;
      double _maxTablePointValue = MaxTablePointValue;

      // The message is formatted with the table's min and max values rather than 0 and 1.
      if (x < 0 || x > 1)
        return String.Format(Localizable.StrNewPointXCoordinateShouldBeInTheRange_0_1_
                             , _minTablePointValue
                             , _maxTablePointValue);

      //find the first control point with X value less than point's x

      PiecewiseCurveSector.PiecewiseProfileControlPoint p = null;
      // After the range check only X exactly 0 or 1 reaches these two branches. 0 anchors on the
      // first point, and 1 on the second-to-last point, so the new point goes before the last one.
      if (x <= 0)
      {
        p = sector.ControlPoints.First();
      }
      else if (x >= 1)
      {
        p = sector.ControlPoints.ElementAt(sector.ControlPoints.Count - 2);
      }
      else
      {
        // Stops at the first point past x, so p is the last point at or before it; points at 0,
        // 0.3 and 1 with x 0.5 give p at index 1.
        foreach (PiecewiseCurveSector.PiecewiseProfileControlPoint _p in sector.ControlPoints)
        {
          if (_p.RelativeX > x)
            break;
          p = _p;
        }
      }

      // If no point precedes x, p stays null, and a negative index falls through to the error
      // message below.
      insertIndex = sector.ControlPoints.IndexOf(p);

      if (insertIndex >= 0)
      {
        //check if point type allow's such custom insert or not
        if (pointType != ProfilePointType.LineEnd &&
            sector.ControlPoints.Count > insertIndex &&
            sector.ControlPoints[insertIndex].Type == ProfilePointType.LineStart)
        {
          // The point after a LineStart must be the LineEnd of its pair, so only a LineEnd may be
          // inserted there.
          return Localizable.StrCanNotInsertNewPointBetweenExistingLineEnds;
        }

        // The new point goes after p, so index 1 becomes 2.
        insertIndex++; // increment insertion index
        return String.Empty;
      }
      return String.Format(Localizable.StrCanNotInsertControlPointWithTheSpecifiedCoordinates_0_1_, inputX, inputY);
    }

    /// <summary>
    /// Passes the original canvas coordinates into the check and gets profile coordinates back in x
    /// and y. The new point is placed in profile space, while the undo record keeps the canvas
    /// values. A failed check throws ApplicationException with its message.
    /// </summary>
    protected override ProfileControlPoint InsertControlPoint(PiecewiseCurveSector sector, double x, double y, ProfilePointType pointType)
    {
      int insertIndex = -1;
      double xx = x;
      double yy = y;
      string result = InsertControlPointCheckCore(sector, xx, yy, pointType, out insertIndex, out x, out y);
      if (!String.IsNullOrEmpty(result))
        throw new ApplicationException(result);

      // A new point starts with zero speed and acceleration.
      PiecewiseCurveSector.PiecewiseProfileControlPoint newPoint = new PiecewiseCurveSector.PiecewiseProfileControlPoint(sector, x, y, 0, 0, pointType);
      sector.ControlPoints.Insert(insertIndex, newPoint);

      //for undo mechanism
      //NOTE: here we record original mouse coordinates, to be able to redo insertion (see ProfileEditAction_InsertPoint.Redo())
      sector.UndoManager.OnActionExecuted(new ProfileEditAction_InsertPoint(xx, yy, pointType, newPoint));

      return newPoint;
    }

    /// <summary>
    /// Points that are not in the sector or are not piecewise points are ignored without error.
    /// </summary>
    protected override void RemoveControlPoint(PiecewiseCurveSector sector, ProfileControlPoint controlPoint)
    {
      if (!sector.ControlPoints.Contains(controlPoint) || !(controlPoint is PiecewiseCurveSector.PiecewiseProfileControlPoint))
        return;

      var ppoint = controlPoint as PiecewiseCurveSector.PiecewiseProfileControlPoint;

      // The type is reset to a plain Point before the undo action captures the point and the point
      // leaves the collection.
      ppoint.Type = ProfilePointType.Point;

      //for undo mechanism
      sector.UndoManager.OnActionExecuted(new ProfileEditAction_RemoveControlPoint(ppoint));

      sector.ControlPoints.Remove(ppoint);
    }

    /// <summary>
    /// Always true for piecewise sectors.
    /// </summary>
    public override bool CanInsertControlPoints
    {
      get
      {
        return true;
      }
    }
  }
}
