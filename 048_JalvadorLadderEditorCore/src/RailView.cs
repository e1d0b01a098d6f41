/*
 * Draws the vertical power rail at the start or end of a network and, on a start rail, the add
 * buttons used to attach elements. Each output connection point with a destination gets a button
 * on its row, and ConnectionPointHolder adds one more on the row below them all. MouseOver records
 * the hovered row and hit-tests the buttons, and Click and GetSelectedConnection read that state,
 * so MouseOver must run before them. Outside debugging the rail is one row taller than the
 * network's minimum height, which leaves room for that extra button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.LadderEditorCore
{
    internal class RailView : VerticalCellView
    {
        /// <summary>
        /// X coordinate of the start rail; the add buttons are also centred on it.
        /// </summary>
        static double LEFT_RAIL_LOCATION = 8;

        /// <summary>
        /// The rail this class used to visualize
        /// </summary>
        private Rail _rail;

        /// <summary>
        /// Row the mouse currently hovers over - used for drawing the "add" button
        /// </summary>
        private int _mouseOverRow;

        /// <summary>
        /// Stands for the free row below the existing rungs; GetConnectionPointByIndex returns it
        /// for output index -1.
        /// </summary>
        internal ConnectionPointHolder ConnectionPointHolder { get; }

        public RailView(Rail rail, NetworkView networkTopologyView, string id) : base(rail, networkTopologyView, id)
        {
            _rail = rail;
            // Listens on the network view rather than on the rail model; Dispose detaches this
            // handler.
            _networkView.PropertyChanged += _rail_PropertyChanged;

            ConnectionPointHolder = new ConnectionPointHolder(this, null);
        }

        internal override void GetConnectionPointsInvalidated()
        {
            ClearInputs();
            ClearOutputs();
            ConnectionPointHolder.BranchModePathExists = false;
        }

        /// <summary>
        /// Index -1 is reserved: for outputs it returns the holder and for inputs null, while every
        /// other index goes to the base lookup.
        /// </summary>
        public override IBaseConnectionPoint GetConnectionPointByIndex(int index, bool input)
        {
            if (index == -1)
            {
                if (input)
                    return null; // a rail should never have input connection points

                return ConnectionPointHolder;
            }

            return base.GetConnectionPointByIndex(index, input);
        }

        internal override Size GetPreferredSize()
        {
            return new Size(10, base.GetPreferredSize().Height);
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);
            Pen pen = IsSelected ? Palette.PenSelected : Palette.PenNormal;
            if (_rail.RailType == RailType.Begin)
            {
                // availableSize.Height is the height of one row, so the line spans VisualHeight
                // rows; the end rail is drawn at the network's width instead.
                dc.DrawLine(pen, new Point(8, 0), new Point(LEFT_RAIL_LOCATION, VisualHeight * availableSize.Height));
            }
            else
            {
                dc.DrawLine(pen,new Point(_networkView.VisualWidth, 0), new Point(_networkView.VisualWidth , VisualHeight * availableSize.Height));
            }

            if (_rail.RailType == RailType.End)
            {
                // One short bar per row, 10 wide and 1% of a row high, starting at 49.5% of the
                // row so it straddles the row centre; with 40-unit rows, row 1 gets y 59.8 to
                // 60.2.
                for (int i = 0; i < VisualHeight; i++)
                {
                    dc.DrawRectangle(Palette.BrushText, pen, new Rect(new Point(_networkView.VisualWidth - 10, 0.495 * availableSize.Height + i * availableSize.Height), new Size(10, 0.01 * availableSize.Height)));
                }
            }

            DrawPaddingLeft(dc, pen, availableSize);
            DrawPaddingRight(dc, pen, availableSize);
        }

        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            // Buttons are shown only on a start rail and are hidden while debugging.
            if (_rail.RailType == RailType.Begin && !IsDebugging)
            {
                Size size;
                foreach (IBaseConnectionPoint outputConnectionPoint in OutputConnectionPoints)
                {
                    if (outputConnectionPoint != null && outputConnectionPoint.DestinationView != null)
                    {
                        size = GetAddImageButtonSize(outputConnectionPoint.DestinationView.VisualRow);
                        // Each button is centred vertically in its row: row 2 with 40-unit rows
                        // gives y = 2 * 40 + 20 = 100.
                        outputConnectionPoint.ReDrawCore(dc, size, LEFT_RAIL_LOCATION, outputConnectionPoint.DestinationView.VisualRow * availableSize.Height + availableSize.Height / 2);
                    }
                }

                size = GetAddImageButtonSize(ConnectionPointHolder.VisualRow);
                ConnectionPointHolder.ReDrawCore(dc, size, LEFT_RAIL_LOCATION, ConnectionPointHolder.VisualRow * availableSize.Height + availableSize.Height / 2);
            }
        }

        /// <summary>
        /// One text block per visual row, with both its data context and its grid row set to the
        /// absolute row number.
        /// </summary>
        public IEnumerable<TextBlock> CreateTextBlockRowNumber()
        {
            List<TextBlock> list = new List<TextBlock>();
            for (int i = 0; i < VisualHeight; i++)
            {
                var t = FFLDEditor_ResourceDictionary.Instance["rowNumberTextBlock"] as TextBlock;
                t.DataContext = VisualRow + i;
                Grid.SetRow(t, VisualRow + i);
                list.Add(t);
            }
            return list;
        }

        internal override AddElementMask GetAddElementMask()
        {
            // Uses the output on the hovered row and falls back to the holder when none matches.
            IBaseConnectionPoint connectionPoint = OutputConnectionPoints.FirstOrDefault(cp => cp.VisualRow == _mouseOverRow) ?? ConnectionPointHolder;

            IBaseConnectionPoint prev = ConnectedToBlockRecursively(connectionPoint);
            AddElementMask retval = AddElementMask.Contact | AddElementMask.Coil | AddElementMask.RemoveAfter | AddElementMask.PasteFromClipboard;
            // Block and ExecuteBlock are added only when ConnectedToBlockRecursively finds nothing
            // or a point with index 0.
            if (prev == null || prev.Index == 0)
            {
                retval = retval | AddElementMask.Block | AddElementMask.ExecuteBlock;
            }

            return retval;
        }

        internal override void MouseOver(double x, double y)
        {
            // Rows are measured with the preferred height, and the int cast drops the fraction, so
            // y = 95 with 40-unit rows gives row 2.
            Size railSize = GetPreferredSize();

            _mouseOverRow = (int)(y / railSize.Height);

            Size addSymbolSize = GetAddImageButtonSize(_mouseOverRow);

            // The hit band is the row centre plus or minus the button height plus 5.
            // GetAddImageButtonSize reads the previous IsMouseOverAddElement, so once the button
            // is hovered the band widens to the scaled size.
            IsMouseOverAddElement = _rail.RailType == RailType.Begin
                && (OutputConnectionPoints.Any(oc => oc?.DestinationView?.VisualRow == _mouseOverRow)
                    || _mouseOverRow == ConnectionPointHolder.VisualRow)
                && (y >= _mouseOverRow * railSize.Height + railSize.Height / 2 - addSymbolSize.Height - 5)
                && y <= _mouseOverRow * railSize.Height + railSize.Height / 2 + addSymbolSize.Height + 5;

            base.MouseOver(x, y);
        }

        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            bool retval = false;
            if (clickCount == 1)
            {
                // The add event is raised only for a single click on a hit button outside
                // debugging; the base click still runs, and either result counts as handled.
                if (!IsDebugging && IsMouseOverAddElement)
                {
                    // When no output is on the hovered row, the click refers to the holder row and
                    // is sent as index -1.
                    var cp = OutputConnectionPoints.FirstOrDefault(p => (p.DestinationView?.VisualRow ?? -1) == _mouseOverRow);

                    AddCellArgs args = new AddCellArgs
                    {
                        Mask = GetAddElementMask(),
                        ConnectionPointIndex = cp == null ? -1 : cp.Index
                    };
                    OnAddButtonClicked(this, args);
                    retval = true;
                }
            }

            return base.Click(clickCount, e) || retval;
        }

        internal override void CalculateHeight()
        {            
            // The extra row used outside debugging holds the holder's add button.
            if (IsDebugging)
            {
                VisualHeight = _networkView.MinVisualNetworkHeight;
                return;
            }

            VisualHeight = _networkView.MinVisualNetworkHeight + 1;
        }

        internal override IBaseConnectionPoint GetSelectedConnection()
        {

            // Uses the same row lookup as Click, so the selected connection matches the button a
            // click would press.
            IBaseConnectionPoint connectionPoint = OutputConnectionPoints.FirstOrDefault(oc => oc?.DestinationView?.VisualRow == _mouseOverRow);

            if (connectionPoint != null)
                return connectionPoint;


            return ConnectionPointHolder;
        }

        /// <summary>
        /// Nothing can be placed before a rail, while anything may follow it.
        /// </summary>
        public override bool CouldAddToLeftSide(ICellView cellView, int index)
        {
            return false;
        }

        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            return true;
        }

        private Size GetAddImageButtonSize(int mouseOverRow)
        {
            // Only the hovered row's button is scaled up, and only while the pointer is over an
            // add element.
            bool mouseOver = IsMouseOverAddElement && _mouseOverRow == mouseOverRow;
            double w = mouseOver ? _addButtonImageSize.Width * _scaleAddButtonImageSize.Width : _addButtonImageSize.Width;
            double h = mouseOver ? _addButtonImageSize.Height * _scaleAddButtonImageSize.Height : _addButtonImageSize.Height;

            return new Size(w, h);
        }

        private void _rail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws at the preferred size whenever the network reports a height change.
            if (e.PropertyName == "NetworkHeight")
            {
                ReDraw(GetPreferredSize());
            }
        }

        public override void Dispose()
        {
            // Unsubscribes before dropping the rail reference and calling the base Dispose.
            _networkView.PropertyChanged -= _rail_PropertyChanged;
            _rail = null;
            base.Dispose();
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitRailView(this);
        }
    }
}
