/*
 * Draws one data terminal cell of a ladder network: an input (INP), an inverted input (NIN) or an
 * output (OUT), together with its variable name. While debugging, it colours the cell from the
 * runtime value. The DataType of the wrapped Data decides everything: which side of the row the
 * cell links on, whether it gets an output connection point, the arrow shape, and where the name
 * sits. For inputs the name sits left of the arrow at the right end; for outputs it sits right of
 * the arrow at the left end. ReDrawCore draws the lines, and ReDrawOverlayCore draws the name over
 * them. GetVariableRectange feeds both the overlay and the MouseOver hit test, whose
 * IsMouseOverVariable flag lets Click raise OnCellEditText. GetVisualWidth grows the cell by whole
 * columns to fit the measured name.
 */
using System;
using System.Linq;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Interfaces;
using System.Windows.Media;
using System.Windows;

namespace Jalvador.LadderEditorCore
{
    internal class DataView : CellViewWithRuntimeValue
    {
        private double _fontSize;
        private Data _data;
        /// <summary>
        /// Inputs feed elements to their right on the same row, while an output ends the row and
        /// only has elements before it.
        /// </summary>
        internal override bool HasNextElementsOnSameRow => !(_data.DataType == DataType.OUT);
        internal override bool HasPreviousElementsOnSameRow => _data.DataType == DataType.OUT;
        internal override bool HasNextElements => !(_data.DataType == DataType.OUT);
        internal override bool HasPreviousElements => _data.DataType == DataType.OUT;

        /// <summary>
        /// Maps INP to DataIn and OUT to DataOut; any other type, such as NIN, falls through to
        /// InvertedDataIn.
        /// </summary>
        public override AddElementMask ElementMaskValue
        {
            get
            {
                if (_data.DataType != DataType.OUT)
                {
                    if (_data.DataType == DataType.INP)
                        return AddElementMask.DataIn;

                    return AddElementMask.InvertedDataIn;
                }
                else
                    return AddElementMask.DataOut;
            }
        }

        public DataView(Data data, NetworkView networkTopologyView, string id) : base(data, networkTopologyView, id)
        {
            _data = data;

            // Dividing the longer side by the long/short ratio leaves the shorter side, so the
            // font is 0.3 of the shorter side: a 60x30 cell gives relation 2 and 0.3*60/2 = 9.
            double relation = Math.Max(GetPreferredSize().Width, GetPreferredSize().Height) / Math.Min(GetPreferredSize().Width, GetPreferredSize().Height);
            _fontSize = 0.3 * Math.Max(GetPreferredSize().Width, GetPreferredSize().Height) / relation;

            // Only input kinds get an output connection point, because an OUT has no elements
            // after it.
            if (_data.DataType != DataType.OUT)
                _outputConnectionPoints.Add(new BaseConnectionPoint(this));
        }

        /// <summary>
        /// Clearing first makes each rebuild start empty, so repeated invalidation never piles up
        /// duplicate points.
        /// </summary>
        internal override void GetConnectionPointsInvalidated()
        {
            ClearInputs();
            ClearOutputs();

            if (_data.DataType != DataType.OUT)
                _outputConnectionPoints.Add(new BaseConnectionPoint(this));
        }

