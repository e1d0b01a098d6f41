/*
 * Builds and owns the plot area of a curves view, which PlotRenderer draws. UpdatePlotWindow
 * removes the earlier grid children and rebuilds them from LeftTop, Size and a screen transform:
 * dashed major and minor lines, value labels, an axis-name label and a legend. Grid spacing is
 * measured in the logical units of an anchor curve, which is the first visible curve or else the
 * first curve. CalculateRangeAndStep picks a step of 1 or 5 times a power of ten and widens the
 * range to whole steps. Each visible curve reads its own transform for the horizontal-line labels,
 * so up to four curves get their own values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    public class CanvasObjectPlot : CanvasObjectBase
    {
        private PlotRenderer _renderer;

        private const int NUM_GRID_QUADS = 10;

        /// <summary>
        /// One font instance that every grid value label shares.
        /// </summary>
        private Font _gridLineLabelsfont = new Font("Arial", 8);

        /// <summary>
        /// The axis name shown with the plot. UpdateCoordinateSystem sets it, and it is read only
        /// when UpdatePlotWindow runs, so set it first.
        /// </summary>
        private string _horizontalDim;

        /// <summary>
        /// An alignment pair for one horizontal-line label slot. Slot 0 goes at the left end of the
        /// line, and every other slot at the right end.
        /// </summary>
        private struct HorizontalLabelPosition
        {
            public System.Drawing.StringAlignment alignment;
            public System.Drawing.StringAlignment lineAlignment;
        }

        internal CanvasObjectPlot(ICurvesView view, IViewSettings viewSettings)
            : base(CoordTransform.Identity, viewSettings)
        {
            // Both counts are used as a modulus when choosing which lines get labels. A count of 1
            // labels every line and 2 labels every other line; 0 must not be used, since the
            // modulus would divide by zero.
            HorizontalLinesSkipCount = VerticalLinesSkipCount = 1;

            View = view;
            _renderer = new PlotRenderer(this);

            ApplyColorScheme();
        }

        public ICurvesView View { get; private set; }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            BackgroundColor = ViewSettings.GetColor("PlotBackgroundColor");
        }

        /// <summary>
        /// The plot rectangle in screen pixels. If its width or height is zero or less,
        /// UpdatePlotWindow leaves the plot with no grid.
        /// </summary>
        public System.Drawing.Point LeftTop { get; set; }
        public System.Drawing.Size Size { get; set; }

        public override ICanvasObjectRenderer Renderer
        {
            get
            {
                return _renderer;
            }
        }

        /// <summary>
        /// As UpdatePlotWindow uses them, VerticalLinesSkipCount thins the labels on horizontal
        /// lines and HorizontalLinesSkipCount thins the labels on vertical lines.
        /// </summary>
        public uint VerticalLinesSkipCount { get; set; }
        public uint HorizontalLinesSkipCount { get; set; }

        /// <summary>
        /// Chooses the transform that grid steps are measured in. That is the first visible curve's
        /// transform, else the first curve's, else Identity when there is no source or no curve.
        /// </summary>
        internal ICoordTransform GetAnchorTransform()
        {
            var firstCurve = View.CurvesSource != null ? View.CurvesSource.Curves.FirstOrDefault(c => c.IsVisible) : null;
            var transform = (firstCurve != null) ? firstCurve.CoordTransform
                            : ((View.CurvesSource != null) ? View.CurvesSource.Curves.FirstOrDefault()?.CoordTransform : null);
            return transform ?? CoordTransform.Identity;
        }

        internal void CalculateStartAndStep(ICoordTransform screnToNormalized, out double startX, out double startY, out double stepX, out double stepY, out uint numLinesX, out uint numLinesY)
        {
            CalculateStartAndStep(screnToNormalized, GetAnchorTransform(), out startX, out startY, out stepX, out stepY, out numLinesX, out numLinesY);
        }

        /// <summary>
        /// Maps the plot corners from screen pixels to plot coordinates, then into the anchor's
        /// logical units. It rounds each axis outward to whole steps there and counts the steps
        /// that span the range. It then maps the start and a one-step offset back, so every output
        /// is in plot coordinates. Example: logical X from 0.3 to 7.3 gives step 1, a range of 0 to
        /// 8 and numLinesX 8.
        /// </summary>
        internal void CalculateStartAndStep(ICoordTransform screnToNormalized, ICoordTransform normalizedToLogical, out double startX, out double startY, out double stepX, out double stepY, out uint numLinesX, out uint numLinesY)
        {
            // An axis whose span is too small for CalculateRangeAndStep keeps a step of 0 from
            // here.
            startX = startY = stepX = stepY = 0;
            numLinesY = numLinesX = 0;

            double minX = LeftTop.X;
            double minY = LeftTop.Y;
            double maxX = (LeftTop.X + Size.Width);
            double maxY = (LeftTop.Y + Size.Height);

            // ConvertBack takes screen pixels into plot coordinates. UpdatePlotWindow uses Convert
            // for the opposite direction when it tests positions against pixel rectangles.
            screnToNormalized.ConvertBack(ref minX, ref minY);
            screnToNormalized.ConvertBack(ref maxX, ref maxY);

            normalizedToLogical.ConvertBack(ref minX, ref minY);
            normalizedToLogical.ConvertBack(ref maxX, ref maxY);

            CalculateRangeAndStep(ref minX, ref maxX, ref stepX);
            CalculateRangeAndStep(ref minY, ref maxY, ref stepY);

            startX = minX;
            startY = minY;

            // Taking the absolute span lets the counting below work whichever way an axis runs,
            // since min may be larger than max after conversion.
            double dx = Math.Abs(maxX - minX);
            double dy = Math.Abs(minY - maxY);

            numLinesX = numLinesY = 0;

            // Finds the smallest count whose total covers the span. With a span of 8 and a step of
            // 1 it stops at 8, because 8 * 1 < 8 is false.
            while (numLinesX * stepX < dx)
            {
                ++numLinesX;
            }

            while (numLinesY * stepY < dy)
            {
                ++numLinesY;
            }

            // The step is converted as the distance between two converted points. A transform can
            // offset as well as scale, and this removes the offset from the result.
            double x1 = startX;
            double x2 = startX + stepX;
            double y1 = startY;
            double y2 = startY + stepY;

            normalizedToLogical.Convert(ref startX, ref startY);
            normalizedToLogical.Convert(ref x1, ref y1);
            normalizedToLogical.Convert(ref x2, ref y2);

            stepX = Math.Abs(x2 - x1);
            stepY = Math.Abs(y2 - y1);
        }

        /// <summary>
        /// Brackets the value between two neighbouring multiples of step by walking out from zero,
        /// then returns the lower or the upper one. A negative value flips the step so the walk
        /// goes downward. Example: 7.3 with step 5 stops at 5..10; -7.3 stops at -10..-5. A value
        /// already on a multiple, such as 5 with step 5, stops at 0..5. Each loop pass moves one
        /// step, so the work grows with |value| / step.
        /// </summary>
        private static double FindNearest(double value, double step, bool findSmallerValue)
        {

            if (value < 0)
            {
                step *= -1;
            }

            double prev = Math.Min(0d, step);
            double next = Math.Max(0d, step);

            while (value < prev || value > next)
            {
                prev += step;
                next += step;
            }

            if (findSmallerValue)
            {
                return prev;
            }
            return next;
        }

        private static void Swap(ref double a, ref double b)
        {
            double t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// Chooses a step for the span |max - min| and moves min and max outward to multiples of
        /// it, keeping their order. When the span is 5e-323 or less it returns false and changes
        /// nothing. Spans under 10 shrink the step from 1 by halving, then dividing by five, in
        /// turn (0.5, 0.1, 0.05...) until ten steps fit within 1.5 spans. Example: span 3 goes 1,
        /// 0.5, 0.1 and stops at 0.1.
        /// </summary>
        internal static bool CalculateRangeAndStep(ref double minValue, ref double maxValue, ref double step)
        {
            double dif = Math.Abs(maxValue - minValue);

            if (dif > 5e-323)
            {
                double quarterOfRange = dif / 10;

                step = 1;

                if (step > quarterOfRange)
                {
                    double tempB = 5;
                    double tempC = 2;

                    while (step * 10 > dif * 1.5)
                    {
                        step /= tempC;
                        Swap(ref tempC, ref tempB);
                    }
                }
                else
                {
                    double tempB = 2;
                    double tempC = 5;

                    // Alternately multiplying by five and doubling gives 5, 10, 50, 100 and so on,
                    // until ten steps reach half the range. E.g. range 70 ends at step 5.
                    while (step * 10 < dif * 0.5)
                    {
                        step *= tempC;
                        Swap(ref tempC, ref tempB);
                    }
                }

                // Min is rounded down when min < max and up when the axis is reversed. Max is then
                // rounded the other way, judged against the already rounded min, so the range only
                // grows.
                minValue = FindNearest(minValue, step, minValue < maxValue);
                maxValue = FindNearest(maxValue, step, minValue > maxValue);
                return true;
            }
            return false;
        }

        private Font CalculateVerticalFont(ICoordTransform localToScreenTransform)
        {
            return new Font("Arial", 8, FontStyle.Bold);
        }

        public void UpdateCoordinateSystem(string horizontalDimensionName)
        {
            _horizontalDim = horizontalDimensionName;
        }

        /// <summary>
        /// Picks the number of decimals from the size of one label step. A step of 10 or more gives
        /// F0, 1 or more gives F1, 0.1 gives F2, 0.01 gives F3, 0.001 gives F4, and smaller steps
        /// use e1. If the value printed that way is longer than the seven characters of "-d.dddd",
        /// e1 is used instead. Example: step 10 with value 12345678 prints eight characters, so it
        /// switches to e1.
        /// </summary>
        private static string ChooseFormatString(double step, double value, double epsilon)
        {
            string result = string.Empty;
            if (DoubleExtensions.IsGreaterOrEqual(step, 10, epsilon))
            {
                result = "F0";
            }
            else if (DoubleExtensions.IsGreaterOrEqual(step, 1, epsilon))
            {
                result = "F1";
            }
            else if (DoubleExtensions.IsGreaterOrEqual(step, 0.1, epsilon))
            {
                result = "F2";
            }
            else if (DoubleExtensions.IsGreaterOrEqual(step, 0.01, epsilon))
            {
                result = "F3";
            }
            else if (DoubleExtensions.IsGreaterOrEqual(step, 0.001, epsilon))
            {
                result = "F4";
            }
            else
            {
                result = "e1";
            }

            if (value.ToString(result).Length > "-d.dddd".Length)
            {
                result = "e1";
            }
            return result;
        }

        /// <summary>
        /// Makes the two value labels for a vertical line at plot x, both showing the anchor
        /// curve's logical X. The logical width of one step, found by converting x and x + step,
        /// sets the number format and an epsilon of a thousandth of the step.
        /// </summary>
        private IEnumerable<ICanvasObject> CreateVerticalGridLineLabels(double x, double step, double top, double bottom)
        {
            List<ICanvasObject> result = new List<ICanvasObject>();

            double startX = x;
            double endX = x + step;
            double startY = top;
            double endY = top;

            var transform = GetAnchorTransform();

            transform.ConvertBack(ref endX, ref endY);
            transform.ConvertBack(ref startX, ref startY);

            double diffX = Math.Abs(endX - startX);

            double epsilon = diffX / 1000;

            // Values within epsilon of zero become exactly 0, so rounding noise prints as 0 and
            // not as a tiny number.
            if (Math.Abs(startX) < epsilon)
            {
                startX = 0;
            }

            string formatString = ChooseFormatString(diffX, startX, epsilon);
            CanvasObjectLabel label = null;

            label = new CanvasObjectLabel(x, top, startX.ToString(formatString), string.Empty, CoordTransform.Identity, ViewSettings);
            label.Format.Alignment = System.Drawing.StringAlignment.Center;
            // The top label uses Far line alignment and the bottom label uses Near, which puts the
            // two texts on opposite sides of the line's ends.
            label.Format.LineAlignment = System.Drawing.StringAlignment.Far;
            label.Font = _gridLineLabelsfont;
            result.Add(label);

            label = new CanvasObjectLabel(x, bottom, startX.ToString(formatString), string.Empty, CoordTransform.Identity, ViewSettings);
            label.Format.Alignment = System.Drawing.StringAlignment.Center;
            label.Format.LineAlignment = System.Drawing.StringAlignment.Near;
            label.Font = _gridLineLabelsfont;
            result.Add(label);

            return result;
        }

        /// <summary>
        /// Builds one value label for a horizontal line at plot y. It reads the value through the
        /// given curve's transform and passes that curve's color name to the label. Only the Y
        /// results of the two ConvertBack calls are used; startX is just shared scratch space.
        /// </summary>
        private ICanvasObject CreateHorizontalGridLineLabel(ICoordTransform transform, string colorName, double y, double step, double x, System.Drawing.StringAlignment alignment, System.Drawing.StringAlignment lineAlignment)
        {
            double startX = 0;
            double startY = y;
            double endY = y + step;

            transform.ConvertBack(ref startX, ref startY);
            transform.ConvertBack(ref startX, ref endY);

            double diffY = Math.Abs(endY - startY);
            double epsilon = diffY / 1000;

            if (Math.Abs(startY) < epsilon)
            {
                startY = 0;
            }

            string formatString = ChooseFormatString(diffY, startY, epsilon);

            return new CanvasObjectLabel(x, y, startY.ToString(formatString), colorName, CoordTransform.Identity, ViewSettings) { Format = { Alignment = alignment, LineAlignment = lineAlignment }, Font = _gridLineLabelsfont };
        }

        /// <summary>
        /// One transform and color per visible curve, at least two entries. With no visible curve
        /// the first curve is used, or identity when the source has no curves.
        /// </summary>
        private KeyValuePair<ICoordTransform, string>[] CreateHorizontalGridLineLabelInfo()
        {
            List<KeyValuePair<ICoordTransform, string>> info = new List<KeyValuePair<ICoordTransform, string>>();

            if (View.CurvesSource != null)
            {
                foreach (ICurve curve in View.CurvesSource.Curves)
                {
                    if (curve.IsVisible)
                    {
                        info.Add(new KeyValuePair<ICoordTransform, string>(curve.CoordTransform, curve.DisplayColorName));
                    }
                }

                if (info.Count < 1)
                {
                    ICurve firstCurve = View.CurvesSource.Curves.FirstOrDefault();
                    info.Add(firstCurve != null ? new KeyValuePair<ICoordTransform, string>(firstCurve.CoordTransform, firstCurve.DisplayColorName)
                                                : new KeyValuePair<ICoordTransform, string>(CoordTransform.Identity, string.Empty));
                }
            }
            else
            {
                info.Add(new KeyValuePair<ICoordTransform, string>(CoordTransform.Identity, string.Empty));
            }

            // CreateLabelPositions always returns at least two slots, and
            // CreateHorizontalGridLineLabels reads index 1, so a single entry is repeated for the
            // right side.
            if (info.Count < 2)
            {
                info.Add(info.First());
            }
            return info.ToArray();
        }

        /// <summary>
        /// Returns one alignment slot per visible curve, counting at least 2 and at most 4. With
        /// two slots, both labels are centered vertically on the line, one at each end. With three,
        /// the right end gets one label with Far and one with Near line alignment. With four, the
        /// left label also uses Far line alignment. Curves past the fourth get no label slot.
        /// </summary>
        private HorizontalLabelPosition[] CreateLabelPositions()
        {
            int visibileCurves = (View.CurvesSource != null) ? View.CurvesSource.Curves.Count(c => c.IsVisible) : 0;
            visibileCurves = Math.Max(visibileCurves, 2);
            HorizontalLabelPosition[] result = new HorizontalLabelPosition[Math.Min(visibileCurves, 4)];

            if (visibileCurves > 3)
            {
                result[0] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Far, lineAlignment = System.Drawing.StringAlignment.Far };
                result[1] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Near, lineAlignment = System.Drawing.StringAlignment.Far };
                result[2] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Near, lineAlignment = System.Drawing.StringAlignment.Near };
                result[3] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Far, lineAlignment = System.Drawing.StringAlignment.Near };
            }
            else if (visibileCurves > 2)
            {
                result[0] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Far, lineAlignment = System.Drawing.StringAlignment.Center };
                result[1] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Near, lineAlignment = System.Drawing.StringAlignment.Far };
                result[2] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Near, lineAlignment = System.Drawing.StringAlignment.Near };
            }
            else
            {
                result[0] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Far, lineAlignment = System.Drawing.StringAlignment.Center };
                result[1] = new HorizontalLabelPosition { alignment = System.Drawing.StringAlignment.Near, lineAlignment = System.Drawing.StringAlignment.Center };
            }
            return result;
        }

        /// <summary>
        /// The number of positions decides how many labels are made, and info is read at the same
        /// indexes. Slot 0 is placed at the left x, and every other slot at the same right x, told
        /// apart only by alignment.
        /// </summary>
        private IEnumerable<ICanvasObject> CreateHorizontalGridLineLabels(double y, double step, double left, double right, HorizontalLabelPosition[] horizontalLabelPositions, KeyValuePair<ICoordTransform, string>[] horizontalLabelInfo)
        {
            List<ICanvasObject> result = new List<ICanvasObject>();

            // left place
            result.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[0].Key, horizontalLabelInfo[0].Value, y, step, left, horizontalLabelPositions[0].alignment, horizontalLabelPositions[0].lineAlignment));

            if (horizontalLabelPositions.Length > 1)
            {
                // right place
                result.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[1].Key, horizontalLabelInfo[1].Value, y, step, right, horizontalLabelPositions[1].alignment, horizontalLabelPositions[1].lineAlignment));
            }

            if (horizontalLabelPositions.Length > 2)
            {
                // right place 2
                result.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[2].Key, horizontalLabelInfo[2].Value, y, step, right, horizontalLabelPositions[2].alignment, horizontalLabelPositions[2].lineAlignment));
            }

            if (horizontalLabelPositions.Length > 3)
            {
                // right place 3
                result.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[3].Key, horizontalLabelInfo[3].Value, y, step, right, horizontalLabelPositions[3].alignment, horizontalLabelPositions[3].lineAlignment));
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the grid from scratch by removing earlier grid lines, coordinate labels and
        /// legends, then adding new ones. It must run again whenever LeftTop, Size, the transform,
        /// the curves or the dimension name change. Major lines reach 5 pixels past the plot and
        /// carry labels; minor lines at half steps reach 2.5 pixels past it.
        /// </summary>
        public void UpdatePlotWindow(ICoordTransform transform)
        {
            var screenToNormalized = transform;

            // ToList takes a snapshot of the matches, so RemoveChild can change Children while the
            // loop runs.
            foreach (var lineChild in Children.OfType<CanvasObjectGridLine>().ToList())
            {
                RemoveChild(lineChild);
            }

            foreach (var labelChild in Children.OfType<CanvasObjectCoordinateLabel>().ToList())
            {
                RemoveChild(labelChild);
            }

            foreach (var labelChild in Children.OfType<CanvasObjectLegend>().ToList())
            {
                RemoveChild(labelChild);
            }

            // Returning after the removals leaves a plot of zero or negative size with no grid at
            // all.
            if (Size.Width <= 0 || Size.Height <= 0)
            {
                return;
            }

            double startX, startY, stepX, stepY;
            uint numLinesX, numLinesY;

            CalculateStartAndStep(screenToNormalized, out startX, out startY, out stepX, out stepY, out numLinesX, out numLinesY);

            // The offsets are screen pixels outside the plot edges: 5 for major line ends and
            // labels, 2.5 for minor line ends. Each pair is then converted to plot coordinates.
            double left = LeftTop.X - 5;
            double leftTextStart = LeftTop.X - 2.5;
            double top = LeftTop.Y - 5;
            double topTextStart = LeftTop.Y - 2.5;
            double rightTextStart = LeftTop.X + Size.Width + 5;
            double rightMostPoint = LeftTop.X + Size.Width + 2.5;
            double bottom = LeftTop.Y + Size.Height + 5;
            double bottomTextStart = LeftTop.Y + Size.Height + 2.5;

            // The right-side labels are anchored one pixel right of the plot. Only the converted X
            // is used; the Y output is thrown away.
            double rightOutput = LeftTop.X + Size.Width + 1;
            double dummyOutput = 0;

            screenToNormalized.ConvertBack(ref rightOutput, ref dummyOutput);

            screenToNormalized.ConvertBack(ref left, ref top);
            screenToNormalized.ConvertBack(ref rightTextStart, ref bottom);
            screenToNormalized.ConvertBack(ref leftTextStart, ref topTextStart);
            screenToNormalized.ConvertBack(ref rightMostPoint, ref bottomTextStart);

            Rectangle plotRectangle = new Rectangle(LeftTop, Size);
            Rectangle verticalGridRect = new Rectangle(plotRectangle.Location, plotRectangle.Size);

            // Horizontal lines are tested at their left end, 5 pixels outside the plot. This
            // rectangle therefore grows 12 pixels on each side but not vertically, and lines above
            // or below the plot are dropped.
            verticalGridRect.Inflate(12, 0);

            Rectangle horizontalGridRect = new Rectangle(plotRectangle.Location, plotRectangle.Size);

            // Vertical lines are tested at their top end, 5 pixels above the plot, hence the
            // 7-pixel vertical growth. Columns outside the plot width are dropped.
            horizontalGridRect.Inflate(0, 7);

            var horizontalLabelPositions = CreateLabelPositions();
            var horizontalLabelInfo = CreateHorizontalGridLineLabelInfo();

            // horizontal grid lines
            for (uint i = 0; i < numLinesY + 1; ++i)
            {
                // The loop runs numLinesY + 1 times so that both ends of the rounded range get a
                // line. The rectangle test then drops any line that falls outside the plot.
                double y = startY - i * stepY;
                double pointX = left;
                double pointY = y;

                screenToNormalized.Convert(ref pointX, ref pointY);

                // The converted screen point is truncated to int before the containment test.
                if (!verticalGridRect.Contains((int)pointX, (int)pointY))
                    continue;

                // (i + skip) % skip is 0 exactly when i is a multiple of skip, so with skip 2 the
                // lines at i = 0, 2, 4 are labelled. The index also counts dropped lines, and a
                // line without labels gets null.
                IEnumerable<ICanvasObject> gridlabel = (i + VerticalLinesSkipCount) % VerticalLinesSkipCount == 0 ? CreateHorizontalGridLineLabels(y, stepY, left, rightOutput, horizontalLabelPositions, horizontalLabelInfo) : null;

                AddChild(new CanvasObjectGridLine(new CanvasObjectPoint(left, y, CoordTransform.Identity, ViewSettings),
                                                    new CanvasObjectPoint(rightTextStart, y, CoordTransform.Identity, ViewSettings), gridlabel, CoordTransform.Identity, ViewSettings));

            }

            // Minor lines appear only with more than one major interval. Each sits half a step
            // from a major line, has no labels, and goes through the same rectangle test.
            if (numLinesY > 1)
            {
                for (uint i = 0; i < numLinesY + 1; ++i)
                {
                    double y = startY - i * stepY - stepY * 0.5;
                    double pointX = leftTextStart;
                    double pointY = y;

                    screenToNormalized.Convert(ref pointX, ref pointY);

                    if (!verticalGridRect.Contains((int)pointX, (int)pointY))
                        continue;

                    AddChild(new CanvasObjectGridLine(new CanvasObjectPoint(leftTextStart, y, CoordTransform.Identity, ViewSettings),
                                                      new CanvasObjectPoint(rightMostPoint, y, CoordTransform.Identity, ViewSettings), null, CoordTransform.Identity, ViewSettings));
                }
            }

            // vertical grid lines
            for (uint i = 0; i < numLinesX + 1; ++i)
            {
                double x = startX + i * stepX;
                double pointX = x;
                double pointY = top;

                screenToNormalized.Convert(ref pointX, ref pointY);

                if (!horizontalGridRect.Contains((int)pointX, (int)pointY))
                    continue;

                // Uses the same multiple-of-skip rule, with HorizontalLinesSkipCount.
                IEnumerable<ICanvasObject> gridlabel = (i + HorizontalLinesSkipCount) % HorizontalLinesSkipCount == 0 ? CreateVerticalGridLineLabels(x, stepX, top, bottom) : null;

                AddChild(new CanvasObjectGridLine(new CanvasObjectPoint(x, top, CoordTransform.Identity, ViewSettings),
                                                    new CanvasObjectPoint(x, bottom, CoordTransform.Identity, ViewSettings), gridlabel, CoordTransform.Identity, ViewSettings));
            }

            if (numLinesX > 1)
            {
                for (uint i = 0; i < numLinesX + 1; ++i)
                {
                    double x = startX + i * stepX - stepX * 0.5;
                    double pointX = x;
                    double pointY = topTextStart;

                    screenToNormalized.Convert(ref pointX, ref pointY);

                    if (!horizontalGridRect.Contains((int)pointX, (int)pointY))
                        continue;

                    AddChild(new CanvasObjectGridLine(new CanvasObjectPoint(x, topTextStart, CoordTransform.Identity, ViewSettings),
                                                    new CanvasObjectPoint(x, bottomTextStart, CoordTransform.Identity, ViewSettings), null, CoordTransform.Identity, ViewSettings));
                }
            }

            // The axis name uses its own bold font, separate from the shared font of the value
            // labels.
            Font font = new Font("Arial", 8, FontStyle.Bold);

            double labelX = LeftTop.X + Size.Width / 2d;
            // Y 0 is the top pixel row of the drawing surface, converted together with the plot's
            // horizontal center.
            double labelY = 0;

            screenToNormalized.ConvertBack(ref labelX, ref labelY);

            // _horizontalDim is null until UpdateCoordinateSystem has run.
            CanvasObjectCoordinateLabel coordinateLabel = new CanvasObjectCoordinateLabel(labelX, labelY, _horizontalDim, null, CoordTransform.Identity, ViewSettings);

            coordinateLabel.Font = font;
            coordinateLabel.Format.Alignment = System.Drawing.StringAlignment.Center;
            
            AddChild(coordinateLabel);

            AddChild(new CanvasObjectLegend(this, ViewSettings));
        }
    }
}
