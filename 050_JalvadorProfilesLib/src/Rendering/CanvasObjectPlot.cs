/*
 * Draws the background grid of a plot area that holds three coordinate transforms (position, speed
 * and acceleration curves). The first visible of these transforms serves as the anchor.
 * UpdatePlotWindow is the entry point. It drops the previous gridlines, coordinate labels and
 * legend, then asks CalculateStartAndStep for a snapped start, step and line count per axis. It
 * then adds major gridlines with value labels and, when an axis has more than one division,
 * unlabeled half-step lines. Step sizes come from CalculateRangeAndStep and FindNearest, and label
 * precision comes from ChooseFormatString; LeftTop, Size and the caption set by
 * UpdateCoordinateSystem should be set before UpdatePlotWindow runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Rendering
{
	internal class CanvasObjectPlot : CanvasObjectBase
	{
		/// <summary>
		/// Reference interval count used in CalculateRangeAndStep's stopping tests when choosing a
		/// step size.
		/// </summary>
		private const int NUM_GRID_QUADS = 10;
		private PlotRenderer _renderer;
		private CoordTransform _positionTransform, _speedTransform, _accelerationTransform;
		/// <summary>
		/// One font instance shared by every grid value label this object creates.
		/// </summary>
		private Font _gridLineLabelsfont = new Font("Arial", 8f);
		/// <summary>
		/// Axis caption set by UpdateCoordinateSystem and drawn by UpdatePlotWindow; null until
		/// that first call.
		/// </summary>
		private string _horizontalDim;

		public CanvasObjectPlot(CoordTransform positionTransform, CoordTransform speedTransform, CoordTransform accelerationTransform)
			: base(CoordTransform.Identity)
		{
			_positionTransform = positionTransform;
			_speedTransform = speedTransform;
			_accelerationTransform = accelerationTransform;

			_renderer = new PlotRenderer(this);
			ApplyColorScheme();
		}

		public override void ApplyColorScheme()
		{
			base.ApplyColorScheme();
			BackgroundColor = ViewSettings.GetColor("PlotBackgroundColor");
		}

		/// <summary>
		/// Top-left corner of the plot rectangle in screen pixels; together with Size it bounds the
		/// grid that CalculateStartAndStep and UpdatePlotWindow compute.
		/// </summary>
		public Point LeftTop
		{
			get;
			set;
		}
		public Size Size
		{
			get;
			set;
		}

		public override ICanvasObjectRenderer Renderer
		{
			get { return _renderer; }
		}

		/// <summary>
		/// Picks the transform that grid values are measured against: position if visible, else
		/// speed if visible, else acceleration if visible; with no curve visible it falls back to
		/// position.
		/// </summary>
		internal ICoordTransform GetAnchorTransform()
		{
			ICoordTransform anchorTransFormAux = _positionTransform;
			if (!ViewSettings.Default.IsPositionVisible)
			{
				anchorTransFormAux = _speedTransform;
				if (!ViewSettings.Default.IsSpeedVisible)
				{
					anchorTransFormAux = _accelerationTransform;
					if (!ViewSettings.Default.IsAccelerationVisible)
					{
						anchorTransFormAux = _positionTransform;
					}
				}
			}
			return anchorTransFormAux;
		}

		internal void CalculateStartAndStep(ICoordTransform screnToNormalized, out double startX, out double startY,
			out double stepX, out double stepY, out uint numLinesX, out uint numLinesY)
		{
			CalculateStartAndStep(screnToNormalized, GetAnchorTransform(),
				out startX, out startY, out stepX, out stepY,
				out numLinesX, out numLinesY);
		}

		/// <summary>
		/// Maps the plot's two screen corners back through the screen transform and then through
		/// the anchor transform, snaps each axis range outward to a grid step, and counts how many
		/// steps cover the snapped range. Finally it converts the start and one step forward
		/// through the anchor transform, so the outputs are in the space where UpdatePlotWindow
		/// places gridlines.
		/// </summary>
		internal void CalculateStartAndStep(ICoordTransform screnToNormalized, ICoordTransform normalizedToLogical, out double startX, out double startY,
			out double stepX, out double stepY, out uint numLinesX, out uint numLinesY)
		{
			// The boolean from CalculateRangeAndStep is not checked below, so an empty range
			// leaves its step at these zero values.
			startX = startY = stepX = stepY = 0d;
			numLinesX = numLinesY = 0;
			double ulX = LeftTop.X, ulY = LeftTop.Y, drX = LeftTop.X + Size.Width, drY = LeftTop.Y + Size.Height;
			screnToNormalized.ConvertBack(ref ulX, ref ulY);
			screnToNormalized.ConvertBack(ref drX, ref drY);
			normalizedToLogical.ConvertBack(ref ulX, ref ulY);
			normalizedToLogical.ConvertBack(ref drX, ref drY);
			CalculateRangeAndStep(ref ulX, ref drX, ref stepX);
			CalculateRangeAndStep(ref ulY, ref drY, ref stepY);

			// After snapping, ulX and ulY hold the grid-aligned upper-left corner, which becomes
			// the first line.
			startX = ulX;
			startY = ulY;
			double visibleW = Math.Abs(drX - ulX), visibleH = Math.Abs(ulY - drY);

			// Each count is the smallest n with n * step at least the snapped extent; for example,
			// range 0..40 with step 5 gives 8.
			numLinesX = numLinesY = 0;
			while (numLinesX * stepX < visibleW)
			{
				numLinesX++;
			}
			while (numLinesY * stepY < visibleH)
			{
				numLinesY++;
			}

			// The step is measured as the distance between start and start + step after Convert,
			// because the anchor transform may scale values; x2 and y2 copy the start before
			// startX and startY are converted in place.
			double x2 = startX, x1 = startX + stepX;
			double y2 = startY, y1 = startY + stepY;
			normalizedToLogical.Convert(ref startX, ref startY);
			normalizedToLogical.Convert(ref x2, ref y2);
			normalizedToLogical.Convert(ref x1, ref y1);
			stepX = Math.Abs(x1 - x2);
			stepY = Math.Abs(y1 - y2);
		}

		/// <summary>
		/// Returns the grid multiple just below (findSmallerValue) or just above value by sliding a
		/// one-step window away from zero; for negative values the step is negated so the window
		/// moves downward. For example, value 12 with step 5 passes [0,5], [5,10], [10,15] and
		/// gives 10 or 15, while value -7 passes [-5,0], [-10,-5] and gives -10 or -5. A value
		/// exactly on a multiple, such as 10, stops at [5,10]. A nonzero step is required, or the
		/// window never moves.
		/// </summary>
		private static double FindNearest(double value, double step, bool findSmallerValue)
		{
			if (value < 0)
				step *= -1;

			double lower = Math.Min(0d, step), higher = Math.Max(0d, step);
			while (value < lower || value > higher)
			{
				lower += step;
				higher += step;
			}

			return findSmallerValue ? lower : higher;
		}

		private static void Swap(ref double a, ref double b)
		{
			double aux = a;
			a = b;
			b = aux;
		}
		
		/// <summary>
		/// Chooses a step from the sequence ..., 0.05, 0.1, 0.5, 1, 5, 10, 50, 100, ... (factors 5
		/// and 2 alternate) and widens the range to step multiples. It returns false and changes
		/// nothing when the range is below double.Epsilon.
		/// </summary>
		internal static bool CalculateRangeAndStep(ref double minValue, ref double maxValue, ref double step)
		{
			double diff = Math.Abs(maxValue - minValue);
			if (diff > double.Epsilon)
			{
				// Base calculations on a zoom 'factor'.
				double factorLog = diff / NUM_GRID_QUADS;

				step = 1;
				// Ranges under 10 shrink the step from 1 until 10 steps fit within 1.5 times the
				// range; for example, range 2 goes 1 → 0.5 → 0.1, since 10 × 0.1 = 1 ≤ 3.
				if (step > factorLog)
				{
					double nextFactor = 5, decFactor = 2;
					while (NUM_GRID_QUADS * step > diff * 1.5)
					{
						step = step / decFactor;
						Swap(ref decFactor, ref nextFactor);
					}
				}
				else
				{
					// Larger ranges grow the step until 10 steps reach half the range; for
					// example, with range 37, 10 < 18.5 so the step becomes 5, and 50 ≥ 18.5 stops
					// the loop.
					double nextFactor = 2, decFactor = 5;
					while (NUM_GRID_QUADS * step < diff * 0.5)
					{
						step = step * decFactor;
						Swap(ref decFactor, ref nextFactor);
					}
				}

				// With the step calculated, extend the min and max to align this values with the nearest grid line...
				minValue = FindNearest(minValue, step, minValue < maxValue);
				// minValue is already snapped when this comparison runs; the snapped min never
				// moves toward max, so in either ordering the range widens outward at both ends.
				maxValue = FindNearest(maxValue, step, minValue > maxValue);
				return true; // Found
			}
			return false; // Not found
		}

		/// <summary>
		/// Ignores the transform and returns a new bold 8pt Arial font on each call.
		/// </summary>
		private Font CalculateVerticalFont(ICoordTransform localToScreenTransform)
		{
			return new Font("Arial", 8f, FontStyle.Bold);
		}

		/// <summary>
		/// Stores the axis caption: the sector's horizontal dimension text, or the localized table
		/// point string when no sector is given. The change shows on the next UpdatePlotWindow.
		/// </summary>
		public void UpdateCoordinateSystem(Sector sector)
		{
			if (sector != null)
				_horizontalDim = HorizontalDimensionTextConverter.GetHorizontalDimensionText(sector, false);
			else
				_horizontalDim = Localizable.StrTablePoint;

		}
		/// <summary>
		/// Picks a numeric format for a label: F0 for values IsWholeValue accepts; otherwise fixed
		/// decimals by step size (≥10 none, ≥1 one, ≥0.1 two, ≥0.01 three, smaller exponential).
		/// Text longer than six characters falls back to one-digit exponential; for example, step
		/// 0.5 with value 1234.5 gives "1234.50", which has seven characters, so e1 is used.
		/// </summary>
		private static string ChooseFormatString(double step, double value, double epsilon)
		{
			if (value.IsWholeValue(epsilon))
			{
				return "F0";
			}
			string ret = string.Empty;

			if (step.IsGreaterOrEqual(10, epsilon))
				ret = "F0";
			else if (step.IsGreaterOrEqual(1, epsilon))
				ret = "F1";
			else if (step.IsGreaterOrEqual(0.1, epsilon))
				ret = "F2";
			else if (step.IsGreaterOrEqual(0.01, epsilon))
				ret = "F3";
			else
				ret = "e1";

			string aux = value.ToString(ret);
			if (aux.Length > 6)
				ret = "e1";

			return ret;
		}

		/// <summary>
		/// Builds the two value labels for a vertical gridline: one above its top end and one below
		/// its bottom end. The position and step are taken back through the anchor curve transform
		/// so the text shows curve units. Epsilon is a thousandth of the step, and values nearer
		/// zero than that print as 0.
		/// </summary>
		private IEnumerable<ICanvasObject> CreateVerticalGridLineLabels(double x, double step, double top, double bottom)
		{
			var ret = new List<ICanvasObject>();
			// Create from logical step
			double startXAux = x, endXAux = x + step, topAux = top, bottomAux = top;
			// Uses the anchor chosen from the visible curves, not the transform that
			// UpdatePlotWindow received.
			ICoordTransform anchor = GetAnchorTransform();
			anchor.ConvertBack(ref endXAux, ref topAux);
			anchor.ConvertBack(ref startXAux, ref bottomAux);
			double differenceX = Math.Abs(endXAux - startXAux);
			double epsilon = differenceX / 1000d;
			if (Math.Abs(startXAux) < epsilon)
				startXAux = 0;

			string fstring = ChooseFormatString(differenceX, startXAux, epsilon);
			CanvasObjectLabel lab = null;

			lab = new CanvasObjectLabel(x, top, startXAux.ToString(fstring), string.Empty, CoordTransform.Identity);

			lab.Format.Alignment = StringAlignment.Center;
			// Far line alignment puts this text above the top point; the bottom label uses Near so
			// its text hangs below.
			lab.Format.LineAlignment = StringAlignment.Far;
			lab.Font = _gridLineLabelsfont;

			ret.Add(lab);

			lab = new CanvasObjectLabel(x, bottom, startXAux.ToString(fstring), string.Empty, CoordTransform.Identity);

			lab.Format.Alignment = StringAlignment.Center;
			lab.Format.LineAlignment = StringAlignment.Near;
			lab.Font = _gridLineLabelsfont;

			ret.Add(lab);

			return ret;
		}

		/// <summary>
		/// Builds one value label for a horizontal gridline, taking y and y + step back through the
		/// given curve's transform so each curve shows its own scale. The same near-zero snap and
		/// format choice as for vertical labels apply, and the text uses that curve's color name.
		/// </summary>
		private ICanvasObject CreateHorizontalGridLineLabel(ICoordTransform transform, string colorName, double y, double step, double x, StringAlignment alignment, StringAlignment lineAlignment)
		{
			// Create from logical step
			double startXAux = 0, startYAux = y, endYAux = y + step;
			transform.ConvertBack(ref startXAux, ref startYAux);
			transform.ConvertBack(ref startXAux, ref endYAux);
			double differenceY = Math.Abs(endYAux - startYAux);
			double epsilon = differenceY / 1000d;
			if (Math.Abs(startYAux) < epsilon)
				startYAux = 0;
			string fstring = ChooseFormatString(differenceY, startYAux, epsilon);
			var lab = new CanvasObjectLabel(x, y, startYAux.ToString(fstring), colorName, CoordTransform.Identity) {
				Format = {Alignment = alignment, LineAlignment = lineAlignment}, Font = _gridLineLabelsfont
			};


			return lab;
		}

		/// <summary>
		/// Placement of one horizontal label's text relative to its anchor point.
		/// </summary>
		private struct HorizontalLabelPosition
		{
			public StringAlignment alignment;
			public StringAlignment lineAlignment;
		}

		/// <summary>
		/// Lists (transform, color name) pairs for the visible curves in the order position, speed,
		/// acceleration. With none visible the position curve is used, and a single entry is
		/// duplicated, so the array has at least two entries and matches CreateLabelPositions in
		/// length.
		/// </summary>
		private KeyValuePair<ICoordTransform, string>[] CreateHorizontalGridLineLabelInfo()
		{
			var ret = new List<KeyValuePair<ICoordTransform, string>>();

			if (ViewSettings.Default.IsPositionVisible)
				ret.Add(new KeyValuePair<ICoordTransform, string>(_positionTransform, "PositionCurveColor"));
			if (ViewSettings.Default.IsSpeedVisible)
				ret.Add(new KeyValuePair<ICoordTransform, string>(_speedTransform, "SpeedCurveColor"));
			if (ViewSettings.Default.IsAccelerationVisible)
				ret.Add(new KeyValuePair<ICoordTransform, string>(_accelerationTransform, "AccelerationCurveColor"));

			if (ret.Count < 1)
				ret.Add(new KeyValuePair<ICoordTransform, string>(_positionTransform, "PositionCurveColor"));
			if (ret.Count < 2)
				ret.Add(ret.First());
			return ret.ToArray();
		}

		/// <summary>
		/// Returns label slots for each horizontal gridline, at least two. Slot 0 ends at the left
		/// edge, vertically centered. With two slots the right-hand label is centered on the line;
		/// with three, the right side carries one label above the line and one below.
		/// </summary>
		private HorizontalLabelPosition[] CreateLabelPositions()
		{
			int ammountVisible = (ViewSettings.Default.IsPositionVisible ? 1 : 0) +
				(ViewSettings.Default.IsSpeedVisible ? 1 : 0) +
				(ViewSettings.Default.IsAccelerationVisible ? 1 : 0);

			ammountVisible = Math.Max(ammountVisible, 2);
			var ret = new HorizontalLabelPosition[ammountVisible];

			ret[0] = new HorizontalLabelPosition {alignment = StringAlignment.Far, lineAlignment = StringAlignment.Center };

			if (ammountVisible == 2)
				ret[1] = new HorizontalLabelPosition { alignment = StringAlignment.Near, lineAlignment = StringAlignment.Center };
			else
			{
				ret[1] = new HorizontalLabelPosition { alignment = StringAlignment.Near, lineAlignment = StringAlignment.Far };
				ret[2] = new HorizontalLabelPosition {alignment = StringAlignment.Near, lineAlignment = StringAlignment.Near};
			}
			return ret;
		}

		/// <summary>
		/// Pairs each position slot with the info entry at the same index; slot 0 sits at the left
		/// edge and slots 1 and 2 at the right.
		/// </summary>
		private IEnumerable<ICanvasObject> CreateHorizontalGridLineLabels(double y, double step, double left, double right, HorizontalLabelPosition[] horizontalLabelPositions, KeyValuePair<ICoordTransform, string>[] horizontalLabelInfo)
		{
			var ret = new List<ICanvasObject>();

			ret.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[0].Key, horizontalLabelInfo[0].Value, y, step, left, horizontalLabelPositions[0].alignment, horizontalLabelPositions[0].lineAlignment));
			if (horizontalLabelPositions.Length > 1)
				ret.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[1].Key, horizontalLabelInfo[1].Value, y, step, right, horizontalLabelPositions[1].alignment, horizontalLabelPositions[1].lineAlignment));
			if (horizontalLabelPositions.Length > 2)
				ret.Add(CreateHorizontalGridLineLabel(horizontalLabelInfo[2].Key, horizontalLabelInfo[2].Value, y, step, right, horizontalLabelPositions[2].alignment, horizontalLabelPositions[2].lineAlignment));
			return ret;
		}

		public void UpdatePlotWindow(ICoordTransform transform)
		{
			ICoordTransform anchorTransFormAux = transform;

			// Each child list is copied with ToList so RemoveChild does not change the sequence
			// being enumerated. The old gridlines, coordinate labels and legend are removed on
			// every call, even when the size check below returns early.
			foreach (var c in Children.OfType<CanvasObjectGridLine>().ToList())
				RemoveChild(c);

			foreach (CanvasObjectCoordinateLabel coordinateLabel in Children.OfType<CanvasObjectCoordinateLabel>().ToList())
				RemoveChild(coordinateLabel);

			foreach (CanvasObjectLegend legendLabel in Children.OfType<CanvasObjectLegend>().ToList())
				RemoveChild(legendLabel);

			// An empty plot rectangle leaves the plot with no grid, labels or legend.
			if (Size.Width <= 0 || Size.Height <= 0)
				return;

			double startX, startY, stepX, stepY;
			uint divisionsX, divisionsY;
			CalculateStartAndStep(anchorTransFormAux, out startX, out startY, out stepX, out stepY, out divisionsX, out divisionsY);

			// I define a boundary as pseudo-lines slightly outside the visible range.
			// I need this info to decide whether a gridline (and its labels) must be included or not,
			// since the gridline might reside slightly outside the plot rectangle;
			// the check rectangle is extended by 7px at top and bottom for vertical lines
			// and by 12px at each side for horizontal lines
			double leftAux = LeftTop.X - 5, leftWithinAux = LeftTop.X - 2.5, topAux = LeftTop.Y - 5, topWithinAux = LeftTop.Y - 2.5, rightAux = LeftTop.X + Size.Width + 1, rightOutterAux = LeftTop.X + Size.Width + 5, rightWithinAux = LeftTop.X + Size.Width + 2.5, bottomOutterAux = LeftTop.Y + Size.Height + 5, bottomWithinAux = LeftTop.Y + Size.Height + 2.5, logicalAux = 0;

			// Only the x of rightAux is needed here; logicalAux is a throwaway y.
			anchorTransFormAux.ConvertBack(ref rightAux, ref logicalAux);
			anchorTransFormAux.ConvertBack(ref leftAux, ref topAux);
			anchorTransFormAux.ConvertBack(ref rightOutterAux, ref bottomOutterAux);
			anchorTransFormAux.ConvertBack(ref leftWithinAux, ref topWithinAux);
			anchorTransFormAux.ConvertBack(ref rightWithinAux, ref bottomWithinAux);

			Rectangle labelRect = new Rectangle(LeftTop, Size);
			Rectangle lineRectHorizontal = new Rectangle(labelRect.Location, labelRect.Size);
			lineRectHorizontal.Inflate(12, 0);
			Rectangle lineRectVertical = new Rectangle(labelRect.Location, labelRect.Size);
			lineRectVertical.Inflate(0, 7);

			var horizontalLabelPositions = CreateLabelPositions();
			var horizontalLabelInfo = CreateHorizontalGridLineLabelInfo();

			// Major horizontal lines step down from startY, divisionsY + 1 candidates in all, each
			// spanning from 5 px left of the plot to 5 px right of it. A line is kept only if its
			// left end, mapped to screen and truncated to int, lies in the widened rectangle.
			for (uint i = 0; i < divisionsY + 1; i++)
			{
				double verticalY = startY - (i * stepY);
				double calcY = verticalY;
				double auxLeft = leftAux;
				anchorTransFormAux.Convert(ref auxLeft, ref calcY);
				if (lineRectHorizontal.Contains((int)auxLeft, (int)calcY))
				{
					AddChild(new CanvasObjectGridLine(
							  new CanvasObjectPoint(leftAux, verticalY, CoordTransform.Identity),
							  new CanvasObjectPoint(rightOutterAux, verticalY, CoordTransform.Identity),
							  CreateHorizontalGridLineLabels(verticalY, stepY, leftAux, rightAux, horizontalLabelPositions, horizontalLabelInfo),
							  CoordTransform.Identity));
				}
			}
			// Half-step secondary lines, unlabeled and reaching only 2.5 px past each edge, are
			// added only when the axis has more than one division.
			if (divisionsY > 1)
			{
				for (uint i = 0; i < divisionsY + 1; i++) // Secondary lines
				{
					double verticalY = startY - (i * stepY) - (stepY * 0.5);
					double calcY = verticalY;
					double auxLeft = leftWithinAux;
					anchorTransFormAux.Convert(ref auxLeft, ref calcY);
					if (lineRectHorizontal.Contains((int)auxLeft, (int)calcY))
					{
						AddChild(new CanvasObjectGridLine(
								  new CanvasObjectPoint(leftWithinAux, verticalY, CoordTransform.Identity),
								  new CanvasObjectPoint(rightWithinAux, verticalY, CoordTransform.Identity),
		null,
								  CoordTransform.Identity));
					}
				}
			}

			// Vertical lines step rightward from startX, running from 5 px above the plot to 5 px
			// below, with a label at each end.
			for (uint i = 0; i < divisionsX + 1; i++)
			{
				double horizontalX = startX + (i * stepX);
				double auxIsGrid = horizontalX;
				double auxTop = topAux;
				anchorTransFormAux.Convert(ref auxIsGrid, ref auxTop);
				if (lineRectVertical.Contains((int)auxIsGrid, (int)auxTop))
				{
					AddChild(new CanvasObjectGridLine(
							  new CanvasObjectPoint(horizontalX, topAux, CoordTransform.Identity),
							  new CanvasObjectPoint(horizontalX, bottomOutterAux, CoordTransform.Identity),
							  CreateVerticalGridLineLabels(horizontalX, stepX, topAux, bottomOutterAux),
							  CoordTransform.Identity));
				}
			}

			if (divisionsX > 1) // Add secondary lines
			{
				for (uint i = 0; i < divisionsX + 1; i++)
				{
					double horizontalX = startX + (i * stepX) - (stepX * 0.5);
					double auxIsGrid = horizontalX;
					double auxTop = topWithinAux;
					anchorTransFormAux.Convert(ref auxIsGrid, ref auxTop);
					if (lineRectVertical.Contains((int)auxIsGrid, (int)auxTop))
					{
						AddChild(new CanvasObjectGridLine(
								  new CanvasObjectPoint(horizontalX, topWithinAux, CoordTransform.Identity),
								  new CanvasObjectPoint(horizontalX, bottomWithinAux, CoordTransform.Identity),
								  null,
								  CoordTransform.Identity));
					}
				}
			}

			// The axis caption is centered horizontally on the plot at screen y 0, in black bold
			// text.
			var font = new Font("Arial", 8f, FontStyle.Bold);
			var xCenter = LeftTop.X + Size.Width / 2.0;
			var yCenter = 0.0;
			anchorTransFormAux.ConvertBack(ref xCenter, ref yCenter);
			var label = new CanvasObjectCoordinateLabel(xCenter, yCenter, _horizontalDim, null,
				CoordTransform.Identity) {Font = font, ForegroundColor = Color.Black, Format = {Alignment = StringAlignment.Center}};
			AddChild(label);

			// The legend is added again on every update, after the grid.
			AddChild(new CanvasObjectLegend(this));
		}
	}
}