        internal override AddElementMask GetAddElementMask()
        {
            return AddElementMask.DataIn;
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            if (_data == null)
                return;

            base.ReDrawCore(dc, availableSize);

            // pen draws the input arrows and the left padding, while penText draws the OUT arrow
            // and the right padding, so in debug mode only the relevant part lights up.
            Pen pen = IsSelected ? Palette.PenSelected : Palette.PenNormal;
            Pen penText = IsSelected ? Palette.PenSelected : Palette.PenNormal;

            if (IsDebugging)
            {
                switch (_data.DataType)
                {
                    case DataType.INP:
                        pen = IsRuntimeValueTRUE() ? (IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited) : (IsSelected ? Palette.PenSelected : Palette.PenNormal);
                        break;
                    case DataType.NIN:
                        // NIN is inverted, so it shows as excited when the runtime value is false.
                        pen = IsRuntimeValueTRUE() ? (IsSelected ? Palette.PenSelected : Palette.PenNormal) : (IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited);
                        break;
                    case DataType.OUT:
                        penText = IsRuntimeValueTRUE() ? (IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited) : (IsSelected ? Palette.PenSelected : Palette.PenNormal);
                        break;
                }
            }

            // A cell may span several columns, so this is the left edge of its last column: Left
            // 100, VisualWidth 3 and width 40 give 180, with the arrow tip at 220.
            var pExtraX = Left + (VisualWidth - 1) * availableSize.Width;

            switch (_data.DataType)
            {
                case DataType.INP:
                    // Two strokes run from 0.8 of the column width at 35% and 65% height and meet
                    // at the right edge's middle, forming the arrowhead.
                    dc.DrawLine(pen, new Point(pExtraX + 0.8 * availableSize.Width, Top + 0.65 * availableSize.Height), new Point(pExtraX + availableSize.Width, Top + 0.5 * availableSize.Height));
                    dc.DrawLine(pen, new Point(pExtraX + 0.8 * availableSize.Width, Top + 0.35 * availableSize.Height), new Point(pExtraX + availableSize.Width, Top + 0.5 * availableSize.Height));
                    break;
                case DataType.NIN:
                    // size works out to 0.08 of the shorter side. The arrow is shifted left by
                    // 2*size so that a circle of radius size, centred at width - size, sits
                    // between its tip and the right edge.
                    double relation = Math.Max(availableSize.Width, availableSize.Height) / Math.Min(availableSize.Width, availableSize.Height);
                    double size = 0.08 * Math.Max(availableSize.Width, availableSize.Height) / relation;
                    dc.DrawLine(pen, new Point(pExtraX + 0.8 * availableSize.Width - size * 2, Top + 0.65 * availableSize.Height), new Point(pExtraX + availableSize.Width - size * 2, Top + 0.5 * availableSize.Height));
                    dc.DrawLine(pen, new Point(pExtraX + 0.8 * availableSize.Width - size * 2, Top + 0.35 * availableSize.Height), new Point(pExtraX + availableSize.Width - size * 2, Top + 0.5 * availableSize.Height));
                    dc.DrawEllipse(null, pen, new Point(pExtraX + availableSize.Width - size, Top + 0.5 * availableSize.Height), size, size);
                    break;
                case DataType.OUT:
                    // The OUT arrow sits at the left: a stub from 0 to 0.3 of the width, with its
                    // head drawn from 0.1 back to 0.3.
                    dc.DrawLine(penText, new Point(Left, Top + 0.5 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));
                    dc.DrawLine(penText, new Point(Left + 0.1 * availableSize.Width, Top + 0.65 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));
                    dc.DrawLine(penText, new Point(Left + 0.1 * availableSize.Width, Top + 0.35 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));
                    break;
            }

            DrawPaddingLeft(dc, pen, availableSize);
            DrawPaddingRight(dc, penText, availableSize);
        }

        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            if (_data == null)
                return;

            GlyphRun glyph = null;
            Brush brushText = Palette.BrushText;

            if (IsDebugging)
            {
                switch (_data.DataType)
                {
                    case DataType.INP:
                        brushText = IsRuntimeValueTRUE() ? BrushExcited : Palette.BrushText;
                        break;
                    case DataType.NIN:
                        brushText = IsRuntimeValueTRUE() ? Palette.BrushText : BrushExcited;
                        break;
                    case DataType.OUT:
                        brushText = IsRuntimeValueTRUE() ? BrushExcited : Palette.BrushText;
                        break;
                }
            }

            // Uses the same rectangle as MouseOver, so the highlight frame matches the area that
            // reacts to the mouse.
            Rect rectText = GetVariableRectange(availableSize);

