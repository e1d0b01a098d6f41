/*
 * A WPF control for editing how PDOs are assigned to sync manager channels, driven by a
 * PDOAssignment taken from its DataContext. Each time the DataContext changes, it rebuilds a
 * toolbox that lists the device's objects in categories, plus a context menu that adds an object
 * to a chosen channel. Channel grids take two kinds of drop: a toolbox item dropped as a copy
 * becomes a new entry, and a row dragged within its grid moves that entry. Button handlers load
 * known or default PDOs and add or remove entries, and each one does nothing when the target list
 * is read-only. The toolbox layout is stored in application settings through PDOToolBoxConfig.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.Themes;
using UIEx = Jalvador.SharedLibrary.UIExtensions;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    public partial class SyncManagerConfig : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Routed command used by every toolbox item context menu. Its parameter is the target
        /// PDOMapping, and its handlers are bound on the menu itself in BuildToolBox.
        /// </summary>
        public static readonly RoutedCommand Cmd_AddTo = new RoutedUICommand(Localizable.CmdAddTo, "Cmd_AddTo", typeof(SyncManagerConfig));

        #region IsEcExtend
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, and starts out true.
        /// </summary>
        public bool IsEcExtend
        {
            get { return _isEcExtend; }
            set
            {
                if (_isEcExtend != value)
                {
                    _isEcExtend = value;
                    this.NotifyPropertyChanged("IsEcExtend");
                }
            }
        }
        private bool _isEcExtend = true;
        #endregion

        public SyncManagerConfig()
        {
            // Subscribed after the toolbox config is assigned, once __toolBox exists; a DataContext
            // set while the XAML loads still builds the toolbox right after.
            InitializeComponent();
            // Must be assigned before any BuildToolBox call, because BuildToolBox ends by calling
            // toolBox.Config.LoadConfig and would fail without a config.
            __toolBox.Config = new PDOToolBoxConfig();
            this.DataContextChanged += OnDataContextChanged;
            if (this.DataContext != null)
                BuildToolBox(this.DataContext as PDOAssignment, __toolBox);
        }

        /// <summary>
        /// Each change replaces the toolbox categories and context menu as a whole. A DataContext
        /// that is not a PDOAssignment leaves an empty toolbox with an empty menu.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BuildToolBox(this.DataContext as PDOAssignment, __toolBox);
        }

        #region Drag From ToolBox

        /// <summary>
        /// Starts a move drag from the DataGrid holding the pressed element. A press outside any
        /// DataGrid starts nothing, and the drop is finished by OnDropEntry's Move branch.
        /// </summary>
        private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            ItemsControl control = fe == null ? null : fe.FindVisualParent<DataGrid>();
            if (control != null)
                DragAndMoveManager<Pdo>.StartDragging(control, e);
        }

        #endregion

        #region Select Managed Object

        /// <summary>
        /// Opens a dialog over the manager's known PDOs and loads the chosen one only when the
        /// dialog returns true.
        /// </summary>
        private void OnJalvadorPDO_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            PDOMapping mapping = btn?.DataContext as PDOMapping;
            if (mapping == null || mapping.IsReadOnly)
                return;

            ChooseJalvadorPDOWindow dlg = new ChooseJalvadorPDOWindow(mapping.Manager.KnownPDO);
            if (MPSingletons.MainWindow.ShowChildDialog(btn, dlg, true, Jalvador.Themes.WindowLocation.CenterParent) == true)
                mapping.Load(dlg.SelectedPDO);
        }

        private void OnDefaultPDO_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            PDOMapping mapping = btn?.DataContext as PDOMapping;
            if (mapping == null || mapping.IsReadOnly)
                return;
            mapping.LoadDefaultEntries();
        }
        #endregion

        #region Manage PDO Entries

        private void OnAddEntry_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (sender as Button);
            IPDOList list = btn?.DataContext as IPDOList;
            if (list == null || list.IsReadOnly)
                return;
            // The new, empty Pdo is created with the list as its owner before it is appended.
            list.AddEntry(new Pdo(list));
        }

        private void OnRemoveEntry_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (sender as Button);
            Pdo entry = btn?.DataContext as Pdo;
            // Removal is gated on the owning config's read-only flag, not on a flag of the entry
            // itself.
            if (entry != null && entry.Config.IsReadOnly == false)
                entry.Remove();
        }


        /// <summary>
        /// Handles drops on a channel grid. The grid's ItemsSource must be an
        /// ObservableCollection&lt;Pdo&gt; and its DataContext a writable IPDOList, otherwise the
        /// drop is ignored. Move reorders rows, and Copy takes the ObjectEntry that
        /// PdoComponent.DoDragDrop puts in the data object.
        /// </summary>
        private void OnDropEntry(object sender, DragEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            ObservableCollection<Pdo> items = grid == null ? null : grid.ItemsSource as ObservableCollection<Pdo>;
            if (items == null)
                return;

            IPDOList config = grid.DataContext as IPDOList;
            if (config != null && !config.IsReadOnly)
            {
                if (e.Effects == DragDropEffects.Move)
                {
                    DragAndMoveManager<Pdo>.DoDrop(e, items, (col, o, n) =>
                    {
                        // Keeps the closing null entry at the end of the list. Example: with four
                        // rows whose last one is the null marker, a drop at index 3 is skipped and
                        // nothing moves.
                        if (n == col.Count - 1)
                        {
                            Pdo last = col[n];
                            if (last != null && last.IsLastNULL)
                                return; // can't do because null object can not be moved.
                        }

                        config.MoveEntry(o, n);
                    });
                }
                else if (e.Effects == DragDropEffects.Copy)
                {
                    ObjectEntry entry = e.Data.GetData(typeof(ObjectEntry)) as ObjectEntry;
                    if (entry != null)
                    {
                        DependencyObject dropTargetObj = e.OriginalSource as DependencyObject;
                        if (dropTargetObj != null)
                        {
                            // -1 means append. This is what a drop on empty grid space, outside
                            // any row, gives.
                            int insertPos = -1;
                            DataGridRow dropTargetRow = dropTargetObj.FindVisualParent<DataGridRow>();
                            if (dropTargetRow != null)
                            {
                                int i = 0;
                                // Finds the row's index by comparing its DataContext reference
                                // with each entry in order. Example: dropping on the third row
                                // gives insertPos 2, so the new entry ends up in front of that
                                // row's entry.
                                foreach (Pdo item in config.Entries)
                                {
                                    if (dropTargetRow.DataContext == item)
                                    {
                                        insertPos = i;
                                        break;
                                    }
                                    i++;
                                }
                            }

                            AddEntry(config, entry, insertPos);
                            // Only the copy path marks the event handled.
                            e.Handled = true;
                        }
                    }
                }
            }
        }


        #endregion

        #region Helpers

        private void OnChannelsDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Puts every device object in "All Objects". When a controller object has the same address
        /// index and a name known to s_KnownPDOTypes, the object also goes in each group of that
        /// PDO type. Channel menu items and command bindings are added only when an assignment
        /// exists.
        /// </summary>
        private void BuildToolBox(PDOAssignment pdoAssignment, ToolBoxContentControl toolBox)
        {
            Dictionary<string, ObservableCollectionEx<IToolBoxComponent>> categories = new Dictionary<string, ObservableCollectionEx<IToolBoxComponent>>();
            ContextMenu contextMenu = new ContextMenu();

            if (pdoAssignment != null)
            {
                ObservableCollectionEx<IToolBoxComponent> all = new ObservableCollectionEx<IToolBoxComponent>();
                // Created up front, so this category exists even when the device returns no
                // objects.
                categories["All Objects"] = all;

                IReadOnlyList<ObjectEntry> devObjects = pdoAssignment.GetDeviceObjects(null);
                if (devObjects != null)
                {
                    IEnumerable<ObjectInfo> ctrlObjects = pdoAssignment.GetControllerObjects();
                    if (ctrlObjects != null)
                    {
                        foreach (ObjectEntry pdo in devObjects)
                        {
                            List<string> cats = new List<string> { "All Objects" };
                            // Objects without an address stay only in "All Objects".
                            if (!string.IsNullOrEmpty(pdo.Address))
                            {
                                // Compares parsed indices only, so addresses that differ only in
                                // sub-index match the same controller object. When several match,
                                // the first one wins.
                                ObjectInfo oi =
                                    ctrlObjects.FirstOrDefault(m =>
                                        !string.IsNullOrEmpty(m.Address) && Pdo.ParseAddressIndex(m.Address) == Pdo.ParseAddressIndex(pdo.Address));

                                if (oi != null && !string.IsNullOrEmpty(oi.Name))
                                {
                                    // Unknown controller object names add no categories.
                                    PDOType_e? type = s_KnownPDOTypes.GetValue(oi.Name);
                                    if (type != null)
                                    {
                                        IEnumerable<string> gNames = s_KnownPDOTypes.GetGroupNames(type.Value);
                                        if (gNames != null)
                                        {
                                            foreach (string n in gNames)
                                            {
                                                if (!string.IsNullOrEmpty(n))
                                                    cats.Add(n);
                                            }
                                        }
                                    }
                                }
                            }

                            // Each category gets its own PdoComponent, so selection and filter
                            // state are kept per category, not shared across categories.
                            foreach (string cat in cats)
                            {
                                if (!categories.ContainsKey(cat))
                                    categories[cat] = new ObservableCollectionEx<IToolBoxComponent>();
                                categories[cat].Add(new PdoComponent(pdo));
                            }
                        }
                    }
                }

                // One menu item per non-fixed channel. Cmd_AddTo_CanExecute then disables items
                // for channels that are not in use.
                foreach (PDOMapping m in pdoAssignment.Channels)
                {
                    if (m.IsFixed == false)
                    {
                        contextMenu.Items.Add(new MenuItem()
                        {
                            Header = string.Format(Localizable.StrAddTo_0_, m.DisplayName),
                            Command = SyncManagerConfig.Cmd_AddTo,
                            CommandParameter = m
                        }
                        );
                    }
                }

                // Bound on the menu so that commands from its items find these handlers.
                // Cmd_AddTo_Execute reads the target toolbox item from the menu's DataContext.
                contextMenu.CommandBindings.Add(new CommandBinding(SyncManagerConfig.Cmd_AddTo, Cmd_AddTo_Execute, Cmd_AddTo_CanExecute));
            }

            // With no assignment, the dictionary is empty, which clears the toolbox.
            toolBox.Categories = new ObservableCollectionEx<ToolBoxCategory>(categories.Keys.Select(c => new ToolBoxCategory(c, categories[c])));
            // Reapplies the stored layout after the categories have been replaced.
            toolBox.Config.LoadConfig(toolBox);
            toolBox.ToolBoxItemContextMenu = contextMenu;
        }

        /// <summary>
        /// Opens a collapsed expander while something is dragged over it, so the grids inside can
        /// be reached as drop targets.
        /// </summary>
        private void Expander_PreviewDragEnter(object sender, DragEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander != null)
                expander.IsExpanded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region PdoComponent 

        /// <summary>
        /// Toolbox item for one ObjectEntry. Name and Id are both "address - name", for example
        /// "0x6040 - Controlword", while Keyword, Comment and Description hold only the object
        /// name.
        /// </summary>
        class PdoComponent : NotifyPropertyChangedBase, IToolBoxComponent
        {
            public PdoComponent(ObjectEntry entry)
            {
                 _entry = entry;
                _fullName = string.Format("{0} - {1}", entry.Address, entry.Name);
            }

            public ObjectEntry Entry
            {
                get { return _entry; }
            }
            private ObjectEntry _entry;
            private string _fullName;
            
            public string Name
            {
                get { return _fullName; }
            }


            public string Id
            {
                get { return _fullName; }
            }

            public string Keyword
            {
                get { return _entry.Name; }
            }

            public ResourceKey IconKey
            {
                get { return null; }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        this.NotifyPropertyChanged("IsSelected");
                    }
                }
            }
            private bool _isSelected;


            public bool IsVisible
            {
                get { return _isVisible; }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        this.NotifyPropertyChanged("IsVisible");
                    }
                }
            }
            /// <summary>
            /// Items start visible and matching, before any filter is set.
            /// </summary>
            private bool _isVisible = true;

            public bool IsEnabled
            {
                get { return true; }
            }

            public string HelpKeyword
            {
                get { return "MotionPerfect/EtherCAT_ESI_Import"; }
            }

            public string Comment
            {
                get { return _entry.Name; }
            }

            public string Description
            {
                get { return _entry.Name; }
            }

            public IFindReplaceTextParams Filter
            {
                get { return _filter; }
                set
                {
                    // MatchesFilter is recomputed only when a different filter object is assigned.
                    // Changing SearchString on the same object does not refresh it.
                    if (object.ReferenceEquals(_filter, value) == false)
                    {
                        _filter = value;
                        this.NotifyPropertyChanged("Filter");
                        // A null filter, or one with an empty or whitespace search string, shows
                        // every item. Matching is case-insensitive on the
                        // "address - name" text.
                        _matchesFilter = _filter == null ||
                                         string.IsNullOrWhiteSpace(_filter.SearchString) ||
                                         Name.ToUpperInvariant().Contains(_filter.SearchString.ToUpperInvariant());
                        this.NotifyPropertyChanged("MatchesFilter");
                    }
                }
            }
            private IFindReplaceTextParams _filter;

            public bool MatchesFilter
            {
                get { return _matchesFilter; }
            }

            private bool _matchesFilter = true;

            /// <summary>
            /// DragDrop.DoDragDrop blocks until the drop ends, so the item is deselected only after
            /// that. The payload is the ObjectEntry itself, which is what OnDropEntry reads for a
            /// copy drop.
            /// </summary>
            public void DoDragDrop(DependencyObject source)
            {
                DragDrop.DoDragDrop(source, _entry, DragDropEffects.Copy);
                this.IsSelected = false;
            }
        }

        /// <summary>
        /// With no parameter the command is enabled. Otherwise it follows the mapping's IsUsed, so
        /// menu items for unused channels are greyed out.
        /// </summary>
        private void Cmd_AddTo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter == null ||
                            (
                                e.Parameter as PDOMapping).IsUsed;
        }
        private void Cmd_AddTo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PDOMapping mapping = e.Parameter as PDOMapping;
            // Checks IsUsed and IsFixed again at execution. The entry is always appended (-1),
            // since a context menu gives no drop row.
            if (mapping.IsUsed && !mapping.IsFixed)
            {
                PdoComponent component = ((sender as ContextMenu).DataContext as PdoComponent);
                if (component != null)
                {
                    AddEntry(mapping, component.Entry, -1);
                }
            }
        }

        /// <summary>
        /// The index is written as 0x plus four uppercase hex digits, and the sub-index as a
        /// decimal string. The entry is appended first and then moved. Example: with 5 entries and
        /// insertPos 2, the new entry lands at index 5 and is then moved from 5 to 2. An
        /// out-of-range insertPos leaves it at the end.
        /// </summary>
        private void AddEntry(IPDOList config, ObjectEntry entry, int insertPos)
        {
            Pdo pdo = config.AddEntry(new Pdo(string.Format("0x{0:X4}", Pdo.ParseAddressIndex(entry.Address)), Pdo.ParseAddressSubIndex(entry.Address).ToString(),
                    entry.BitLen, entry.BitLen, entry.Name, string.Empty, entry.DataType, "0", false, config));

            if (insertPos >= 0 && insertPos < config.Entries.Count())
                config.MoveEntry(config.Entries.Count() - 1, insertPos);

            // Called after any move, so the refreshed info reflects the entry's final position.
            pdo.UpdatePdoInfo();
        }

        /// <summary>
        /// The sender is a content element such as an inline run, so the popup is anchored to its
        /// parent FrameworkElement and opened just below it.
        /// </summary>
        private void OnMapping_Click(object sender, RoutedEventArgs e)
        {
            FrameworkContentElement fce = sender as FrameworkContentElement;
            if (fce != null)
            {
                Pdo pdo = fce.DataContext as Pdo;
                if (pdo != null)
                {
                    System.Windows.Controls.Primitives.Popup popup = new PdoMappingPopupEditor(pdo);
                    popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    popup.PlacementTarget = fce.Parent as FrameworkElement;
                    popup.IsOpen = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Stores the toolbox layout string in the application setting ToolBoxConfig, and passes
        /// "PDOSyncManager" to the base config.
        /// </summary>
        internal class PDOToolBoxConfig : ToolBoxContentControl.ToolBoxContentConfig
        {
            public PDOToolBoxConfig()
                : base("PDOSyncManager")
            {
            }

            public override string ConfigString
            {
                get => Settings.Default.ToolBoxConfig;
                set => Settings.Default.ToolBoxConfig = value;
            }

            /// <summary>
            /// Settings.Default.Save writes the setting to the user settings store, so the layout
            /// persists across runs.
            /// </summary>
            protected override void CommitChanges()
            {
                Settings.Default.Save();
            }
        }
    }
}
