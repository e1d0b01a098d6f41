/*
 * Builds a legend for a plot, pairing one text label with one short thick line for each curve in
 * the plot's curves source, and stacks the visible pairs in the bottom-right corner of the plot
 * area. EnsureObjects keeps the two parallel lists as long as the curve list by adding or removing
 * pairs at the end. UpdateLegend then sets label text and visibility and positions each pair,
 * using a Graphics to measure text. ApplyColorScheme colors each pair from its curve's color name.
 */
using System;
using Jalvador.ProfilesLib.Logic;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

namespace Jalvador.ProfilesLib.Views {
    internal class CanvasObjectLegend : CanvasObjectGroup {
        private CanvasObjectPlot _plot;
        /// <summary>
        /// Parallel lists: index i in _labels and _lines belongs to curve i of the curves source.
        /// </summary>
        private List<CanvasObjectLabel> _labels = new List<CanvasObjectLabel>();
        private List<CanvasObjectLine> _lines = new List<CanvasObjectLine>();
        private LegendRenderer _renderer;

        internal CanvasObjectLegend(CanvasObjectPlot plot, IViewSettings viewSettings)
            : base(CoordTransform.Identity, viewSettings) {
            _plot = plot;
            _renderer = new LegendRenderer(this);
            EnsureObjects();
            ApplyColorScheme();
         }

        /// <summary>
        /// Only the count is matched; existing pairs are kept as they are, and new pairs take the
        /// curve's DisplayName as text. For example, with 3 pairs and 5 curves, pairs are created
        /// for curves 3 and 4.
        /// </summary>
        private void EnsureObjects() {
            if (_plot != null && _plot.View.CurvesSource != null) {
                while (_labels.Count < _plot.View.CurvesSource.Curves.Count()) {
                    ICurve curve = _plot.View.CurvesSource.Curves.ElementAt(_labels.Count);
                    CanvasObjectLabel label = null;
                    CanvasObjectLine line = null;
                    CreateLabel(ref label, ref line, curve.DisplayName);
                    _labels.Add(label);
                    _lines.Add(line);
                }
                while (_labels.Count > _plot.View.CurvesSource.Curves.Count()) {
                    RemoveChild(_labels.Last());
                    RemoveChild(_lines.Last());
                    _labels.Remove(_labels.Last());
                    _lines.Remove(_lines.Last());
                }
            }
        }

        /// <summary>
        /// Length of the legend line in screen pixels. The label starts 2 pixels to its right.
        /// </summary>
        private const double LEGEND_LINE_LENGTH_PIX = 20;

        private void CreateLabel(ref CanvasObjectLabel label, ref CanvasObjectLine line, string text) {
            label = new CanvasObjectLabel(0, 0, text, string.Empty, Transform, ViewSettings);
            AddChild(label);
            line = new CanvasObjectLine(
                new CanvasObjectPoint(0, 0, Transform, ViewSettings),
                new CanvasObjectPoint(0, 0, Transform, ViewSettings),
                Transform, DashStyle.Solid, null, ViewSettings);
            // Wide enough to show the curve color as a swatch beside the label.
            line.LineWidth = 4;
            AddChild(line);

        }

        /// <summary>
        /// x and y are the row's top-left corner in screen pixels. Each point is converted back
        /// through the transform before it is assigned to the child.
        /// </summary>
        private void PositionLineAndLabel(CanvasObjectLabel label, CanvasObjectLine line, 
            ICoordTransform transform, Graphics g, double x, double y, double width) {
            double x1, y1;

            x1 = x + LEGEND_LINE_LENGTH_PIX + 2;
            y1 = y;
            transform.ConvertBack(ref x1, ref y1);
            label.Left = x1;
            label.Top = y1;
            SizeF labelSize = g.MeasureString(label.Text, label.Font);
            // Moves the line down to the label's vertical middle. For example, a 16-pixel label
            // with width 4 shifts y by 8 - 2 = 6.
            y += (labelSize.Height / 2 - line.LineWidth / 2);

            x1 = x;
            y1 = y;
            transform.ConvertBack(ref x1, ref y1);
            line.Start.X = x1;
            line.Start.Y = y1;

            x1 = x + LEGEND_LINE_LENGTH_PIX;
            y1 = y;
            transform.ConvertBack(ref x1, ref y1);
            line.End.X = x1;
            line.End.Y = y1;

        }

