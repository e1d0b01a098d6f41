/*
 * Draws a contact cell and handles its input: two vertical bars across the rung wire, an optional
 * type symbol between them, and the cell text near the top. MouseOver sets hover flags for the add
 * button, the variable area and the box between the bars. ReDrawOverlayCore highlights those
 * areas, and Click acts on them by raising add or edit requests or by opening the cmContactType
 * menu. GetAddElementMask works out which elements may follow the contact from where its first
 * output leads, and CouldAddToRightSide checks candidates against that mask. A change to
 * ContactType rebuilds the symbol glyph and redraws the cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    internal class ContactView : CellViewWithRuntimeValue
    {
        /// <summary>
        /// Horizontal gap between the two bars, which sit at midX ± 12.
        /// </summary>
        private const double verticalLineDifference = 24;

        /// <summary>
        /// Inset taken from the left and right of the type hover rectangle, so it stays inside the
        /// bars.
        /// </summary>
        private const double contactRectMarginY = 2;

        private Contact _contact;

        private bool _isMouseOverContactType;

        /// <summary>
        /// Null when the contact type has no symbol; ReDrawCore then draws only the bars.
        /// </summary>
        private CustomGlyph? _glyphMeasuresType;

        internal override bool HasNextElementsOnSameRow => true;

        internal override bool HasPreviousElementsOnSameRow => true;

        internal bool IsMouseOverContactType
        {
            get
            {
                return _isMouseOverContactType;
            }
            set
            {
                // Notifies only on a real change.
                if (_isMouseOverContactType != value)
                {
                    _isMouseOverContactType = value;
                    this.NotifyPropertyChanged(nameof(IsMouseOverContactType));
                }
            }
        }

        public Contact Contact
        {
            get
            {
                return _contact;
            }
        }

        private string ContactsTypeString
        {
            get
            {
                // XIC and any other unlisted type give an empty string, so no symbol is drawn.
                var result = string.Empty;

                switch (_contact.ContactType)
                {
                    case ContactType.XIO:
                        result = "/";
                        break;
                    case ContactType.XIP:
                        result = "P";
                        break;
                    case ContactType.XOP:
                        result = "/P";
                        break;
                    case ContactType.XOF:
                        result = "/N";
                        break;
                    case ContactType.XIF:
                        result = "N";
                        break;
                }

                return result;
            }
            set
            {
                // The reverse mapping: any other string, including the empty one, sets XIC.
                // Writing back the getter's value keeps the five listed types and turns every
                // other type into XIC.
                switch (value)
                {
                    case "/":
                        _contact.ContactType = ContactType.XIO;
                        break;
                    case "P":
                        _contact.ContactType = ContactType.XIP;
                        break;
                    case "/P":
                        _contact.ContactType = ContactType.XOP;
                        break;
                    case "/N":
                        _contact.ContactType = ContactType.XOF;
                        break;
                    case "N":
                        _contact.ContactType = ContactType.XIF;
                        break;
                    default:
                        _contact.ContactType = ContactType.XIC;
                        break;
                }
            }
        }

        /// <summary>
        /// Contact is always part of GetAddElementMask, so a contact can always follow another
        /// contact.
        /// </summary>
        public override AddElementMask ElementMaskValue => AddElementMask.Contact;

        internal ContactView(Contact contact, NetworkView networkTopologyView, string id) : base(contact, networkTopologyView, id)
        {
            _contact = contact;
            // The glyph is built only when the type has a symbol; _contact_PropertyChanged keeps
            // it current afterwards.
            if (!string.IsNullOrEmpty(this.ContactsTypeString))
            {
                _glyphMeasuresType = new CustomGlyph(ContactsTypeString, this.FontSize, this.TypeFaceName);
            }
            _contact.PropertyChanged += _contact_PropertyChanged;

            // The single output point; GetAddElementMask reads it, and the add button addresses it
            // as index 0.
            _outputConnectionPoints.Add(new BaseConnectionPoint(this, null));
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            // Centre of the full cell; for Left 0, width 100 and VisualWidth 1 this is 50, which
            // puts the bars at 38 and 62.
            var midX = this.Left + availableSize.Width * this.VisualWidth / 2.0;
            var midY = this.Top + availableSize.Height * this.VisualHeight / 2.0;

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

            // While debugging, each side's pen follows its own parsed runtime value: true gives
            // the excited pen (the selected variant when selected). A missing or unparsable value
            // keeps the selection pen.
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

            dc.DrawLine(penLeft, new Point(this.Left, midY), new Point(midX - verticalLineDifference / 2.0, midY));

            // The bars span 35% to 65% of one unit's height below Top, so they centre on midY only
            // when VisualHeight is 1.
            var firstPoint = new Point(midX - verticalLineDifference / 2.0, this.Top + 0.35 * availableSize.Height);

            var secondPoint = new Point(midX - verticalLineDifference / 2.0, this.Top + 0.65 * availableSize.Height);
            dc.DrawLine(penLeft, firstPoint, secondPoint);

            var thirdPoint = new Point(midX + verticalLineDifference / 2.0, this.Top + 0.35 * availableSize.Height);
            var fourthPoint = new Point(midX + verticalLineDifference / 2.0, this.Top + 0.65 * availableSize.Height);
            dc.DrawLine(penRight, thirdPoint, fourthPoint);

            dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new System.Windows.Rect(firstPoint, fourthPoint));

            dc.DrawLine(penRight, new Point(midX + verticalLineDifference / 2.0, midY), new Point(this.Right, midY));

            // Half a width left and half a height down centres the symbol on (midX, midY).
            if (this._glyphMeasuresType != null)
            {
                var xOrigin = midX - this._glyphMeasuresType.Width / 2.0;
                var yOrigin = midY + this._glyphMeasuresType.Height / 2.0;
                var gr = this._glyphMeasuresType.CreateGlyphRun(new Point(xOrigin, yOrigin), this._networkView);
                if (gr != null)
                {
                    dc.DrawGlyphRun(brushText, gr);
                }
            }

            DrawPaddingLeft(dc, penLeft, availableSize);

            DrawPaddingRight(dc, penRight, availableSize);
        }

        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            var midX = this.Left + availableSize.Width * this.VisualWidth / 2.0;
            var midY = this.Top + availableSize.Height * this.VisualHeight / 2.0;

            var brushText = this.Palette.BrushText;
            if (this.IsDebugging)
            {
                if (this.IsRuntimeValueTRUE())
                {
                    brushText = this.BrushExcited;
                }
            }

            // ConnectionPoints
            if (!this.IsDebugging && this.ConnectedToBlock() == null)
            {
                // Add buttons appear only outside debug mode and only when ConnectedToBlock finds
                // nothing, the same block check MouseOver uses. Each button sits at the padded
                // right edge on midY.
                foreach (var outputConnectionPoint in this.OutputConnectionPoints)
                {
                    var size = GetAddImageButtonSize();
                    outputConnectionPoint.ReDrawCore(dc, size, GetRightWithPadding(), midY);
                }
            }

            // The frame is drawn before the text, so the text stays on top of it.
            var variableRect = GetVariableRectange(availableSize);
            if (this.IsMouseOverVariable)
            {
                this.DrawFrameRect(dc, ref variableRect, 5, 5, 18, this.Palette.BrushMouseOverVariable, this.Palette.PenMouseOverVariable);
            }

            if (this.IsMouseOverContactType && !IsDebugging)
            {
                // Covers the box between the bars, inset by 2 on each side; with bars at 38 and 62
                // it runs from x 40 to x 60.
                var tl = new Point(midX - verticalLineDifference / 2.0 + contactRectMarginY, this.Top + 0.35 * availableSize.Height);
                var br = new Point(midX + verticalLineDifference / 2.0 - contactRectMarginY, this.Top + 0.65 * availableSize.Height);
                dc.DrawRectangle(this.Palette.BrushMouseOverVariable, this.Palette.PenMouseOverVariable, new Rect(tl, br));
            }

            // Shifting the rectangle's top-left down by the text height makes the glyph fill the
            // rectangle.
            var gr = this._glyphMeasuresText.CreateGlyphRun(new Point(variableRect.Location.X, variableRect.Location.Y + this._glyphMeasuresText.Height), this._networkView);
            if (gr != null)
            {
                dc.DrawGlyphRun(brushText, gr);
            }
        }

        internal override int GetVisualWidth()
        {
            var visualWidth = 1;
            // Same rule as in CoilView: the smallest unit count whose width strictly exceeds the
            // text; 150-wide text on 100-wide units gives 2.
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

        protected override void CreateValueProviders(IList<IProcessVariable> valueProviders)
        {
            // The base providers come first, then the left and right providers, both built from
            // the same ProgramElement.
            base.CreateValueProviders(valueProviders);

            this.CreateLeftValueProvider(valueProviders, this.ProgramElement);

            this.CreateRightValueProvider(valueProviders, this.ProgramElement);
        }

        internal override void MouseOver(double x, double y)
        {
            var size = this.GetPreferredSize();
            // midY spans the full VisualHeight, matching where the overlay places the add button.
            var midY = this.Top + this.VisualHeight * size.Height * 0.5;

            // The size grows while hovered, so once the button is hovered its hit area widens and
            // the pointer must move further to leave it.
            var addImageButtonSize = this.GetAddImageButtonSize();
            var connectedBlock = this.ConnectedToBlock();
            // The hit area runs from a button width left of the padded right edge to half a width
            // right of it, and a button height centred on midY, each widened by 5. There is no hit
            // area when connected to a block.
            this.IsMouseOverAddElement = connectedBlock == null && x >= this.GetRightWithPadding() - addImageButtonSize.Width - 5 && x <= this.GetRightWithPadding() + addImageButtonSize.Width / 2.0 + 5 && y >= midY - addImageButtonSize.Height / 2.0 - 5 && y <= midY + addImageButtonSize.Height / 2.0 + 5;

            var variableRect = GetVariableRectange(size);
            // The variable area counts as hovered up to 5 units outside its rectangle.
            IsMouseOverVariable = x >= variableRect.X - 5 && x <= variableRect.X + variableRect.Width + 5 && y >= variableRect.Y - 5 && y <= variableRect.Y + variableRect.Height + 5;

            var xMid = this.Left + size.Width * this.VisualWidth / 2.0;

            var firstPoint = new Point(xMid - verticalLineDifference / 2.0, this.Top + 0.35 * size.Height);

            var secondPoint = new Point(xMid + verticalLineDifference / 2.0, this.Top + 0.65 * size.Height);

            // The bounds are strict, so points exactly on the bars or on the 35%/65% edges are
            // outside the type box.
            this.IsMouseOverContactType = x > firstPoint.X && x < secondPoint.X && y > firstPoint.Y && y < secondPoint.Y;

            base.MouseOver(x, y);
        }

        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            var clickHandled = false;

            // Only single clicks act. They are checked in order (add button, variable area, type
            // box), and the first hovered area wins.
            if (clickCount == 1)
            {
                if (this.IsMouseOverAddElement)
                {
                    if (!this.IsDebugging)
                    {
                        // Index 0 is the contact's only output point, and Mask tells the handler
                        // which elements may be added there.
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
                else if (this.IsMouseOverContactType)
                {
                    // Opening the type menu leaves clickHandled false.
                    this.OnContactTypeEdit(this, e);
                }
            }

            // base.Click is evaluated first, so it runs even when this view handled the click.
            return base.Click(clickCount, e) || clickHandled;
        }

        protected override Rect GetVariableRectange(Size availableSize)
        {
            // A text-sized rectangle centred across the cell, starting half a text height below
            // Top.
            return new Rect(this.Left + availableSize.Width * this.VisualWidth / 2.0 - this._glyphMeasuresText.Width / 2.0,
                                                    this.Top + this._glyphMeasuresText.Height / 2.0,
                                                    this._glyphMeasuresText.Width,
                                                    this._glyphMeasuresText.Height);
        }

        /// <summary>
        /// Opens the shared cmContactType menu at the mouse position with this view as DataContext.
        /// It does nothing while debugging or when the resource is not a ContextMenu.
        /// </summary>
        internal void OnContactTypeEdit(object sender, MouseEventArgs e)
        {
            if (!this.IsDebugging)
            {
                if (FFLDEditor_ResourceDictionary.Instance["cmContactType"] is ContextMenu ctxMenu)
                {
                    ctxMenu.PlacementTarget = e.Source as UIElement;
                    ctxMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                    ctxMenu.DataContext = this;

                    var mousePos = e.GetPosition(ctxMenu.PlacementTarget);
                    ctxMenu.PlacementRectangle = new Rect(mousePos, mousePos);

                    // Closing clears PlacementTarget, so the menu keeps no reference to the
                    // clicked element.
                    ctxMenu.Closed += (s,ec) =>
                    {
                        if(s is ContextMenu ctxm)
                        {
                            ctxm.PlacementTarget = null;
                        }
                    };

                    ctxMenu.IsOpen = true;
                }
            }
        }

        internal override AddElementMask GetAddElementMask()
        {

            var firstOutputConnectionPoint = this.OutputConnectionPoints.FirstOrDefault();
            // The block connection point reached from the first output, or null; its Index and
            // DestinationView drive the rules below.
            var connectedToBlockConnectionPoint = this.ConnectedToBlockRecursively(firstOutputConnectionPoint);

            // Contacts and coils are always offered.
            var addElementMask = AddElementMask.Contact | AddElementMask.Coil;

            // Blocks are offered unless the contact feeds a block input other than index 0;
            // feeding input 1 removes Block and ExecuteBlock.
            if (connectedToBlockConnectionPoint == null || connectedToBlockConnectionPoint.Index == 0)
            {
                addElementMask |= AddElementMask.Block | AddElementMask.ExecuteBlock;
            }

            // Parallel and branch options are dropped when the fed block has an input after the
            // first whose source is a non-DataView element.
            if (connectedToBlockConnectionPoint == null || !(connectedToBlockConnectionPoint.DestinationView as BlockView).InputConnectionPoints.Skip(1).Any(x => x.SourceView != null && !(x.SourceView is DataView)))
            {
                addElementMask |= AddElementMask.ContactParallelBelow | AddElementMask.Branch | AddElementMask.StartBranch;
            }

            // Jump and Return are offered only when the first output leads nowhere or to a rail.
            if (firstOutputConnectionPoint == null || firstOutputConnectionPoint.DestinationView == null || firstOutputConnectionPoint.DestinationView is RailView)
            {
                addElementMask |= AddElementMask.Jump | AddElementMask.Return;
            }

            // Paste is always offered.
            addElementMask |= AddElementMask.PasteFromClipboard;

            return addElementMask;
        }

        internal override bool IsReplacableBy(CellView cellView)
        {
            return cellView is ContactView;
        }

        public override bool CouldAddToLeftSide(ICellView cellView, int index)
        {
            return true;
        }

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            // A candidate fits when every bit of its ElementMaskValue is in the add mask; a
            // CoilView (Coil) always fits, because Coil is always set.
            var addElementMask = this.GetAddElementMask();

            if ((cellView.ElementMaskValue & addElementMask) == cellView.ElementMaskValue)
            {
                return true;
            }

            return false;
        }

        private Size GetAddImageButtonSize()
        {
            // While hovered, the size is scaled per axis; for example, 16x16 with scale 1.5 gives
            // 24x24.
            var width = this.IsMouseOverAddElement ? this._addButtonImageSize.Width * this._scaleAddButtonImageSize.Width : this._addButtonImageSize.Width;
            var height = this.IsMouseOverAddElement ? this._addButtonImageSize.Height * this._scaleAddButtonImageSize.Height : this._addButtonImageSize.Height;

            return new Size(width, height);
        }

        private void _contact_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a ContactType change matters: the glyph is rebuilt, or cleared when the new
            // type has no symbol, and the cell redraws at its preferred size.
            if (e.PropertyName == nameof(Contact.ContactType))
            {
                if(!string.IsNullOrEmpty(this.ContactsTypeString))
                {
                    _glyphMeasuresType = new CustomGlyph(ContactsTypeString, this.FontSize, this.TypeFaceName);
                }
                else
                {
                    _glyphMeasuresType = null;
                }
                this.ReDraw(this.GetPreferredSize());
            }
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitContactView(this);
        }
    }
}
