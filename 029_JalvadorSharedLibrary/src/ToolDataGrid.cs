using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public class ToolDataGrid : DataGrid
    {
        /// <summary>
        /// Index range of rows or columns; NotValidRange (-1, -1, not valid) is returned when no
        /// scroll size is known.
        /// </summary>
        public class VisibleRange
        {
            public readonly int StartIndex, EndIndex;
            public readonly bool IsValid;
            public static VisibleRange NotValidRange = new VisibleRange();
            /// <summary>
            /// Prevents a default instance of the <see cref="VisibleRange"/> class from being created.
            /// </summary>
            private VisibleRange()
                : this(-1, -1, false)
            {
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="VisibleRange"/> class.
            /// </summary>
            /// <param name="startIndx">The start indx.</param>
            /// <param name="endIndex">The end index.</param>
            public VisibleRange(int startIndx, int endIndex)
                : this(startIndx, endIndex, true)
            {
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="VisibleRange"/> class.
            /// </summary>
            /// <param name="startIndx">The start indx.</param>
            /// <param name="endIndex">The end index.</param>
            /// <param name="isValid">if set to <c>true</c> [is valid].</param>
            public VisibleRange(int startIndx, int endIndex, bool isValid)
            {
                StartIndex = startIndx;
                EndIndex = endIndex;
                IsValid = isValid;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolDataGrid"/> class.
        /// </summary>
        public ToolDataGrid()
        {
            // Handles ScrollChanged from the inner scroll viewer, including events already marked
            // handled, to cache the latest scroll state.
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnTableScrollChanged));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While a cell is being edited, the key comes from the editing TextBox, so the owning
            // cell is found through the visual tree.
            DataGridCell srcCell = e.OriginalSource as DataGridCell;

            //If the user is in edit mode
            if (srcCell == null && e.OriginalSource is System.Windows.Controls.TextBox)
            {
                srcCell = (e.OriginalSource as System.Windows.Controls.TextBox).FindVisualParent<DataGridCell>(int.MaxValue);
            }

            // Cell and item are captured before base handling, because base handling of Enter
            // moves focus and the current cell.
            var srcContext = srcCell == null ? null : srcCell.DataContext;

            base.OnKeyDown(e);

            //Fix the problem with focust moves 
            if (e.Key == Key.Return && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == 0 && srcCell != null)
            {
                this.SelectedItem = srcContext;
                this.CurrentCell = new DataGridCellInfo(srcContext, srcCell.Column);
            }
        }

        /// <summary>
        /// Called when [table scroll changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ScrollChangedEventArgs"/> instance containing the event data.</param>
        private void OnTableScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // Resetting the extents makes the next query call FillSize and read the new scroll
            // arguments.
            _extendHeight = _extendWidth = 0;
            _lastScrollArgs = args;
        }

        ScrollChangedEventArgs _lastScrollArgs;
        double _extendHeight, _verticalOffset, _viewportHeight;
        double _extendWidth, _horizontalOffset, _viewportWidth;

        /// <summary>
        /// Fills the size.
        /// </summary>
        private void FillSize()
        {
            if (_lastScrollArgs == null)
                return;

            _extendHeight = _lastScrollArgs.ExtentHeight;
            _verticalOffset = _lastScrollArgs.VerticalOffset;
            _viewportHeight = _lastScrollArgs.ViewportHeight;

            _extendWidth = _lastScrollArgs.ExtentWidth;
            _horizontalOffset = _lastScrollArgs.HorizontalOffset;
            _viewportWidth = _lastScrollArgs.ViewportWidth;

            // When the grid's own viewer reports a zero extent, the nearest enclosing
            // ScrollViewer's sizes are used instead, if it has any.
            if (_lastScrollArgs.ExtentHeight == 0 || _lastScrollArgs.ExtentWidth == 0)
            {
                ScrollViewer sv = _lastScrollArgs.Source as ScrollViewer;
                if (sv == null)
                    return;

                ScrollViewer parentScrollViewr = sv.FindVisualParent<ScrollViewer>(int.MaxValue);
                if (parentScrollViewr == null || parentScrollViewr.ExtentHeight == 0 || parentScrollViewr.ExtentWidth == 0)
                    return;

                _extendHeight = parentScrollViewr.ExtentHeight;
                _verticalOffset = parentScrollViewr.VerticalOffset;
                _viewportHeight = parentScrollViewr.ViewportHeight;

                _extendWidth = parentScrollViewr.ExtentWidth;
                _horizontalOffset = parentScrollViewr.HorizontalOffset;
                _viewportWidth = parentScrollViewr.ViewportWidth;
            }
        }

        /// <summary>
        /// Reads the size lazily. A zero extent means no usable size is known yet.
        /// </summary>
        public bool HasValidHeightInfo { get { if (_extendHeight == 0) FillSize(); return _extendHeight != 0.0; } }

        public bool HasValidWidthInfo { get { if (_extendWidth == 0) FillSize(); return _extendWidth != 0.0; } }

        /// <summary>
        /// Gets the visible rows range.
        /// </summary>
        /// <param name="numRows">The num rows.</param>
        /// <returns>VisibleRange.</returns>
        public VisibleRange GetVisibleRowsRange(int numRows)
        {
            if (_extendHeight == 0)
                FillSize();

            if (_extendHeight == 0)
                return VisibleRange.NotValidRange;

            // Scales pixel offsets to row indices. Example: 100 rows, extent 2000, offset 500,
            // viewport 400 gives norm 0.05, start 25-1=24, end ceil(45)+2=47.
            double norm = numRows / _extendHeight;

            // One extra row before and two after allow for rounding and rows of unequal height;
            // the result is clamped to 0 and numRows-1.
            int startRow = System.Math.Max((int)(_verticalOffset * norm) - 1, 0);
            int endRow = System.Math.Min((int)System.Math.Ceiling((_verticalOffset + _viewportHeight) * norm) + 2, numRows - 1);

            return new VisibleRange(startRow, endRow);
        }

        /// <summary>
        /// Gets the visible columns range.
        /// </summary>
        /// <param name="numColumns">The num columns.</param>
        /// <returns>VisibleRange.</returns>
        public VisibleRange GetVisibleColumnsRange(int numColumns)
        {
            if (_extendWidth == 0)
                FillSize();

            if (_extendWidth == 0)
                return VisibleRange.NotValidRange;

            // Example: 10 columns, extent 1000, offset 200, viewport 300 gives norm 0.01, start 2,
            // end ceil(5)+1=6.
            double norm = numColumns / _extendWidth;

            int startColumn = System.Math.Max((int)(_horizontalOffset * norm), 0);
            // Unlike rows, the end is clamped to numColumns and there is no margin before the
            // start.
            int endColumn = System.Math.Min((int)System.Math.Ceiling((_horizontalOffset + _viewportWidth) * norm) + 1, numColumns);

            return new VisibleRange(startColumn, endColumn);
        }
    }
}
