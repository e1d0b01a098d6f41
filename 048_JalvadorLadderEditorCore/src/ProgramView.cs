/*
 * Keeps the WPF view of a whole ladder program, with one NetworkView per model network held in an
 * observable list whose index follows network order. Display flags such as grid lines,
 * editability, debugging and value text are pushed down to every network view when they change. A
 * separate list tracks the selected networks. Editing calls first reset that selection to the
 * single network involved, then delegate to that network. Adding or removing a network changes the
 * model first, then the view list, then reorders the views, resizes the grid rows, equalises
 * widths and moves the add-network button to the row after the last network. Dispose unhooks and
 * disposes every view, empties both editor grids and disposes the program model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Themes;

namespace Jalvador.LadderEditorCore
{
    public class ProgramView : NotifyPropertyChangedBase, IProgramView, IDisposable
    {
        /// <summary>
        /// The minimum width, in columns, that every network is stretched to.
        /// </summary>
        private  const int DEFAULT_COLUMNS_COUNT = 10;
        /// <summary>
        /// Both grids come from the editor; their row counts are kept at the network count plus
        /// one, the extra row holding the add-network button.
        /// </summary>
        private Grid _ladderView;
        private Grid _networkView;
        private bool _editable = true;
        private Button _addNewNetworkButton;
        private bool _showValueInText = true;
        private bool _showGridLines;
        private bool _showOnlyFirstRowOfComment;
        private bool _debugging;

        internal ILadderEditor Editor { get; }
        public Models.Program Program { get; }

        /// <summary>
        /// Changes are pushed to each network view, skipping null entries, and only when the value
        /// actually differs.
        /// </summary>
        public bool ShowGridLines
        {
            get
            { return _showGridLines; }
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    foreach (NetworkView networkView in _networkTopologyViews)
                    {
                        if (networkView is not null)
                        {
                            networkView.ShowGridLines = _showGridLines;
                        }
                    }
                }
            }
        }

        public bool ShowOnlyFirstRowOfComment
        {
            get
            { return _showOnlyFirstRowOfComment; }
            set
            {
                if (_showOnlyFirstRowOfComment != value)
                {
                    _showOnlyFirstRowOfComment = value;
                    foreach (NetworkView networkView in _networkTopologyViews)
                    {
                        if (networkView is not null)
                        {
                            networkView.ShowOnlyFirstRowOfComment = _showOnlyFirstRowOfComment;
                        }
                    }
                }
            }
        }

        public bool IsEditable
        {
            get
            { return _editable; }
            set
            {
                if (_editable != value)
                {
                    _editable = value;
                    
                    // Listeners are notified first, and then every network is told that
                    // editability changed.
                    NotifyPropertyChanged(nameof(IsEditable));
                    _networkTopologyViews.ToList().ForEach(a => a.NotifyIsEditableChanged());
                }
            }
        }

        public bool IsDebugging
        {
            get
            { return _debugging; }
            set
            {
                if (_debugging != value)
                {
                    _debugging = value;

                    NotifyPropertyChanged(nameof(IsDebugging));

                    // Every network is told about the new debugging state and, when debugging
                    // ends, is also asked to redraw, since cell drawing (for example the jump pen)
                    // depends on IsDebugging.
                    _networkTopologyViews.ToList().ForEach(a =>
                    {
                        a.NotifyIsDebuggingChanged();

                        if (!value)
                        {
                            a.RequestRedraw();
                        }

                    });
                }
            }
        }

        public bool ShowValueInText
        {
            get { return _showValueInText; }
            set
            {
                if(_showValueInText != value)
                {
                    _showValueInText = value;
                    NotifyPropertyChanged(nameof(ShowValueInText));
                    _networkTopologyViews.ToList().ForEach(a => a.NotifyShowValueInText());
                }
            }
        }

        public IEnumerable<INetworkView> NetworkViews
        {
            get { return _networkTopologyViews; }
        }

        public IEnumerable<INetworkView> SelectedNetworks
        {
            get { return _selectedNetworks; }
        }

        /// <summary>
        /// Built from the first selected network's Order and the row and column of the first
        /// selected cell across all selected networks; with no selected cells row and column are
        /// -1, and with no selected network the result is (0, -1, -1).
        /// </summary>
        public NavigationPosition SelectedPosition
        {
            get
            {
                NavigationPosition selectedPosition;

                if (_selectedNetworks is not null && _selectedNetworks.Any())
                {
                    IEnumerable<ICellView> sl = _selectedNetworks.SelectMany(c => c.SelectedCells);

                    if (sl is not null && sl.Any())
                    {
                        selectedPosition = new NavigationPosition(_selectedNetworks.FirstOrDefault().Network.Order,
                            sl.FirstOrDefault().VisualRow, sl.FirstOrDefault().VisualColumn);
                    }
                    else
                    {
                        var n = _selectedNetworks.FirstOrDefault()?.Network?.Order;
                        selectedPosition = new NavigationPosition(n ?? 0, -1, -1);
                    }
                }
                else
                {
                    selectedPosition = new NavigationPosition(0, -1, -1);
                }

                return selectedPosition;
            }
            set
            {
                if (value != SelectedPosition)
                {
                    // A null position clears the cell selection without raising a change
                    // notification; any other position selects and then notifies.
                    if(value is null)
                    {
                        UnselectAllCells();
                    }
                    else
                    {
                        SetSelectedPosition(value);
                        NotifyPropertyChanged(nameof(SelectedPosition));
                    }
                }
            }

        }

        public ThemePalette Palette { get; private set; }

        /// <summary>
        /// Replaces the network selection with the network whose Order matches; any exception,
        /// including the one for no match, is swallowed and yields an empty list. Cells are
        /// selected only when Column is above 0, so column 0 or -1 selects just the network.
        /// </summary>
        public IEnumerable<ICellView> SetSelectedPosition(NavigationPosition position)
        {
            try
            {
                UnselectAllNetworks();

                SelectNetworkByPosition(position);

                if (_selectedNetworks is null || !_selectedNetworks.Any())
                {
                    throw new IndexOutOfRangeException("No networks selected");
                }

                if (position.Column > 0)
                    return _selectedNetworks.First().SetSelectedPosition(position);
            }
            catch (Exception)
            {
            }

            return new List<ICellView>();
        }

        public void UnselectAllCells()
        {
            UnselectAllNetworks();
            foreach (NetworkView networkView in _networkTopologyViews)
            {
                networkView.UnselectAllCells();
            }
        }

        /// <summary>
        /// The connection point needs a source view, or else a BlockView as its destination;
        /// otherwise null is returned. The target network comes from the source view, falling back
        /// to the destination view, and exactly one network must end up selected before the call is
        /// delegated.
        /// </summary>
        public ICellView InsertCell(IBaseConnectionPoint connectionPoint, Interfaces.AddElementMask type)
        {
            UnselectAllNetworks();

            if (connectionPoint is null ||
                (connectionPoint as BaseConnectionPoint).SourceView is null &&
                !((connectionPoint as BaseConnectionPoint).DestinationView is BlockView))
            {
                return null;
            }

            if ((connectionPoint as BaseConnectionPoint).SourceView is null)
            {
                SelectNetwork((connectionPoint as BaseConnectionPoint).DestinationView.NetworkView);
            }
            else
            {
                SelectNetwork((connectionPoint as BaseConnectionPoint).SourceView.NetworkView);
            }

            if (_selectedNetworks is null || !_selectedNetworks.Any() || _selectedNetworks.Count > 1)
            {
                throw new InvalidOperationException("More than one selected network");
            }

            return _selectedNetworks.First().InsertCell(connectionPoint, type);
        }

        /// <summary>
        /// Same guard as InsertCell, but the target network is taken from the first dropped cell,
        /// and an empty cell sequence returns null.
        /// </summary>
        public IEnumerable<ICellView> DropCells(
            IBaseConnectionPoint connectionPoint,
            IEnumerable<ICellView> cellViews, 
            bool isParallelBelow)
        {
            UnselectAllNetworks();

            if (connectionPoint is null ||
                (connectionPoint as BaseConnectionPoint).SourceView is null &&
                !((connectionPoint as BaseConnectionPoint).DestinationView is BlockView))
            {
                return null;
            }

            if (cellViews.FirstOrDefault() is not null)
            {
                SelectNetwork(cellViews.FirstOrDefault().NetworkView);
            }
            else
                return null;

            if (_selectedNetworks is null || !_selectedNetworks.Any() || _selectedNetworks.Count > 1)
            {
                throw new InvalidOperationException("More than one selected network");
            }

            return _selectedNetworks.First().DropCells(connectionPoint, cellViews, isParallelBelow);
        }

        /// <summary>
        /// Requires exactly one selected network and lets that network remove its own selected
        /// cells.
        /// </summary>
        public IEnumerable<ICellView> RemoveSelectedCells()
        {
            if (_selectedNetworks is null || !_selectedNetworks.Any() || _selectedNetworks.Count > 1)
            {
                throw new InvalidOperationException("More than one selected network");
            }
            NetworkView network = _selectedNetworks.FirstOrDefault();
            if (network is null)
            {
                return null;
            }
            return network.RemoveSelectedCells();
        }

        /// <summary>
        /// Resolves the origin's connection point at the given index, collects every cell reachable
        /// from its destination through TraverseNextCells, and removes them as one batch.
        /// </summary>
        public void RemoveAllFrom(int connectionPointIndex, ICellView origin)
        {
            if (origin is null)
            {
                return;
            }

            IBaseConnectionPoint selectedConnectionPoint = (origin as CellView).GetConnectionPointByIndex(connectionPointIndex, false);

            Stack<ICellView> l = new Stack<ICellView>();

            CellView.TraverseNextCells(selectedConnectionPoint.DestinationView, l);

            this.RemoveCells(l.ToArray());
        }

        /// <summary>
        /// The whole batch is handed to the network of the first cell, so all cells are expected to
        /// share that network; null or empty input returns null.
        /// </summary>
        public IEnumerable<ICellView> RemoveCells(IEnumerable<ICellView> cells)
        {
            if (cells == null || !cells.Any())
            {
                return null;
            }

            var n = cells.FirstOrDefault().NetworkView as NetworkView;

            if (n == null)
            {
                return null;
            }

            return n.RemoveCells(cells, true);
        }

        public ICellView CreateCellView(ProgramElement programElement, INetworkView networkView)
        {
            return ViewFactory.CreateView(programElement, networkView as NetworkView) as ICellView; 
        }

        #region Navigation
        /// <summary>
        /// Matches on Network.Order, not on list index, and adds to the current selection without
        /// resetting it; an unknown order returns null and leaves the selection untouched.
        /// </summary>
        public IEnumerable<INetworkView> SelectNetworkByPosition(NavigationPosition position)
        {
            NetworkView networkView = _networkTopologyViews
                .FirstOrDefault(x => x.Network.Order == position.NetworkOrder);

            if(networkView == null)
            {
                return null;
            }
            networkView.IsSelected = true;

            _selectedNetworks.Add(networkView as NetworkView);

            return _selectedNetworks;
        }

        /// <summary>
        /// Marks the view selected and appends it to the selection list; null is ignored.
        /// </summary>
        public IEnumerable<INetworkView> SelectNetwork(INetworkView networkView)
        {
            if(networkView == null)
            {
                return null;
            }
            networkView.IsSelected = true;

            _selectedNetworks.Add(networkView as NetworkView);

            return _selectedNetworks;
        }

        /// <summary>
        /// Clears the IsSelected flag on each listed network before emptying the list.
        /// </summary>
        public void UnselectAllNetworks()
        {
            foreach(NetworkView networkView in _selectedNetworks)
            {
                networkView.IsSelected = false;
            }
            _selectedNetworks.Clear();
        }
        #endregion
        /// <summary>
        /// The model assigns the new network's Order first. If that index lies inside the view list
        /// the view is inserted there; otherwise it is appended and its Order is forced to the old
        /// count, so with 3 views and a returned Order of 5 the network gets Order 3.
        /// </summary>
        public INetworkView AddNetwork(int order, bool insertBelow)
        {
            Network network = Program.AddNetwork(order,insertBelow, null, null);
            NetworkView networkView = new NetworkView(network, Editor, this);
            networkView.PropertyChanged += ToppologyView_PropertyChanged;
            

            if (_networkTopologyViews.Count > network.Order)
            {
                _networkTopologyViews.Insert(network.Order, networkView);
            }
            else
            {
                network.Order = _networkTopologyViews.Count;
                _networkTopologyViews.Add(networkView);
            }

            UpdateNetworksView();

            RecalcuteGridHeight();
            SetNetworksMaxWidth();
            Grid.SetRow(_addNewNetworkButton, _networkTopologyViews.Count);

            return networkView;
        }
        public void UpdateNetwork(int oder, string text, ILadderEditorHost host)
        {
            
        }
        
        /// <summary>
        /// Passes the host and text to the model, then inserts the view directly at the Order the
        /// model returned.
        /// </summary>
        public INetworkView AddNetwork(int order, string text, ILadderEditorHost host, bool insertBelow)
        {
            Network network = Program.AddNetwork(order, insertBelow, host, text);
            NetworkView networkView = new NetworkView(network, Editor, this);
            networkView.PropertyChanged += ToppologyView_PropertyChanged;
            _networkTopologyViews.Insert(network.Order, networkView);

            UpdateNetworksView();

            RecalcuteGridHeight();
            SetNetworksMaxWidth();
            Grid.SetRow(_addNewNetworkButton, _networkTopologyViews.Count);

            return networkView;
        }

        /// <summary>
        /// For each selected view: deselect it, unhook its handler, remove its network from the
        /// model, record that network, drop the view and dispose it. The selection is then emptied,
        /// views are reordered and widths re-equalised, and the removed models are returned.
        /// </summary>
        public IEnumerable<Network> RemoveSelectedNetworks()
        {
            List<Network> networks = new List<Network>();

            foreach (NetworkView networkView in _selectedNetworks.ToList())
            {
                networkView.IsSelected = false;

                networkView.PropertyChanged -= ToppologyView_PropertyChanged;

                Program.RemoveNetwork(networkView.Network);
                networks.Add(networkView.Network);
                
                _networkTopologyViews.Remove(networkView);
                
                networkView.Dispose();
            }

            _selectedNetworks.Clear();

            UpdateNetworksView();
            SetNetworksMaxWidth();
            
            Grid.SetRow(_addNewNetworkButton, _networkTopologyViews.Count);
            return networks;
        }

        /// <summary>
        /// position is an index into the view list; out-of-range values return null, and the result
        /// is whatever Program.RemoveNetwork returns.
        /// </summary>
        public Network RemoveNetwork(int position)
        {
            if(position < 0 || position >= _networkTopologyViews.Count)
            {
                return null;
            }

            NetworkView networkView = NetworkViews.ElementAt(position) as NetworkView;

            Network network = Program.RemoveNetwork(networkView.Network);
            networkView.PropertyChanged -= ToppologyView_PropertyChanged;
            networkView.IsSelected = false;
            // Keeps the selection list from holding a view that is about to be disposed.
            _selectedNetworks.RemoveAll(n => n == networkView);
            _networkTopologyViews.Remove(networkView);
            
            networkView.Dispose();

            UpdateNetworksView();

            RecalcuteGridHeight();
            SetNetworksMaxWidth();
            Grid.SetRow(_addNewNetworkButton, _networkTopologyViews.Count);
            return network;
        }
        #region Helpers

        /// <summary>
        /// Lets each view move itself to the grid row that matches its current order.
        /// </summary>
        internal void UpdateNetworksView()
        {
            foreach (NetworkView networkView in _networkTopologyViews)
            {
                networkView.MoveNetworkToNewOrder();
            }
        }
        
        /// <summary>
        /// Compares labels with string equality, so the match is exact and case-sensitive.
        /// </summary>
        internal bool HasNetworkWithSameName(string n)
        {
            foreach (NetworkView networkView in _networkTopologyViews)
            {
                if (networkView.Network.Label == n)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every network gets the widest MinNetworkWidth, but never less than 10 columns; minimum
        /// widths of 7 and 14 give both networks 14, while 4 and 6 give both 10.
        /// </summary>
        internal void SetNetworksMaxWidth()
        {
            if (_networkTopologyViews.Any())
            {
                int maxGridWidth = _networkTopologyViews.Max(n => n.MinNetworkWidth);
                if (maxGridWidth < DEFAULT_COLUMNS_COUNT)
                {
                    maxGridWidth = DEFAULT_COLUMNS_COUNT;
                }

                foreach (NetworkView network in _networkTopologyViews)
                {
                    if (network.NetworkWidth != maxGridWidth ||
                        network.MinNetworkWidth < DEFAULT_COLUMNS_COUNT)
                    {
                        network.NetworkWidth = maxGridWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the ladder grid to a single auto-sized column.
        /// </summary>
        internal void RecalcuteGridWidth()
        {
            _ladderView.ColumnDefinitions.Clear();
            _ladderView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
        }

        /// <summary>
        /// Trims or pads both grids with auto-height rows until each has one row per network plus
        /// the button row.
        /// </summary>
        internal void RecalcuteGridHeight()
        {
            while (_networkView.RowDefinitions.Count > _networkTopologyViews.Count + 1)
            {
                _networkView.RowDefinitions.RemoveAt(_networkView.RowDefinitions.Count - 1);
                _ladderView.RowDefinitions.RemoveAt(_networkView.RowDefinitions.Count - 1);
            }

            while (_networkView.RowDefinitions.Count < _networkTopologyViews.Count + 1)
            {
                _networkView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                _ladderView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The only way to create a ProgramView, since the constructor is private.
        /// </summary>
        public static IProgramView LoadGlobalTopologyView(Models.Program program, ILadderEditor editor)
        {
            return new ProgramView(program, editor);
        }
        
        private void _networkTopologyViews_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Takes both grids from the editor, then loads the shared add-network button from the
        /// resource dictionary and binds it to this view. A view is created and hooked for each
        /// model network in the model's order, the button is placed below the last network, and
        /// widths, columns and rows are then sized.
        /// </summary>
        private ProgramView(Models.Program program, ILadderEditor editor)
        {
            this.Editor = editor;
            this.Program = program; 
            _ladderView = this.Editor.LadderGrid;
            _networkView= this.Editor.NetworkGrid;

            Palette = new ThemePalette();
            _networkTopologyViews.CollectionChanged += _networkTopologyViews_CollectionChanged;

            _addNewNetworkButton = FFLDEditor_ResourceDictionary.Instance["addNetworkButton"] as Button;
            _addNewNetworkButton.HorizontalAlignment = HorizontalAlignment.Left;
            _addNewNetworkButton.DataContext = this;
            
            foreach (Network network in program.Networks) 
            {
                NetworkView networkView = new NetworkView(network, editor, this);
                networkView.PropertyChanged += ToppologyView_PropertyChanged;
                _networkTopologyViews.Add(networkView);
            }

            _networkTopologyViews.CollectionChanged += _networkTopologyViews_CollectionChanged;

            _ladderView.Children.Add(_addNewNetworkButton);
            Grid.SetRow(_addNewNetworkButton, _networkTopologyViews.Count);

            SetNetworksMaxWidth();
            RecalcuteGridWidth();
            RecalcuteGridHeight();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Views ordered by index; AddNetwork and RemoveNetwork keep this order aligned with each
        /// Network.Order.
        /// </summary>
        private ObservableCollection<NetworkView> _networkTopologyViews = new ObservableCollection<NetworkView>();
        /// <summary>
        /// Networks currently selected; editing operations expect exactly one entry.
        /// </summary>
        private List<NetworkView> _selectedNetworks = new List<NetworkView>();
        
        private void ToppologyView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "NetworkHeight")
            {

            }
            if (e.PropertyName == "NetworkWidth")
            {

            }
        }

        #endregion

        /// <summary>
        /// Unhooks and disposes every network view, empties both grids of children, columns and
        /// rows, and finally disposes the program model, so this view cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (NetworkView n in _networkTopologyViews)
            {
                n.PropertyChanged -= ToppologyView_PropertyChanged;
                if (n is NetworkView nv)
                {
                    nv.Dispose();
                }
            }
            _networkTopologyViews.Clear();

            _ladderView.Children.Clear();
            _ladderView.ColumnDefinitions.Clear();
            _ladderView.RowDefinitions.Clear();
            _networkView.Children.Clear();
            _networkView.ColumnDefinitions.Clear();
            _networkView.RowDefinitions.Clear();
            
            Program.Dispose();
        }
    }
}
