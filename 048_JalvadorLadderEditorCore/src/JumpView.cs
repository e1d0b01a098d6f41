/*
 * Renders one ladder jump or return cell and makes its target label editable. For a return it
 * draws the word RETURN between arrow strokes. For a jump it draws a double chevron, and the
 * overlay pass draws the label text beside it. The constructor sizes a font from the preferred
 * cell size and measures the label into a glyph. That glyph is rebuilt whenever the model's Text
 * changes, and it sets both the label hit rectangle used by hover, click and overlay drawing and
 * the number of columns the cell spans. While debugging, the left value provider's runtime boolean
 * picks the excited pen. The cell closes its row and refuses neighbours on either side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Themes;
using Jalvador.LadderEditorCore.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore
{
    internal class JumpView : CellView
    {
        //in text pixel
        private double _fontSize;
        /// <summary>
        /// Holds the label measured from Text; its Width and Height size the clickable label
        /// rectangle and drive GetVisualWidth, so it must be replaced whenever the jump's Text
        /// changes.
        /// </summary>
        private CustomGlyph _glyphMeasuresLabel;
        private Jump _jump;

        /// <summary>
        /// A jump ends its row: it reports predecessors but never successors, on the same row or
        /// otherwise.
        /// </summary>
        internal override bool HasNextElementsOnSameRow { get { return false; } }
        internal override bool HasPreviousElementsOnSameRow { get { return true; } }
        internal override bool HasNextElements { get { return false; } }
        internal override bool HasPreviousElements { get { return true; } }

        public override Interfaces.AddElementMask ElementMaskValue
        {
            get
            {
                // Return cells report the Return mask and all other jumps report the Jump mask.
                return _jump.IsReturn ? Interfaces.AddElementMask.Return : Interfaces.AddElementMask.Jump;
            }
        }

        public JumpView(Jump jump, NetworkView networkTopologyView) : base(jump, networkTopologyView)
        {
            this._jump = jump;
            // Keeps _glyphMeasuresLabel in sync with later edits of the model's text.
            _jump.PropertyChanged += _jump_PropertyChanged; ;
            // svgRelation is the long side over the short side, so 0.3 * long / relation equals
            // 0.3 of the shorter side; a 60x30 preferred size gives relation 2 and a font size of
            // 9.
            double svgRelation = Math.Max(GetPreferredSize().Width, GetPreferredSize().Height) / Math.Min(GetPreferredSize().Width, GetPreferredSize().Height);
            _fontSize = 0.3 * Math.Max(GetPreferredSize().Width, GetPreferredSize().Height) / svgRelation;
            _glyphMeasuresLabel = new CustomGlyph(Text, FontSize, TypeFaceName);
        }

        /// <summary>
        /// Drops every input and output connection point without creating new ones.
        /// </summary>
        internal override void GetConnectionPointsInvalidated()
        {
            ClearInputs();
            ClearOutputs();
        }

        internal override Interfaces.AddElementMask GetAddElementMask()
        {
            return Interfaces.AddElementMask.Jump;
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            // Starts from the selected or normal pen; only debugging can switch it to an excited
            // pen.
            Pen normalPen = IsSelected ? Palette.PenSelected : Palette.PenNormal;

            // The left value's runtime text is parsed as a boolean, and true selects the excited
            // pen; a missing, empty or unparsable value leaves the normal or selected pen.
            if(IsDebugging)
            {
                bool result = false;
                if (_leftValue != null &&
                    !string.IsNullOrEmpty(_leftValue.RuntimeValue) &&
                    bool.TryParse(_leftValue.RuntimeValue, out result))
                {
                    normalPen = result ? (IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited) : IsSelected ? Palette.PenSelected : Palette.PenNormal;
                }
            }

            // Every coordinate is a fraction of the cell: a stem from 0 to 0.2 of the width, a
            // left head opening to 0.4, the text centred at 0.6 and a right head between 0.8 and
            // the right edge.
            if (_jump.IsReturn)
            {
                //left arrow head
                dc.DrawLine(normalPen, new Point(Left, Top + 0.5 * availableSize.Height), new Point(Left + 0.2 * availableSize.Width, Top + 0.5 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.2 * availableSize.Width, Top + 0.5 * availableSize.Height), new Point(Left + 0.4 * availableSize.Width, Top + 0.65 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.2 * availableSize.Width, Top + 0.5 * availableSize.Height), new Point(Left + 0.4 * availableSize.Width, Top + 0.35 * availableSize.Height));

                //content

                double svgRelation = Math.Max(availableSize.Width, availableSize.Height) / Math.Min(availableSize.Width, availableSize.Height);
                //in text pixel
                double fontSize = 0.2 * Math.Max(availableSize.Width, availableSize.Height) / svgRelation;

                FormattedText formatted = GetFormattedText("RETURN", fontSize, Palette.BrushNormal);

                // Centres the RETURN text at 60% of the width and 50% of the height.
                double xDisplayTextOffset = 0.6 * availableSize.Width - formatted.Width / 2.0;
                double yDisplayTextOffset = 0.5 * availableSize.Height - formatted.Height / 2.0;
                dc.DrawText(formatted, new Point(Left + xDisplayTextOffset, Top + yDisplayTextOffset));
                //right arrow head
                dc.DrawLine(normalPen, new Point(Left + 0.8 * availableSize.Width, Top + 0.65 * availableSize.Height), new Point(Left + availableSize.Width, Top + 0.5 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.8 * availableSize.Width, Top + 0.35 * availableSize.Height), new Point(Left + availableSize.Width, Top + 0.5 * availableSize.Height));
            }
            else
            {
                //left arrow head
                dc.DrawLine(normalPen, new Point(Left, Top + 0.5 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.1 * availableSize.Width, Top + 0.65 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.1 * availableSize.Width, Top + 0.35 * availableSize.Height), new Point(Left + 0.3 * availableSize.Width, Top + 0.5 * availableSize.Height));

                //right arrow head
                dc.DrawLine(normalPen, new Point(Left + 0.2 * availableSize.Width, Top + 0.65 * availableSize.Height), new Point(Left + 0.4 * availableSize.Width, Top + 0.5 * availableSize.Height));
                dc.DrawLine(normalPen, new Point(Left + 0.2 * availableSize.Width, Top + 0.35 * availableSize.Height), new Point(Left + 0.4 * availableSize.Width, Top + 0.5 * availableSize.Height));
            }

            // The left padding uses the state pen, while the right padding is always drawn with
            // the normal pen.
            DrawPaddingLeft(dc, normalPen, availableSize);
            DrawPaddingRight(dc, Palette.PenNormal, availableSize);
        }

        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            double top = Top + availableSize.Height * VisualHeight * 0.5;
            double elementHeight = _glyphMeasuresLabel.Height;
            double y = top - (elementHeight / 2.0);

            // Only plain jumps carry an editable label; return cells draw nothing in the overlay.
            if (!_jump.IsReturn)
            {
                Rect variableRectange = GetVariableRectange(availableSize);

                if (IsMouseOverVariable)
                {
                    // Frames the label while the pointer is over it, as set by MouseOver.
                    DrawFrameRect(dc, ref variableRectange, 5, 5, 18, Palette.BrushMouseOverVariable, Palette.PenMouseOverVariable);
                }

                // The glyph origin is the baseline, so the rectangle's top is offset by the label
                // height to put the text inside the rectangle.
                GlyphRun gr = _glyphMeasuresLabel.CreateGlyphRun(new Point(variableRectange.Location.X, variableRectange.Location.Y + _glyphMeasuresLabel.Height), this._networkView);

                // CreateGlyphRun may yield null, in which case no text is drawn.
                if (gr is not null)
                {
                    dc.DrawGlyphRun(Palette.BrushText, gr);
                }
            }
        }

        protected override void CreateValueProviders(IList<IProcessVariable> valueProviders)
        {
            base.CreateValueProviders(valueProviders);
            CreateLeftValueProvider(valueProviders, this.ProgramElement);
        }

        /// <summary>
        /// Hit-tests the label rectangle with a 5 pixel margin on every side; for return cells
        /// IsMouseOverVariable is left as it was.
        /// </summary>
        internal override void MouseOver(double x, double y)
        {
            Size availableSize = GetPreferredSize();
            double top = Top;
            double height = availableSize.Height;
            double actualHeight = VisualHeight;

            if (!_jump.IsReturn)
            {
                Rect variableRectange = GetVariableRectange(availableSize);

                IsMouseOverVariable = (x >= variableRectange.X - 5 &&
                    x <= variableRectange.X + variableRectange.Width + 5 &&
                    y >= variableRectange.Y - 5 &&
                    y <= variableRectange.Y + variableRectange.Height + 5);
            }
            base.MouseOver(x, y);
        }

        /// <summary>
        /// A single click outside debugging while hovering the label raises the edit-text event;
        /// the base click always runs, and the result is true if either part handled it.
        /// </summary>
        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            bool r = false;
            if (!IsDebugging && clickCount == 1)
            {
                if (this.IsMouseOverVariable)
                {
                    OnCellEditText(this, EventArgs.Empty);
                    r = true;
                }
            }
            bool r2 = base.Click(clickCount, e);
            return r2 || r;
        }

        /// <summary>
        /// The label starts 5 pixels right of 40% of the width and is centred on half of
        /// VisualHeight rows; for a height of 30, VisualHeight 1 and a label height of 10, y is Top
        /// + 15 - 5 = Top + 10.
        /// </summary>
        protected override Rect GetVariableRectange(Size availableSize)
        {
            double top = Top + availableSize.Height * VisualHeight * 0.5;
            double elementHeight = _glyphMeasuresLabel.Height;
            double y = top - (elementHeight / 2.0);

            return new Rect(Left + 0.4 * availableSize.Width +5, y,
                _glyphMeasuresLabel.Width, _glyphMeasuresLabel.Height);
        }

        /// <summary>
        /// Only another jump view can take this cell's place.
        /// </summary>
        internal override bool IsReplacableBy(CellView cellView)
        {
            return cellView is JumpView;
        }

        /// <summary>
        /// Returns the smallest span whose total preferred width is strictly wider than the label;
        /// with a cell width of 60 and a label width of 130, spans 1 and 2 fail (60, 120) and 3 is
        /// returned.
        /// </summary>
        internal override int GetVisualWidth()
        {
            int rowSpan = 1;
            while (true)
            {
                if (_glyphMeasuresLabel.Width < rowSpan * this.GetPreferredSize().Width)
                {
                    return rowSpan;
                }
                else
                {
                    rowSpan++;
                }
            }
        }

        /// <summary>
        /// The base width is computed first and is only ever widened to fit the label, never
        /// narrowed.
        /// </summary>
        internal override void CalculateVisualWidth()
        {
            int size = GetVisualWidth();
            base.CalculateVisualWidth();
            if (this.VisualWidth < size)
            {
                this.VisualWidth = size;
            }
        }

        /// <summary>
        /// No cell may be attached on either side of a jump.
        /// </summary>
        public override bool CouldAddToLeftSide (ICellView cellView, int index)
        {
            return false;
        }

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            return false;
        }

        private void _jump_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Text change rebuilds the glyph; other property changes are ignored.
            if (e.PropertyName == nameof(Text))
            {
                _glyphMeasuresLabel = new CustomGlyph(Text, FontSize, TypeFaceName);
            }
        }
        /// <summary>
        /// Double dispatch: hands this view to the visitor's jump-specific overload.
        /// </summary>
        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitJumpView(this);
        }
    }
}
