/*
 * Draws a coil cell and handles its input: a circle on the rung wire, a coil-type symbol inside
 * it, and the cell text near the top. ReDrawCore draws the wire and circle. MouseOver sets the
 * hover flags, and ReDrawOverlayCore and Click then read them. The circle sits at the cell centre
 * unless an output connection leads to a non-rail view; GetEllipseMidPoint then moves it to the
 * bottom-right corner, and drawing, overlay and hit testing all use that helper. A change to the
 * model's CoilType rebuilds the symbol glyph and redraws the cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Views;

namespace Jalvador.LadderEditorCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Jalvador.LadderEditorCore.Models;
    using Jalvador.SharedLibrary;

    internal class CoilView : CellViewWithRuntimeValue
    {
        private Coil _coil;

        /// <summary>
        /// Stays null when the coil type has no symbol, and ReDrawCore then draws an empty circle.
        /// </summary>
        private CustomGlyph? _glyphMeasuresType;

        private bool _isMouseOverCoilType;

        internal override bool HasNextElementsOnSameRow => true;

        internal override bool HasPreviousElementsOnSameRow => true;

        /// <summary>
        /// ContactView.CouldAddToRightSide accepts a coil because this Coil bit is always in a
        /// contact's add mask.
        /// </summary>
        public override AddElementMask ElementMaskValue => AddElementMask.Coil;

        public Coil Coil 
        {
            get 
            {
                return _coil;
            }
        }

        private string CoilTypeString
        {
            get
            {
                // Types not listed below keep this empty string, so no symbol glyph is created for
                // them.
                var result = string.Empty;

                switch (_coil.CoilType)
                {
                    case CoilType.OTO:
                        result = "/";
                        break;
                    case CoilType.OTP:
                        result = "P";
                        break;
                    case CoilType.OTR:
                        result = "R";
                        break;
                    case CoilType.OTS:
                        result = "S";
                        break;
                    case CoilType.OTN:
                        result = "N";
                        break;
                }

                return result;
            }
        }
        internal bool IsMouseOverCoilType
        {
            get
            {
                return _isMouseOverCoilType;
            }
            set
            {
                // Notifies only on a real change, so repeated MouseOver calls with the same result
                // stay silent.
                if (_isMouseOverCoilType != value)
                {
                    _isMouseOverCoilType = value;
                    this.NotifyPropertyChanged(nameof(IsMouseOverCoilType));
                }
            }
        }

        internal CoilView(Coil coil, NetworkView networkTopologyView, string id) : base(coil, networkTopologyView, id)
        {
            _coil = coil;
            // The glyph is built only when the type has a symbol; _coil_PropertyChanged keeps it
            // current afterwards.
            if (!string.IsNullOrEmpty(this.CoilTypeString))
            {
                _glyphMeasuresType = new CustomGlyph(CoilTypeString, this.FontSize, this.TypeFaceName);
            }
            _coil.PropertyChanged += _coil_PropertyChanged;
            // The single output connection point; its destination decides which of the two layouts
            // ReDrawCore and GetEllipseMidPoint use.
            _outputConnectionPoints.Add(new BaseConnectionPoint(this, null));
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            // ratio is max/min, so 0.15 * max / ratio reduces to 0.15 * min; for a 100x40 unit
            // that is 0.15 * 100 / 2.5 = 6.
            var ratio = Math.Max(availableSize.Width, availableSize.Height) / Math.Min(availableSize.Width, availableSize.Height);


            // availableSize is scaled by VisualWidth/VisualHeight, so it acts as one unit; for
            // Left 0, width 100 and VisualWidth 2, midX is 100.
            var midX = this.Left + availableSize.Width * this.VisualWidth / 2.0;
            var midY = this.Top + availableSize.Height * this.VisualHeight / 2.0;

            var radius = 0.15 * Math.Max(availableSize.Width, availableSize.Height) / ratio;

            Pen penLeft, penRight;

            if (this.IsSelected)
            {
                penLeft = penRight = this.Palette.PenSelected;
            }
            else
            {
                penLeft = penRight = this.Palette.PenNormal;
            }


            var brushText = this.Palette.BrushText;

            // Each side's pen follows its own runtime value: a parsed true gives the excited pen
            // (the selected variant when selected), false gives the plain pen, and a missing or
            // unparsable value keeps the pen set above.
            if (this.IsDebugging)
            {
                var valueRight = false;
                if (this._leftValue != null && !string.IsNullOrEmpty(this._leftValue.RuntimeValue) && bool.TryParse(this._leftValue.RuntimeValue, out valueRight))
                {
                    penLeft = valueRight ? this.IsSelected ? this.Palette.PenExcitedSelected : this.Palette.PenExcited : this.IsSelected ? this.Palette.PenSelected : this.Palette.PenNormal;
                }
                var valueLeft = false;
                if (this._rightValue != null && !string.IsNullOrEmpty(this._rightValue.RuntimeValue) && bool.TryParse(this._rightValue.RuntimeValue, out valueLeft))
                {
                    penRight = valueLeft ? this.IsSelected ? this.Palette.PenExcitedSelected : this.Palette.PenExcited : this.IsSelected ? this.Palette.PenSelected : this.Palette.PenNormal;
                }
                if (this.IsRuntimeValueTRUE())
                {
                    brushText = this.BrushExcited;
                }
            }

            // The overlay and MouseOver use the same centre, so the hover area matches the drawn
            // circle.
            var midPointEllipse = this.GetEllipseMidPoint(availableSize);

            // Wired onward to a non-rail view: the wire crosses the whole cell at midY, drops at
            // midX to the circle in the bottom-right corner, and a right-pen stub reaches the
            // circle's left edge.
            if (this.OutputConnectionPoints.Any(x => x.DestinationView != null && !(x.DestinationView is RailView)))
            {
                dc.DrawLine(penLeft, new Point(this.Left, midY), new Point(this.Right, midY));
                dc.DrawLine(penLeft, new Point(midX, midY), new Point(midX, midPointEllipse.Y));
                dc.DrawEllipse(null, penLeft, midPointEllipse, radius, radius);

                dc.DrawLine(penRight, new Point(midX, midPointEllipse.Y), new Point(midPointEllipse.X - radius, midPointEllipse.Y));
            }
            else
            {
                // Otherwise the centred circle splits the wire: the left pen runs up to its left
                // edge and the right pen runs from its right edge to the cell's right side.
                dc.DrawLine(penLeft, new Point(this.Left, midPointEllipse.Y), new Point(midPointEllipse.X - radius, midPointEllipse.Y));
                dc.DrawEllipse(Brushes.Transparent, penLeft, midPointEllipse, radius, radius);

                dc.DrawLine(penRight, new Point(midPointEllipse.X + radius, midPointEllipse.Y), new Point(this.Right, midPointEllipse.Y));
            }

            if (this._glyphMeasuresType != null)
            {
                // Shifting half a width left and half a height down places the symbol about the
                // circle centre; a 10x12 glyph at (50,20) starts at (45,26).
                var xOrigin = midPointEllipse.X - this._glyphMeasuresType.Width / 2.0;
                var yOrigin = midPointEllipse.Y + this._glyphMeasuresType.Height / 2.0;
                var gr = this._glyphMeasuresType.CreateGlyphRun(new Point(xOrigin, yOrigin), this._networkView);
                if (gr != null)
                {
                    dc.DrawGlyphRun(brushText, gr);
                }
            }

            DrawPaddingLeft(dc, penLeft, availableSize);

            DrawPaddingRight(dc, penRight, availableSize);
        }

        /// <summary>
        /// The base providers come first, then the left and right providers, both built from the
        /// same ProgramElement.
        /// </summary>
        protected override void CreateValueProviders(IList<IProcessVariable> valueProviders)
        {
            base.CreateValueProviders(valueProviders);

            this.CreateLeftValueProvider(valueProviders, this.ProgramElement);

            this.CreateRightValueProvider(valueProviders, this.ProgramElement);
        }

        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            // Unlike ContactView's overlay, this overlay draws no output connection point or add
            // button.
            var brushText = this.Palette.BrushText;
            if (this.IsDebugging)
            {
                if (this.IsRuntimeValueTRUE())
                {
                    brushText = this.BrushExcited;
                }
            }

            // The frame is drawn before the text, so the text stays on top of it.
            var variableRect = GetVariableRectange(availableSize);
            if (this.IsMouseOverVariable)
            {
                this.DrawFrameRect(dc, ref variableRect, 5, 5, 18, this.Palette.BrushMouseOverVariable, this.Palette.PenMouseOverVariable);
            }

            // The hover disc uses 0.2 * min, a little larger than the 0.15 * min circle (8 against
            // 6 for 100x40). It is not shown while debugging, when OnCoilTypeEdit does nothing.
            if (this.IsMouseOverCoilType && !IsDebugging)
            {
                var midpoint = this.GetEllipseMidPoint(availableSize);

                var ratio = Math.Max(availableSize.Width, availableSize.Height) / Math.Min(availableSize.Width, availableSize.Height);

                var radius = 0.2 * Math.Max(availableSize.Width, availableSize.Height) / ratio;

                dc.DrawEllipse(this.Palette.BrushMouseOverVariable, this.Palette.PenMouseOverVariable, midpoint, radius, radius);
            }

            // Shifting the rectangle's top-left down by the text height makes the glyph fill the
            // rectangle.
            var gr = this._glyphMeasuresText.CreateGlyphRun(new Point(variableRect.Location.X, variableRect.Location.Y + this._glyphMeasuresText.Height), this._networkView);
            if (gr != null)
            {
                dc.DrawGlyphRun(brushText, gr);
            }
        }

        internal override void MouseOver(double x, double y)
        {
            // Hit tests use the preferred size, the same size _coil_PropertyChanged passes to
            // ReDraw.
            var size = this.GetPreferredSize();
            var ratio = Math.Max(size.Width, size.Height) / Math.Min(size.Width, size.Height);
            var radius = 0.2 * Math.Max(size.Width, size.Height) / ratio;

            var variableRect = GetVariableRectange(size);
            // The variable area counts as hovered up to 5 units outside its rectangle on each
            // side.
            IsMouseOverVariable = x >= variableRect.X - 5 && x <= variableRect.X + variableRect.Width + 5 && y >= variableRect.Y - 5 && y <= variableRect.Y + variableRect.Height + 5;

            var midpoint = GetEllipseMidPoint(size);

            // Squared-distance circle test: with radius 8 and the centre at (50,20), the point
            // (55,25) gives 25 + 25 = 50 <= 64, so it hovers.
            var vX = x - midpoint.X;
            var vY = y - midpoint.Y;

            IsMouseOverCoilType = vX * vX + vY * vY <= (radius * radius);

            base.MouseOver(x, y);
        }

        internal override int GetVisualWidth()
        {
            var visualWidth = 1;
            // Finds the smallest unit count whose total width strictly exceeds the text width:
            // with 100-wide units, text 230 gives 3, and text exactly 200 also gives 3 because
            // equality keeps the loop going. The loop ends only for a positive preferred width.
            while (visualWidth * this.GetPreferredSize().Width - this._glyphMeasuresText.Width <= 0)
            {
                visualWidth++;
            }
            return visualWidth;
        }

        internal override void CalculateVisualWidth()
        {
            // The text minimum is taken before base runs, and it can only raise base's width,
            // never lower it.
            var minVisualWidth = GetVisualWidth();

            base.CalculateVisualWidth();

            if (this.VisualWidth < minVisualWidth)
            {
                this.VisualWidth = minVisualWidth;
            }
        }

        internal override void CalculateHeight()
        {
            base.CalculateHeight();
        }

        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            this.IsMouseOverAddElement = false;

            var clickHandled = false;

            // Only single clicks act; the variable area takes priority over the coil-type circle.
            if (clickCount == 1)
            {
                if (this.IsMouseOverAddElement)
                {
                    if (!this.IsDebugging)
                    {
                        var addArgs = new AddCellArgs()
                        {
                            Mask = this.GetAddElementMask(),
                            ConnectionPointIndex = 0
                        };
                        this.OnAddButtonClicked(this, addArgs);
                        clickHandled = true;
                    }
                }
                else if (this.IsMouseOverVariable)
                {
                    this.OnCellEditText(this, EventArgs.Empty);
                    clickHandled = true;
                }
                else if (this.IsMouseOverCoilType)
                {
                    // Opening the type menu leaves clickHandled false, so the result then rests on
                    // base.Click.
                    this.OnCoilTypeEdit(this, e);
                }
            }

            // base.Click is evaluated first, so it runs even when this view handled the click.
            return base.Click(clickCount, e) || clickHandled;
        }

        private Point GetEllipseMidPoint(Size availableSize)
        {
            var ratio = Math.Max(availableSize.Width, availableSize.Height) / Math.Min(availableSize.Width, availableSize.Height);


            var midX = this.Left + availableSize.Width * this.VisualWidth / 2.0;
            var midY = this.Top + availableSize.Height * this.VisualHeight / 2.0;

            var radius = 0.15 * Math.Max(availableSize.Width, availableSize.Height) / ratio;

            var bottom = this.Top + availableSize.Height * this.VisualHeight;

            // Wired onward to a non-rail view: with Right 200, Top 0, height 40, VisualHeight 1
            // and radius 6, the centre is (188, 34 - SmallMarginValue).
            if (this.OutputConnectionPoints.Any(x => x.DestinationView != null && !(x.DestinationView is RailView)))
            {
                return new Point(this.Right - radius * 2, bottom - radius - DefaultSizes.SmallMarginValue);
            }
            else
            {
                return new Point(midX, midY);
            }
        }

        protected override Rect GetVariableRectange(Size availableSize)
        {
            // A text-sized rectangle centred across the cell, starting half a text height below
            // Top; for Left 0, width 100, VisualWidth 1 and 40x12 text it is (30, 6, 40, 12).
            return new Rect(this.Left + availableSize.Width * this.VisualWidth / 2.0 - this._glyphMeasuresText.Width / 2.0,
                                                    this.Top + this._glyphMeasuresText.Height / 2.0,
                                                    this._glyphMeasuresText.Width,
                                                    this._glyphMeasuresText.Height);
        }

        private void OnCoilTypeEdit(CoilView coilView, MouseButtonEventArgs e)
        {
            if (!this.IsDebugging)
            {
                // If the cmCoilType entry is not a ContextMenu, nothing opens.
                if (FFLDEditor_ResourceDictionary.Instance["cmCoilType"] is ContextMenu ctxMenu)
                {
                    // Opens at the mouse position relative to the clicked element, with this view
                    // as DataContext for the menu's bindings.
                    ctxMenu.PlacementTarget = e.Source as UIElement;
                    ctxMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                    ctxMenu.DataContext = this;

                    var mousePos = e.GetPosition(ctxMenu.PlacementTarget);
                    ctxMenu.PlacementRectangle = new Rect(mousePos, mousePos);

                    // Closing clears PlacementTarget, so the menu keeps no reference to the
                    // clicked element.
                    ctxMenu.Closed += (s, ec) =>
                    {
                        if (s is ContextMenu ctxm)
                        {
                            ctxm.PlacementTarget = null;
                        }
                    };

                    ctxMenu.IsOpen = true;
                }
            }
        }

        internal override bool IsReplacableBy(CellView cellView)
        {
            return cellView is CoilView;
        }

        /// <summary>
        /// Elements may be inserted before a coil but never after it.
        /// </summary>
        public override bool CouldAddToLeftSide(ICellView cellView, int index)
        {
            return true;
        }

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            return false;
        }

        private void _coil_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a CoilType change matters: the glyph is rebuilt, or dropped when the new type
            // has no symbol, and the cell redraws at its preferred size.
            if (e.PropertyName == nameof(Coil.CoilType))
            {
                if (!string.IsNullOrEmpty(this.CoilTypeString))
                {
                    _glyphMeasuresType = new CustomGlyph(CoilTypeString, this.FontSize, this.TypeFaceName);
                }
                else
                {
                    _glyphMeasuresType = null;
                }
                this.ReDraw(this.GetPreferredSize());
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitCoilView(this);
        }
    }
}
