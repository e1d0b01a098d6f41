/*
 * Positions an insert button on a bar above a DataGrid's column headers as the pointer moves over
 * the bar or the grid. Each screen point is hit-tested against the header presenter, and the hit
 * header is classified as Near (its left edge), Mid or Far (its right edge) by comparing distances
 * with ProximityDistance. That gives a splitter index: the header's DisplayIndex for Near,
 * DisplayIndex + 1 for Far and -1 for Mid. CheckAndNotify raises Filter only when the header, area
 * or splitter changes, and the button is moved only if no handler rejects the change. The header
 * presenter is found lazily on grid layout updates and dropped when the target grid changes or the
 * bar leaves the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary.Extensions;
using static Jalvador.SharedLibrary.DataGridTools.InsertColumnControlBar;

namespace Jalvador.SharedLibrary.DataGridTools
{
    /// <summary>
    /// Logica di interazione per InsertColumnControlBar.xaml
    /// </summary>
    public partial class InsertColumnControlBar : InsertItemControlBar
    {
        #region FIELDS

        /// <summary>
        /// While this is null, positioning does nothing; it is set on a layout update and reset
        /// when the target grid is replaced.
        /// </summary>
        private DataGridColumnHeadersPresenter _dgHeaderPresenter = null;

        #endregion FIELDS

        #region CONSTRUCTORS

        public InsertColumnControlBar()
        {
            this.InitializeComponent();

            // With VoidHash, splitter -1 and the default Area.None, the initial state equals the
            // nothing-hit state, so a first reset to nothing raises no Filter.
            this._lastColumnHash = this.VoidHash;
        }

        #endregion CONSTRUCTORS

        #region OVERRIDES
        /// <summary>
        /// The presenter of the new grid is looked up at its next LayoutUpdated.
        /// </summary>
        protected override void OnTargetChanged(DataGrid oldValue, DataGrid newValue)
        {
            if (oldValue != null)
            {
                this._dgHeaderPresenter = null;
            }
        }
        #endregion OVERRIDES

        #region DATA

        /// <summary>
        /// One args instance is reused for every Filter raise and overwritten at the next change.
        /// </summary>
        FilterCheckArgs _cachedArgs = new();
        /// <summary>
        /// Last reported header hash, splitter and area; Filter is raised only when one of the
        /// three differs.
        /// </summary>
        int _lastColumnHash;
        int _lastSplitter = -1;
        Area _lastArea;

        #endregion DATA

        #region EVENTS

        protected override void OnDG_LayoutUpdated(object sender, System.EventArgs e)
        {
            // Forgetting the last header makes the next header hit count as a change, so the
            // button is re-placed after layout may have moved the headers.
            this._lastColumnHash = VoidHash;

            // PointToScreen throws when the visual is not connected to a PresentationSource, so
            // the position is only computed while the bar is displayed.
            if (PresentationSource.FromVisual(this) != null)
            {
                // find header presenter
                if (this._dgHeaderPresenter == null)
                {
                    this._dgHeaderPresenter = base.DataGrid.FindVisualChildByType<DataGridColumnHeadersPresenter>(true);
                }

                // The current mouse position is re-evaluated, so the button follows headers that
                // move without any pointer movement.
                var screenPos = this.PointToScreen(Mouse.GetPosition(this));
                this.SetInsertBtnPosFromScreenPoint(screenPos);
            }
            else
                this._dgHeaderPresenter = null;
        }


        /// <summary>
        /// Raised on each change of header, area or splitter; a handler can set Reject to keep the
        /// button where it is. Without a handler, positioning returns at once.
        /// </summary>
        public event System.EventHandler<IFilterCheckArgs> Filter;

        #endregion EVENTS

        #region METHODS
        /// <summary>
        /// Example with ProximityDistance 16 and a header 100 wide: a hit at X 10 gives Near and
        /// splitter DisplayIndex; X 95 gives Far and DisplayIndex + 1; X 50 gives Mid and splitter
        /// -1. Headers narrower than 32 never yield Mid, because one of the two distances is always
        /// below 16.
        /// </summary>
        public override void SetInsertBtnPosFromScreenPoint(System.Windows.Point screenPos)
        {
            if (this.Filter == null || this._dgHeaderPresenter == null) return;
            var barPos = this.PointFromScreen(screenPos);
            if (barPos.Y < 0)  // ignore points above this control
                return;                
            var treshold = this.ProximityDistance;

            var dg = this.DataGrid;
            var dgPos = dg.PointFromScreen(screenPos);

            //NOTE: Control expands to container size
            double dgWidth = dg.ActualWidth;

            // Points up to the threshold outside the grid are snapped onto its edge; for example,
            // X -10 becomes 0. Points farther out are ignored.
            if (dgPos.X < 0)
            {
                if ((-dgPos.X) < treshold) dgPos.X = 0;
                else return;
            }
            else if (dgPos.X > dgWidth)
            {
                // The 0.5 offset keeps the point inside the grid so the hit test still finds the
                // last header.
                if ((dgPos.X - dgWidth) < treshold) dgPos.X = dgWidth - 0.5;
                else return;
            }

            double columnHeaderHeight = this._dgHeaderPresenter.ActualHeight;
            // Points below the header row are ignored.
            if (dgPos.Y > dg.BorderThickness.Top + columnHeaderHeight)
                return;
            
            // Y is forced to the middle of the header row, so any pointer height over the bar hits
            // a header.
            var dgHeaderHit = new System.Windows.Point() { X = dgPos.X, Y = columnHeaderHeight / 2 };
            var dgHeaderPointInScreen = dg.PointToScreen(dgHeaderHit);
            // The screen round trip converts grid coordinates into header-presenter coordinates
            // for the hit test.
            var colHeaderRelativeHit = this._dgHeaderPresenter.PointFromScreen(dgHeaderPointInScreen);

            DataGridColumnHeader hitHeader = null;
            int hitSplitter = -1;
            Area area = Area.None;
            double areaFarthestBordersX = double.MaxValue;

            var hitTest = VisualTreeHelper.HitTest(this._dgHeaderPresenter, colHeaderRelativeHit);
            if (hitTest != null)
            {
                // The hit is usually an inner element of a header, so its DataGridColumnHeader
                // ancestor is looked up.
                hitHeader = (hitTest.VisualHit as FrameworkElement).FindVisualParent<DataGridColumnHeader>();

                // Columns with DisplayIndex < 0 are invisibles
                if (hitHeader != null && hitHeader.DisplayIndex >= 0)
                {
                    var colHeaderWidth = hitHeader.ActualWidth;
                    // The default Mid position is the screen X of the header's centre.
                    areaFarthestBordersX = hitHeader.PointToScreen(new System.Windows.Point(colHeaderWidth / 2, 0)).X;
                    area = Area.Mid;
                    hitSplitter = -1;

                    var hitPos = hitHeader.PointFromScreen(dgHeaderPointInScreen);
                    var xHitPos = hitPos.X;
                    // Distance from the pointer to the header's right edge.
                    double _xHitPos = System.Math.Abs(colHeaderWidth - hitPos.X);
                    if (xHitPos < _xHitPos)
                    {
                        // mid(1)-'left' distance < mid(1)-'right' distance?
                        if (xHitPos < treshold)
                        {
                            // 'left' distance < treshold?
                            area = Area.Near;
                            // A splitter index names a boundary. Near on a header and Far on the
                            // header before it give the same value.
                            hitSplitter = hitHeader.DisplayIndex;
                            areaFarthestBordersX = hitHeader.PointToScreen(new System.Windows.Point(0, 0)).X;
                        }
                    }
                    else if (_xHitPos < treshold)
                    {
                        // 'right' distance < treshold? 
                        area = Area.Far;
                        hitSplitter = hitHeader.DisplayIndex + 1;
                        areaFarthestBordersX = hitHeader.PointToScreen(new System.Windows.Point(colHeaderWidth, 0)).X;
                    }
                }
            }

            // A rejected change is still stored as the last state, so the same position does not
            // raise Filter again until something changes.
            if (this.CheckAndNotify(hitHeader, area, hitSplitter))
            {
                // With Area.None the button keeps its previous margin.
                if (area != Area.None)
                {
                    // For Mid the stored X is the screen X of the header's middle, so the button
                    // is centred on the header.
                    var pos = this.PART_Bar.PointFromScreen(new System.Windows.Point(areaFarthestBordersX, 0));
                    var m = this.PART_InsertButton.Margin;
                    var btnW = this.PART_InsertButton.ActualWidth;
                    // Centres the button on the chosen X: bar-relative X 120 with a button 20 wide
                    // gives Left 110.
                    m.Left = pos.X - (btnW / 2);
                    m.Top = this.ActualHeight - this.PART_InsertButton.ActualHeight - 0.5; //-0.5: it not cut off
                    this.PART_InsertButton.Margin = m;
                    // Left alignment makes Margin.Left count from the bar's left edge.
                    this.PART_InsertButton.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }
        }


        /// <summary>
        /// Returns true only when the state changed and no handler rejected it; an unchanged state
        /// returns false, so the button is not repositioned again.
        /// </summary>
        bool CheckAndNotify(DataGridColumnHeader colHeader, Area area, int splitter)
        {
            // Headers are identified by hash code, and no header by the bar's own VoidHash.
            int hashCode = colHeader != null ? colHeader.GetHashCode() : this.VoidHash;
            if (splitter != this._lastSplitter || area != this._lastArea || hashCode != this._lastColumnHash)
            {
                this._lastSplitter = splitter;
                this._lastColumnHash = hashCode;
                this._lastArea = area;

                this._cachedArgs.Set(this.DataGrid, colHeader, area, splitter);
                this.Filter?.Invoke(this, _cachedArgs);
                if (_cachedArgs.Reject == false)
                    return true;
            }
            return false;
        }
        #endregion METHODS

        #region EVENTS

        /// <summary>
        /// Ignored while the pointer is over the button, so the button does not move away from
        /// under the cursor.
        /// </summary>
        private void On_PART_Bar_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.PART_InsertButton.IsMouseOver)
            {
                var visual = e.OriginalSource as Visual;
                if (visual != null)
                {
                    // The position is taken relative to the element that received the event and
                    // then converted to screen coordinates.
                    var screenPos = visual.PointToScreen(e.GetPosition(e.OriginalSource as IInputElement));
                    this.SetInsertBtnPosFromScreenPoint(screenPos);
                }
            }
        }
        /// <summary>
        /// Acts from the bar's top down through the bar, the header row and the grid's top border.
        /// Below that zone, the state is reset to nothing unless the pointer is over the bar.
        /// </summary>
        protected override void On_dg_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var barPos = e.GetPosition(PART_Bar);
            if (this._dgHeaderPresenter != null && barPos.Y >= 0)
            {
                if (barPos.Y < this.PART_Bar.ActualHeight + this._dgHeaderPresenter.ActualHeight + this.DataGrid.BorderThickness.Top)
                {
                    barPos = PART_Bar.PointToScreen(barPos);
                    this.SetInsertBtnPosFromScreenPoint(barPos);
                    return;
                }
            }
            // Reporting nothing raises Filter once when the pointer leaves the zone; repeat calls
            // are ignored because the state is unchanged.
            if (!PART_Bar.IsMouseOver)
                this.CheckAndNotify(null, Area.None, -1);
        }

        protected override void On_dg_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the grid into the bar keeps the current state.
            if (!PART_Bar.IsMouseOver)
                this.CheckAndNotify(null, Area.None, -1);
        }

        private void On_PART_Bar_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the bar toward the headers keeps the current state.
            if (this._dgHeaderPresenter != null && this._dgHeaderPresenter.IsMouseOver)
                return; // mouse is over the column headers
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
            DataGridColumnHeader Column { get; }
            DataGrid DataGrid { get; }
            int ColumnSplitter { get; }
        }
        class FilterCheckArgs : System.EventArgs, IFilterCheckArgs
        {
            public bool Reject { get; set; }
            public Area ActiveArea { get; set; }
            public object HitResult { get; set; }
            public DataGridColumnHeader Column { get; set; }
            public DataGrid DataGrid { get; set; }
            public int ColumnSplitter { get; set; }

            /// <summary>
            /// Reject and HitResult are reset on every raise, so a rejection does not carry over to
            /// the next change.
            /// </summary>
            public void Set(DataGrid dataGrid, DataGridColumnHeader column, Area activeArea, int splitter)
            {
                this.Reject = false;
                this.HitResult = null;
                this.Column = column;
                this.DataGrid = dataGrid;
                this.ActiveArea = activeArea;
                this.ColumnSplitter = splitter;
            }
            public void Clear()
            {
                this.Reject = false;
                this.HitResult = null;
                this.Column = null;
                this.DataGrid = null;
                this.ColumnSplitter = -1;
            }
        }
        #endregion EVENT DATA
    }
}
