/*
 * Draws a ladder branch as a vertical line whose height follows its connected rows, and handles
 * its add-element buttons. Each output with a destination has a button on that row, and
 * ConnectionPointHolder has one on its own row. MouseOver and CouldAddToRightSide store a visual
 * row in _mouseOverRow. Click, GetAddElementMask and GetSelectedConnection then read that row, so
 * a click or drop acts on the row stored last. CalculateHeight sizes the view from the farthest
 * source, destination and holder rows. While debugging, the line switches to the excited pen when
 * a runtime value parses as true.
 */
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore
{
    internal class BranchView : VerticalCellView
    {
        #region private properties
        /* Holder */
        Branch _line;

        /* UIcells */
        int _mouseOverRow;
        /// <summary>
        /// Stands for the branch's own extension row; its VisualRow feeds the height, the hit tests
        /// and the overlay, and index -1 selects it as an output.
        /// </summary>
        internal ConnectionPointHolder ConnectionPointHolder { get; }

        #endregion
        #region internal properties

        //This is necessary for when the branch is a closed bracnh i.e. there is no path on from the branch holder and the connection points where the link loses a connection needs to be updated.
        internal bool IsClosedBranch { get; set; }

        #endregion IsClosedBranch

        #region Override properties

        internal override bool HasNextElementsOnSameRow => true;

        internal override bool HasPreviousElementsOnSameRow => false;

        public override AddElementMask ElementMaskValue => AddElementMask.Branch;

        #endregion
        #region Constructor
        public BranchView(Branch line, NetworkView networkTopologyView, string id)
            : base(line, networkTopologyView, id)
        {
            _line = line;
            ConnectionPointHolder = new ConnectionPointHolder(this, null);
        }

        #endregion
        #region External Methods
        /// <summary>
        /// Resetting BranchModePathExists together with the cleared inputs and outputs forces the
        /// holder's path state to be worked out again.
        /// </summary>
        internal override void GetConnectionPointsInvalidated()
        {
            ClearInputs();
            ClearOutputs();
            //Special case for branches that do not have an element on the same row
            ConnectionPointHolder.BranchModePathExists = false;
        }
        /// <summary>
        /// Index -1 selects the holder as an output and gives null as an input, the same -1 that
        /// Click puts into AddCellArgs when the holder row is clicked.
        /// </summary>
        public override IBaseConnectionPoint GetConnectionPointByIndex(int index, bool input)
        {
            if (index == -1)
            {
                if (input)
                    return null;
                else
                    return ConnectionPointHolder;
            }
            else
                return base.GetConnectionPointByIndex(index, input);
        }

        #endregion
        
        #region Drawing methods

        /// <summary>
        /// The right-hand line runs from half a row above Top to the middle of the last visual row;
        /// with VisualHeight 3 and a row height of 20 it goes from Top-10 to Top+50.
        /// </summary>
        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            System.Windows.Media.Pen glyphLinePen = IsSelected ? Palette.PenSelected : Palette.PenNormal;

            if (IsDebugging)
            {
                //right line current color
                bool prefixState = false;
                // Either value parsing as true switches to the excited pen; neither check switches
                // back, so one true value is enough and unparsable text leaves the normal pen.
                if (_rightValue != null && !string.IsNullOrEmpty(_rightValue.RuntimeValue))
                {
                    if (bool.TryParse(_rightValue.RuntimeValue, out prefixState) && prefixState)
                    {
                        glyphLinePen = IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited;
                    }
                }
                bool enRightState = false;
                if (_vertValue != null && !string.IsNullOrEmpty(_vertValue.RuntimeValue))
                {
                    if (bool.TryParse(_vertValue.RuntimeValue, out enRightState) && enRightState)
                    {
                        glyphLinePen = IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited;
                    }
                }
            }

            //First branch there should have the same height as a normal element, the branch holder will take the position above.
            dc.DrawLine(glyphLinePen, new Point(Left + availableSize.Width, Top + -0.5 * availableSize.Height),
                new Point(Left + availableSize.Width, Top + VisualHeight * availableSize.Height - availableSize.Height / 2));

            DrawPaddingLeft(dc, glyphLinePen, availableSize);
            DrawPaddingRight(dc, glyphLinePen, availableSize);

        }

        /// <summary>
        /// When the Branch has SameCellElement entries, it gets right and vertical providers for
        /// each of those entries instead of for itself.
        /// </summary>
        protected override void CreateValueProviders(IList<IProcessVariable> valueProviders)
        {
            base.CreateValueProviders(valueProviders);

            //This is used in the BranchCalleeCellView were elements after the first element cannot be manipulated cause of its sharedNrElemnts. Therefore we don't add the any valueProviders for this.
            if ((ProgramElement as Branch).SameCellElement.Any())
            {
                foreach (var e in (ProgramElement as Branch)?.SameCellElement)
                {
                    CreateRightValueProvider(valueProviders, e);
                    CreateVerticalValueProvider(valueProviders, e);
                }
            }
            else
            {
                CreateRightValueProvider(valueProviders, ProgramElement);
                CreateVerticalValueProvider(valueProviders, ProgramElement);
            }

        }

        /// <summary>
        /// Buttons are drawn only outside debugging, centred vertically on each destination's row
        /// and on the holder row; row 2 with a row height of 20 is centred at 50.
        /// </summary>
        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            if (!IsDebugging)
            {
                double right = GetRightWithPadding();
                foreach (var p in OutputConnectionPoints)
                {
                    if (p != null && p.DestinationView != null)
                    {
                        Size imageSize = GetAddImageButtonSize(p.DestinationView.VisualRow);
                        p.ReDrawCore(dc, imageSize, right, p.DestinationView.VisualRow * availableSize.Height + availableSize.Height / 2);
                    }
                }
                Size prefferedSize = GetAddImageButtonSize(ConnectionPointHolder.VisualRow);
                ConnectionPointHolder.ReDrawCore(dc, prefferedSize, right, ConnectionPointHolder.VisualRow * availableSize.Height + availableSize.Height / 2);
            } 
        }



        #endregion

        #region Mouse event handlers

        internal override void MouseOver(double x, double y)
        {
            // Clearing the flag first makes GetAddImageButtonSize below return the unzoomed size,
            // so the hit area does not grow from the previous hover.
            IsMouseOverAddElement = false;
            Size shortSize = GetPreferredSize();
            _mouseOverRow = (int)(y / shortSize.Height);

            Size imageSize = GetAddImageButtonSize(_mouseOverRow);

            // A hit needs x between Right-5 and Right plus the button width plus 5, and y within
            // the button height plus 5 of the row centre. With a row height of 20 and a button
            // height of 10, row 1 accepts y from 15 to 45. When outputs exist, the row must also
            // be a destination row or the holder row, and an output with no destination counts as
            // row 0.
            IsMouseOverAddElement = x >= Right - 5.0 &&
                x <= Right + imageSize.Width + 5.0 &&
                (OutputConnectionPoints.Any()
                ? (OutputConnectionPoints.Any(oc => (oc?.DestinationView?.VisualRow ?? 0) == _mouseOverRow) ||
                    _mouseOverRow == ConnectionPointHolder.VisualRow) &&
                  (y >= _mouseOverRow * shortSize.Height + shortSize.Height / 2 - imageSize.Height - 5 &&
                   y <= _mouseOverRow * shortSize.Height + shortSize.Height / 2 + imageSize.Height + 5)
                : y >= _mouseOverRow * shortSize.Height + shortSize.Height / 2 - imageSize.Height - 5 &&
                  y <= _mouseOverRow * shortSize.Height + shortSize.Height / 2 + imageSize.Height + 5);


            IsMouseOverVariable = false;
            base.MouseOver(x, y);
        }

        /// <summary>
        /// The scale factors apply only to the hovered button, so every other row keeps the base
        /// size.
        /// </summary>
        private Size GetAddImageButtonSize(int i)
        {
            bool zoom = IsMouseOverAddElement && _mouseOverRow == i;
            double imageWidth = zoom ? _addButtonImageSize.Width * _scaleAddButtonImageSize.Width : _addButtonImageSize.Width;
            double imageHeight = zoom ? _addButtonImageSize.Height * _scaleAddButtonImageSize.Height : _addButtonImageSize.Height;
            return new Size(imageWidth, imageHeight);
        }

        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            bool isHandled = false;
            if (!IsDebugging)
            {
                bool presenseOfNextRow = OutputConnectionPoints.FirstOrDefault(p => (p.DestinationView?.VisualRow ?? 0) == _mouseOverRow) != null || ConnectionPointHolder.VisualRow == _mouseOverRow;

                if (clickCount == 1 && IsMouseOverAddElement)
                {
                    // On the holder row the index is -1, which selects the holder. Otherwise it is
                    // the index of the output on the hovered row, or -1 when no output is there.
                    var args = new AddCellArgs { Mask = GetAddElementMask(), AddLeft = false, ConnectionPointIndex = ConnectionPointHolder.VisualRow != _mouseOverRow ? OutputConnectionPoints.FirstOrDefault(p => (p.DestinationView?.VisualRow ?? 0) == _mouseOverRow)?.Index ?? -1 : -1 };
                    OnAddButtonClicked(this, args);

                    isHandled = true;
                }
            }
            // Base handling always runs, even when the add button already handled the click.
            return base.Click(clickCount, e) || isHandled;
        }

        /// <summary>
        /// Contact, Coil and RemoveAfter are always offered. Block and ExecuteBlock are added only
        /// when the hovered output leads to no block or to one with Index 0. When no output is on
        /// the hovered row, block is null.
        /// </summary>
        internal override AddElementMask GetAddElementMask()
        {
            var block = this.OutputConnectionPoints.FirstOrDefault(p => (p.DestinationView?.VisualRow ?? 0) == _mouseOverRow);
            var topConnectBlock = ConnectedToBlockRecursively(block);

            AddElementMask mask = AddElementMask.Contact | AddElementMask.Coil | AddElementMask.RemoveAfter;
            if (topConnectBlock == null || topConnectBlock.Index == 0)
                mask |= AddElementMask.Block | AddElementMask.ExecuteBlock;
            return mask;
        }
        #endregion
        #region Truth table calculations

        /// <summary>
        /// VisualHeight covers the span from this row down to the lowest source row or the holder
        /// row, with a minimum of 1. At VisualRow 2, with sources on rows 2 and 4 and the holder on
        /// row 3, the height is max(3, 2) = 3. Model.Height does the same with the logical rows of
        /// sources and destinations.
        /// </summary>
        internal override void CalculateHeight()
        {
            int moveDown = InputConnectionPoints.Any(inp => inp != null && inp.SourceView != null) ? InputConnectionPoints.Where(inp => inp != null && inp.SourceView != null).Max(inp => inp.SourceView.VisualRow) - VisualRow + 1 : 1;
            VisualHeight = Math.Max(Math.Max(moveDown, ConnectionPointHolder.VisualRow - VisualRow + 1), 1);

            moveDown = InputConnectionPoints.Any(inp => inp != null && inp.SourceView != null) ? InputConnectionPoints.Where(inp => inp != null && inp.SourceView != null).Max(inp => inp.SourceView.LogicalRow) - LogicalRow + 1 : 1;
            int moveRight = OutputConnectionPoints.Any(inp => inp != null && inp.DestinationView != null) ? OutputConnectionPoints.Where(inp => inp != null && inp.DestinationView != null).Max(inp => inp.DestinationView.LogicalRow) - LogicalRow + 1 : 1;

            Model.Height = Math.Max(moveDown, moveRight);
            Model.Height = Math.Max(Model.Height, 1);
        }


        /// <summary>
        /// A branch can never be replaced or receive elements on its left; additions go only to the
        /// right.
        /// </summary>
        internal override bool IsReplacableBy(CellView cellView) => false;

        public override bool CouldAddToLeftSide(ICellView cellView, int index) => false;

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            // This assignment has a side effect: it moves the hovered row, so a later Click or
            // GetSelectedConnection acts on this row.
            _mouseOverRow = VisualRow + index;

            //note that index might change if the view gets bigger

            var displayValue = GetAddElementMask();

            // The candidate is accepted only if every bit of its mask is offered. A Block is
            // allowed only where GetAddElementMask added the Block bit.
            if ((cellView.ElementMaskValue & displayValue) == cellView.ElementMaskValue)
                return true;
            return false;
        }
        #endregion
        #region External Support Methods

        /// <summary>
        /// Falls back to the holder when no output's destination lies on the hovered row.
        /// </summary>
        internal override IBaseConnectionPoint GetSelectedConnection()
        {
            IBaseConnectionPoint cp = OutputConnectionPoints.FirstOrDefault(oc => (oc?.DestinationView?.VisualRow ?? 0) == _mouseOverRow);
            if (cp != null)
                return cp;
            return ConnectionPointHolder;
        }

        #endregion
        #region Visitor pattern
        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitBranchView(this);
        }
        #endregion
    }
}
