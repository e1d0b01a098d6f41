/*
 * Draws one ladder network as a canvas of cell views and keeps the view graph, the network model
 * and two grids of positions in step. The constructor runs LoadNetwork. It builds the rail and
 * cell views, wires their connection points from grid adjacency in FillConnections, and inserts a
 * contact into runs of bare lines between branches. FillVisualGrid then places the reachable views
 * with a column pass and a row pass, and OptimizeHorizontalLines evens out parallel runs. Edits,
 * drops, branch binding and redraw requests all end in UpdateAndRedrawCellGridView, which reruns
 * that layout. The passes share cellsLogicalMap, cellsVisualMap and the IsVisited flags on views
 * and models, so each pass resets them before walking from the start rail. Any model cell the row
 * pass leaves unvisited is deleted from the network, and mouse, drag and tooltip handlers find
 * their cell by hit testing visuals tagged with a CellView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Themes;
using Jalvador.LadderEditorCore.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.LadderEditorCore
{
    /// <summary>
    /// A Canvas that is the drawing surface of one network. InitializeVisuals puts it in row 1 of
    /// an inner grid, under the comment strip, and the GetVisualChild overrides make it present
    /// only its visuals list of DrawingVisuals as children.
    /// </summary>
    internal class NetworkView : Canvas, IDisposable, INetworkView, INotifyPropertyChanged
    {
        public static double DEFAULT_HEADER_HEIGHT = 40;
        /// <summary>
        /// Negative placeholder row given to views during the column pass, before SetElementsRows
        /// assigns real rows. FillBranches skips any branch still at a negative row, so a branch is
        /// mapped only after its row is known.
        /// </summary>
        private static int default_row = -50;

        /// <summary>
        /// Drag data format whose text NetworkView_PreviewDragOver takes as a block type, with the
        /// host supplying that block's IOs and icon.
        /// </summary>
        public const string BlockData = "CF_K5FUNCBLOCK";
        /// <summary>
        /// Drag data format whose text is split into lines and parsed by
        /// ProgramLoader.LoadModelForDrag into cells; PreviewDrop also scans it for the network
        /// record.
        /// </summary>
        public const string FFLDElementData = "K5CF_FFLD";

        private Network _network;
        private bool _hasBookmarks;
        private bool? _hasBreakPoints;

        public ProgramView ProgramView { get; }
        public ICellView StartRail => _startLine;
        public ICellView EndRail => _endLine;

        /// <summary>
        /// Reads through to the parent program view and is false when there is none.
        /// </summary>
        public bool IsEditable => ProgramView?.IsEditable ?? false;
        /// <summary>
        /// Called when the parent's editable state changes. Only the per-cell overlays are redrawn;
        /// layout and connections stay as they are.
        /// </summary>
        internal void NotifyIsEditableChanged()
        {
            NotifyPropertyChanged(nameof(IsEditable));
            RedrawCellsOverlayer();
        }

        public bool IsDebugging => ProgramView?.IsDebugging ?? false;
        /// <summary>
        /// Reruns the layout without rebuilding connections. The column pass skips InsertHLines
        /// while debugging, so padding lines differ between the two modes.
        /// </summary>
        internal void NotifyIsDebuggingChanged()
        {
            NotifyPropertyChanged(nameof(IsDebugging));
            UpdateAndRedrawCellGridView(false);
        }
        public bool ShowValueInText => ProgramView?.ShowValueInText ?? false;
        /// <summary>
        /// The value display affects only the overlays, so no relayout follows.
        /// </summary>
        internal void NotifyShowValueInText()
        {
            NotifyPropertyChanged(nameof(ShowValueInText));
            RedrawCellsOverlayer();
        }
        /// <summary>
        /// Set by SetBindingBranchStartPoint and cleared by SetBindingBranchEndPoint or
        /// EscapeBindingBranchMode.
        /// </summary>
        public bool IsInBranchMode { get; private set; } = false;
        public Network Network => _network;

        /// <summary>
        /// Taken from the parent in the constructor. Its pens and brushes draw grid lines, comment
        /// lines and the selected backgrounds.
        /// </summary>
        public ThemePalette Palette { get; set; }

        /// <summary>
        /// Logical grid, keyed by row, then by column, holding the views covering that slot. A view
        /// spanning several rows or columns is listed in each slot it covers. A second view joins
        /// an occupied slot only when exactly one of the two is a BranchView (see
        /// SetCellViewInLogicalMap). FillVisualGrid clears and refills it on every layout.
        /// </summary>
        private SortedDictionary<int, SortedDictionary<int, List<CellView>>> cellsLogicalMap = 
            new SortedDictionary<int, SortedDictionary<int, List<CellView>>>();
        /// <summary>
        /// Visual grid in drawing rows and columns, filled alongside the logical one during the row
        /// pass. The indexers, navigation, binding mode and the collision search in SetElementsRows
        /// read it.
        /// </summary>
        private SortedDictionary<int, SortedDictionary<int, List<CellView>>> cellsVisualMap =
            new SortedDictionary<int, SortedDictionary<int, List<CellView>>> ();
        /// <summary>
        /// Views whose model is a Comment; FillConnections gathers them here and leaves them
        /// unwired.
        /// </summary>
        private List<CellView> _comments = new List<CellView>();
        private bool _isExpanded = true;
        /// <summary>
        /// Collapsing hides this canvas and the row-number grid; the header and the comment strip
        /// keep their visibility.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    DoExpandCollapse(_isExpanded);
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Only the comment lines are redrawn here; otherwise the flag is just published through
        /// the change notification.
        /// </summary>
        private bool _showOnlyFirstRowOfComment = true;
        public bool ShowOnlyFirstRowOfComment
        {
            get { return _showOnlyFirstRowOfComment; }
            set
            {
                if (_showOnlyFirstRowOfComment != value)
                {
                    _showOnlyFirstRowOfComment = value;
                    NotifyPropertyChanged();
                    ReDrawNetworkComment();
                }
            }
        }
        private int _minHeight;
        /// <summary>
        /// Bottom edge of the lowest placed view. FillVisualGrid resets it to 0, and
        /// SetElementsRows, FillBranches and the block fill methods raise it as they place views,
        /// moving the end rail's height along with it.
        /// </summary>
        public int MinVisualNetworkHeight
        {
            get => _minHeight; private set
            {
                if (_minHeight != value)
                {
                    _minHeight = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private int _height;
        /// <summary>
        /// Values are clamped to MinVisualNetworkHeight, so with a minimum of 4 a request for 2
        /// stores 4. RecalculateHeight then sizes the canvas and the row-number rows to the stored
        /// value.
        /// </summary>
        public int NetworkHeight
        {
            get => _height;
            private set
            {
                if (_height != value)
                {
                    if (value < _minHeight)
                    {
                        _height = _minHeight;
                    }
                    else
                    {
                        _height = value;
                    }
                    NotifyPropertyChanged();
                    RecalculateHeight();
                }
            }
        }

        /// <summary>
        /// Fed from the comment grid's ActualHeight on SizeChanged. The two comment lines are drawn
        /// to this length.
        /// </summary>
        private double _headerVisualHeight;
        public double HeaderVisualHeight
        {
            get => _headerVisualHeight;
            set
            {
                if (_headerVisualHeight != value)
                {
                    _headerVisualHeight = value;
                    NotifyPropertyChanged();
                    ReDrawNetworkComment();
                }
            }
        }
        private int _minWidth;
        /// <summary>
        /// Right edge (column plus width) of the furthest view seen in the column pass; it is reset
        /// to 0 at the start of each FillVisualGrid.
        /// </summary>
        public int MinNetworkWidth
        {
            get => _minWidth;
            private set
            {
                if (_minWidth != value)
                {
                    _minWidth = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private int _width;
        /// <summary>
        /// Clamped to MinNetworkWidth like NetworkHeight. A change resizes the canvas and moves the
        /// end rail and end coils through RecalculateWidth.
        /// </summary>
        public int NetworkWidth
        {
            get => _width;
            set
            {
                if (_width != value)
                {
                    if (value < _minWidth)
                    {
                        _width = _minWidth;
                    }
                    else
                    {
                        _width = value;
                    }
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(VisualWidth));
                    RecalculateWidth();
                }
            }
        }

        /// <summary>
        /// Each column after the first adds 100 units to a 20-unit start, matching the 100-unit
        /// spacing of the vertical grid lines. NetworkWidth 5 gives 20 + 4 × 100 = 420.
        /// </summary>
        public double VisualWidth => 20 + (NetworkWidth - 1) * 100d;
        /// <summary>
        /// Rows times CellView.DEFAULT_CELL_HEIGHT; RecalculateHeight applies it to the canvas.
        /// </summary>
        public double VisualHeight => NetworkHeight * CellView.DEFAULT_CELL_HEIGHT;

        public string NetworkName
        {
            get
            {
                // An empty or null label falls back to the order, so order 3 reads "Network 3".
                // The setter compares against the stored label, so assigning that fallback text
                // stores it as a real label.
                return string.IsNullOrEmpty(Network.Label) ? $"Network {Network.Order}" : Network.Label;
            }
            set
            {
                if (Network.Label != value)
                {
                    Network.Label = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nullable, so a third state can be published; this class only stores the value and
        /// notifies.
        /// </summary>
        public bool? HasBreakPoint
        {
            get => _hasBreakPoints;
            set
            {
                if (_hasBreakPoints != value)
                {
                    _hasBreakPoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool HasBookmark
        {
            get => _hasBookmarks;
            set
            {
                if (_hasBookmarks != value)
                {
                    _hasBookmarks = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _isSelected;
        /// <summary>
        /// A change swaps the background brushes of the inner ladder grid and the header grid.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged();
                    ApplySelectedStyle(IsSelected);
                }
            }
        }

        #region Visual Tree Elements
        private Button _addNewNetworkButton;
        private Grid _ladderGrid;
        private Grid _networkGrid;
        private Grid _innerHeaderColumnsGrid;
        private Grid _networkGridHeader;
        private Grid _networkGridRowNumbers;
        private Grid _innerLadderGrid;
        private Grid _ladderCommentGrid;
        private bool _showGridLines;
        #endregion

        #region Network navigation
        private bool _isStepPosition;
        public bool IsStepPosition
        {
            get => _isStepPosition;
            set
            {
                if (value != _isStepPosition)
                {
                    _isStepPosition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Flattens every view in a visual row across its columns. A view spanning several columns
        /// appears once per column. An absent row throws KeyNotFoundException from the dictionary
        /// indexer.
        /// </summary>
        public IEnumerable<CellView> this[int visualRow]
        {
            get
            {
                return cellsVisualMap[visualRow].SelectMany(el => el.Value);
            }
        }

        /// <summary>
        /// Unlike the one-argument indexer, this returns null for a missing row or column instead
        /// of throwing.
        /// </summary>
        public IEnumerable<CellView> this[int visualRow, int visualColumn]
        {
            get
            {
                if (cellsVisualMap.ContainsKey(visualRow) && cellsVisualMap[visualRow].ContainsKey(visualColumn))
                    return cellsVisualMap[visualRow][visualColumn];
                return null;
            }
        }

        /// <summary>
        /// Finds the view whose model sits at the given row and column and rewrites both arguments
        /// with that view's visual position. On a miss it returns false and leaves the arguments
        /// unchanged.
        /// </summary>
        public bool LogicalToVisual(ref int logicalRow, ref int logicalCol)
        {
            int targetRow = logicalRow;
            int targetCol = logicalCol;
            foreach (var row in cellsLogicalMap)
            {
                foreach (var column in row.Value)
                {
                    // Negative columns are skipped, so the start rail's slot never answers a
                    // lookup.
                    if (column.Key < 0)
                        continue;
                    // Matches on the model's row and column, not on the map keys, and takes the
                    // first hit in ascending row, then column, order.
                    var found = column.Value.FirstOrDefault(x => x.Model.Row == targetRow && x.Model.Column == targetCol);
                    if (found != null)
                    {
                        logicalRow = found.VisualRow;
                        logicalCol = found.VisualColumn;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a visual slot to logical coordinates through its first view; when a branch shares
        /// the slot, whichever view was added first decides. An empty slot returns false and leaves
        /// the arguments unchanged.
        /// </summary>
        public bool VisualToLogical(ref int visualRow, ref int visualColumn)
        {
            if (cellsVisualMap.ContainsKey(visualRow) && cellsVisualMap[visualRow].ContainsKey(visualColumn))
            {
                var cell = cellsVisualMap[visualRow][visualColumn].First();
                visualRow = cell.LogicalRow;
                visualColumn = cell.LogicalColumn;
                return true;
            }
            return false;
        }
        #endregion

        #region Selection
        /// <summary>
        /// Filled by clicks and SetSelectedPosition; emptied on every button press before a new
        /// cell is chosen.
        /// </summary>
        private HashSet<CellView> _selectedCells = new HashSet<CellView>();

        public IEnumerable<ICellView> SelectedCells => _selectedCells;

        /// <summary>
        /// Clears the flag on every view in the logical map but leaves _selectedCells as it is.
        /// </summary>
        internal void UnselectAllCells()
        {
            foreach (var col in cellsLogicalMap.Values)
                foreach (var row in col)
                    foreach (var cell in row.Value)
                        cell.IsSelected = false;
        }
        #endregion

        #region Grid lines
        /// <summary>
        /// The grid lines live in one visual with no cell attached, so hit tests looking for a
        /// CellView pass over it.
        /// </summary>
        private CustomVisual _gridLinesDrawing = new CustomVisual(null);

        /// <summary>
        /// Turning the lines on draws them for the current size and inserts the visual at index 0,
        /// beneath every cell visual. Turning them off removes the visual. The lines are drawn only
        /// at the moment the flag turns on.
        /// </summary>
        public bool ShowGridLines
        {
            get => _showGridLines;
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    if (_showGridLines)
                    {
                        DrawGridLines(_showGridLines);
                        AddVisual(_gridLinesDrawing);
                    }
                    else
                    {
                        RemoveVisual(_gridLinesDrawing);
                    }
                }
            }
        }
        #endregion

        #region Network comment
        private CellView _startBranchView;
        private RailView _startLine;
        private RailView _endLine;
        /// <summary>
        /// Keeps at most one RequestRedraw callback queued: it is set before queuing and cleared in
        /// the callback's finally block.
        /// </summary>
        private bool _redrawDispatched;
        private CustomVisual _networkCommentLinesDrawingVisualBegin;
        private CustomVisual _networkCommentLinesDrawingVisualEnd;
        private VisualHost _networkCommentBegin;
        private VisualHost _networkCommentEnd;
        /// <summary>
        /// The cell found under the pointer by the latest hit test; clicks, drops and the tooltip
        /// act on it.
        /// </summary>
        private CellView _lastOver;
        #endregion

        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Coils whose output reaches a rail, collected in the column pass. UpdateOnWidthChanged
        /// right-aligns them against the end rail.
        /// </summary>
        private List<CellView> _endCoils = new List<CellView>();
        /// <summary>
        /// Branches already mapped during the current FillVisualGrid, so FillBranches places each
        /// one once.
        /// </summary>
        private HashSet<CellView> _branches = new HashSet<CellView>();
        /// <summary>
        /// Views built from the drag data on the first useful drag-over; a drop consumes or
        /// disposes them and empties the list.
        /// </summary>
        private List<CellView> _dragObject = new List<CellView>();
        /// <summary>
        /// The canvas's visual children, in drawing order; index 0 is drawn first and so lies
        /// beneath the rest.
        /// </summary>
        private List<CustomVisual> visuals = new List<CustomVisual>();

        #region Binding Mode

        /// <summary>
        /// Routes found when branch mode starts, one per reachable endpoint;
        /// SetBindingBranchEndPoint picks the one matching the clicked endpoint, and every exit
        /// from branch mode clears the list.
        /// </summary>
        private List<ConnectionPointPaths> _availablePaths = new List<ConnectionPointPaths>();
        /// <summary>
        /// Step offsets indexed by Direction: 0 up (-1, 0), 1 down (+1, 0), 2 left (0, -1), 3 right
        /// (0, +1).
        /// </summary>
        private int[] dRow = new int[] { -1, 1, 0, 0 };
        private int[] dCol = new int[] { 0, 0, -1, 1 };

        #region Helper classes

        /// <summary>
        /// A route found in branch binding mode, keyed by the endpoint's cell id and connection
        /// index. Path runs on the doubled grid from the start cell to that endpoint.
        /// </summary>
        private class ConnectionPointPaths
        {
            internal string CellID { get; }
            internal int ConnectionPointIndex { get; }
            internal List<(int, int)> Path { get; }
            internal ConnectionPointPaths(string cellId, int index, List<(int, int)> path)
            {
                CellID = cellId;
                ConnectionPointIndex = index;
                Path = path;
            }
        }

        /// <summary>
        /// One state of the route search: position, direction of the step that reached it, turns
        /// taken so far and the state it came from.
        /// </summary>
        private class Node
        {
            public int Row;
            public int Col;
            public Direction Direction;
            /// <summary>
            /// Turns so far: a step in a new direction adds one, so right, right, down, right
            /// counts 2 when the search starts facing right.
            /// </summary>
            public int Count;
            public Node Previous;

            public Node(int row, int col, Direction direction, int count, Node previous)
            {
                Row = row;
                Col = col;
                Direction = direction;
                Count = count;
                Previous = previous;
            }
        }

        /// <summary>
        /// Values are indexes into dRow and dCol, so this order must stay in step with those
        /// arrays.
        /// </summary>
        private enum Direction
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3,
        }
        #endregion
        #endregion
        /// <summary>
        /// The editor's ladder and network grids and the palette must be set before LoadNetwork,
        /// because InitializeVisuals adds this network's elements to those grids and draws with the
        /// palette.
        /// </summary>
        internal NetworkView(Network network, ILadderEditor editor, ProgramView parent)
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _ladderGrid = editor.LadderGrid;
            _networkGrid = editor.NetworkGrid;
            _network = network;
            ProgramView = parent;
            Palette = parent.Palette;
            // Created before LoadNetwork, which wires the mouse handlers that show and hide it.
            _ldPopupToolTip = new LDPopup();
            LoadNetwork();
        }

        /// <summary>
        /// Builds this network's share of the editor UI. The add button and the inner ladder grid
        /// (comment strip plus this canvas) go into the ladder grid; the header goes into the
        /// network grid. All of them sit in the row numbered Network.Order.
        /// </summary>
        private void InitializeVisuals()
        {
            _addNewNetworkButton = FFLDEditor_ResourceDictionary.Instance["addNetworkButton"] as Button;
            _ladderGrid.Children.Add(_addNewNetworkButton);
            // Each element of this network goes in the editor grid row equal to Network.Order;
            // MoveNetworkToNewOrder repeats this when the order changes.
            Grid.SetRow(_addNewNetworkButton, Network.Order);
            _addNewNetworkButton.DataContext = this;

            _networkGridHeader = CreateNetworkHeader();
            _networkGridRowNumbers = CreateNetworkRowNumbers();

            _innerLadderGrid = new Grid()
            {
                Name = "_innerLadderGrid"
            };

            // Two auto rows: the comment strip and, in row 1 as set by CreateInnerGrid, this
            // canvas.
            _innerLadderGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _innerLadderGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            CreatePragmaCommentView();
            CreateInnerGrid();
            _innerLadderGrid.Children.Add(_ladderCommentGrid);
            _innerLadderGrid.Children.Add(this);
            _ladderGrid.Children.Add(_innerLadderGrid);

            _innerHeaderColumnsGrid = new Grid() 
            { 
                Name = "_innerHeaderColumnsGrid", 
                Background = Brushes.Transparent
            };
            // Presses on the header select this network through the same handler as presses on the
            // ladder.
            _innerHeaderColumnsGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _innerHeaderColumnsGrid.Children.Add(_networkGridHeader);
            _networkGrid.Children.Add(_innerHeaderColumnsGrid);

            Grid.SetRow(_innerHeaderColumnsGrid, Network.Order);
            Grid.SetRow(_innerLadderGrid, Network.Order);

            // HeaderVisualHeight is still 0 here, so the comment lines have no length until the
            // comment grid reports its size.
            ReDrawNetworkComment();
        }

        private Grid CreateNetworkHeader()
        {
            var networkHeader = FFLDEditor_ResourceDictionary.Instance["networkHeader"] as Grid;
            networkHeader.DataContext = this;
            Grid.SetRow(networkHeader, 0);
            return networkHeader;
        }
        /// <summary>
        /// One star column; RecalculateHeight adds or trims row definitions so there is one per
        /// network row.
        /// </summary>
        private Grid CreateNetworkRowNumbers()
        {
            return new Grid()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Name = "_networkGridRowNumbers",
                Margin = new System.Windows.Thickness(0, 0, DefaultSizes.SmallMarginValue, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
        }
        /// <summary>
        /// Both preview and bubbling mouse moves clear the hover state while the pointer is over
        /// the comment strip. SizeChanged keeps HeaderVisualHeight equal to the strip's height.
        /// </summary>
        private void CreatePragmaCommentView()
        {
            _ladderCommentGrid = FFLDEditor_ResourceDictionary.Instance["commentGrid"] as Grid;
            _ladderCommentGrid.DataContext = this;
            _ladderCommentGrid.Background = Brushes.Transparent;
            _ladderCommentGrid.PreviewMouseMove += _ladderCommentGrid_MouseMove;
            _ladderCommentGrid.MouseMove += _ladderCommentGrid_MouseMove;
            _ladderCommentGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _ladderCommentGrid.SizeChanged += _ladderCommentGrid_SizeChanged;
            CreateCommentSectionVisuals();
        }
        /// <summary>
        /// Makes this canvas a drop target and routes its pointer, drag and press events to the
        /// handlers below; ClearView removes the same subscriptions.
        /// </summary>
        private void CreateInnerGrid()
        {
            AllowDrop = true;
            Grid.SetRow(this, 1);
            // A transparent, non-null background lets the empty parts of the canvas receive mouse
            // and drag events.
            Background = Brushes.Transparent;
            PreviewMouseMove += _ladderTableGrid_MouseMove;
            MouseMove += _ladderTableGrid_MouseMove;
            PreviewDragOver += NetworkView_PreviewDragOver;
            DragOver += NetworkView_PreviewDragOver;
            PreviewDrop += NetworkView_PreviewDrop;
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            // Right button presses run the left-button handler too, so they also select the
            // network and the hovered cell.
            PreviewMouseRightButtonDown += OnPreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// _networkGridRowNumbers is null only before InitializeVisuals, in which case nothing
        /// changes.
        /// </summary>
        private void DoExpandCollapse(bool _isExpanded)
        {
            if (_networkGridRowNumbers != null)
            {
                if (_isExpanded)
                {
                    _networkGridRowNumbers.Visibility = Visibility.Visible;
                    Visibility = Visibility.Visible;
                }
                else
                {
                    _networkGridRowNumbers.Visibility = Visibility.Collapsed;
                    Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Redraws the grid-line visual for the current NetworkWidth and NetworkHeight; the caller
        /// decides whether the visual is attached.
        /// </summary>
        private void DrawGridLines(bool showGridLines)
        {
            if (_gridLinesDrawing?.Drawing != null && _gridLinesDrawing.Drawing.Children.Any())
                _gridLinesDrawing.Drawing.Children.Clear();

            if (showGridLines)
            {
                using (DrawingContext dc = _gridLinesDrawing.RenderOpen())
                {
                    // Horizontal lines at every row boundary, NetworkHeight + 1 of them counting
                    // top and bottom.
                    for (int i = 0; i < NetworkHeight + 1; i++)
                        dc.DrawLine(Palette.PenGridLine, new Point(0, i * CellView.DEFAULT_CELL_HEIGHT),
                            new Point(VisualWidth, i * CellView.DEFAULT_CELL_HEIGHT));

                    // NetworkWidth vertical lines at x = 0, 100, 200 and so on; with width 3 they
                    // fall at 0, 100 and 200 while VisualWidth is 220.
                    for (int i = 0; i < NetworkWidth; i++)
                        dc.DrawLine(Palette.PenGridLine, new Point(i * 100, 0),
                            new Point(i * 100, VisualHeight));
                }
            }
        }
        /// <summary>
        /// Moves the button, header and ladder grids to the row of the network's current order.
        /// </summary>
        internal void MoveNetworkToNewOrder()
        {
            Grid.SetRow(_addNewNetworkButton, Network.Order);
            Grid.SetRow(_innerHeaderColumnsGrid, Network.Order);
            Grid.SetRow(_innerLadderGrid, Network.Order);
        }

        /// <summary>
        /// Applies VisualWidth to the canvas and moves the end rail and end coils to the new right
        /// edge before notifying.
        /// </summary>
        internal void RecalculateWidth()
        {
            Width = VisualWidth;
            UpdateOnWidthChanged();
            NotifyPropertyChanged(nameof(VisualWidth));
        }

        /// <summary>
        /// Sizes the canvas, then trims or adds row-number rows until their count equals
        /// NetworkHeight; with 3 rows and a height of 5, two rows are added.
        /// </summary>
        private void RecalculateHeight()
        {
            Height = VisualHeight;
            while (_networkGridRowNumbers.RowDefinitions.Count > NetworkHeight)
                _networkGridRowNumbers.RowDefinitions.RemoveAt(_networkGridRowNumbers.RowDefinitions.Count - 1);

            while (_networkGridRowNumbers.RowDefinitions.Count < NetworkHeight)
                _networkGridRowNumbers.RowDefinitions.Add(new RowDefinition());

            NotifyPropertyChanged(nameof(VisualHeight));
        }

        /// <summary>
        /// Selected networks get the palette's selected brushes; unselected ones go back to
        /// transparent, which keeps them hit-testable.
        /// </summary>
        internal void ApplySelectedStyle(bool selected)
        {
            if (selected)
            {
                _innerLadderGrid.Background = Palette.BrushNetworkSelectedBkg;
                _innerHeaderColumnsGrid.Background = Palette.BrushNetworkHdrSelectedBkg;
            }
            else
            {
                _innerHeaderColumnsGrid.Background = Brushes.Transparent;
                _innerLadderGrid.Background = Brushes.Transparent;
            }
        }
        /// <summary>
        /// Looks up the Cells snapshot in logical coordinates, so it sees the state as of the last
        /// UpdateSnapshotCells. With isBranch set it prefers the BranchView in the slot and falls
        /// back to the first view. Otherwise it takes the first non-branch view. A missing slot
        /// throws KeyNotFoundException, and a slot holding only a branch throws from First.
        /// </summary>
        public ICellView GetCellView(int logicalRow, int logicalColumn, bool isBranch)
        {
            if (isBranch)
            {
                var branch = Cells[logicalRow][logicalColumn].Where(c => c is BranchView).FirstOrDefault();
                if (branch != null)
                {
                    return branch;
                }
                else
                {
                    return Cells[logicalRow][logicalColumn].First();
                }
            }
            return Cells[logicalRow][logicalColumn].Where(c => !(c is BranchView)).First();   
        }
        /// <summary>
        /// Moves the selection to one visual slot: the previous selection is cleared, then every
        /// view in the target slot is selected and returned.
        /// </summary>
        public IEnumerable<ICellView> SetSelectedPosition(NavigationPosition position)
        {
            try
            {
                if (SelectedCells.Any())
                {
                    UnselectCells(SelectedCells);
                    _selectedCells.Clear();
                }

                // The position is read as visual row and column.
                var element = this[position.Row, position.Column];
                if(element != null)
                {
                    foreach (var ele in element)
                    {
                        ele.IsSelected = true;
                        _selectedCells.Add(ele);
                    }
                }
                // Null when the slot is empty; the catch below returns an empty list when any step
                // throws.
                return element;
            }
            catch (Exception)
            {
                return new List<ICellView>();
            }
        }
        /// <summary>
        /// Reports the selection as a visual position in this network, or row and column -1 when
        /// nothing is selected.
        /// </summary>
        public NavigationPosition GetSelectedCursor()
        {
            if (_selectedCells == null || !_selectedCells.Any())
                return new NavigationPosition(Network.Order, -1, -1);

            // HashSet order is unspecified, so with several selected cells the one reported is
            // arbitrary among them.
            return new NavigationPosition(Network.Order, _selectedCells.FirstOrDefault().VisualRow, _selectedCells.FirstOrDefault().VisualColumn);
        }
        /// <summary>
        /// Inserts the views one after another, starting at connectionPoint, and returns the ones
        /// that were accepted.
        /// </summary>
        public IEnumerable<ICellView> DropCells(IBaseConnectionPoint connectionPoint, IEnumerable<ICellView> cellViews, bool isParallelBelow)
        {
            List<ICellView> cellViewsAdded = new List<ICellView>();
            foreach (ICellView v in cellViews)
            {
                // A view the insert visitor refuses is disposed and left out of the returned list.
                if (!InsertViewVisitor.InsertView(v as CellView, connectionPoint as BaseConnectionPoint, isParallelBelow))
                {
                    v.Dispose();
                }
                else
                {
                    cellViewsAdded.Add(v);
                }

                // The next view attaches after the first output of this one, chaining the dropped
                // views in sequence.
                if (v.OutputConnectionPoints.Any())
                    connectionPoint = v?.OutputConnectionPoints?.ElementAt(0);
            }
            // One full update after all inserts rewires connections and redoes the layout.
            UpdateAndRedrawCellGridView(true);
            return cellViewsAdded;
        }
        /// <summary>
        /// Starts branch binding from cellView. It marks every occupied spot on a doubled grid,
        /// then searches from each free endpoint (open rail outputs, branch outputs and holders,
        /// and other cells) to the start cell. Each reachable endpoint gets its route stored in
        /// _availablePaths and BranchModePathExists set on its connection point.
        /// </summary>
        public void SetBindingBranchStartPoint(ICellView cellView)
        {
            IsInBranchMode = true;
            _startBranchView = cellView as CellView;
            (int, int) start = (cellView.VisualRow * 2, cellView.VisualColumn * 2 - 1);
            // Doubled grid: a cell at visual (r, c) has its body at (2r, 2c - 1) and its right
            // edge at (2r, 2c), and odd rows are the gaps between rows. A start cell at (1, 3)
            // therefore starts at (2, 5). gridMap holds the blocked columns of each doubled row;
            // rows absent from it are free.
            SortedDictionary<int, SortedSet<int>> gridMap = new SortedDictionary<int, SortedSet<int>>();
            // Column 0, the start rail, is blocked on every doubled row the rail spans; a rail
            // height of 3 fills rows 0 to 5.
            for(int k = 0; k < _startLine.VisualHeight*2; k++)
            {
                if (!gridMap.ContainsKey(k))
                {
                    gridMap.Add(k, new SortedSet<int>() { 0 });
                    continue;
                }
                gridMap[k].Add(0);
            }
            foreach (var row in cellsVisualMap)
            {
                foreach (var column in row.Value)
                {
                    // A vertical element blocks its right edge on its own row and on the gap above
                    // it, so routes cannot cross it.
                    if (column.Value[0].IsVerticalLine)
                    {
                        gridMap[row.Key * 2 - 1].Add(column.Key * 2);
                        gridMap[row.Key * 2].Add(column.Key*2);
                    }
                    else if (column.Value.Count > 1)
                    {
                        // A slot shared by a branch and another view blocks its body and its right
                        // edge, plus the edge in the gap above.
                        gridMap[row.Key * 2].Add(column.Key * 2 - 1);
                        gridMap[row.Key * 2 - 1].Add(column.Key*2);
                        gridMap[row.Key * 2].Add(column.Key*2);
                    }
                    else
                    {
                        var nextView = column.Value.LastOrDefault()?.OutputConnectionPoints.FirstOrDefault()?.DestinationView;
                        // Blocks fill body and edge; while the block still extends below this row,
                        // the gap under it is blocked too. A block at row 1 with height 2 gives 2
                        // + 3 = 5 > 3, blocking gap row 3 when row 1 is processed, but not when
                        // row 2 is.
                        if (column.Value[0] is BlockView)
                        {
                            gridMap[row.Key * 2].Add(column.Key * 2 - 1);
                            gridMap[row.Key * 2].Add(column.Key * 2);
                            if (column.Value[0].VisualRow*2 + (column.Value[0].VisualHeight*2 - 1) > row.Key*2 + 1)
                            {
                                gridMap[row.Key * 2 + 1].Add(column.Key * 2 - 1);
                                gridMap[row.Key * 2 + 1].Add(column.Key * 2 );
                            }
                        }
                        else
                        {
                            // Other cells always block their body; their right edge is blocked
                            // only when the first output leads on to something that is not a rail,
                            // leaving open ends reachable.
                            gridMap[row.Key * 2].Add(column.Key * 2 - 1);
                            if (nextView != null && !(nextView is RailView))
                            {
                                gridMap[row.Key * 2].Add(column.Key * 2);
                            }
                        }
                    }
                    // Padding columns on both sides are blocked on the cell's row. PaddingLeft 2
                    // at column 5 blocks 5 and 6 (for column 3) and 7 and 8 (for column 4).
                    for (int min = column.Value[0].PaddingLeft; min >= 1; min--)
                    {
                        gridMap[row.Key*2].Add((column.Key - min)*2 - 1);
                        gridMap[row.Key * 2].Add((column.Key - min) * 2);
                    }
                    for (int pl = column.Value[0].PaddingRight; pl >= 1; pl--)
                    {
                        gridMap[row.Key*2].Add((column.Key + pl)*2-1);
                        gridMap[row.Key*2].Add((column.Key + pl)*2);
                    }
                }
            }
            // Open start-rail outputs are searched from (2 × row, 1), just right of the blocked
            // rail column.
            foreach (var conPoint in _startLine.OutputConnectionPoints)
            {
                if (conPoint != null)
                {
                    var endRow = conPoint.VisualRow;
                    if (conPoint.DestinationView == null)
                    {
                        var path = IsPathExists(gridMap, (endRow * 2, 1), start);
                        if (path != null)
                        {
                            _availablePaths.Add(new ConnectionPointPaths(_startLine.Id, conPoint.Index, path));
                            (conPoint as BaseConnectionPoint).BranchModePathExists = true;
                        }
                    }
                }
            }
            // The rail's holder point is tried the same way from its own row.
            if (_startLine.ConnectionPointHolder != null)
            {
                var endRow = _startLine.ConnectionPointHolder.VisualRow;
                var path = IsPathExists(gridMap, (endRow * 2, 1), start);
                if (path != null)
                {
                    _availablePaths.Add(new ConnectionPointPaths(_startLine.Id, _startLine.ConnectionPointHolder.Index, path));
                    _startLine.ConnectionPointHolder.BranchModePathExists = true;
                }
            }
            // Every other view with outputs is a candidate endpoint: branches through their open
            // outputs and holder, other cells through their own body position.
            foreach (var row in cellsVisualMap)
            {
                foreach (var column in row.Value)
                {
                    foreach (var v in column.Value)
                    {
                        if (v.OutputConnectionPoints.Any())
                        {
                            if (v is BranchView branchView)
                            {
                                foreach (var conPoint in branchView.OutputConnectionPoints)
                                {
                                    var endRow = conPoint.VisualRow;
                                    var endColumn = conPoint.VisualColumn;
                                    // The start cell itself is never its own endpoint.
                                    if (conPoint.DestinationView == null && (cellView as CellView).Id != v.Id)
                                    {
                                        // Branch endpoints start on the body column of the slot to
                                        // the branch's right, (2r, 2c + 1).
                                        var path = IsPathExists(gridMap, (endRow * 2, endColumn * 2 + 1), start);
                                        if (path != null)
                                        { 
                                            (conPoint as BaseConnectionPoint).BranchModePathExists = true;
                                            _availablePaths.Add(new ConnectionPointPaths(v.Id, conPoint.Index, path));
                                        }
                                    }
                                }
                                // The holder of every branch is tried, whether or not its outputs
                                // were connected.
                                var branchEnd = branchView.ConnectionPointHolder.VisualRow;
                                var branchEndColumn = branchView.ConnectionPointHolder.VisualColumn;
                                var path1 = IsPathExists(gridMap, (branchEnd * 2, branchEndColumn * 2 + 1), start);
                                if (path1 != null)
                                { 
                                    branchView.ConnectionPointHolder.BranchModePathExists = true;
                                    _availablePaths.Add(new ConnectionPointPaths(v.Id, branchView.ConnectionPointHolder.Index, path1));
                                }
                            }
                            else 
                            {
                                var connectionPoint = v.OutputConnectionPoints.FirstOrDefault();
                                var endRow = v.VisualRow;
                                var endColumn = v.VisualColumn;
                                if ((cellView as CellView).Id != v.Id)
                                {
                                    // Ordinary cells start at their own body, which is blocked in
                                    // gridMap; that works because the search never validates its
                                    // first position. The route is stored under connection index
                                    // 0.
                                    var path = IsPathExists(gridMap, (endRow*2, endColumn*2 - 1), start);
                                    if (path != null)
                                    { 
                                        (connectionPoint as BaseConnectionPoint).BranchModePathExists = true;
                                        _availablePaths.Add(new ConnectionPointPaths(v.Id, 0, path));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Redraws without relayout so the flagged connection points can be shown.
            UpdateAndRedrawCellGridView(false);
        }
        /// <summary>
        /// Breadth-first search over (row, column, direction, turns) from start to end. It returns
        /// the route, or null when none fits the turn limit. Turns are capped at 5 when both ends
        /// share a doubled row and at 2 otherwise, and entering the end vertically costs one more
        /// turn.
        /// </summary>
        private List<(int, int)> IsPathExists(SortedDictionary<int, SortedSet<int>> gridMap, (int, int) start, (int, int) end)
        {
            // sameRow picks the turn limit for the whole search.
            bool sameRow = start.Item1 == end.Item1;

            // Rows up to the largest key in gridMap are allowed; columns must stay left of the end
            // rail's doubled column.
            int rowLimit = gridMap.Last().Key + 1;
            int colLimit = _endLine.VisualColumn*2;

            // States already queued, compared by value rather than by reference.
            var visited = new HashSet<Node>();
            var queue = new Queue<Node>();
            // The search starts facing right with no turns, so a first step to the right is free
            // and any other first step is one turn.
            queue.Enqueue(new Node(start.Item1, start.Item2, Direction.Right, 0, null));

            Node endState = null;

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                // Catches the case where start and end are the same point.
                if (current.Row == end.Item1 && current.Col == end.Item2)
                {
                    endState = current;
                    break;
                }
                bool found = false;
                for (int i = 0; i < 4; i++)
                {
                    int newRow = current.Row + dRow[i];
                    int newCol = current.Col + dCol[i];
                    var direction = (Direction)i;

                    // Turning adds one: from a rightward state, stepping down raises 0 to 1.
                    int newCount = (current.Direction == direction) ? current.Count : current.Count + 1;
                    // Entering the end from above or below costs one extra turn; entering along
                    // the row does not.
                    if (newRow == end.Item1 && newCol == end.Item2 && direction != Direction.Left && direction != Direction.Right)
                        newCount += 1;
                    // From (2, 1) to (4, 5), going right to (2, 3), down to (4, 3) and right to
                    // (4, 5) takes two turns and passes. Adding one more detour would exceed the
                    // limit of two for different rows.
                    if (  (sameRow && newCount > 5)
                        || (!sameRow && newCount > 2))
                        continue;
                    // Stepping straight back to the previous position is never allowed.
                    if (current.Previous != null
                        && current.Previous.Row == newRow
                        && current.Previous.Col == newCol)
                    {
                        continue;
                    }
                    // The end is accepted before any bounds or blocking check, so a blocked cell
                    // body can still be reached. The state kept is the one next to the end, not
                    // the end itself.
                    if (newRow == end.Item1 && newCol == end.Item2)
                    {
                        endState = current;
                        found = true;
                        break;
                    }
                    var newState = new Node(newRow, newCol, direction, newCount, current);
                    // Linear scan for an equal state already seen; equal position, direction and
                    // turn count count as the same.
                    bool visistedContainsNewState = visited.Any(x => x.Row == newState.Row && x.Col == newState.Col && x.Direction == newState.Direction && x.Count == newState.Count);
                    // Only in-bounds positions that are unblocked and not seen before are queued.
                    if (newRow < rowLimit && newCol < colLimit
                        && IsValid(gridMap, newRow, newCol) && !visistedContainsNewState)
                    {
                        queue.Enqueue(newState);
                        visited.Add(newState);
                    }
                }
                if (found)
                    break;
            }
            // No route within the turn limit.
            if (endState == null)
                return null;
            return ReconstructPath(visited, start, end, endState);
        }

        /// <summary>
        /// Builds the route by following Previous links back from endState until it reaches the
        /// start position. Each step looks the current state up by value in visited and follows
        /// that entry's link. The list ends up running from end, the branch start cell, to start,
        /// the endpoint.
        /// </summary>
        private List<(int, int)> ReconstructPath(HashSet<Node> visited, (int, int) start, (int, int) end, Node endState)
        {
            var path = new List<(int, int)>();
            Node current = endState;
            while (current != null && !(current.Row == start.Item1 && current.Col == start.Item2))
            {
                path.Add((current.Row, current.Col));
                var previousState = visited.FirstOrDefault(x => x.Row == current.Row && x.Col == current.Col && x.Count == current.Count && x.Direction == current.Direction);
                if (previousState != null)
                {
                    current = previousState.Previous;
                }
            }
            // end is added explicitly because the search stopped on its neighbour; start is added
            // because the loop stops before taking it.
            path.Insert(0, end);
            path.Add(start);
            return path;
        }

        /// <summary>
        /// A position is free when it is non-negative and its doubled row either is absent from the
        /// grid or does not list its column.
        /// </summary>
        private bool IsValid(SortedDictionary<int, SortedSet<int>> grid, int row, int col)
        {
            return row >= 0 && col >= 0 && (!grid.ContainsKey(row) || !grid[row].Contains(col));
        }

        /// <summary>
        /// Finishes branch binding on the route stored for destinationView and outputIndex and
        /// always leaves branch mode with a full update. The result is false when branch mode is
        /// off or ConnectView refuses; it stays true when no route matches or ConnectView throws.
        /// </summary>
        public bool SetBindingBranchEndPoint(ICellView destinationView, int outputIndex)
        {
            if (IsInBranchMode && _startBranchView != null)
            {
                bool result = true;
                CellView destCV = destinationView as CellView;
                // Routes are matched by cell id, then by connection index; for rail endpoints the
                // id is the start rail's.
                var filteredPaths = _availablePaths.Where(x => x.CellID == destCV.Id);
                if (filteredPaths.Any())
                {
                    var path = filteredPaths.FirstOrDefault(p => p.ConnectionPointIndex == outputIndex);
                    if (path != null)
                    {
                        try
                        {
                            // The route is compressed into straight runs before being handed to
                            // ConnectViewsVisitor.ConnectView.
                            var analysed = AnalysePath(path.Path);
                            result = ConnectViewsVisitor.ConnectView(destCV, outputIndex, _startBranchView, analysed);
                        }catch(Exception)
                        {

                        }
                    }
                }
                // The stored routes are dropped whatever the outcome, so a new start point is
                // needed for another binding.
                _availablePaths.Clear();
                IsInBranchMode = false;
                _startBranchView = null;
                UpdateAndRedrawCellGridView(true);
                return result;
            }
            return false;
        }

        /// <summary>
        /// Compresses a route into straight runs, one pair per run. Item1 is true when the step
        /// changes row, and Item2 is true when it moves to a smaller row or column. The route
        /// (2,5),(2,4),(2,3),(3,3),(4,3) gives [(false, true), (true, false)].
        /// </summary>
        private List<(bool, bool)> AnalysePath(List<(int, int)> path)
        {
            if (path.Count < 2)
                return new List<(bool, bool)>();
            var result = new List<(bool, bool)>();
            // The first step is pushed unconditionally; later steps add a pair only when it
            // differs from the last one.
            bool isH = path[0].Item1 == path[1].Item1 ? false : true;
            bool isMin = path[0].Item1 > path[1].Item1 || path[0].Item2 > path[1].Item2;
            result.Add((isH, isMin));
            for (int i = 1; i < path.Count - 1; i++)
            {
                isH = path[i].Item1 == path[i + 1].Item1 ? false : true;
                isMin = path[i].Item1 > path[i + 1].Item1 || path[i].Item2 > path[i + 1].Item2;
                if (result.Last().Item1 != isH || result.Last().Item2 != isMin)
                    result.Add((isH, isMin));
            }
            return result;
        }

        /// <summary>
        /// Leaves branch mode without connecting anything; the routes and start view are dropped
        /// and the view redraws without relayout.
        /// </summary>
        public void EscapeBindingBranchMode()
        {
            if (IsInBranchMode)
            {
                _availablePaths.Clear();
                IsInBranchMode = false;
                _startBranchView = null;
                UpdateAndRedrawCellGridView(false);
            }
        }

        #region Editing
        /// <summary>
        /// Creates a new cell of the requested kind after connectionPoint. The model of the view in
        /// the visual slot just below the point is passed to CreateCell, and the view is inserted
        /// through DropCells.
        /// </summary>
        internal ICellView InsertCell(IBaseConnectionPoint connectionPoint, AddElementMask type)
        {
            var rowBelow = this[connectionPoint.VisualRow + 1, connectionPoint.VisualColumn];
            var cell = ViewFactory.CreateView(ProgramView.Program.CreateCell(ProgramView.Editor.Host, Network, type, (rowBelow?.FirstOrDefault() as CellView)?.Model), this) as CellView;
            // Only the two parallel-below kinds insert below the point; every other kind inserts
            // in line.
            bool isParallelBelow = (type == AddElementMask.ContactParallelBelow | type == AddElementMask.BlockParallelBelow) ? true : false;
            return DropCells(connectionPoint, new[] { cell }, isParallelBelow).FirstOrDefault();
        }
        internal IEnumerable<ICellView> RemoveSelectedCells()
        {
            return RemoveCells(SelectedCells, true);
        }
        /// <summary>
        /// Removes the given views through the remove visitor and relays out once at the end.
        /// Nothing is removed while debugging. The returned list holds every view passed in,
        /// whether or not the visitor accepted it.
        /// </summary>
        internal IEnumerable<ICellView> RemoveCells(IEnumerable<ICellView> cellsToRemove, bool fullUpdate = true)
        {
            if (IsDebugging)
                return Enumerable.Empty<ICellView>();

            UnselectCells(cellsToRemove);

            List<ICellView> removedViews = new List<ICellView>();
            foreach (var c in cellsToRemove.ToList())
            {
                // A full update removes without force; the batch removal from
                // OptimizeHorizontalLines passes fullUpdate false and so forces it.
                RemoveCell(c as CellView, !fullUpdate);
                removedViews.Add(c);
            }

            UpdateAndRedrawCellGridView(fullUpdate);
            return removedViews;
        }
        /// <summary>
        /// Returns the visitor's RemovedPosition when the view accepts the visit, otherwise null.
        /// </summary>
        internal CellView RemoveCell(CellView cellToRemove, bool force)
        {
            RemoveViewVisitor visitor = new RemoveViewVisitor(force);
            if (cellToRemove.AcceptVisitor(visitor))
            {
                return visitor.RemovedPosition;
            }
            return null;
        }

        public void PurgeDisconnectedElements()
        {
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Null entries are skipped; every entry is cast to CellView.
        /// </summary>
        private void UnselectCells(IEnumerable<ICellView> cellsToUnselect)
        {
            foreach (CellView c in cellsToUnselect)
                if (c != null)
                    c.IsSelected = false;
        }
        #endregion

        #region PragmaView Logic

        /// <summary>
        /// Builds everything from the model. The grids and handlers come first, then the rail
        /// views, then one view per model cell in the logical map; after that come wiring from
        /// adjacency, contacts on empty line runs, layout and line balancing. Each later step
        /// depends on the one before.
        /// </summary>
        private void LoadNetwork()
        {
            ViewFactory.number = 0;
            sw.Start();
            InitializeVisuals();
            foreach (Rail rail in Network.Rails)
            {
                if (rail.RailType == RailType.Begin)
                {
                    // Both rails start at row 0, column 0; UpdateOnWidthChanged later moves the
                    // end rail to the right edge.
                    _startLine = ViewFactory.CreateView(rail, this) as RailView;
                    _startLine.VisualColumn = 0;
                    _startLine.VisualRow = 0;
                    _startLine.IsVisited = true;
                }
                else if (rail.RailType == RailType.End)
                {
                    _endLine = ViewFactory.CreateView(rail, this) as RailView;
                    _endLine.VisualColumn = 0;
                    _endLine.VisualRow = 0;
                    _endLine.IsVisited = true;
                }
            }

            // Cells with column -1 map to the start rail's view rather than getting their own.
            foreach (Cell cell in Network.Cells)
            {
                CreateCellViewAndAddToMap(cell);
            }

            // Connections must exist before the empty-line check and the layout passes, which walk
            // outputs from the start rail.
            FillConnections();
            // Runs before layout so the inserted contacts are placed like any other cell.
            ReplaceEmptyLinesWithContactTrue();
            FillVisualGrid();
            // Balancing runs on the laid-out graph; any removal it makes triggers another layout
            // through RemoveCells.
            OptimizeHorizontalLines();
            sw.Stop();
        }
        /// <summary>
        /// Depth-first walk over branches from the start rail. Wherever a run from the current node
        /// reaches the next branch through LineViews only, a contact with the text "True" is
        /// inserted after the run's first line and that branch is queued to be walked in turn. A
        /// run such as rail, line, line, branch therefore gains a contact after the first line.
        /// </summary>
        private void ReplaceEmptyLinesWithContactTrue()
        {
            var startLine = _startLine;
            var branchesAndLinesToVisit = new Stack<CellView>();
            branchesAndLinesToVisit.Push(startLine);
            while (branchesAndLinesToVisit.Count > 0)
            {
                var next = branchesAndLinesToVisit.Pop();
                var nextNode = next.OutputConnectionPoints.Select(x => x.DestinationView).Where(x => x != null);
                foreach (CellView output in nextNode)
                {
                    (bool all, CellView destination)
                        = HasOnlyHorizontalLinesBetweenBranches(output);
                    if (all)
                    {
                        // A branch already waiting on the stack is not pushed twice.
                        if (!branchesAndLinesToVisit.Contains(destination))
                        {
                            branchesAndLinesToVisit.Push(destination);
                        }
                        InsertViewVisitor.InsertView((ViewFactory.CreateView(new Contact(_network, ContactType.XIC)
                        {
                            Text = "True",
                        }, this) as CellView), output.OutputConnectionPoints.ElementAt(0) as BaseConnectionPoint, false);
                    }
                }
            }
        }
        /// <summary>
        /// Returns (true, branch) only when line is a LineView and every view up to the first
        /// BranchView is a LineView. A run that meets another view before the branch returns false
        /// with that branch. A run that ends without reaching a branch, or a view without outputs,
        /// returns (false, null). A non-vertical view that is not a LineView returns at once.
        /// </summary>
        private (bool, CellView) HasOnlyHorizontalLinesBetweenBranches(CellView line)
        {
            bool isEmpty = false;
            if (line is LineView)
            {
                isEmpty = true;
            } else if (!line.IsVerticalLine)
            {
                return (isEmpty, null);
            }
            // Follows the first output of each view.
            for (ICellView empty = line; empty != null; empty = empty.OutputConnectionPoints.ElementAt(0).DestinationView)
            {
                if(empty.OutputConnectionPoints == null || !empty.OutputConnectionPoints.Any())
                    return (false, null);
                if (empty.OutputConnectionPoints.ElementAt(0).DestinationView != null && empty.OutputConnectionPoints.ElementAt(0).DestinationView is BranchView)
                    return (isEmpty, empty.OutputConnectionPoints.ElementAt(0).DestinationView as CellView);
                if (!(empty.OutputConnectionPoints.ElementAt(0).DestinationView is LineView))
                {
                    isEmpty = false;
                }
            }
            return (isEmpty, null);
        }
        /// <summary>
        /// Tears down all views and visuals and rebuilds them from the model; the header, comment
        /// strip and handlers are recreated as well.
        /// </summary>
        public void ReloadNetwork()
        {
            ClearView();
            LoadNetwork();
        }

        /// <summary>
        /// Relays out the network. A full update first balances horizontal lines, lays out once,
        /// invalidates every connection point and rewires from the new logical map. Both kinds then
        /// invalidate every mapped view and lay out again, so the final placement reflects the
        /// current connections.
        /// </summary>
        internal void UpdateAndRedrawCellGridView(bool fullUpdate)
        {
            if (fullUpdate)
            {
                // Balancing may splice in or remove line views, so it runs before any placement.
                OptimizeHorizontalLines();
                foreach (var row in cellsVisualMap.Values)
                {
                    foreach (var column in row.Values)
                    {
                        foreach (var cell in column)
                        {
                            cell.GetInvalidated();
                        }
                    }
                }
                FillVisualGrid();
                // The start rail is not in the logical map loop below, so its points are
                // invalidated on their own.
                _startLine.GetConnectionPointsInvalidated();
                foreach (var row in cellsLogicalMap.Values)
                {
                    foreach (var column in row.Values)
                    {
                        foreach (var cell in column)
                        {
                            cell.GetConnectionPointsInvalidated();
                        }
                    }
                }
                // FillConnections reads the logical map that the layout just rebuilt.
                FillConnections();
            }
            foreach (var row in cellsVisualMap.Values)
            {
                foreach (var column in row.Values)
                {
                    foreach (var cell in column)
                    {
                        cell.GetInvalidated();
                    }
                }
            }
            FillVisualGrid();
        }
        /// <summary>
        /// Redraws only the overlay of each mapped view at its preferred size, without touching
        /// layout or connections.
        /// </summary>
        private void RedrawCellsOverlayer()
        {
            foreach (var row in cellsVisualMap.Values)
            {
                foreach (var column in row.Values)
                {
                    foreach (var cell in column)
                    {
                        cell.ReDrawOverlay(cell.GetPreferredSize());
                    }
                }
            }
        }

        private void CreateCellViewAndAddToMap(Cell cell)
        {
            CellView cellView;
            // A model at column -1 stands for the start rail, so the existing rail view is mapped
            // instead of a new one.
            if (cell.Column == -1)
            {
                cellView = _startLine;
            }
            else
            {
                cellView = ViewFactory.CreateView(cell, this) as CellView;
            }
            SetCellViewInLogicalMap(cellView);
        }
        /// <summary>
        /// Puts a view into every logical slot it covers and then maps its padding lines on the
        /// same row. A view not yet disposed that has a negative visual row or column is disposed
        /// and left out. A collision in any slot ends the call, leaving earlier slots filled, the
        /// model unmarked and the padding lines unmapped.
        /// </summary>
        private void SetCellViewInLogicalMap(CellView topologyNode)
        {
            if (topologyNode.VisualColumn < 0 || topologyNode.VisualRow < 0)
            {
                if (!topologyNode.IsDisposed)
                {
                    topologyNode.Dispose();
                    return;
                }
            }
            for (int i = 0; i < topologyNode.LogicalHeight; i++)
            {
                for (int j = 0; j < topologyNode.LogicalWidth; j++)
                {
                    if (cellsLogicalMap.ContainsKey(topologyNode.LogicalRow + i))
                    {
                        if (cellsLogicalMap[topologyNode.LogicalRow + i].ContainsKey(topologyNode.LogicalColumn + j))
                        {
                            // A slot that already holds two views rejects a third. A slot with one
                            // view accepts the new one only when exactly one of the pair is a
                            // BranchView.
                            if (cellsLogicalMap[topologyNode.LogicalRow + i][topologyNode.LogicalColumn + j].Count >= 1)
                            {
                                if (cellsLogicalMap[topologyNode.LogicalRow + i][topologyNode.LogicalColumn + j].Count >= 2)
                                    return;
                                if (topologyNode is BranchView)
                                {
                                    if (cellsLogicalMap[topologyNode.LogicalRow + i][topologyNode.LogicalColumn + j].First() is BranchView)
                                        return;
                                }
                                else
                                {
                                    if (!(cellsLogicalMap[topologyNode.LogicalRow + i][topologyNode.LogicalColumn + j][0] is BranchView))
                                        return;
                                }
                            }
                            cellsLogicalMap[topologyNode.LogicalRow + i][topologyNode.LogicalColumn + j].Add(topologyNode);
                        }
                        else
                        {
                            cellsLogicalMap[topologyNode.LogicalRow + i].Add(topologyNode.LogicalColumn + j, new List<CellView> { topologyNode });
                        }
                    }
                    else
                    {
                        cellsLogicalMap.Add(topologyNode.LogicalRow + i, new SortedDictionary<int, List<CellView>>() { { topologyNode.LogicalColumn + j, new List<CellView>() { topologyNode } } });
                    }
                }
            }
            // Marks the model as reached; FillVisualGrid deletes models left unmarked.
            topologyNode.Model.IsVisited = true;
            // Padding lines take the owner's logical row before being mapped, so they stay on the
            // same row as the view they pad.
            if (topologyNode.PaddingRightHLines.Any())
            {
                foreach (var cv in topologyNode.PaddingRightHLines)
                {
                    cv.LogicalRow = topologyNode.LogicalRow;
                    SetCellViewInLogicalMap(cv);
                }
            }
            if (topologyNode.PaddingLeftHLines.Any())
            {
                foreach (var cv in topologyNode.PaddingLeftHLines)
                {
                    cv.LogicalRow = topologyNode.LogicalRow;
                    SetCellViewInLogicalMap(cv);
                }
            }
        }
        /// <summary>
        /// Visual counterpart of SetCellViewInLogicalMap. A view not yet disposed that sits at
        /// column 0 or less, or at a negative row, is disposed and left out. On a collision the new
        /// view is disposed rather than skipped.
        /// </summary>
        private void SetCellViewInVisualMap(CellView topologyNode)
        {
            if (topologyNode.VisualColumn <= 0 || topologyNode.VisualRow < 0)
            {
                if (!topologyNode.IsDisposed)
                {
                    topologyNode.Dispose();
                    return;
                }
            }
            for (int i = 0; i < topologyNode.VisualHeight; i++)
            {
                for (int j = 0; j < topologyNode.VisualWidth; j++)
                {
                    if (cellsVisualMap.ContainsKey(topologyNode.VisualRow + i))
                    {
                        if (cellsVisualMap[topologyNode.VisualRow + i].ContainsKey(topologyNode.VisualColumn + j))
                        {
                            if (cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j].Count >= 1)
                            {
                                // A slot with more than two views disposes the newcomer, and so
                                // does a branch meeting a branch.
                                if (cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j].Count > 2)
                                {
                                    topologyNode.Dispose();
                                    return;
                                }
                                if (topologyNode is BranchView)
                                {
                                    if (cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j].First() is BranchView)
                                    {
                                        topologyNode.Dispose();
                                        return;
                                    }
                                }
                                else
                                {
                                    if (!(cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j][0] is BranchView))
                                    {
                                        // A non-branch view meeting a non-branch occupant is
                                        // disposed, unless the occupant is the view itself;
                                        // re-adding a view already in place is a silent no-op.
                                        if (cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j][0] != topologyNode)
                                            topologyNode.Dispose();
                                        return;
                                    }
                                }
                            }
                            cellsVisualMap[topologyNode.VisualRow + i][topologyNode.VisualColumn + j].Add(topologyNode);
                        }
                        else
                        {
                            cellsVisualMap[topologyNode.VisualRow + i].Add(topologyNode.VisualColumn + j, new List<CellView> { topologyNode });
                        }
                    }
                    else
                    {
                        cellsVisualMap.Add(topologyNode.VisualRow + i, new SortedDictionary<int, List<CellView>>() { { topologyNode.VisualColumn + j, new List<CellView>() { topologyNode } } });
                    }
                }
            }
        }
        /// <summary>
        /// Moves a view already in the visual map after its position changed. Only column oldColumn
        /// of each covered row is searched and emptied; empty columns and rows are pruned. The view
        /// is re-added at its current position only if it was found there.
        /// </summary>
        private void ReallocateCellInVisualMap(CellView topologyNode, int oldRow, int oldColumn)
        {
            bool reallocate = false;
            for (int i = 0; i < topologyNode.VisualHeight; i++)
            {
                if (cellsVisualMap.ContainsKey(oldRow + i) && cellsVisualMap[oldRow + i].ContainsKey(oldColumn))
                {

                    if (cellsVisualMap[oldRow + i][oldColumn].Any(x => x == topologyNode))
                    {
                        reallocate = true;
                        cellsVisualMap[oldRow + i][oldColumn].Remove(topologyNode);
                        if (!cellsVisualMap[oldRow + i][oldColumn].Any())
                        {
                            cellsVisualMap[oldRow + i].Remove(oldColumn);
                            if (!cellsVisualMap[oldRow + i].Any())
                            {
                                cellsVisualMap.Remove(oldRow + i);
                            }
                        }
                    }
                }
            }
            if (reallocate)
                SetCellViewInVisualMap(topologyNode);
        }

        /// <summary>
        /// Derives connections from logical-grid adjacency, walking rows and columns in ascending
        /// order. A view feeds the view one column to its right. A branch also takes input from the
        /// view above it and feeds the views above-right and right. Row starts without input attach
        /// to the start rail, and row ends without output attach to the end rail. Existing
        /// connections are kept and only gaps are filled.
        /// </summary>
        private void FillConnections()
        {
            for (int k = 0; k < cellsLogicalMap.Values.Count; k++)
            {
                var row = cellsLogicalMap.ElementAt(k);
                int rowNumber = row.Key;
                for (int j = 0; j < row.Value.Count; j++)
                {
                    try
                    {
                        var column = row.Value.ElementAt(j);
                        int columnNumber = column.Key;
                        var elements = column.Value;
                        // Slots at negative columns are left unwired here.
                        if (columnNumber < 0)
                            continue;

                        // Comment views are collected and take no part in wiring.
                        if (elements.Any(x => x.Model is Comment))
                        {
                            _comments.AddRange(elements);
                            continue;
                        }
                        // Only a block's top-left slot is skipped; its lower slots carry its pins
                        // and are wired below.
                        if (elements.Any(x => x.Model is Block && rowNumber == x.LogicalRow && columnNumber == x.LogicalColumn)) //Limited to 1 presently
                            continue;

                        // Shared slot: each member is wired on its own, then the slot is done.
                        if (cellsLogicalMap[rowNumber][columnNumber].Count > 1)
                        {
                            foreach (var element in cellsLogicalMap[rowNumber][columnNumber])
                            {
                                if (element is BranchView)
                                {
                                    CellView otherElement = null;
                                    // The view above that continues its row feeds down into the
                                    // branch through its first output.
                                    if (cellsLogicalMap.ContainsKey(rowNumber - 1) && cellsLogicalMap[rowNumber - 1].ContainsKey(columnNumber))
                                    {   
                                        otherElement = cellsLogicalMap[rowNumber - 1][columnNumber].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                        if (otherElement != null && !element.InputConnectionPoints.Any(p => p.SourceView == otherElement) && otherElement.OutputConnectionPoints.Any())
                                        {
                                            var pcp = otherElement.OutputConnectionPoints.First();
                                                    element.AddInput(pcp);
                                                    pcp.SetDestinationView(element);
                                        }
                                    }
                                    // The non-branch view sharing the slot, when it continues to
                                    // the right, also feeds the branch.
                                    otherElement = cellsLogicalMap[rowNumber][columnNumber].FirstOrDefault(el => !(el is BranchView));
                                    if (otherElement != null && !element.InputConnectionPoints.Any(p => p.SourceView == otherElement) && otherElement.HasNextElementsOnSameRow)
                                    {
                                        var pcp = otherElement.OutputConnectionPoints.First();
                                        element.AddInput(pcp);
                                        pcp.SetDestinationView(element);
                                    }
                                    // Above-right, and right just below, the branch feeds the
                                    // first view that continues its row. It reuses an output with
                                    // no destination before adding a BranchConnectionPoint, and
                                    // clears the target's inputs so this becomes its only source.
                                    // Vertical targets are skipped.
                                    if (cellsLogicalMap.ContainsKey(rowNumber - 1) && cellsLogicalMap[rowNumber-1].ContainsKey(columnNumber+1))
                                    {
                                        otherElement = cellsLogicalMap[rowNumber-1][columnNumber+1].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                        if (otherElement != null)
                                        {
                                            if (!otherElement.IsVerticalElement)
                                            {
                                                if (!element.OutputConnectionPoints.Any(p => p.DestinationView == otherElement))
                                                {
                                                    var empty = element.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView == null);
                                                    if (empty != null)
                                                    {
                                                        empty.SetDestinationView(otherElement);
                                                        otherElement.ClearInputs();
                                                        otherElement.AddInput(empty);
                                                    }
                                                    else
                                                    {
                                                        var cp = new BranchConnectionPoint(element, otherElement);
                                                        element.AddOutput(cp);
                                                        otherElement.ClearInputs();
                                                        otherElement.AddInput(cp);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (cellsLogicalMap[rowNumber].ContainsKey(columnNumber + 1))
                                    {
                                        otherElement = cellsLogicalMap[rowNumber][columnNumber + 1].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                        if (otherElement != null)
                                        {
                                            if (!otherElement.IsVerticalElement)
                                            {
                                                if (!element.OutputConnectionPoints.Any(p => p.DestinationView == otherElement))
                                                {
                                                    var empty = element.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView == null);
                                                    if (empty != null)
                                                    {
                                                        empty.SetDestinationView(otherElement);
                                                        otherElement.ClearInputs();
                                                        otherElement.AddInput(empty);
                                                    }
                                                    else
                                                    {
                                                        var cp = new BranchConnectionPoint(element, otherElement);
                                                        element.AddOutput(cp);
                                                        otherElement.ClearInputs();
                                                        otherElement.AddInput(cp);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (element.HasPreviousElementsOnSameRow)
                                {
                                    // A non-branch member that continues a row but has no
                                    // connected input is fed from the start rail, unless the rail
                                    // already points at it.
                                    if (!element.InputConnectionPoints.Any(x => x.DestinationView != null))
                                    {
                                        if (columnNumber >= 0 && !_startLine.OutputConnectionPoints.Any(p => p.DestinationView == element))
                                        {
                                            var bcp = new BranchConnectionPoint(_startLine, element);
                                            _startLine.AddOutput(bcp);
                                            element.ClearInputs();
                                            element.AddInput(bcp);
                                        }
                                    }
                                }
                            }
                            continue;
                        }
                        // Single-view slot from here on.
                        var cell = cellsLogicalMap[rowNumber][columnNumber].First();

                        if (cell is BranchView)
                        {
                            if (cellsLogicalMap.ContainsKey(rowNumber - 1))
                            {
                                if (cellsLogicalMap[rowNumber - 1].ContainsKey(columnNumber))
                                {
                                    // As in the shared case, the view above feeds down into the
                                    // branch.
                                    var obc = cellsLogicalMap[rowNumber - 1][columnNumber].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                    if (obc != null && !cell.InputConnectionPoints.Any(p => p.SourceView == obc))
                                    {
                                        if (obc.OutputConnectionPoints.Any())
                                        {
                                            var pcp = obc.OutputConnectionPoints.First();
                                            cell.AddInput(pcp);
                                            // That view's first output may currently end on the
                                            // end rail; the rail's input is removed so the output
                                            // now ends only at this branch.
                                            int endInputIndex = _endLine.IndexOfInput(obc.OutputConnectionPoints.FirstOrDefault() as BaseConnectionPoint);
                                            if (endInputIndex >= 0)
                                                _endLine.RemoveInput(endInputIndex);
                                            pcp.SetDestinationView(cell);
                                        }
                                    }
                                }
                                // The branch feeds the view above-right, reusing a free output or
                                // adding a BranchConnectionPoint.
                                if (cellsLogicalMap[rowNumber - 1].ContainsKey(columnNumber + 1))
                                {
                                    var before = cellsLogicalMap[rowNumber - 1][columnNumber + 1].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                    if (before != null && !cell.OutputConnectionPoints.Any(p => p.DestinationView == before))
                                    {
                                        var empty = cell.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView == null);
                                        if (empty != null)
                                        {
                                            empty.SetDestinationView(before);
                                            before.ClearInputs();
                                            before.AddInput(empty);
                                        }
                                        else
                                        {
                                            var cp = new BranchConnectionPoint(cell, before);
                                            cell.AddOutput(cp);
                                            before.ClearInputs();
                                            before.AddInput(cp);
                                        }
                                    }
                                }
                            }
                        }
                        if (cell.HasPreviousElementsOnSameRow)
                        {
                            if (!cell.InputConnectionPoints.Any(x => x.DestinationView != null))
                            {
                                // Data and block views never get a rail input here, and neither
                                // does a view whose below-left slot holds a vertical element.
                                if (columnNumber >= 0 && !(cell is DataView) && !(cell is BlockView))
                                {
                                    if (!cellsLogicalMap.ContainsKey(rowNumber+1)
                                        || !cellsLogicalMap[rowNumber+1].ContainsKey(columnNumber-1)
                                        || !cellsLogicalMap[rowNumber+1][columnNumber-1].Any(x => x.IsVerticalElement))
                                    {
                                        if (!_startLine.OutputConnectionPoints.Any(p => p.DestinationView == cell))
                                        {
                                            var bcp = new BranchConnectionPoint(_startLine, cell);
                                            _startLine.AddOutput(bcp);
                                            cell.ClearInputs();
                                            cell.AddInput(bcp);
                                        }
                                    }
                                }
                            }
                        }
                        // Right-neighbour wiring, split on whether the slot to the right holds one
                        // view or a shared pair.
                        if (cellsLogicalMap[rowNumber].ContainsKey(columnNumber + 1))
                        {
                            if (cellsLogicalMap[rowNumber][columnNumber + 1].Count == 1)
                            {
                                var before = cellsLogicalMap[rowNumber][columnNumber + 1].FirstOrDefault(x => x.HasPreviousElementsOnSameRow);
                                if (before != null)
                                {
                                    // Blocks are wired pin by pin. The pin index is the distance
                                    // below the block's own row minus one, so a block at logical
                                    // row 4 seen from row 6 uses output 1.
                                    if (cell is BlockView)
                                    {
                                        if(before is BlockView)
                                        {
                                            // if cell is block and to the right if also block, insert Line View
                                            foreach (var o in before.OutputConnectionPoints)
                                            {
                                                // Two adjacent blocks are split apart: the right
                                                // block's connections are detached and a new Line
                                                // view is spliced between the left block's first
                                                // output and the right block's first input.
                                                o.SetDestinationView(null);
                                            }
                                            foreach (var i in before.InputConnectionPoints)
                                            {
                                                i.SetSourceView(null);
                                            }
                                            // insert line
                                            var fcp = cell.OutputConnectionPoints.ElementAt(0);
                                            var fcp2 = before.InputConnectionPoints.ElementAt(0);
                                            var line = (ViewFactory.CreateView(new Line(Network), this) as CellView);
                                            fcp.SetDestinationView(line);
                                            line.AddInput(fcp);
                                            fcp2.SetSourceView(line);
                                            line.SetOutput(0, fcp2);
                                        }
                                        else
                                        {
                                            // if cell is block and to the right is something else, connect them with the row where block starts
                                            if (rowNumber - cell.LogicalRow - 1 >= 0 && cell.OutputConnectionPoints.Count() > rowNumber - cell.LogicalRow - 1)
                                            {
                                                // The left block's pin for this row feeds the view
                                                // on its right, but only when that view has
                                                // something before it.
                                                var fcp = cell.OutputConnectionPoints.ElementAt(rowNumber - cell.LogicalRow - 1);
                                                if (before.HasPreviousElements)
                                                {
                                                    fcp.SetDestinationView(before);
                                                    before.AddInput(fcp);
                                                }
                                            }
                                        }
                                    }
                                    else if (before is BlockView)
                                    {
                                        // if cell is NOT block and to the right is, connect them with the row where block starts
                                        if (rowNumber - before.LogicalRow - 1 >= 0 && before.InputConnectionPoints.Count() > rowNumber - before.LogicalRow - 1)
                                        {
                                            // The right block's input pin for this row takes this
                                            // view as its source, but only when this view has
                                            // something after it.
                                            var fcp = before.InputConnectionPoints.ElementAt(rowNumber - before.LogicalRow - 1);
                                            if (cell.HasNextElements)
                                            {
                                                fcp.SetSourceView(cell);
                                                cell.SetOutput(0, fcp);
                                            }
                                        }
                                    }
                                    else if (cell is BranchView)
                                    {
                                        // A branch feeds its right neighbour, reusing a free
                                        // output or adding a BranchConnectionPoint, and the
                                        // neighbour's inputs are replaced.
                                        if (!cell.OutputConnectionPoints.Any(p => p.DestinationView == before))
                                        {
                                            var empty = cell.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView == null);
                                            if (empty != null)
                                            {
                                                empty.SetDestinationView(before);
                                                before.ClearInputs();
                                                before.AddInput(empty);
                                            }
                                            else
                                            {
                                                var cp = new BranchConnectionPoint(cell, before);
                                                cell.AddOutput(cp);
                                                before.ClearInputs();
                                                before.AddInput(cp);
                                            }
                                        }
                                    }
                                    else if (cell != before)
                                    {
                                        // cell != before skips a view wide enough to fill both
                                        // slots. Otherwise the first output simply feeds the
                                        // neighbour.
                                        if (cell.OutputConnectionPoints.Any())
                                        {
                                            var cp = cell.OutputConnectionPoints.ElementAt(0);
                                            before.AddInput(cp);
                                            cp.SetDestinationView(before);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Shared slot on the right: the same rules apply, but the block
                                // cases no longer check HasPreviousElements or HasNextElements.
                                CellView before = cellsLogicalMap[rowNumber][columnNumber + 1].FirstOrDefault(el => el.HasPreviousElementsOnSameRow);
                                if (before != null)
                                {
                                    if (cell is BlockView)
                                    {
                                        if (before is BlockView)
                                        {
                                            foreach (var o in before.OutputConnectionPoints)
                                            {
                                                o.SetDestinationView(null);
                                            }
                                            foreach (var i in before.InputConnectionPoints)
                                            {
                                                i.SetSourceView(null);
                                            }
                                            // insert line
                                            var fcp = cell.OutputConnectionPoints.ElementAt(0);
                                            var fcp2 = before.InputConnectionPoints.ElementAt(0);
                                            var line = (ViewFactory.CreateView(new Line(Network), this) as CellView);
                                            fcp.SetDestinationView(line);
                                            line.AddInput(fcp);
                                            fcp2.SetSourceView(line);
                                            line.SetOutput(0, fcp2);
                                        }
                                        else
                                        {
                                            if (rowNumber - cell.LogicalRow - 1 >= 0 && cell.OutputConnectionPoints.Count() > rowNumber - cell.LogicalRow - 1)
                                            {
                                                var fcp = cell.OutputConnectionPoints.ElementAt(rowNumber - cell.LogicalRow - 1);
                                                fcp.SetDestinationView(before);
                                                before.AddInput(fcp);
                                            }
                                        }
                                    }
                                    else if (before is BlockView)
                                    {
                                        if (rowNumber - before.LogicalRow - 1 >= 0 && before.InputConnectionPoints.Count() > rowNumber - before.LogicalRow - 1)
                                        {
                                            var fcp = before.InputConnectionPoints.ElementAt(rowNumber - before.LogicalRow - 1);
                                            fcp.SetSourceView(cell);
                                            cell.SetOutput(0, fcp);
                                        }
                                    }
                                    else if (cell is BranchView)
                                    {
                                        if (!cell.OutputConnectionPoints.Any(p => p.DestinationView == before))
                                        {
                                            var empty = cell.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView == null);
                                            if (empty != null)
                                            {
                                                empty.SetDestinationView(before);
                                                before.ClearInputs();
                                                before.AddInput(empty);
                                            }
                                            else
                                            {
                                                var cp = new BranchConnectionPoint(cell, before);
                                                cell.AddOutput(cp);
                                                before.ClearInputs();
                                                before.AddInput(cp);
                                            }
                                        }
                                    }
                                    else if (cell != before)
                                    {
                                        if (cell.OutputConnectionPoints.Any())
                                        {
                                            var cp = cell.OutputConnectionPoints.ElementAt(0);
                                            before.AddInput(cp);
                                            cp.SetDestinationView(before);
                                        }
                                    }
                                }
                            }
                        }

                        // A row end with no connected output sends its first output to the end
                        // rail, unless the rail already lists it. Vertical elements and views
                        // without outputs are left alone.
                        if (cell.HasNextElementsOnSameRow)
                        {
                            if (!cell.OutputConnectionPoints.Any(c => c.DestinationView != null))
                            {
                                if (!cell.IsVerticalElement && cell.OutputConnectionPoints.Any() && !_endLine.InputConnectionPoints.Any(p => p.DestinationView == cell))
                                {
                                    cell.OutputConnectionPoints
                                       .ElementAt(0).SetDestinationView(_endLine);
                                    _endLine.AddInput(cell.OutputConnectionPoints
                                        .ElementAt(0));
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Lays out the network from scratch. Visited flags, minimum sizes, both maps, end coils
        /// and placed branches are reset. A column pass from the start rail assigns columns and
        /// paddings, and after the flags are cleared again a row pass assigns rows and fills the
        /// maps. Width, rails and branches are then synced, and models never reached are removed
        /// from the network.
        /// </summary>
        private void FillVisualGrid()
        {
            // Model flags are cleared separately from view flags; the row pass sets them back
            // through SetCellViewInLogicalMap.
            foreach (var cell in Network.Cells)
            { 
                cell.IsVisited = false;
            }
            ClearIsVisited(_startLine);
            MinVisualNetworkHeight = 0;
            MinNetworkWidth = 0;
            cellsLogicalMap.Clear();
            cellsVisualMap.Clear();
            _endCoils.Clear();
            _branches.Clear();
            // Column pass: columns, widths, paddings and end coils, with rows parked at the
            // placeholder.
            FillVisualGridColumnRecursively(Enumerable.Repeat(_startLine, 1), new List<CellView>(), false);
            ClearIsVisited(_startLine);
            // Row pass: places runs of views on the first free rows and fills both maps.
            FillVisualGridRowRecursively(_startLine, new Stack<CellView>(), new List<CellView>(), false);
            // The program view syncs widths across networks before this one applies its width.
            ProgramView.SetNetworksMaxWidth();
            Network.Width = NetworkWidth;
            UpdateOnWidthChanged();
            foreach (var branch in _branches)
            {
                branch.CalculateHeight();
                branch.ReDraw(branch.GetPreferredSize());
            }
            // The comment lines are redrawn when the rail height differs from the height just
            // found.
            if (_endLine.VisualHeight != MinVisualNetworkHeight)
                ReDrawNetworkComment();
            _startLine.CalculateHeight();
            _startLine.ReDraw(_startLine.GetPreferredSize());
            _endLine.CalculateHeight();
            _endLine.ReDraw(_endLine.GetPreferredSize());
            // The end rail's height is the network's row count.
            NetworkHeight = _endLine.VisualHeight;

            // Any model the row pass did not mark, including one whose mapping stopped on a
            // collision, is deleted from the network.
            var unvisited = Network.Cells.Where(c => !c.IsVisited).ToList();
            foreach (var item in unvisited)
            {
                Network.RemoveElement(item);
            }
        }

        /// <summary>
        /// Queues a non-full relayout on the dispatcher and folds further calls into it until it
        /// runs. A disposed view skips the work, and failures are logged as warnings instead of
        /// escaping.
        /// </summary>
        public void RequestRedraw()
        {
            if (_redrawDispatched)
                return;
            _redrawDispatched = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (_isDisposed)
                        return;
                    UpdateAndRedrawCellGridView(false);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                }
                finally
                {
                    _redrawDispatched = false;
                }
            }));
        }

        /// <summary>
        /// Column pass, a depth-first walk from the rails. Each non-rail view gets the placeholder
        /// row and a column one past its rightmost connected source; paddings and padding lines are
        /// fitted, and MinNetworkWidth is grown. Vertical elements (joints) are walked in order of
        /// logical column from the outermost call only, so a branch waits until everything left of
        /// it is placed.
        /// </summary>
        private void FillVisualGridColumnRecursively(IEnumerable<CellView> cellViews, List<CellView> joints, bool isInJoint)
        {
            foreach (var cellView in cellViews)
            {
                if (cellView != null)
                {
                    if (cellView.InputConnectionPoints != null)
                    {
                        // A non-rail view with no connected input is not reachable and is skipped.
                        if (!cellView.InputConnectionPoints.Any(c => c != null && c.SourceView != null) && !(cellView is RailView))
                            continue;
                    }
                    if (!(cellView is RailView))
                    {
                        cellView.VisualRow = default_row;
                        cellView.LogicalRow = default_row;
                        // A view with no inputs at all sits at column 0.
                        if (!cellView.InputConnectionPoints.Any())
                        {
                            cellView.VisualColumn = 0;
                            cellView.Model.Column = 0;
                        }
                        else if (!cellView.IsVerticalElement)
                        {
                            // Ordinary views take the furthest column any connected source leads
                            // to, so a view fed from columns 2 and 4 lands after the one at 4.
                            cellView.VisualColumn = cellView.InputConnectionPoints.Where(cp => cp != null && cp.SourceView != null).Max(x => x.GetNextVisualColumn());
                            cellView.LogicalColumn = cellView.InputConnectionPoints.Where(cp => cp != null && cp.SourceView != null).Max(x => x.GetNextLogicalColumn());
                        }
                        else
                        {
                            // Vertical elements only ever move right: a branch reached from
                            // several inputs keeps the largest column seen.
                            int tempMax = cellView.InputConnectionPoints.Where(cp => cp.SourceView != null).Max(x => x.GetNextVisualColumn());
                            if (cellView.VisualColumn < tempMax)
                                cellView.VisualColumn = tempMax;
                            int tempLogicalMax = cellView.InputConnectionPoints.Where(cp => cp.SourceView != null).Max(x => x.GetNextLogicalColumn());
                            if (cellView.LogicalColumn < tempLogicalMax)
                                cellView.Model.Column = tempLogicalMax;
                        }
                        cellView.CalculateVisualWidth();
                        var isBlockView = cellView as BlockView;
                        if (isBlockView != null)
                        {
                            // A block pulls the data views feeding its pins into place before
                            // itself.
                            FillColumnBlockViewInputs(isBlockView);
                        }
                        if (cellView is BranchView)
                        {
                            // Branches are reset to one row; their real height is computed when
                            // they are placed.
                            cellView.LogicalHeight = 1;
                            cellView.VisualHeight = 1;
                        }
                        // A view counts as visited once every source is visited; null sources
                        // count as visited.
                        if (!cellView.IsVisited)
                        {
                            if (cellView.InputConnectionPoints.All(input => input.SourceView?.IsVisited ?? true))
                            {
                                cellView.IsVisited = true;
                            }
                        }

                        if (MinNetworkWidth < cellView.VisualColumn + cellView.VisualWidth)
                            MinNetworkWidth = cellView.VisualColumn + cellView.VisualWidth;
                    }
                    else
                    {
                        cellView.IsVisited = true;
                    }
                    CalculatePaddings(cellView);
                    // Padding lines are not inserted while debugging.
                    if (!IsDebugging)
                        InsertHLines(cellView);

                    // Coils ending on a rail are remembered so UpdateOnWidthChanged can
                    // right-align them.
                    if (cellView is CoilView)
                    {
                        if(cellView.OutputConnectionPoints.Any(x => x.DestinationView is RailView))
                            _endCoils.Add(cellView);
                    }

                    if (cellView.IsVerticalElement)
                    {
                        // A vertical element feeding another vertical element ends this branch of
                        // the walk here.
                        if (cellView.OutputConnectionPoints.Any(x => x.DestinationView != null && (x.DestinationView as CellView)?.IsVerticalElement == true))
                            return;
                        // A vertical element with outputs joins the joint list, kept sorted by
                        // logical column; a joint at column 5 goes between 3 and 7. Inside a joint
                        // walk the new joint is only queued.
                        if (cellView.OutputConnectionPoints.Count(x => x.DestinationView != null) > 0 && !joints.Contains(cellView))
                        {
                            bool inserted = false;
                            for (int i = 0; i < joints.Count; i++)
                            {
                                if (joints[i].LogicalColumn > cellView.LogicalColumn)
                                {
                                    joints.Insert(i, cellView);
                                    inserted = true;
                                    break;
                                }
                            }
                            if (!inserted)
                                joints.Add(cellView);
                            if (isInJoint)
                                return;
                        }

                        // Only the outermost call drains the joint list, walking each joint's
                        // outputs with isInJoint set so that nested joints are queued instead of
                        // drained.
                        if (joints.Any() && !isInJoint)
                        {
                            while (joints.Any())
                            {
                                CellView current = joints.First();
                                if (current != null)
                                {
                                    isInJoint = true;
                                    List<CellView> nextElements = current.OutputConnectionPoints
                                                .Where(x => x.DestinationView != null)
                                                .Select(x => x.DestinationView as CellView)
                                                .ToList();
                                    FillVisualGridColumnRecursively(nextElements, joints, isInJoint);
                                    isInJoint = false;
                                }
                                joints.Remove(current);
                            }
                        }
                    }
                    else
                    {
                        if (cellView.OutputConnectionPoints.Count(x => x.DestinationView != null) > 0)
                        {
                            // Taller destinations are walked first.
                            var ordered = cellView.OutputConnectionPoints.Where(x => x.DestinationView != null)
                                            .OrderByDescending(x => x.DestinationView?.VisualHeight ?? 0);
                            FillVisualGridColumnRecursively(ordered
                                                .Select(x => x.DestinationView as CellView)
                                                , joints, isInJoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the data views feeding a block's pins. Each one takes the column before its first
        /// connected output (or 0), the placeholder row, paddings and padding lines, and is marked
        /// visited.
        /// </summary>
        private void FillColumnBlockViewInputs(CellView blockView)
        {
            var dataviewParents = blockView.InputConnectionPoints.Where(x => x.SourceView != null && x.SourceView is DataView).Select(i => i.SourceView);
            foreach (CellView dataview in dataviewParents)
            {
                if (dataview != null)
                {
                    dataview.CalculateVisualWidth();
                    var doutput2 = dataview.OutputConnectionPoints.FirstOrDefault(cp => cp?.DestinationView != null) as BaseConnectionPoint;
                    dataview.VisualColumn = doutput2 != null ? doutput2.GetPreviousVisualColumn() : 0;
                    dataview.Model.Column = doutput2 != null ? doutput2.GetPreviousLogicalColumn() : 0;
                    dataview.VisualRow = default_row;
                    dataview.Model.Row = default_row;
                    CalculatePaddings(dataview);
                    InsertHLines(dataview);
                    dataview.IsVisited = true;
                    dataview.ReDraw(dataview.GetPreferredSize());
                }
            }
        }

        /// <summary>
        /// Row pass. It follows the first unvisited output from view to view, collecting a run in
        /// elements. At the end of the run, SetElementsRows puts the run on the first free rows,
        /// and the walk resumes from the saved joints. elements is shared by all levels, and
        /// SetElementsRows empties it after each run.
        /// </summary>
        private void FillVisualGridRowRecursively(CellView cellView, Stack<CellView> joints, List<CellView> elements, bool stopRecursion)
        {
            // Only unvisited destinations count, so revisiting a joint continues from its
            // remaining outputs.
            var next = cellView.OutputConnectionPoints.Where(x => x.DestinationView != null && x.DestinationView.IsVisited == false)
                    .Select(x => x.DestinationView).ToList();
            if (next.Any() && !stopRecursion)
            {
                // Branches and rails are saved as joints so their other outputs are walked after
                // the current run is placed.
                if (cellView is BranchView || cellView is RailView)
                    joints.Push(cellView);
                // An unvisited branch or block that leads into a view through a non-first input
                // ends the run before that view; the view is left for a later run.
                if ((cellView is BranchView || cellView is BlockView)
                    && !cellView.IsVisited && next.First().InputConnectionPoints.Any())
                {
                    stopRecursion = next.First().InputConnectionPoints.ElementAt(0).Index > 0;
                }
                else
                {
                    stopRecursion = false;
                }
                if (!cellView.IsVisited && !(cellView is RailView))
                {
                    cellView.IsVisited = true;
                    elements.Add(cellView);
                }
                // Only the first unvisited destination continues this run.
                FillVisualGridRowRecursively(next.First() as CellView, joints, elements, stopRecursion);
            }
            else
            {
                // A run ending on a branch tries to map the branch now.
                if (cellView is BranchView)
                {
                    FillBranches(cellView);   
                }

                if (!cellView.IsVisited && !(cellView is RailView) && !stopRecursion)
                {
                    cellView.IsVisited = true;
                    elements.Add(cellView);
                }
                SetElementsRows(elements);
                // Each saved joint is walked again with a fresh stopRecursion.
                while (joints.Count > 0)
                {
                    var fromjoint = joints.Pop();
                    FillVisualGridRowRecursively(fromjoint, joints, elements, false);
                }
            }
        }

        /// <summary>
        /// Visual span of a run, from the leftmost column minus its left padding to the rightmost
        /// column plus its right padding, inclusive. Columns 2 with PaddingLeft 1 and 4 with
        /// PaddingRight 0 give 4 - 1 + 1 = 4.
        /// </summary>
        private int CalculataVisualWidthElements(List<CellView> elements)
        {
            var maxWidth = elements.Max(el => el.VisualColumn + el.PaddingRight);
            var minWidth = elements.Min(el => el.VisualColumn - el.PaddingLeft);
            return maxWidth - minWidth + 1;
        }
        /// <summary>
        /// Logical counterpart of the span, using padding line counts in place of paddings.
        /// </summary>
        private int CalculataLogicalWidthElements(List<CellView> elements)
        {
            var maxWidth = elements.Max(el => el.LogicalColumn + el.PaddingRightHLines.Count());
            var minWidth = elements.Min(el => el.LogicalColumn - el.PaddingLeftHLines.Count());
            return maxWidth - minWidth + 1;
        }
        /// <summary>
        /// Places a run on the first free rows. Starting from the row of the first element's
        /// connected input, it moves down one row at a time until a box of the run's height and
        /// width is empty in the visual map; it does the same in the logical map. Then it assigns
        /// those rows and maps each element. A run starting at row 0 with column 2 already taken
        /// there moves to row 1.
        /// </summary>
        private void SetElementsRows(List<CellView> elements)
        {
            if (elements.Count > 0)
            {
                CellView first = elements.FirstOrDefault();
                IBaseConnectionPoint input = first?.InputConnectionPoints?.FirstOrDefault(cp => cp.SourceView != null);
                var lastElement = elements.Last();
                // A run ending on a rail tests 100 columns, which in effect claims the row to the
                // right. Otherwise it tests its span, with one extra column when the last element
                // leads nowhere or only to data views.
                int width = lastElement.OutputConnectionPoints.Any(x => x != null && x.DestinationView != null && x.DestinationView is RailView) ? 100 : lastElement.OutputConnectionPoints.Any(x => x != null && x.DestinationView != null && !(x.DestinationView is DataView)) ? CalculataVisualWidthElements(elements) : CalculataVisualWidthElements(elements) + 1;
                int height = elements.Max(x => x.VisualHeight);
                int minWidth = elements.First().VisualColumn - elements.First().PaddingLeft;
                // The search starts at the source's row, never above it.
                int minRow = input != null ? input.GetVisualRow() : 0;
                bool intersection = true;
                while (intersection)
                {
                    intersection = false;
                    for (int i = 0; i < height; i++)
                    {
                        if (intersection)
                            break;
                        for (int j = 0; j < width; j++)
                        {
                            if (cellsVisualMap.ContainsKey(minRow + i) && cellsVisualMap[minRow + i].ContainsKey(minWidth + j) && cellsVisualMap[minRow + i][minWidth + j] != null)
                            {
                                intersection = true;
                                break;
                            }
                        }
                    }
                    if (intersection)
                    {
                        minRow++;
                    }
                }
                //logical
                int widthl = lastElement.OutputConnectionPoints.Any(x => x != null && x.DestinationView != null && x.DestinationView is RailView) ? 100 : lastElement.OutputConnectionPoints.Any(x => x != null && x.DestinationView != null && !(x.DestinationView is DataView)) ? CalculataLogicalWidthElements(elements) : CalculataLogicalWidthElements(elements) + 1;
                // The logical box is built the same way, with logical heights and the first
                // element's logical column as its left edge.
                int heightl = elements.Max(x => x.LogicalHeight);
                int minWidthl = elements.FirstOrDefault()?.LogicalColumn ?? 0;
                int minRowl = input != null ? input.GetLogicalRow() : 0;
                bool intersectionl = true;
                // A run with a block also tests the row above, because the block's model row is
                // set one above the run.
                bool isInputBlock = elements.Any(x => x is BlockView);
                while (intersectionl)
                {
                    intersectionl = false;
                    for (int i = isInputBlock ? -1 : 0; i < heightl; i++)
                    {
                        if (intersectionl)
                            break;
                        for (int j = 0; j < widthl; j++)
                        {
                            if (cellsLogicalMap.ContainsKey(minRowl + i)
                                && cellsLogicalMap[minRowl + i].ContainsKey(minWidthl + j)
                                && cellsLogicalMap[minRowl + i][minWidthl + j] != null)
                            {
                                intersectionl = true;
                                break;
                            }
                        }
                    }
                    if (intersectionl)
                    {
                        minRowl++;
                    }
                }
                // Every element gets the run's rows, adjusted for blocks and branches.
                foreach (var el in elements)
                {
                    el.VisualRow = minRow;
                    el.Model.Row = minRowl;
                    if(el is BlockView)
                    {
                        // The block's model row sits one above its first pin row; its inputs and
                        // outputs are then placed around it.
                        el.Model.Row -= 1;
                        FillRowsBlockViewInputs(el);
                        FillRowsBlockViewOutputs(el);
                    }
                    if(el is BranchView)
                    {
                        // A branch goes one row below the run and is left to FillBranches, which
                        // maps it only once all its neighbours are placed.
                        el.VisualRow += 1;
                        el.Model.Row += 1;
                        (el.Model as Branch).SameCellElement.Clear();
                        FillBranches(el);
                        continue;
                    }
                    // Height is recalculated before mapping, since mapping covers every row of the
                    // height.
                    el.CalculateHeight();
                    // An element feeding a branch through a non-zero output index is recorded in
                    // that branch's SameCellElement; its last right padding line is recorded
                    // instead when it has one.
                    var anyWithIndex = el.OutputConnectionPoints.Where(cp => cp != null && cp.Index != 0 && cp.DestinationView is BranchView).FirstOrDefault();
                    if (anyWithIndex != null)
                    {
                        var branch = ((anyWithIndex.DestinationView as CellView).Model as Branch);
                        if (el.PaddingRightHLines.Any())
                        {
                            branch.SameCellElement.Add(el.PaddingRightHLines.LastOrDefault()?.Model);
                        }
                        else
                            branch.SameCellElement.Add(el.Model);
                    }
                    SetCellViewInLogicalMap(el);
                    SetCellViewInVisualMap(el);
                    el.ReDraw(el.GetPreferredSize());

                    // The end rail's height follows the lowest placed view.
                    if (MinVisualNetworkHeight < el.VisualRow + el.VisualHeight)
                    {
                        MinVisualNetworkHeight = el.VisualRow + el.VisualHeight;
                        _endLine.VisualHeight = MinVisualNetworkHeight;
                    }
                    if (Network.Height < el.LogicalRow + el.LogicalHeight)
                    {
                        Network.Height = el.LogicalRow + el.LogicalHeight;
                    }
                }

                // When the run ends on a branch, that branch gets a chance to be mapped now.
                var anyBranchOtherPoints = elements.Last().OutputConnectionPoints.Where(cp => cp != null && cp.DestinationView is BranchView).FirstOrDefault();
                if (anyBranchOtherPoints != null)
                {
                    var branch = (anyBranchOtherPoints.DestinationView as CellView);
                    FillBranches(branch);
                }
                elements.Clear();
            }
        }

        /// <summary>
        /// Maps a branch only once every output destination and input source is visited, with nulls
        /// counting as visited. It must not already be placed, must have a non-negative row and
        /// must not be a rail. It then grows the network height to cover the branch.
        /// </summary>
        private void FillBranches(CellView branch)
        {
            if (branch.OutputConnectionPoints.All(o => o?.DestinationView?.IsVisited ?? true))
            {
                if (branch.InputConnectionPoints.All(o => o?.SourceView?.IsVisited ?? true) && !_branches.Contains(branch) && branch.VisualRow >=0 && !(branch is RailView))
                {
                    branch.CalculateHeight();
                    SetCellViewInLogicalMap(branch);
                    SetCellViewInVisualMap(branch);
                    
                    if (MinVisualNetworkHeight < branch.VisualRow + branch.VisualHeight)
                    {
                        MinVisualNetworkHeight = branch.VisualRow + branch.VisualHeight;
                        _endLine.VisualHeight = MinVisualNetworkHeight;
                    }
                    if (Network.Height < branch.LogicalRow + branch.LogicalHeight)
                    {
                        Network.Height = branch.LogicalRow + branch.LogicalHeight;
                    }
                    branch.ReDraw(branch.GetPreferredSize());
                    _branches.Add(branch);
                }
            }
        }

        /// <summary>
        /// Places the unvisited sources of a block, upstream and recursively. Rails, branches and
        /// visited views are skipped. Each source gets its row from its first connected output and
        /// is then mapped, and block sources also place their own outputs.
        /// </summary>
        private void FillRowsBlockViewInputs(CellView nextNode)
        {
            var inputs = nextNode.InputConnectionPoints.Where(x => x.SourceView != null).Select(x => x.SourceView);
            foreach (CellView input in inputs.ToList())
            {
                if (input != null && !(input is RailView) && !(input is BranchView) && !input.IsVisited)
                {
                    input.CalculateHeight();
                    var output = input.OutputConnectionPoints.FirstOrDefault(cp => cp.DestinationView != null);
                    if (output != null)
                    {
                        // A source feeding a block takes the row of the pin it connects to.
                        if (output.DestinationView is BlockView)
                        {
                            input.VisualRow = output.VisualRow;
                            input.Model.Row = output.Row;
                        }
                        else
                        {
                            // Otherwise the source takes its destination's visual row, and its
                            // model row is the destination's logical row minus the output index;
                            // blocks go one further up, as in SetElementsRows.
                            input.VisualRow = output.DestinationView.VisualRow;
                            input.Model.Row = output.DestinationView.LogicalRow - output.Index;
                            if (input is BlockView)
                                input.Model.Row -= 1;
                        }
                        SetCellViewInVisualMap(input);
                        SetCellViewInLogicalMap(input);
                        input.IsVisited = true;
                        if (MinVisualNetworkHeight < input.VisualRow + input.VisualHeight)
                        {
                            MinVisualNetworkHeight = input.VisualRow + input.VisualHeight;
                            _endLine.VisualHeight = MinVisualNetworkHeight;
                        }
                        if (Network.Height < input.LogicalRow + input.LogicalHeight)
                        {
                            Network.Height = input.LogicalRow + input.LogicalHeight;
                        }
                        if(input is BlockView)
                        {
                            FillRowsBlockViewOutputs(input);
                        }
                        input.ReDraw(input.GetPreferredSize());
                        FillRowsBlockViewInputs(input);
                    }
                }
            }
        }
        /// <summary>
        /// Places the unvisited destinations of a block, downstream and recursively. Each one takes
        /// the row of its first connected input (0 when none), is mapped, and for blocks also
        /// places its inputs.
        /// </summary>
        private void FillRowsBlockViewOutputs(CellView nextNode)
        {
            var outputs = nextNode.OutputConnectionPoints.Where(x => x.DestinationView != null).Select(x => x.DestinationView);
            foreach (CellView output in outputs.ToList())
            {
                if (output != null && !(output is RailView) && !(output is BranchView) && !output.IsVisited)
                {
                    output.CalculateHeight();
                    var input = output.InputConnectionPoints.FirstOrDefault(cp => cp != null && cp.SourceView != null);
                    output.VisualRow = input != null ? input.GetVisualRow() : 0;
                    output.Model.Row = input != null ? input.GetLogicalRow() : 0;
                    output.IsVisited = true;
                    if (MinVisualNetworkHeight < output.VisualRow + output.VisualHeight)
                    {
                        MinVisualNetworkHeight = output.VisualRow + output.VisualHeight;
                        _endLine.VisualHeight = MinVisualNetworkHeight;
                    }
                    if (Network.Height < output.LogicalRow + output.LogicalHeight)
                    {
                        Network.Height = output.LogicalRow + output.LogicalHeight;
                    }
                    SetCellViewInLogicalMap(output);
                    SetCellViewInVisualMap(output);
                    if (output is BlockView)
                    {
                        FillRowsBlockViewInputs(output);
                    }
                    output.ReDraw(output.GetPreferredSize());
                    FillRowsBlockViewOutputs(output);
                }
            }
        }
        
        /// <summary>
        /// Sets visual paddings from column gaps, treating this view both as a destination and as a
        /// source. The gap is the other view's column minus the source's column, width and right
        /// padding; a source at 2 with width 1 facing a view at 5 leaves 2. Gaps into a branch
        /// count one more and only when positive; gaps into a block count when non-zero. Other
        /// non-negative gaps become left padding on the input side and right padding on the output
        /// side.
        /// </summary>
        private void CalculatePaddings(CellView cell)
        {
            if (cell.InputConnectionPoints != null)
            {
                // Only sources already placed, or the rail, are measured.
                foreach (var incp in cell.InputConnectionPoints.Where(c => (c.SourceView != null && c.SourceView.IsVisited) || c.SourceView is RailView))
                {
                    var sourceCell = incp.SourceView as CellView;
                    var destCell = incp.DestinationView as CellView;
                    int padding = cell.VisualColumn - (sourceCell.VisualColumn + sourceCell.VisualWidth + sourceCell.PaddingRight);
                    if (!(cell is RailView))
                    {
                        if (cell is BranchView)
                        {
                            // Into a branch the gap grows by one and is added onto the source's
                            // existing right padding.
                            padding++;
                            if (padding > 0)
                            {
                                sourceCell.PaddingRight = padding + sourceCell.PaddingRight;
                                sourceCell.ReDraw(sourceCell.GetPreferredSize());
                            }
                        }
                        else if (cell is BlockView && padding != 0)
                        {
                            sourceCell.PaddingRight = padding + sourceCell.PaddingRight;
                            sourceCell.ReDraw(sourceCell.GetPreferredSize());
                        }
                        else if (padding >= 0 && destCell.PaddingLeft != padding)
                        {
                            // The gap becomes the destination's left padding.
                            destCell.PaddingLeft = padding;
                            destCell.ReDraw(destCell.GetPreferredSize());
                        }
                    }
                }
            }
            if (cell.OutputConnectionPoints != null)
            {
                foreach (var outcp in cell.OutputConnectionPoints.Where(c => c.DestinationView != null && c.DestinationView.IsVisited))
                {
                    // Output side: the same gap measured to each visited destination sets this
                    // view's own right padding.
                    int padding = outcp.DestinationView.VisualColumn - (cell.VisualColumn + cell.VisualWidth + cell.PaddingRight);
                    if (!(outcp.DestinationView is RailView))
                    {
                        if (outcp.DestinationView is BranchView)
                        {
                            padding++;
                            if (padding > 0)
                            {
                                cell.PaddingRight = padding;
                                cell.ReDraw(cell.GetPreferredSize());
                            }
                        }
                        else if (outcp.DestinationView is BlockView && padding != 0)
                        {
                            cell.PaddingRight = padding;
                            cell.ReDraw(cell.GetPreferredSize());
                        }
                        else if (padding >= 0 && cell.PaddingRight != padding)
                        {
                            // A view that has an input whose destination sits at a negative
                            // logical column keeps its right padding.
                            if(!cell.InputConnectionPoints.Any(x => x.DestinationView.LogicalColumn < 0))
                            {
                                cell.PaddingRight = padding;
                                cell.ReDraw(cell.GetPreferredSize());
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Logical counterpart of CalculatePaddings. The gaps are measured in logical columns and
        /// filled with padding line views through InsertHLines, with left insertion on the input
        /// side and right insertion elsewhere. The input side measures only visited sources.
        /// </summary>
        private void InsertHLines(CellView cell)
        {
            if (cell.InputConnectionPoints != null)
            {
                foreach (var incp in cell.InputConnectionPoints.Where(c => c.SourceView != null && c.SourceView.IsVisited))
                {
                    var sourceCell = incp.SourceView as CellView;
                    var destCell = incp.DestinationView as CellView;
                    // A source at logical 1 with width 1 and no padding lines facing a view at 4
                    // leaves a gap of 2.
                    int padding = cell.LogicalColumn - (sourceCell.LogicalColumn + sourceCell.LogicalWidth + sourceCell.PaddingRightHLines.Count());
                    if (!(cell is RailView))
                    {
                        if (cell is BranchView)
                        {
                            padding++;
                            if (padding > 0)
                            {
                                sourceCell.InsertHLines(padding + sourceCell.PaddingRightHLines.Count(), false);
                                sourceCell.ReDraw(sourceCell.GetPreferredSize());
                            }
                        }
                        else if (cell is BlockView && padding != 0)
                        {
                            sourceCell.InsertHLines(padding + sourceCell.PaddingRightHLines.Count(), false);
                            sourceCell.ReDraw(sourceCell.GetPreferredSize());
                        }
                        else if (padding >= 0 && destCell.PaddingLeftHLines.Count() != padding)
                        {
                            // The destination gets that many left padding lines.
                            destCell.InsertHLines(padding, true);
                            destCell.ReDraw(destCell.GetPreferredSize());
                        }
                    }
                }
            }
            if (cell.OutputConnectionPoints != null)
            {
                foreach (var outcp in cell.OutputConnectionPoints.Where(c => c.DestinationView != null && c.DestinationView.IsVisited))
                {
                    // Output side: the gap to each visited destination sets the number of right
                    // padding lines.
                    int padding = outcp.DestinationView.LogicalColumn - (cell.LogicalColumn + cell.LogicalWidth + cell.PaddingRightHLines.Count());
                    if (!(outcp.DestinationView is RailView))
                    {
                        if (outcp.DestinationView is BranchView)
                        {
                            padding++;
                            if (padding > 0)
                            {
                                cell.InsertHLines(padding, false);
                                cell.ReDraw(cell.GetPreferredSize());
                            }
                        }
                        else if (outcp.DestinationView is BlockView && padding != 0)
                        {
                            cell.InsertHLines(padding, false);
                            cell.ReDraw(cell.GetPreferredSize());
                        }
                        else if (padding >= 0 && cell.PaddingRightHLines.Count() != padding)
                        {
                            if (!cell.InputConnectionPoints.Any(x => x.DestinationView.LogicalColumn < 0))
                            {
                                cell.InsertHLines(padding, false);
                                cell.ReDraw(cell.GetPreferredSize());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A path between vertical elements, as their ids in order, with the count of non-empty
        /// horizontal elements along it as weight.
        /// </summary>
        class VerticalGraphWeights
        {
            public List<string> vertices;
            public int weight;
        }
       
        /// <summary>
        /// Collects weighted paths between vertical elements in a depth-first walk from the start
        /// rail. For each unvisited output of the current element, CollectElements follows the
        /// horizontal run to the next vertical element. It records that edge and extends every
        /// recorded path ending at the current element. Rail, contact, contact, branch B gives
        /// [rail, B] with weight 2; B, coil, end rail then adds [B, end] with 1 and [rail, B, end]
        /// with 3.
        /// </summary>
        private List<VerticalGraphWeights> CollectVertices()
        {
            var toVisit = new Stack<CellView>();
            toVisit.Push(_startLine);
            List<VerticalGraphWeights> vertList = new List<VerticalGraphWeights>();
            CellView current = null;
            CellView next = null;
            while (toVisit.Count > 0)
            {
                current = toVisit.Pop();
                current.IsVisited = true;

                // The inner loop keeps taking unvisited outputs of the current element until none
                // remain or a run starts directly at a vertical line.
                do
                {
                    next = current.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView != null && !x.DestinationView.IsVisited)?.DestinationView as CellView;
                    if (next == null)
                        break;
                    // A run after a block gets a minimum weight of 2 in CollectElements, and
                    // extended paths add 1 for the block.
                    bool currentIsLast = current is BlockView;
                    var vert = CollectElements(next, currentIsLast, out int weight);
                    var nextInternal = vert.NextVerticalElement;
                    // A run that leads back to the same element adds no edge.
                    if (current != null && current.Id != nextInternal.Id)
                    {
                        var verticalGraph = new VerticalGraphWeights()
                        {
                            vertices = new List<string>() { current.Id, nextInternal.Id },
                            weight = weight,
                        };

                        // Paths equal in weight and in sequence are stored once.
                        if (!vertList.Any(ve => ve.weight == verticalGraph.weight && ve.vertices.SequenceEqual(verticalGraph.vertices)))
                            vertList.Add(verticalGraph);

                        // Each recorded path ending at the current element gets a longer copy
                        // through nextInternal.
                        foreach (var vertex in vertList.ToList())
                        {
                            if ((vertex.vertices.Last()) == current.Id)
                            {
                                verticalGraph = new VerticalGraphWeights()
                                {
                                    vertices = new List<string>(vertex.vertices) { nextInternal.Id },
                                    weight = (current is BlockView) ? vertex.weight + weight + 1 : vertex.weight + weight,
                                };

                                if (!vertList.Any(ve => ve.weight == verticalGraph.weight && ve.vertices.SequenceEqual(verticalGraph.vertices)))
                                    vertList.Add(verticalGraph);
                            }
                        }
                    }
                    next.IsVisited = true;
                    // The reached vertical element is walked later from the stack.
                    toVisit.Push(nextInternal);
                } while (next != null && !next.IsVerticalLine);
            }
            return vertList;
        }
        /// <summary>
        /// Result of walking one horizontal run: its elements and the vertical element that ends
        /// it, with the end rail used when the run ends with no view.
        /// </summary>
        private struct VerticalElementsBridge
        {
            internal List<CellView> Elements { get; }
            internal CellView NextVerticalElement { get; }
            internal VerticalElementsBridge(CellView _nextVerticalElement, List<CellView> elements, NetworkView networkView)
            {
                Elements = elements;
                NextVerticalElement = _nextVerticalElement ?? networkView._endLine;
            }
        }
        /// <summary>
        /// Walks first outputs from cell until a vertical element or a missing view, marking each
        /// element visited. count is the number of non-empty elements plus lines between a block
        /// and a vertical element.
        /// </summary>
        private VerticalElementsBridge CollectElements(CellView cell, bool isLastBlock, out int count)
        {
            count = 0;
            var cells = new List<CellView>();
            while (true)
            {
                if (cell == null || cell.IsVerticalElement)
                {
                    // After a block, a run that does not stop at a rail weighs at least 2.
                    if (isLastBlock)
                    {
                        if (count < 2 && !(cell is RailView))
                            count = 2;
                    }
                    return new VerticalElementsBridge(cell, cells, this);
                }
                cells.Add(cell);
                if (!cell.IsEmptyElement || IsLineBetweenBlockAndVerticalElement(cell))
                    count++;
                cell.IsVisited = true;
                cell = cell.OutputConnectionPoints.FirstOrDefault(x => x.DestinationView != null)?.DestinationView as CellView;
            }
        }
        /// <summary>
        /// Evens out parallel horizontal runs. For each run from a vertical element to the next,
        /// the heaviest path between the two sets the target length. Surplus empty elements are
        /// removed from the right, and short runs get Line views appended. Runs with zero weight
        /// are cut out entirely. Removals are collected and done in one RemoveCells call, which
        /// relays out.
        /// </summary>
        private void OptimizeHorizontalLines()
        {
            // CollectVertices relies on cleared visited flags and leaves its own marks behind.
            ClearIsVisited(_startLine);
            var vertList = CollectVertices();
            var toVisit = new Queue<CellView>();
            toVisit.Enqueue(_startLine);
            List<CellView> cellViews = new List<CellView>();
            while (toVisit.Count > 0)
            {
                // The node stays at the head of the queue while its runs are handled and is
                // removed at the end, so the Contains check below still sees it.
                var node = toVisit.Peek();
                var nextNodes = node.OutputConnectionPoints.Select(x => x.DestinationView);
                foreach (CellView nn in nextNodes.ToList())
                {
                    if (nn != null)
                    {
                        // Runs that are already visited still come back here, because
                        // CollectElements does not stop at visited views.
                        var vert = CollectElements(nn, node is BlockView, out _);
                        if (vert.Elements.Any())
                        {
                            // Weights are read from the paths that start at this node and end at
                            // the run's vertical element.
                            var v = vertList.Where(w => w.vertices.FirstOrDefault() == node.Id
                            && w.vertices.LastOrDefault() == vert.NextVerticalElement.Id);
                            if (v.Any())
                            {
                                int vertMaxWeight = v.Max(w => w.weight);
                                // Short paths are single edges into the same vertical element from
                                // any node.
                                var vshort = vertList.Where(w => w.vertices.Count == 2 && w.vertices.LastOrDefault() == vert.NextVerticalElement.Id);
                                var allEmpty = vert.Elements.All(el => el.IsEmptyElement);
                                // Nothing of weight reaches that element on any path, so the run
                                // carries nothing and is cut.
                                if (vertMaxWeight == 0 && vshort.All(x => x.weight == 0))
                                {
                                    //empty contact
                                    if (vert.NextVerticalElement is BranchView && vert.Elements.First().InputConnectionPoints.Any())
                                    {
                                        // The branch the run led to is dissolved. Its outputs are
                                        // reattached to the node at the removed output index, in
                                        // order, and the branch and the run are queued for
                                        // removal.
                                        int RemoveIndex = vert.Elements.First().InputConnectionPoints.ElementAt(0).Index;
                                        vert.Elements.First().SetInput(0, null);
                                        vert.Elements.Last().SetOutput(0, null);
                                        node.RemoveOutput(RemoveIndex);
                                        foreach (BaseConnectionPoint cp in vert.NextVerticalElement.OutputConnectionPoints.ToList())
                                        {
                                            cp.SetSourceView(node);
                                            node.InsertOutput(RemoveIndex, cp);
                                            (cp.DestinationView as CellView).SetInput(0, cp);
                                            RemoveIndex++;
                                        }
                                        vert.NextVerticalElement.ClearOutputs();
                                        vert.NextVerticalElement.ClearInputs();
                                        cellViews.Add(vert.NextVerticalElement);
                                        cellViews.AddRange(vert.Elements);
                                    }
                                    else if (vert.NextVerticalElement is RailView)
                                    {
                                        // A run ending on the rail is unhooked at both ends and
                                        // queued for removal.
                                        int RemoveIndexFirst = vert.Elements.First().InputConnectionPoints.ElementAt(0).Index;
                                        int RemoveIndexLast = vert.Elements.Last().OutputConnectionPoints.ElementAt(0).Index;
                                        vert.Elements.First().SetInput(0, null);
                                        vert.Elements.Last().SetOutput(0, null);
                                        node.RemoveOutput(RemoveIndexFirst);
                                        vert.NextVerticalElement.RemoveInput(RemoveIndexLast);
                                        cellViews.AddRange(vert.Elements);
                                    }
                                }
                                else if (vertMaxWeight != 0 && allEmpty && !IsLineBetweenBlockAndVerticalElement(vert.Elements.First()))
                                {
                                    // A run of only empty elements, where others carry weight, is
                                    // unhooked and removed, unless it links a block and a vertical
                                    // element.
                                    int RemoveIndexFirst = vert.Elements.First().InputConnectionPoints.ElementAt(0).Index;
                                    int RemoveIndexLast = vert.Elements.Last().OutputConnectionPoints.ElementAt(0).Index;
                                    node.RemoveOutput(RemoveIndexFirst);
                                    vert.NextVerticalElement.RemoveInput(RemoveIndexLast);
                                    vert.Elements.First().SetInput(0, null);
                                    vert.Elements.Last().SetOutput(0, null);
                                    cellViews.AddRange(vert.Elements);
                                }
                                else if (vertMaxWeight != 0 && allEmpty && vert.NextVerticalElement is BlockView && vert.Elements.Last().OutputConnectionPoints.ElementAt(0).Index > 0)
                                {
                                    // All empty elements of such a run into a non-first block pin
                                    // are removed.
                                    var count = vert.Elements.Count;
                                    vert.Elements.Reverse();
                                    var vertemptyelems = vert.Elements.Where(x => x.IsEmptyElement);
                                    cellViews.AddRange(vertemptyelems.Take(count));
                                }
                                else if (vert.Elements.Count > vertMaxWeight)
                                {
                                    // Surplus empty elements are removed from the right end: a run
                                    // of 4 with a target of 2 loses its last two empty elements.
                                    var count = vert.Elements.Count - vertMaxWeight;
                                    vert.Elements.Reverse();
                                    var vertemptyelems = vert.Elements.Where(x => x.IsEmptyElement);
                                    cellViews.AddRange(vertemptyelems.Take(count));
                                }
                                // A short run gains Line views after its last element until it
                                // matches the target; runs into the rail are left short.
                                if (vert.Elements.Count < vertMaxWeight && !(vert.NextVerticalElement is RailView))
                                {
                                    var count = vertMaxWeight - vert.Elements.Count;
                                    var last = vert.Elements.Last();
                                    for (int i = 0; i < count; i++)
                                    {
                                        var newEmpty = ViewFactory.CreateView(new Line(Network), this) as CellView;
                                        if (last.OutputConnectionPoints != null && last.OutputConnectionPoints.Any())
                                        {
                                            // Each new line is spliced between the last element
                                            // and its old destination, keeping the old input index
                                            // on that destination.
                                            var oldDestOfLast = last.OutputConnectionPoints?.ElementAt(0)?.DestinationView as CellView;
                                            var oldIndexOfLast = last.OutputConnectionPoints?.ElementAt(0)?.Index ?? 0;
                                            last.OutputConnectionPoints.ElementAt(0).SetDestinationView(newEmpty);
                                            newEmpty.AddInput(last.OutputConnectionPoints.ElementAt(0));
                                            if (oldDestOfLast != null)
                                            {
                                                var cp = new BaseConnectionPoint(newEmpty, oldDestOfLast);
                                                oldDestOfLast.SetInput(oldIndexOfLast, cp);
                                                newEmpty.SetOutput(0, cp);
                                            }
                                        }
                                        last = newEmpty;
                                    }
                                }

                                // Each vertical element is queued once.
                                if (!toVisit.Contains(vert.NextVerticalElement))
                                {
                                    toVisit.Enqueue(vert.NextVerticalElement);
                                }
                            }
                        }
                    }
                }
                toVisit.Dequeue();
            }
            // The removal forces the visitor and relays out without a full update.
            if (cellViews.Any())
                RemoveCells(cellViews, false);
        }
        /// <summary>
        /// True for a LineView fed by a vertical element whose run of lines reaches a block, or
        /// reaches a vertical element when the feeding view is a block. A run that ends open or
        /// meets another kind of view gives false.
        /// </summary>
        private bool IsLineBetweenBlockAndVerticalElement(CellView line)
        {
            if(line is LineView && line.InputConnectionPoints.ElementAt(0).SourceView.IsVerticalElement)
            {
                for (ICellView input = line; input != null; input = input.OutputConnectionPoints.ElementAt(0).DestinationView)
                {
                    if (input.OutputConnectionPoints.ElementAt(0).DestinationView == null)
                        return false;
                    if (line.InputConnectionPoints.ElementAt(0).SourceView is BlockView && input.OutputConnectionPoints.ElementAt(0).DestinationView.IsVerticalElement)
                        return true;
                    if (input.OutputConnectionPoints.ElementAt(0).DestinationView is BlockView)
                        return true;
                    if (!(input.OutputConnectionPoints.ElementAt(0).DestinationView is LineView))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the end rail to column NetworkWidth and right-aligns every end coil against it. A
        /// coil of width 1 in a network 8 wide lands at column 7. Each coil is re-slotted in the
        /// visual map and gets its paddings and padding lines recomputed. A width of 0 changes
        /// nothing.
        /// </summary>
        private void UpdateOnWidthChanged()
        {
            if (NetworkWidth > 0)
            {
                _endLine.VisualColumn = NetworkWidth;
                _endLine.ReDraw(_endLine.GetPreferredSize());
                foreach (var endCoil in _endCoils)
                {
                    var oldColumn = endCoil.VisualColumn;
                    endCoil.VisualColumn = NetworkWidth - endCoil.VisualWidth;
                    // The coil is re-slotted from its old column to its new one.
                    ReallocateCellInVisualMap(endCoil, endCoil.VisualRow, oldColumn);
                    CalculatePaddings(endCoil);
                    InsertHLines(endCoil);
                    endCoil.ReDraw(endCoil.GetPreferredSize());
                }
            }
        }

        /// <summary>
        /// Clears IsVisited over the view graph in both directions. Destinations are always
        /// descended. Sources are descended only while still marked visited, so cleared ones are
        /// not entered again. visited holds only the current recursion path, so it stops cycles
        /// along that path but lets a view be reached again from another path.
        /// </summary>
        private void ClearIsVisitedCore(ICellView cell, Stack<ICellView> visited)
        {
            if (visited.Contains(cell))
                return;
            visited.Push(cell);
            var cv = cell as CellView;
            cv.IsVisited = false;
            foreach (var o in cell.OutputConnectionPoints)
            {
                if (o != null)
                {
                    if (o.DestinationView != null)
                    {
                        var ocell = o.DestinationView as CellView;
                        if (ocell != null)
                        {
                            ocell.IsVisited = false;
                            ClearIsVisitedCore(o.DestinationView, visited);
                        }
                    }
                } else { cv.RemoveOutput(o);
                }
            }
            // Input points that are null are dropped from the view as they are found.
            foreach (var i in cell.InputConnectionPoints)
            {
                if (i != null)
                {
                    if (i.SourceView?.IsVisited ?? false)
                    {
                        var icell = i.SourceView as CellView;
                        if (icell != null)
                        {
                            ClearIsVisitedCore(i.SourceView, visited);
                            icell.IsVisited = false;
                        }
                    }
                }
                else { cv.RemoveInput(i);
                    continue; }
            }
            visited.Pop();
        }
        /// <summary>
        /// Entry point with a fresh path stack.
        /// </summary>
        private void ClearIsVisited(CellView cell)
        {
            Stack<ICellView> visited = new Stack<ICellView>();
            ClearIsVisitedCore(cell, visited);
        }
        /// <summary>
        /// Undoes LoadNetwork. Mapped views are disposed, visuals and both maps are cleared, this
        /// network's grids are taken out of the editor, and rails and comment visuals are nulled.
        /// The canvas handlers are unsubscribed and branch binding is reset. After this,
        /// LoadNetwork must run before anything that uses the rails.
        /// </summary>
        private void ClearView()
        {
            foreach (var row in cellsLogicalMap.Values)
            {
                foreach (var column in row.Values)
                {
                    foreach (var cellV in column)
                    {
                        cellV.Dispose();
                    }
                }
            }
            foreach (var visual in visuals.ToList())
                RemoveVisual(visual);

            cellsLogicalMap.Clear();
            cellsVisualMap.Clear();
            _ladderGrid.Children.Remove(_addNewNetworkButton);
            _innerHeaderColumnsGrid.Children.Clear();
            _networkGridHeader.Children.Clear();
            _networkGridRowNumbers.Children.Clear();
            _innerLadderGrid.Children.Clear();
            _ladderCommentGrid.Children.Clear();
            _ladderGrid.Children.Remove(_innerLadderGrid);
            _networkGrid.Children.Remove(_innerHeaderColumnsGrid);
            Children.Clear();
            _networkCommentLinesDrawingVisualBegin = null;
            _networkCommentLinesDrawingVisualEnd = null;
            _networkCommentBegin = null;
            _networkCommentEnd = null;
            _startLine = null;
            _endLine = null;  
            // A new delegate for the same method removes the earlier subscription, since delegates
            // compare by target and method.
            PreviewMouseMove -= new MouseEventHandler(_ladderTableGrid_MouseMove);
            MouseMove -= new MouseEventHandler(_ladderTableGrid_MouseMove);
            PreviewDragOver -= NetworkView_PreviewDragOver;
            DragOver -= NetworkView_PreviewDragOver;
            PreviewDrop -= NetworkView_PreviewDrop;
            PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            PreviewMouseRightButtonDown -= OnPreviewMouseLeftButtonDown;
            _availablePaths.Clear();
            _startBranchView = null;
        }
        #endregion

        #region Comment Visual
        /// <summary>
        /// Two hosts, each wrapping a DrawingVisual with no cell, hold the comment lines at the
        /// start and end of the comment strip.
        /// </summary>
        private void CreateCommentSectionVisuals()
        {
            _networkCommentLinesDrawingVisualBegin = new CustomVisual(null);
            _networkCommentLinesDrawingVisualEnd = new CustomVisual(null);
            _networkCommentBegin = new VisualHost()
            {
                Visual = _networkCommentLinesDrawingVisualBegin
            };
            _networkCommentEnd = new VisualHost()
            {
                Visual = _networkCommentLinesDrawingVisualEnd
            };
            _ladderCommentGrid.Children.Add(_networkCommentBegin);
            _ladderCommentGrid.Children.Add(_networkCommentEnd);
        }
        /// <summary>
        /// Redraws both comment lines down to HeaderVisualHeight and places the end host at column
        /// NetworkWidth + 1 of the comment grid; with width 6 that is column 7.
        /// </summary>
        private void ReDrawNetworkComment()
        {
            if (_networkCommentLinesDrawingVisualBegin?.Drawing != null && _networkCommentLinesDrawingVisualBegin.Drawing.Children.Any())
                _networkCommentLinesDrawingVisualBegin.Drawing.Children.Clear();

            if (_networkCommentLinesDrawingVisualEnd?.Drawing != null && _networkCommentLinesDrawingVisualEnd.Drawing.Children.Any())
                _networkCommentLinesDrawingVisualEnd.Drawing.Children.Clear();

            using (DrawingContext dc = _networkCommentLinesDrawingVisualBegin.RenderOpen())
            {
                dc.DrawLine(Palette.PenCommentLine, new Point(8, 0), new Point(8, HeaderVisualHeight));
            }

            using (DrawingContext dc = _networkCommentLinesDrawingVisualEnd.RenderOpen())
            {
                dc.DrawLine(Palette.PenCommentLine, new Point(10, 0), new Point(10, HeaderVisualHeight));
            }
            Grid.SetRow(_networkCommentEnd, 0);
            Grid.SetColumn(_networkCommentEnd, NetworkWidth + 1);
        }
        #endregion
        #region Hit Tests
        /// <summary>
        /// Filled by MyHitTestResultCallback during a hit test; the pointer and drag handlers clear
        /// it first.
        /// </summary>
        List<DependencyObject> _hits = new List<DependencyObject>();

        /// <summary>
        /// Hit tests a circle of radius 5 around the pointer. It returns the cell of the first hit
        /// visual that carries one, or null when only grid or comment visuals, or nothing, were
        /// hit.
        /// </summary>
        private CellView GetLastOver()
        {
            EllipseGeometry testArea = new
                    EllipseGeometry(Mouse.GetPosition(this), 5, 5);
            VisualTreeHelper.HitTest(this, null,
                                     new HitTestResultCallback(MyHitTestResultCallback),
                                     new GeometryHitTestParameters(testArea));
            if (_hits.Count > 0)
            {
                return (_hits.FirstOrDefault(hit => hit is CustomVisual cv && cv.CellView != null) as CustomVisual)?.CellView;
            }
            return null;
        }
        #endregion

        #region Mouse events
        /// <summary>
        /// Moves the hover state to the cell under the pointer. The previous cell's hover flags are
        /// cleared and redrawn first, so only one cell shows hover. The found cell gets the pointer
        /// position and the tooltip, and the event is marked handled. With nothing under the
        /// pointer the tooltip hides.
        /// </summary>
        private void _ladderTableGrid_MouseMove(object sender, MouseEventArgs e)
        {
            _hits.Clear();
            if (_lastOver != null)
            {
                _lastOver.IsMouseOverAddElement = false;
                _lastOver.IsMouseOverVariable = false;
                _lastOver.ReDraw(_lastOver.GetPreferredSize());
            }
            var hit = GetLastOver();
            if (hit != null)
            {
                var pos = Mouse.GetPosition(this);
                hit.MouseOver(pos.X, pos.Y);
                _lastOver = hit;
                ShowToolTip();
                // Marking the preview event handled stops the bubbling MouseMove subscription from
                // running the same work again.
                e.Handled = true;
            }
            else
            {
                _ldPopupToolTip.Hide();
                _lastOver = null;
            }
        }

        /// <summary>
        /// Clears hover flags on whatever cell is under the pointer as it leaves, and hides the
        /// tooltip.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            var hit = GetLastOver();
            if (hit != null)
            {
                hit.IsMouseOverAddElement = false;
                hit.IsMouseOverVariable = false;
                hit.ReDraw(hit.GetPreferredSize());
                _ldPopupToolTip.Hide();
            }
            hit = null;
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Runs for both PreviewDragOver and DragOver. A read-only program refuses the drop.
        /// Otherwise the hover state is reset and the hit test runs at the drag position. Rails
        /// refuse the drop. When drag views already exist, the hovered cell decides the effect;
        /// otherwise views are built once from the drag data for the drop to use.
        /// </summary>
        private void NetworkView_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (!ProgramView.IsEditable)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            _hits.Clear();
            if (_lastOver != null)
            {
                _lastOver.IsMouseOverReplace = false;
                _lastOver.IsMouseOverAddElement = false;
                _lastOver.IsMouseOverVariable = false;
                _lastOver.ReDraw(_lastOver.GetPreferredSize());
            }
            _lastOver = null;
            _ldPopupToolTip.Hide();
            Point pos = e.GetPosition(this);
            EllipseGeometry testArea = new EllipseGeometry(pos, 5, 5);
            VisualTreeHelper.HitTest(this, null,
                                     new HitTestResultCallback(MyHitTestResultCallback),
                                     new GeometryHitTestParameters(testArea));
            if (_hits.Count > 0)
            {
                _lastOver = (_hits.FirstOrDefault(hit => hit is CustomVisual visual && visual.CellView != null) as CustomVisual)?.CellView;
                // Rails never accept the drop.
                if (_lastOver is RailView)
                    e.Effects = DragDropEffects.None;
                if (_dragObject != null && _dragObject.Any())
                {
                    if (_lastOver != null)
                        e.Effects = _lastOver.DragOver(_dragObject, pos.X, pos.Y);
                }
                else
                {
                    // Without drag views, the first hover over a cell tells the editor a drag
                    // started and builds the views; StartDragCells runs on every event until views
                    // exist.
                    if (_lastOver != null)
                    {
                        ProgramView.Editor.StartDragCells(this);
                        var blockData = e.Data.GetData(BlockData) as System.IO.Stream;
                        IEnumerable<Cell> input = null;
                        if (blockData != null)
                        {
                            blockData.Seek(0, System.IO.SeekOrigin.Begin);
                            var blk = new System.IO.StreamReader(blockData).ReadToEnd();
                            if (!string.IsNullOrEmpty(blk))
                            {
                                // NUL characters and surrounding whitespace are removed before the
                                // text is used as the block type.
                                var blockTag = blk.Trim().Replace("\0", string.Empty);
                                input = new List<Cell>
                                {
                                    new Block(Network)
                                    {
                                        // The host decides from that block type whether the block
                                        // needs an instance, and supplies its IOs and icon from
                                        // the raw text.
                                        BlockType = (ProgramView.Editor.Host.BlockNeedsInstance(blockTag) ? BlockType.Instance : BlockType.Macro),
                                        Type = blockTag,
                                        BlockIOs = ProgramView.Editor.Host.GetBlockIOs(blk),
                                        BlockIcon = ProgramView.Editor.Host.GetBlockIcon(blk) as ComponentResourceKey
                                    }
                                };
                            }
                        }

                        // When both formats are present, the element data replaces the block built
                        // above.
                        var elementData = e.Data.GetData(FFLDElementData) as System.IO.Stream;
                        if (elementData != null)
                        {
                            elementData.Seek(0, System.IO.SeekOrigin.Begin);
                            var el = new System.IO.StreamReader(elementData).ReadToEnd();
                            if (!string.IsNullOrEmpty(el))
                            {
                                // The payload is trimmed of whitespace and NULs, then split on the
                                // platform's newline into the queue the loader reads.
                                var lines = el.Trim().Trim(new[] { '\0' }).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                                var linesQueue = new Queue<string>();
                                foreach (var line in lines)
                                {
                                    linesQueue.Enqueue(line);
                                }
                                input = ProgramLoader.LoadModelForDrag(linesQueue, _network, ProgramView.Editor.Host);
                            }
                        }
                        if (input != null && input.Any())
                        {
                            foreach (var cell in input)
                            {
                                _dragObject.Add(ViewFactory.CreateView(cell, this) as CellView);
                            }
                        }
                    }
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Completes a drop on the hovered cell. Replace mode removes the cell and drops the views
        /// on its first input. Add mode hands them to the editor at the selected connection. Any
        /// other hover disposes them. The list is copied and cleared first, so the drag state is
        /// empty whatever happens next.
        /// </summary>
        private void NetworkView_PreviewDrop(object sender, DragEventArgs e)
        {
            if (!ProgramView.IsEditable)
            {
                e.Effects = DragDropEffects.None;
            }
            if (ProgramView.IsEditable && _lastOver != null && _dragObject != null && _dragObject.Any())
            {
                var dragObjectBackup = _dragObject.ToList();
                _dragObject.Clear();
                if (_lastOver.IsMouseOverReplace)
                {
                    // The input point is taken before removal, since removal relays out and
                    // rewires.
                    var connectionPoint = _lastOver.InputConnectionPoints.ElementAt(0);
                    RemoveCells(Enumerable.Repeat(_lastOver, 1), true);
                    DropCells(connectionPoint, dragObjectBackup, false);
                }
                else
                {
                    if (_lastOver.IsMouseOverAddElement)
                    {
                        var connectionPoint = _lastOver.GetSelectedConnection();
                        ProgramView.Editor.DropCells(connectionPoint, dragObjectBackup);
                    }
                    else
                    {
                        foreach (var objectToDrag in dragObjectBackup)
                            objectToDrag.Dispose();
                    }
                }
            }
            else
            {
                // A drop that cannot complete disposes any views built during the drag.
                if (_dragObject != null && _dragObject.Any())
                {
                    foreach (var objectToDrag in _dragObject)
                        objectToDrag.Dispose();
                    _dragObject.Clear();
                }
                else if (e.Data.GetData(FFLDElementData) is System.IO.Stream elementData)
                {
                    // A network record (the toolbox's Network item) makes no cell: it inserts a
                    // network here, as the network's add button does.
                    elementData.Seek(0, System.IO.SeekOrigin.Begin);
                    // A plain substring test over the whole payload.
                    if (new System.IO.StreamReader(elementData).ReadToEnd().Contains(ProgramSerializator.NetworkRecord))
                        ProgramView.Editor.RaiseCellAddButtonClicked(null, new AddCellArgs { Network = Network, Mask = AddElementMask.Network });
                }
            }
        }
        /// <summary>
        /// Collects every visual that the circle touches, contains or lies inside. Any other
        /// detail, such as Empty, ends the whole hit test.
        /// </summary>
        public HitTestResultBehavior MyHitTestResultCallback(HitTestResult result)
        {
            switch (((GeometryHitTestResult)result).IntersectionDetail)
            {
                case IntersectionDetail.FullyContains:
                    _hits.Add(result.VisualHit);
                    return HitTestResultBehavior.Continue;

                case IntersectionDetail.Intersects:
                    _hits.Add(result.VisualHit);
                    return HitTestResultBehavior.Continue;

                case IntersectionDetail.FullyInside:
                    _hits.Add(result.VisualHit);
                    return HitTestResultBehavior.Continue;

                default:
                    return HitTestResultBehavior.Stop;
            }
        }

        /// <summary>
        /// Clears hover state and the tooltip while the pointer is over the comment strip.
        /// </summary>
        private void _ladderCommentGrid_MouseMove(object sender, MouseEventArgs e)
        {
            _ldPopupToolTip.Hide();
            if (_lastOver != null)
            {
                _lastOver.IsMouseOverAddElement = false;
                _lastOver.IsMouseOverVariable = false;
                _lastOver.ReDraw(_lastOver.GetPreferredSize());
            }
            _lastOver = null;
        }

        /// <summary>
        /// Feeds the strip height into HeaderVisualHeight, which redraws the comment lines.
        /// </summary>
        private void _ladderCommentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            HeaderVisualHeight = _ladderCommentGrid.ActualHeight;
        }

        /// <summary>
        /// Shared by left and right presses on the canvas, header and comment strip. The network
        /// becomes the only selected one, and the previous cell selection is cleared. A single or
        /// double press is passed to the hovered cell, which becomes selected whether or not it
        /// handled the press. Presses with more clicks are only passed on.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProgramView.UnselectAllNetworks();
            ProgramView.SelectNetwork(this);
            foreach (var selected in _selectedCells)
            {
                if (selected != null)
                    selected.IsSelected = false;
            }
            _selectedCells.Clear();
            if (e.ClickCount == 1 || e.ClickCount == 2)
            {
                if (_lastOver != null)
                {
                    var clicked = _lastOver;
                    if (clicked.Click(e.ClickCount, e))
                        e.Handled = true;
                    // The cell is selected even when its Click returns false.
                    _selectedCells.Add(clicked);
                }
            }
            else if (e.ClickCount > 1 && _lastOver != null && _lastOver.Click(e.ClickCount, e))
            {
                e.Handled = true;
            }
        }
        #endregion
        #region Tooltips
        /// <summary>
        /// Shows the hovered cell's tooltip in a fixed priority: first error, then first warning,
        /// then binding and comment. Hovering elsewhere on a cell without an error or warning hides
        /// it. Over a variable with neither binding nor comment, the popup is left as it is.
        /// </summary>
        private void ShowToolTip()
        {
            if (_lastOver != null && _ldPopupToolTip != null)
            {
                // An element in error shows its first error message with the compile-error icon
                // and nothing else.
                if (_lastOver.ProgramElement.IsInError)
                {
                    _ldPopupToolTip.IconKey = IconSet.CompileError;
                    _ldPopupToolTip.Show(this, _lastOver.ProgramElement.ErrorLog.FirstOrDefault(er => er.MessageType == LogMessageType.Error)?.Message, PlacementMode.Mouse);
                    return;
                }
                if (_lastOver.ProgramElement.HasWarning)
                {
                    _ldPopupToolTip.IconKey = IconSet.Warning_16;
                    _ldPopupToolTip.Show(this, _lastOver.ProgramElement.ErrorLog.FirstOrDefault(wr => wr.MessageType == LogMessageType.Warning)?.Message, PlacementMode.Mouse);
                    return;
                }
                if (_lastOver.IsMouseOverVariable)
                {
                    string comment = _lastOver.Comment;
                    string binding = _lastOver.Binding;
                    // The message lists whichever of binding and comment exist, binding first, on
                    // separate lines when both do.
                    if (!string.IsNullOrEmpty(comment) || !string.IsNullOrEmpty(binding))
                    {
                        string message;
                        if (string.IsNullOrEmpty(comment))
                            message = $"Binding: {binding}";
                        else if (string.IsNullOrEmpty(binding))
                            message = $"Comment: {comment}";
                        else
                            message = $"Binding: {binding}{Environment.NewLine}Comment: {comment}";
                        _ldPopupToolTip.IconKey = null;
                        _ldPopupToolTip.Show(this, message, PlacementMode.Mouse);
                    }
                }
                else
                {
                    _ldPopupToolTip.Hide();
                }
            }
        }

        /// <summary>
        /// Popup holding an icon and message in a bordered box; a left click on it hides it.
        /// </summary>
        private class LDPopup : Popup, IDisposable
        {
            private IconAndMessage _tooltipContent;
            private System.Windows.Controls.Border _border = new System.Windows.Controls.Border();

            private ResourceKey _iconKey;
            /// <summary>
            /// The key goes straight into the content, so an icon change shows even while the popup
            /// is open.
            /// </summary>
            public ResourceKey IconKey
            {
                get { return _iconKey; }
                set
                {
                    _iconKey = value;
                    _tooltipContent.ImageKey = _iconKey;
                }
            }

            public LDPopup()
            {
                _tooltipContent = new IconAndMessage(null, null);
                this.MouseLeftButtonDown += LDPopup_MouseLeftButtonDown;
            }
            private void LDPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                this.Hide();
            }
            public void Dispose()
            {
                Hide();
                if (_tooltipContent != null)
                {
                    _tooltipContent.Content = null;
                    _tooltipContent = null;
                }
            }
            /// <summary>
            /// Opens the popup with message at the given placement; a null message hides it
            /// instead.
            /// </summary>
            public void Show(UIElement placement, object message,PlacementMode placementMode)
            {
                if (message == null)
                {
                    Hide();
                    return;
                }
                // While open, the text is left unchanged until Hide runs.
                if (IsOpen)
                {
                    return;
                }
                _tooltipContent.Content = message;

                // Each opening builds a new border around the shared content.
                _border = new System.Windows.Controls.Border
                {
                    Background = SystemColors.InfoBrush,
                    BorderBrush = SystemColors.InfoTextBrush,
                    BorderThickness = new Thickness(1),
                    Child = _tooltipContent,
                };

                Child = _border;

                if (!IsOpen)
                {
                    Placement = placementMode;
                    IsOpen = true;
                }
            }
            /// <summary>
            /// Closes the popup and detaches the content from its border. An element can have only
            /// one parent, so the next Show can then put the same content in a new border.
            /// </summary>
            public void Hide()
            {
                if (IsOpen)
                {
                    IsOpen = false;
                    _border.Child = null;
                    _border = null;
                }
            }
        }
        private LDPopup _ldPopupToolTip;
        /// <summary>
        /// UIElement that presents one Visual as its only child, so DrawingVisuals can sit in a
        /// Grid.
        /// </summary>
        private class VisualHost : UIElement
        {
            public Visual Visual { get; set; }

            protected override int VisualChildrenCount
            {
                get
                {
                    return Visual != null ? 1 : 0;
                }
            }

            protected override Visual GetVisualChild(int index)
            {
                return Visual;
            }
        }
        #endregion

        #region Snapshot
        /// <summary>
        /// Read-only view of the logical map, built on first access to Cells and rebuilt only by
        /// UpdateSnapshotCells; layout passes in this class do not refresh it.
        /// </summary>
        private IReadOnlyDictionary<int, IReadOnlyDictionary<int, IEnumerable<ICellView>>> _snapshot;
        public IReadOnlyDictionary<int, IReadOnlyDictionary<int, IEnumerable<ICellView>>> Cells
        {
            get
            {
                if (_snapshot == null)
                    UpdateSnapshotCells();
                return _snapshot;
            }
        }
        public void UpdateSnapshotCells()
        {
            // The row and column dictionaries are new copies. The cell lists are the live lists by
            // reference, but a layout replaces those lists, so an old snapshot keeps the old
            // contents.
            _snapshot = cellsLogicalMap.ToDictionary(i => i.Key, x => x.Value.ToDictionary(j => j.Key, y => y.Value as IEnumerable<ICellView>) as IReadOnlyDictionary<int, IEnumerable<ICellView>>);
        }
        #endregion

        #region Visual collection.

        /// <summary>
        /// Rendering and hit testing walk the visuals list through these two overrides.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        /// <summary>
        /// DrawingVisual tagged with the cell that drew it, so hit tests can map back to the cell.
        /// Grid and comment visuals carry null.
        /// </summary>
        internal class CustomVisual : DrawingVisual
        {
            public CellView CellView { get; }

            public CustomVisual(CellView cellView)
            {
                CellView = cellView;
            }
        }

        /// <summary>
        /// Appends a visual, drawn on top of the others, and registers it as both visual and
        /// logical child.
        /// </summary>
        internal void AddOveralayer(CustomVisual visual)
        {
            visuals.Add(visual);

            this.AddVisualChild(visual);
            this.AddLogicalChild(visual);
        }

        /// <summary>
        /// Inserts a visual at index 0, beneath all others; the grid lines use this.
        /// </summary>
        internal void AddVisual(CustomVisual visual)
        {
            visuals.Insert(0, visual);

            this.AddVisualChild(visual);
            this.AddLogicalChild(visual);
        }

        /// <summary>
        /// Unregisters the visual from the list and from the visual and logical trees.
        /// </summary>
        internal void RemoveVisual(CustomVisual visual)
        {
            visuals.Remove(visual);

            this.RemoveVisualChild(visual);
            this.RemoveLogicalChild(visual);
        }

        internal void RemoveAllVisuals()
        {
            foreach(var vis in visuals.ToList())
            {
                RemoveVisual(vis);
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults to the calling member's name, so property setters can call it without
        /// arguments.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Disposing
        private bool _isDisposed;
        /// <summary>
        /// Removes all visuals, tears the network down through ClearView and marks the view
        /// disposed, so a queued RequestRedraw does nothing. The tooltip popup is then disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var visual in visuals.ToList())
                RemoveVisual(visual);

            ClearView();
            _isDisposed = true;
            if (_ldPopupToolTip != null)
            {
                _ldPopupToolTip.Dispose();
                _ldPopupToolTip = null;
            }
        }
        #endregion
    }
}