            if (IsMouseOverVariable)
                DrawFrameRect(dc, ref rectText, 5, 5, 18, Palette.BrushMouseOverVariable, Palette.PenMouseOverVariable);

            // The glyph origin is the text baseline, so the text height is added to the top of the
            // rectangle.
            glyph = _glyphMeasuresText.CreateGlyphRun(new Point(rectText.Location.X, rectText.Location.Y + _glyphMeasuresText.Height), _networkView);
            if (glyph != null)
                dc.DrawGlyphRun(brushText, glyph);
        }

        internal override void MouseOver(double x, double y)
        {
            Size availableSize = GetPreferredSize();

            Rect rectText = GetVariableRectange(availableSize);

            // The hit area extends 5 units beyond the text rectangle on every side.
            this.IsMouseOverVariable = x >= rectText.X - 5 &&
                                       x <= rectText.X + rectText.Width + 5 &&
                                       y >= rectText.Y - 5 &&
                                       y <= rectText.Y + rectText.Height + 5;
            base.MouseOver(x, y);
        }

        internal override bool Click(int clickCount, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool res = false;

            // A single click on the name raises the edit event. The non-short-circuit | still lets
            // base.Click run and returns true if either part handled the click.
            if (clickCount == 1 && IsMouseOverVariable)
            {
                OnCellEditText(this, EventArgs.Empty);
                res = true;
            }

            return base.Click(clickCount, e) | res;
        }

        protected override Rect GetVariableRectange(Size availableSize)
        {
            double pExtraX = Left + (VisualWidth - 1) * availableSize.Width;
            // Centres the text vertically across the full VisualHeight rows rather than just the
            // first one.
            double top = Top + (availableSize.Height * VisualHeight * 0.5) - (_glyphMeasuresText.Height / 2.0);

            switch (_data.DataType)
            {
                case DataType.INP:
                case DataType.NIN:
                    // Inputs right-align the name to end at 0.8 of the last column, where the
                    // arrowhead starts; OUT names start 5 units past the arrow end at 0.3.
                    return new Rect(new Point(pExtraX + 0.8 * availableSize.Width - _glyphMeasuresText.Width, top), new Size(_glyphMeasuresText.Width, _glyphMeasuresText.Height));
                case DataType.OUT:
                    return new Rect(new Point(Left + 0.3 * availableSize.Width + 5, top), new Size(_glyphMeasuresText.Width, _glyphMeasuresText.Height));
                default:
                    return new Rect();
            }
        }

        internal override int GetVisualWidth()
        {
            // Finds the smallest column count whose total width strictly exceeds the text plus a
            // quarter column. With width 40 and text 70, 70+10=80 fails at 1 and 2 columns (80 is
            // not below 80), so the result is 3.
            int visualwidth = 1;

            for (; ; )
            {
                if (_glyphMeasuresText.Width + 0.25 * GetPreferredSize().Width < visualwidth * GetPreferredSize().Width)
                    break;
                ++visualwidth;
            }

            return visualwidth;
        }

        internal override void CalculateVisualWidth()
        {
            // Taken before the base recalculation, so the result is the larger of the text-based
            // width and the width the base decides.
            int oldVisualWidth = GetVisualWidth();

            base.CalculateVisualWidth();

            if (VisualWidth < oldVisualWidth)
                VisualWidth = oldVisualWidth;
        }

        internal override bool IsReplacableBy(CellView cellView)
        {
            // Only another data cell may replace this one.
            return cellView is DataView;
        }

        protected override void UpdateRuntimeValues()
        {
            base.UpdateRuntimeValues();
        }

        public override bool CouldAddToLeftSide(ICellView cellView, int index)
        {
            // Nothing can be attached on either side of a data cell through these checks.
            return false;
        }

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            return false;
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitDataView(this);
        }
    }
}
