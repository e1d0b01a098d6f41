/*
 * Vertical counterpart of the column bar: it places an insert button on a bar to the left of a
 * DataGrid's rows. Only points within the width of the grid's first column are considered, and the
 * grid is hit-tested at a fixed X just inside its left border to find the row under the pointer.
 * The row is classified as Near (top edge), Mid or Far (bottom edge), with splitter GetIndex, -1
 * or GetIndex + 1. CheckAndNotify raises Filter only on a change of row, area or splitter, and a
 * non-rejected change moves the button vertically.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary.Extensions;
using static Jalvador.SharedLibrary.DataGridTools.InsertRowControlBar;

namespace Jalvador.SharedLibrary.DataGridTools
{
    /// <summary>
    /// Logica di interazione per InsertRowControlBar.xaml
    /// </summary>
    public partial class InsertRowControlBar : InsertItemControlBar
    {
        #region CONSTRUCTORS

        public InsertRowControlBar()
        {
            this.InitializeComponent();

            // Starts in the nothing-hit state, so a first reset to nothing raises no Filter.
            this._lastRowHash = this.VoidHash;
        }

        #endregion CONSTRUCTORS

        #region OVERRIDES
        /// <summary>
        /// Nothing is cached per grid, so a target change needs no work here.
        /// </summary>
        protected override void OnTargetChanged(DataGrid oldValue, DataGrid newValue)
        {
        }
        #endregion OVERRIDES

        #region DATA
        FilterCheckArgs _cachedArgs = new();
        /// <summary>
        /// This initializer is overwritten by the constructor.
        /// </summary>
        int _lastRowHash = int.MaxValue;
        int _lastSplitter = -1;
        Area _lastArea;
        #endregion DATA

        #region EVENTS

        protected override void OnDG_LayoutUpdated(object sender, System.EventArgs e)
        {
            // Forgetting the last row makes the next row hit count as a change, so the button is
            // re-placed after the layout changes.
            this._lastRowHash = VoidHash;

            // PointToScreen needs the bar to be connected to a PresentationSource.
            if (PresentationSource.FromVisual(this) != null)
            {
                var screenPos = this.PointToScreen(Mouse.GetPosition(this));
                this.SetInsertBtnPosFromScreenPoint(screenPos);
            }
        }


        public event System.EventHandler<IFilterCheckArgs> Filter;

        #endregion EVENTS

        #region METHODS
        public override void SetInsertBtnPosFromScreenPoint(System.Windows.Point screenPos)
        {
            // Without a Filter handler no position is computed.
            if (this.Filter == null) return;
            var barPos = this.PointFromScreen(screenPos);
            // Points left of the bar are ignored.
            if (barPos.X < 0)    // ignore points left of this control
                return;                    


            var dg = this.DataGrid;

            {
                // Points right of the first column's right edge are ignored. That edge is the
                // first column's width plus the left border plus the row header width; for
                // example, 100 + 1 + 20 gives grid X 121.
                if (dg.Columns.Count > 0)
                {
                    var firstCol = dg.Columns[0];
                    // Left('0' pos of dg.Columns[0]) border eccedes a little bit
                    var colPos = dg.PointToScreen(new System.Windows.Point(firstCol.ActualWidth + dg.BorderThickness.Left + dg.RowHeaderActualWidth, 0));
                    if (screenPos.X > colPos.X)
                        return;
                }
            }

            // Get the points of the mouse in the DataGrid:
            //  - client relative pos (eg: (0,0) at the top left of DG grid viewer) for dg.HitTest
            //  - screen point for choose the Area enum value from the Distance array
            var treshold = this.ProximityDistance;

            var dgPos = dg.PointFromScreen(screenPos);

            var dgHeight = dg.ActualHeight;
            if (dgPos.Y < 0)
            {
                // The InsertRowControlBar may work just above of the DataGrid.
                // so we may deliver just few points outside of the DataGrid.

                if ((-dgPos.Y) < treshold)
                    dgPos.Y = 0;
                else
                    return; // out of the treshold
            }
            else if (dgPos.Y > dgHeight)
            {
                // The 0.5 offset keeps the point inside the grid so the hit test still finds the
                // last row.
                if ((dgPos.Y - dgHeight)  < treshold)
                    dgPos.Y = dgHeight - 0.5;
                else
                    return; // out of the treshold
            }

            // NOTE: When posY < RowHeaderHeight the current response is Area.Near on first row 
            // will do a HitTest in DataGrid Grid

            var dgModelHit = new System.Windows.Point() { X = dg.BorderThickness.Left + 1, Y = dgPos.Y };
            // The fixed X just inside the left border makes the hit land on the row whatever the
            // pointer's X; the screen copy converts the point into row coordinates.
            var dgModelPointInScreen = dg.PointToScreen(dgModelHit);

            DataGridRow hitRow = null;
            int hitSplitter = -1;
            Area area = Area.None;
            double areaFarthestBordersY = double.MaxValue;

            // Hit-tests the grid itself in grid coordinates.
            var hitTest = VisualTreeHelper.HitTest(dg, dgModelHit);
            if (hitTest != null)
            {
                hitRow = (hitTest.VisualHit as FrameworkElement).FindVisualParent<DataGridRow>();
                if (hitRow != null)
                {                    
                    var dgRowHitPos = hitRow.PointFromScreen(dgModelPointInScreen);
                    var rowHeight = hitRow.ActualHeight;
                    // The default Mid position is the screen Y of the row's centre.
                    areaFarthestBordersY = hitRow.PointToScreen(new System.Windows.Point(0, rowHeight / 2)).Y;
                    area = Area.Mid;
                    hitSplitter = -1;

                    var yHitPos = dgRowHitPos.Y;
                    // Example with threshold 16 and a row 24 high: Y 5 gives Near, and Y 12 gives
                    // Far because the two distances are equal. Rows lower than 32 never yield Mid.
                    var _yHitPos = System.Math.Abs(rowHeight - dgRowHitPos.Y);
                    if (yHitPos < _yHitPos)
                    {
                        // mid(1)-'up' distance < mid(1)-'bottom' distance?
                        if (yHitPos < treshold)
                        {
                            //'up' distance < treshold?
                            area = Area.Near;
                            // The row's container index is the boundary above it; the boundary
                            // below is that index + 1.
                            hitSplitter = hitRow.GetIndex();
                            areaFarthestBordersY = hitRow.PointToScreen(new System.Windows.Point(0, 0)).Y;
                        }
                    }
                    else if (_yHitPos < treshold)
                    {
                        // 'bottom' distance < treshold? 
                        area = Area.Far;
                        hitSplitter = hitRow.GetIndex() + 1;
                        areaFarthestBordersY = hitRow.PointToScreen(new System.Windows.Point(0, rowHeight)).Y;
                    }
                }
            }

            // A rejected change is still stored as the last state, so it is not raised again until
            // something changes.
            if (this.CheckAndNotify(hitRow, area, hitSplitter))
            {
                if (area != Area.None)
                {
                    var pos = this.PART_Bar.PointFromScreen(new System.Windows.Point(0, areaFarthestBordersY));
                    var m = this.PART_InsertButton.Margin;
                    var btnH = this.PART_InsertButton.ActualHeight;
                    // Centres the button on the chosen Y, measured within PART_Bar.
                    m.Top = pos.Y - (btnH / 2);
                    m.Left = this.ActualWidth - this.PART_InsertButton.ActualWidth - 0.5; //-0.5: it not cut off
                    this.PART_InsertButton.Margin = m;
                    // Top alignment makes Margin.Top count from the bar's top edge.
                    this.PART_InsertButton.VerticalAlignment = VerticalAlignment.Top;
                }
            }
        }


        /// <summary>
        /// Returns true only when the state changed and no handler rejected it.
        /// </summary>
        bool CheckAndNotify(DataGridRow row, Area area, int splitter)
        {
            // Rows are identified by hash code, and no row by VoidHash.
            int hashCode = (row != null) ? row.GetHashCode() : this.VoidHash;
            if (splitter != this._lastSplitter || area != _lastArea || hashCode != this._lastRowHash)
            {
                this._lastSplitter = splitter;
                this._lastRowHash = hashCode;
                this._lastArea = area;
                this._cachedArgs.Set(this.DataGrid, row, area, splitter);
                Filter?.Invoke(this, _cachedArgs);
                if (!_cachedArgs.Reject)
                    return true;
            }
            return false;
        }
        #endregion METHODS

        #region EVENTS

        private void On_PART_Bar_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Ignored while the pointer is over the button, so the button does not move away from
            // under the cursor.
            if (!this.PART_InsertButton.IsMouseOver)
            {
                var visual = e.OriginalSource as Visual;

                if (visual != null)
                {
                    var screenPos = visual.PointToScreen(e.GetPosition(e.OriginalSource as IInputElement));
                    this.SetInsertBtnPosFromScreenPoint(screenPos);
                }
            }
        }

        /// <summary>
        /// The zone runs from the bar's left edge across the bar, the first column and the left
        /// border. A grid with no columns gets no handling here, not even a reset.
        /// </summary>
        protected override void On_dg_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var barPos = e.GetPosition(this.PART_Bar);
            var dg = DataGrid;
            if (dg.Columns.Count > 0)
            {
                double firstColumnWidth = dg.Columns[0].ActualWidth + this.PART_Bar.ActualWidth;
                if (barPos.X >= 0)
                {
                    if (barPos.X < firstColumnWidth + this.DataGrid.BorderThickness.Left)
                    {
                        barPos = PART_Bar.PointToScreen(barPos);
                        this.SetInsertBtnPosFromScreenPoint(barPos);
                        return;
                    }
                }
                // Outside the zone, the state is reset to nothing unless the pointer is over the
                // bar.
                if (!PART_Bar.IsMouseOver)
                    this.CheckAndNotify(null, Area.None, -1);
            }
       }


        protected override void On_dg_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the grid into the bar keeps the current state.
            if (!PART_Bar.IsMouseOver)
                this.CheckAndNotify(null, Area.None, -1);
        }

        private void On_PART_Bar_MouseLeave(object sender, MouseEventArgs e)
        {
            var dg = this.DataGrid;
            // Leaving the bar into the grid keeps the current state.
            if (dg != null && dg.IsMouseOver)
                return; // mouse is over dg but not over a row
            CheckAndNotify(null, Area.None, -1);
        }
        #endregion EVENTS

        #region EVENT DATA
        /// <summary>
        /// Data given to Filter handlers; only Reject and HitResult are writable. This class does
        /// not read HitResult.
        /// </summary>
        public interface IFilterCheckArgs
        {
            bool Reject { get; set; }
            Area ActiveArea { get; }
            object HitResult { get; set; }
            DataGridRow Row { get; }
            DataGrid DataGrid { get; }
            int RowSplitter { get; }
        }
        class FilterCheckArgs : System.EventArgs, IFilterCheckArgs
        {
            public bool Reject { get; set; }
            public Area ActiveArea { get; set; }
            public object HitResult { get; set; }
            public DataGridRow Row { get; set; }
            public DataGrid DataGrid { get; set; }
            public int RowSplitter { get; set; }

            /// <summary>
            /// Reject and HitResult are reset on every raise, so an earlier rejection does not
            /// carry over.
            /// </summary>
            public void Set(DataGrid dataGrid, DataGridRow row, Area activeArea, int splitter)
            {
                this.Reject = false;
                this.HitResult = null;
                this.Row = row;
                this.DataGrid = dataGrid;
                this.ActiveArea = activeArea;
                this.RowSplitter = splitter;
            }
            public void Clear()
            {
                this.Reject = false;
                this.HitResult = null;
                this.Row = null;
                this.DataGrid = null;
                this.RowSplitter = -1;
            }
        }
        #endregion EVENT DATA
    }
}
