using System;
using System.Windows.Forms.Layout;
using System.Windows.Forms;
using Jalvador.HMI.Support;
using System.Drawing;
using Jalvador.HMIClient;
using Padding = Jalvador.HMI.Support.Padding;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// GridLayout specification
    /// ------------------------
    /// Layout calculation supports arbitrary number of columns and rows in the grid.
    /// Track sizes are defined in the following values (similar to MS WPF languange):
    ///     Value       Result
    ///      0-32767 -- fixed size of the track, no grow or shrink
    ///     -1              -- auto-size, shrink or grow based on the space available in the container as whole
    ///     -N              -- same as above, but the value defines the speed of grow or shrink. The higher this value, the faster the track shrink/grows
    ///     -32768  -- keep the current autosize.  
    /// The following rules of track direction control are applicable (by example)
    ///     (50; 200; 100) means
    ///         column1 has fixed width of 50, column2 - 200, and column3 - 100
    ///     (*; *; *) means
    ///         all 3 columns have equal width and resize equally (uniformly) 
    ///     (200; *; *) means
    ///         column1 can't change size, column2 and column3 grows twice faster than column1 per extra available space (or shrink)
    ///     (200; 50; *) means
    ///         column1 has fixed width of 200, column3 is twice longer than column2. When space available becomes smaller, column1 doesn't shrink, column2 and column3 shrink, and column2 shrinks twice slower than column2 (also see auto-initial-size)    
    ///     (300; *; *) means
    ///         at the time the size of the grid is calculated, has lessser value, column2 and column3 will grow to the middle before reaching 300 values based on the current size of the surface. E.g. if column2 has initial size of 30, and column3 has initial size of 200, and current available space width is 400, the row will become (300, 65, 235) after the layout is performed. 
    ///         
    /// Each client has a set of parameters, such as GridCell (span and row/column), anchor, etc
    /// When calculation layout, the client should make sure all tracks (rows and columns) are non-zero length.        
    /// </summary>
    internal class GridLayout : LayoutEngine, IDisposable
    {
        /// <summary>
        /// special value, a track with that length shouldn't be modified and should keep the current length in the design
        /// </summary>
        public const short AutoSize = short.MinValue; // -32768

        /// <summary>
        /// Private message number posted to the container to run a deferred layout; it is
        /// intercepted by the window procedure hook.
        /// </summary>
        private const uint WM_GRID_LAYOUT = 1227;
        
        #region members
        private Control _container;// we don't listen to conatainer removed event, as the layout dies with the container itself
        private GridParams _params;
        #endregion members

        public int Session { get; private set; }

        public bool IsPerformingLayout { get; private set; }

        #region constructor
        /// <summary>
        /// Handlers are removed before being added so that a second engine or a repeated call on
        /// the same container never subscribes twice.
        /// </summary>
        public GridLayout(Control container)
        {
            _container = container;
            _container.ControlAdded -= OnChildControlAdded;
            _container.ControlAdded += OnChildControlAdded;
            _container.ControlRemoved -= OnChildControlRemoved;
            _container.ControlRemoved += OnChildControlRemoved;


            ILayoutSupport layoutSupported = container as ILayoutSupport;
            if (layoutSupported != null)
            {
                layoutSupported.GridLayoutChanged -= OnContainerGridChanged;
                layoutSupported.GridLayoutChanged += OnContainerGridChanged;
            }

            // The hook must be installed before Invalidate posts WM_GRID_LAYOUT, otherwise the
            // deferred layout request is never handled.
            WndProcHook.HookWndProc(_container, WndProcCallback, WM_GRID_LAYOUT);
        }
        #endregion constructor

        #region IDisposible
        public void Dispose()
        {
            if (_container != null)
            {
                _container.ControlAdded -= OnChildControlAdded;
                _container.ControlRemoved -= OnChildControlRemoved;

                ILayoutSupport layoutSupported = _container as ILayoutSupport;
                if (layoutSupported != null)
                {
                    layoutSupported.GridLayoutChanged -= OnContainerGridChanged;
                }

                WndProcHook.UnhookWndProc(_container, WM_GRID_LAYOUT);
                _container = null;
            }
        }
        #endregion IDisposible        

        /// <summary>
        /// Postpones layout 
        /// </summary>
        public void Invalidate()
        {
            // Each request gets a higher session number; DoLayout skips posted messages whose
            // session is already superseded, so a burst of changes results in one layout.
            ++Session;

            // Handle access creates the window if it does not yet exist; after Dispose the
            // container is null and this call throws.
            Win32.PostMessage(_container.Handle, WM_GRID_LAYOUT, new IntPtr(Session), IntPtr.Zero);
        }

        #region struct MinMax
        public struct MinMax
        {
            public Int16 _min;
            public Int16 _max;

            /// <summary>
            /// Both bounds are clamped to 0..32767 and swapped if reversed, so MinMax(50, 10) holds
            /// 10..50.
            /// </summary>
            public MinMax(int min, int max)
            {
                _min = (short)Math.Max(0, Math.Min(min, short.MaxValue));
                _max = (short)Math.Max(0, Math.Min(max, short.MaxValue));
                if (_min > _max)
                {
                    Int16 t = _min;
                    _min = _max;
                    _max = t;
                }
            }
        }
        #endregion struct MinMax

        #region OnChildControlAdded / OnChildControlRemoved
        private void OnChildControlAdded(object sender, ControlEventArgs e)
        {
            SubscribeChild(e.Control, true);
        }

        private void OnChildControlRemoved(object sender, ControlEventArgs e)
        {
            SubscribeChild(e.Control, false);
        }

        private IGridCell GridCellFromControl(Control c)
        {
            IGridCell parent = c as IGridCell;
            if (parent == null && Program.DesignerMode)
            {
                // Get the host control as the editor control may be hosting the grid ...
                Control host = EditorControlHostAdapter.GetHostedBy(c);
                parent = host as IGridCell;
            }

            return parent;
        }

        private void SubscribeChild(Control control, bool subscribe)
        {
            IGridCell parent = GridCellFromControl(control);
            if (parent != null)
            {
                if (subscribe)
                {
                    parent.GridCellChanged -= OnChildGridCellChanged;
                    parent.GridCellChanged += OnChildGridCellChanged;
                    parent.MarginsChanged -= OnChildMarginsChanged;
                    parent.MarginsChanged += OnChildMarginsChanged;
                    // The child's size at the moment it is added becomes its base size, used later
                    // both to grow AutoSize tracks and as the size aligned in its cell.
                    parent.BaseSize = control.Size;
                }
                else
                {
                    parent.GridCellChanged -= OnChildGridCellChanged;
                    parent.MarginsChanged -= OnChildMarginsChanged;
                }
            }
        }
        #endregion OnChildControlAdded / OnChildControlRemoved        

        public static GridLayout FromString(string str, Control container)
        {
            GridLayout layout = null;
            GridParams gp = GridParams.fromString(str);

            if (gp != null && !gp.IsEmpty)
            {
                layout = new GridLayout(container);
                layout.SetParams(gp);
            }

            return layout;
        }

        private void OnContainerGridChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnChildGridCellChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnChildMarginsChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        internal void SetParams(GridParams gp)
        {
            _params = gp;
            Invalidate();
        }

        private int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GRID_LAYOUT:
                    {
                        DoLayout((int)wParam);
                        handled = true;
                        return 0;
                    }
            }

            return 0;
        }

        /// <summary>
        /// Only the latest posted session, or a newer value, performs the layout; older messages
        /// are dropped.
        /// </summary>
        public void DoLayout(int session)
        {
            if (Session <= session)
            {
                setGeometry(_container.ClientRectangle);
            }
        }

        /// <param name="value">Value of a track (width or height)</param>
        /// <param name="constrains">Optional sizing constraints</param>
        /// <param name="index">Zero-based index of the constraints</param>
        /// <returns>The value grid truncated by one obtained from the constraints</returns>
        static private Int16 constrained(Int16 value, MinMax[] constrains, int index)
        {
            if (constrains != null && index >= 0 && index < constrains.Length)
            {
                MinMax mm = constrains[index];
                return Math.Max(mm._min, Math.Min(value, mm._max));
            }

            return value;
        }

        /// <param name="grid">Contains grid values, previously compiled from a textual string. Even single track can be negative (to provide more space when the container grows)</param>
        /// <param name="layout">Currenlty sampled layout. Each element is or non negative value or AutoSize. The purpose of this function is to convert layout values into fixed sizes</param>
        /// <param name="constrains">Optional constraints</param>
        /// <param name="availableSpace">Total space available for calculation of the grid</param>
        public static void calcDistribution(Int16[] grid, Int16[] layout, MinMax[] constrains, int availableSpace)
        {
            if (grid.Length != layout.Length)
            {
                throw new Exception("Array size mismatch: grid<->layout");
            }

            if (constrains != null && constrains.Length != layout.Length)
            {
                throw new Exception("Array size mismatch: constrains<->layout");
            }

            Int32 totalAutoWeight = 0;
            Int32 allocatedSpace = 0;

            //
            // ignoring non-value weight items int the layout, and accumulate total pixels(user defined) in the layout
            // at the same time, update the weight-based items (width or height) in the layout to have non-zero value (next step will use 
            // the AutoWeight items)
            //
            for (int col = 0; col < layout.Length; col++)
            {
                // An AutoSize track with no measured content (zero or less) takes no space and is
                // left unchanged.
                if (grid[col] == AutoSize)
                {
                    if (layout[col] > 0)
                    {
                        layout[col] = constrained(layout[col], constrains, col);
                        allocatedSpace += layout[col];
                    }
                }
                else if (grid[col] < 0)
                {
                    // auto-weight item, just accumulate total weight
                    totalAutoWeight -= grid[col];
                }
                else
                {
                    // user-defined pixel item, accumulate space used
                    allocatedSpace += (layout[col] = constrained(grid[col], constrains, col));
                }
            }

            // check how much space left now
            if (allocatedSpace < availableSpace)
            {
                // From here allocatedSpace holds the space still free, never negative; when fixed
                // tracks overflow, weighted tracks get zero.
                allocatedSpace = availableSpace - allocatedSpace;
            }
            else
            {
                allocatedSpace = 0;
            }

            //
            // calculate the value (width or height) of weighted items
            //
            for (int col = 0; col < layout.Length && totalAutoWeight > 0; col++)
            {
                if (grid[col] < 0 && grid[col] != AutoSize)
                {
                    float spacePerItem = ((float)allocatedSpace) / totalAutoWeight;
                    int weight = -grid[col];
                    totalAutoWeight -= weight;

                    // The last weighted track takes whatever remains rather than its proportional
                    // share, so float truncation never leaves pixels unused.
                    if (totalAutoWeight > 0)
                    {
                        layout[col] = constrained((Int16)(spacePerItem * weight), constrains, col);
                        allocatedSpace -= layout[col];
                    }
                    else
                    {
                        layout[col] = constrained((Int16)allocatedSpace, constrains, col);
                    }
                }
            }
        }

        /// <summary>
        /// offsets[0] must already be set by the caller; each following entry is the running sum,
        /// and tracks of zero or negative size add nothing.
        /// </summary>
        private static void calcOffsets(Int16[] values, Int16[] offsets)
        {
            if (values.Length + 1 != offsets.Length)
            {
                throw new Exception("calcOffsets has invalid data");
            }

            for (int i = 1; i <= values.Length; i++)
            {
                offsets[i] = (Int16)(offsets[i - 1] + (values[i - 1] <= 0 ? 0 : values[i - 1]));
            }
        }

        /// <summary>
        /// Maps an out-of-range index to the last valid index; limit must be at least 1.
        /// </summary>
        private static UInt16 clamp(UInt16 value, int limit)
        {
            if (value < limit)
            {
                return value;
            }

            return (UInt16)(limit - 1);
        }

        /// <summary>
        /// A span running past the end is cut to the tracks that remain; a span of 0 or 1 counts as
        /// a single track.
        /// </summary>
        private static UInt16 getSpan(UInt16 start, UInt16 span, UInt16 layoutLength)
        {
            UInt16 verifiedSpan = 1; // non-spanned

            if (span > 1)
            {
                verifiedSpan = span;

                if (start + verifiedSpan > layoutLength)
                {
                    verifiedSpan = (UInt16)(layoutLength - start);
                }

                if (verifiedSpan <= 0)
                {
                    verifiedSpan = 1;
                }
            }

            return verifiedSpan;
        }

        /// <summary>
        /// Grows one track so the spanned tracks together reach width: the first AutoSize track in
        /// the span, otherwise the last track. Spans touching a weighted track are left alone,
        /// since those sizes are already final. Returns true only for real spans, which the caller
        /// counts down.
        /// </summary>
        private static bool applySpan(UInt16 start, UInt16 span, Int16[] grid, Int16[] layout, Int16 width)
        {
            UInt16 safeStart = clamp(start, layout.Length);
            UInt16 verifiedSpan = getSpan(safeStart, span, (UInt16)layout.Length);

            Int16 remainderIdx = -1;
            Int32 sum = 0;

            bool invalid = false;
            for (int i = 0; i < verifiedSpan && invalid == false; i++)
            {
                Int16 lay = layout[safeStart + i];
                Int16 grd = grid[safeStart + i];

                if (grd >= 0)
                {   // pixels
                    sum += lay;
                }
                else if (grd == AutoSize)
                {
                    if (lay >= 0)
                    {
                        sum += lay;
                    }
                    if (remainderIdx < 0 || lay < 0)
                    {
                        remainderIdx = (Int16)(i + safeStart);
                    }
                }
                else // autoweight
                {
                    invalid = true;
                    break;
                }
            }

            if (sum < width && !invalid)
            {
                // we will adjust the value in the rest of the layout (first autosize otherwise last in the span)
                if (remainderIdx < 0)
                {   // in case we have no autosize entries, pick the last element
                    remainderIdx = (Int16)(verifiedSpan + safeStart - 1);
                }
                layout[remainderIdx] = (Int16)(width - sum + Math.Max((int)layout[remainderIdx], 0));
            }

            // assuming our algo won't fail on span==1
            return span > 1;
        }

        /// <summary>
        /// Only AutoSize tracks grow to fit content, and never shrink. Fixed and weighted tracks
        /// are left as they are.
        /// </summary>
        private static void loadSize(Int16[] grid, UInt16 at, Int16[] layout, Int16 size)
        {
            UInt16 col = clamp(at, layout.Length);

            // only expand the AutoSize items
            if (grid[col] >= 0)
            {   // not our track
                return;
            }

            //check content span
            if (grid[at] == AutoSize && layout[at] < size)
            {
                layout[at] = size;
            }
        }

        private static Int16 summ(Int16[] elements, UInt16 start, UInt16 count)
        {
            int from = clamp(start, elements.Length);
            int to = from + count;
            if (to > elements.Length)
            {
                to = elements.Length;
            }

            Int16 result = 0;
            for (int i = from; i < to; i++)
            {
                result += elements[i];
            }

            return result;
        }

        /// <summary>
        /// Without a side anchor the rect is centered, and it never exceeds the cell; anchoring to
        /// both sides stretches it to fill the cell.
        /// </summary>
        static private void alignRect(ref Rectangle rect, AnchorStyles alignment, Rectangle area)
        {
            AnchorStyles paneAlign = alignment;

            // horizontal alignment
            AnchorStyles align = paneAlign & (AnchorStyles.Left | AnchorStyles.Right);
            int w = Math.Min(rect.Width, area.Width);

            if (align == AnchorStyles.None)
            {
                rect.X = area.X + (area.Width - w) / 2;
                rect.Width = w;
            }
            else if (align == AnchorStyles.Left)
            {
                rect.X = area.X;
                rect.Width = w;
            }
            else if (align == AnchorStyles.Right)
            {
                rect.Width = w;
                rect.X = area.Right - w;
            }
            else
            {
                rect.X = area.X;
                rect.Width = area.Width;
            }

            // same for vertical control alignment
            align = paneAlign & (AnchorStyles.Top | AnchorStyles.Bottom);
            int h = Math.Min(rect.Height, area.Height);

            if (align == AnchorStyles.None)
            {
                rect.Y = area.Y + (area.Height - h) / 2;
                rect.Height = h;
            }
            else if (align == AnchorStyles.Top)
            {
                rect.Y = area.Y;
                rect.Height = h;
            }
            else if (align == AnchorStyles.Bottom)
            {
                rect.Height = h;
                rect.Y = area.Bottom - h;
            }
            else
            {
                rect.Y = area.Y;
                rect.Height = area.Height;
            }
        }

        private void setGeometry(Rectangle r)
        {
            // Calling with no params set throws here, since _params is only assigned by SetParams.
            if (_container.Controls.Count == 0 || _params.IsEmpty)
            {
                return;
            }
            try
            {
                // Child bounds changes are batched and IsPerformingLayout lets children tell
                // grid-driven moves apart from user changes.
                _container.SuspendLayout();
                IsPerformingLayout = true;
                //
                // getting all sizes from children to durive from them
                // 
                Int16[] columns = (Int16[])this._params._columns.Clone();
                Int16[] rows = (Int16[])this._params._rows.Clone();
                int startIdx = -1;
                int count = 0;

                for (int i = 0; i < _container.Controls.Count; i++)
                {
                    Control control = _container.Controls[i];

                    if (!Utilities.IsWindowVisible(control))
                        continue;

                    IGridCell gridCell = GridCellFromControl(control);

                    if (gridCell == null)
                        continue;

                    if (gridCell.GridCell.isEmpty)
                        continue;

                    CellLocation cell = gridCell.GridCell;
                    Size adjustBy = gridCell.BaseSize;
                    // Clamping keeps a stale cell from indexing outside a grid that has shrunk.
                    cell.Clamp((UInt16)rows.Length, (UInt16)columns.Length);

                    // not as good as lays in controls, but works OK
                    Padding m = gridCell.Margins;
                    Int16 adjX = (Int16)(m.Left + m.Right + adjustBy.Width);
                    Int16 adjY = (Int16)(m.Top + m.Bottom + adjustBy.Height);

                    if (cell.ColumnSpan < 2)
                    {   // not spanned, we can handle simply
                        loadSize(this._params._columns, cell.Column, columns, adjX);
                    }
                    else
                    {
                        // Remembers the first spanning child so the span pass can start there;
                        // count has one entry per spanned direction.
                        if (startIdx < 0)
                        {
                            startIdx = i;
                        }
                        count++;
                    }

                    if (cell.RowSpan < 2)
                    {   // not spanned, we can handle simply
                        loadSize(this._params._rows, cell.Row, rows, adjY);
                    }
                    else
                    {
                        if (startIdx < 0)
                        {
                            startIdx = i;
                        }
                        count++;
                    }
                }

                // calculate the layout to fit the container's size
                calcDistribution(this._params._columns, columns, null, r.Width);
                calcDistribution(this._params._rows, rows, null, r.Height);

                //
                // keep adjusting the grid for colums/rows if this is a spanned element to match with the item the span starts with
                if (count > 0)
                {
                    for (int i = startIdx; i < _container.Controls.Count; i++)
                    {
                        Control control = _container.Controls[i];

                        if (!Utilities.IsWindowVisible(control))
                            continue;

                        IGridCell gridCell = GridCellFromControl(control);

                        if (gridCell == null)
                            continue;

                        if (gridCell.GridCell.isEmpty)
                            continue;

                        CellLocation cell = gridCell.GridCell;
                        cell.Clamp((UInt16)rows.Length, (UInt16)columns.Length);
                        if (cell.RowSpan > 1 || cell.ColumnSpan > 1)
                        {   // we are here because this spans across two or more cells
                            Size adjustBy = gridCell.BaseSize;

                            // not as good as lays in controls, but works OK
                            Padding m = gridCell.Margins;
                            Int16 adjX = (Int16)(m.Left + m.Right + adjustBy.Width);
                            Int16 adjY = (Int16)(m.Top + m.Bottom + adjustBy.Height);

                            if (cell.RowSpan >= 2)
                            {
                                if (applySpan(cell.Row, cell.RowSpan, this._params._rows, rows, adjY))
                                {
                                    // Stops once every spanned direction has been handled; spans
                                    // of length 1 after clamping were never counted.
                                    if (--count == 0)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (cell.ColumnSpan >= 2)
                            {
                                if (applySpan(cell.Column, cell.ColumnSpan, this._params._columns, columns, adjX))
                                {
                                    if (--count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // apply final layout to the container's children
                //
                Int16[] hOffs = new Int16[this._params._columns.Length + 1];
                Int16[] vOffs = new Int16[this._params._rows.Length + 1];

                // The first offsets are zero because children are placed relative to the client
                // area origin, not at r.X and r.Y.
                hOffs[0] = 0;
                vOffs[0] = 0;

                calcOffsets(columns, hOffs);
                calcOffsets(rows, vOffs);

                for (int i = 0; i < _container.Controls.Count; i++)
                {
                    Control control = _container.Controls[i];

                    if (!Utilities.IsWindowVisible(control))
                        continue;

                    IGridCell gridCell = GridCellFromControl(control);

                    if (gridCell == null)
                        continue;

                    if (gridCell.GridCell.isEmpty)
                        continue;

                    CellLocation cell = gridCell.GridCell;
                    cell.Clamp((UInt16)rows.Length, (UInt16)columns.Length);
                    // not as good as lays in controls, but works OK
                    Padding m = gridCell.Margins;


                    Rectangle rect = new Rectangle();
                    {
                        int c0 = clamp(cell.Row, rows.Length);
                        int c1 = c0 + cell.RowSpan;
                        if (c1 > rows.Length)
                        {
                            c1 = rows.Length;
                        }

                        rect.Y = vOffs[c0] + m.Top;
                        int v = vOffs[c1] - m.Top - m.Bottom - vOffs[c0];
                        rect.Height = v > 0 ? v : 0;
                    }
                    {
                        int c0 = clamp(cell.Column, columns.Length);
                        int c1 = c0 + cell.ColumnSpan;
                        if (c1 > columns.Length)
                        {
                            c1 = columns.Length;
                        }

                        rect.X = hOffs[c0] + m.Left;

                        // let's use these very values, causing clipping
                        int v = hOffs[c1] - m.Left - m.Right - hOffs[c0];
                        rect.Width = v > 0 ? v : 0;
                    }

                    AnchorStyles align = gridCell.Anchor;
                    Rectangle corg = control.Bounds;
                    Rectangle cdef = corg;
                    // Alignment starts from the base size, not the current size, so a control
                    // shrunk by an earlier layout can grow back.
                    cdef.Size = gridCell.BaseSize;
                    alignRect(ref cdef, align, rect);
                    // Bounds are assigned only when they change, which avoids extra layout and
                    // repaint events.
                    if (corg != cdef)
                    {
                        control.Bounds = cdef;
                    }
                }
            }
            finally
            {
                // Always runs, even when an exception is thrown, so the container's layout is
                // resumed and the flag is cleared.
                _container.ResumeLayout(true);
                IsPerformingLayout = false;
            }
        }

        #region LayoutEngine ovveride
        /// <summary>
        /// This method exists for designing purposes 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="layoutEventArgs"></param>
        /// <returns></returns>
        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            // coz we need one, don't save for nulls
            Control cnt = container as Control;

            // set the grid
            Rectangle r = cnt.ClientRectangle;
            setGeometry(r);

            // request no special treatment (automated control adjustments) from the infrastructure
            return false;
        }
        #endregion LayoutEngine ovveride
    }
}