        public void UpdateLegend(ICoordTransform transform, Graphics g) {
            // Without a curves source, labels and their positions are left unchanged.
            if (_plot.View.CurvesSource == null) { return; }

            EnsureObjects();

            RectangleF boundary = new System.Drawing.RectangleF(Plot.LeftTop, Plot.Size);
            int count = _plot.View.CurvesSource.Curves.Count();
            int visCount = 0;
            for (int i = 0; i < count; i++) {
                ICurve curve = _plot.View.CurvesSource.Curves.ElementAt(i);
                // Units are appended in brackets. Curves without units keep whatever text the
                // label already has.
                if (!string.IsNullOrEmpty(curve.Units)) {
                    _labels[i].Text = curve.DisplayName + " [" + curve.Units + "]";
                }
            }
            List<string> visLabels = new List<string>();
            for (int i = 0; i < count; i++) {
                if (_plot.View.CurvesSource.Curves.ElementAt(i).IsVisible) {
                    visLabels.Add(_labels[i].Text);
                    _labels[i].IsVisible = _lines[i].IsVisible = true;
                    visCount++;
                } else {
                    _labels[i].IsVisible = _lines[i].IsVisible = false;
                }

            }
            // Every row is as tall as the tallest visible label. All text is measured with the
            // first label's font.
            if (visLabels.Any()) {
                float maxWidth = 0;
                float maxHeight = 0;
                foreach (string str in visLabels) {
                    SizeF size = g.MeasureString(str, _labels.First().Font);
                    if (size.Width > maxWidth) {
                        maxWidth = size.Width;
                    }
                    if (size.Height > maxHeight) {
                        maxHeight = size.Height;
                    }
                }
                double width = maxWidth + LEGEND_LINE_LENGTH_PIX + 2;
                double height = maxHeight * visCount;
                // Anchors the box to the plot's bottom-right corner. For example, with right 500,
                // bottom 300, maxWidth 80, maxHeight 15 and 3 visible rows, the size is 102 by 45
                // and the box starts at (398, 255).
                boundary = new RectangleF(boundary.Right - (float)width, boundary.Bottom - (float)height, (float)width, (float)height);
                double x = boundary.Left;
                double y = boundary.Bottom - maxHeight;
                // Fills rows from the bottom up while walking curves backwards, so visible curves
                // appear top to bottom in list order.
                for (int i = count - 1; i >= 0; i--) {
                    if (_plot.View.CurvesSource.Curves.ElementAt(i).IsVisible) {
                        PositionLineAndLabel(_labels[i], _lines[i], transform, g, x, y, boundary.Width);
                        y -= maxHeight;
                    }
                }

            }
        }

        public override void ApplyColorScheme() {
            base.ApplyColorScheme();
            if (_plot != null && _plot.View.CurvesSource != null) {
                // Called first so that indexing the lists by curve index stays in range.
                EnsureObjects();
                for (int i = 0; i < _plot.View.CurvesSource.Curves.Count(); i++) {
                    _labels[i].ForegroundColor =
                    _lines[i].ForegroundColor =
                        ViewSettings.GetColor(_plot.View.CurvesSource.Curves.ElementAt(i).DisplayColorName);
                }
            }
        }

        private CanvasObjectPlot Plot {
            get { return _plot; }
        }

        /// <summary>
        /// Always returns null, so the legend never takes part in hit testing.
        /// </summary>
        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY) {
            hitX = hitY = 0;
            return null;
        }
        public override ICanvasObjectRenderer Renderer {
            get { return _renderer; }
        }

    }
}
