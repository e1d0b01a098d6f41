/*
 * Shows controller table or VR values grouped under user-defined address ranges, keeps the visible
 * values refreshed, and lets the user edit values, protection and descriptions. The control owns a
 * MyTool that holds the ranges in address order and a flat grouped entry list whose indexes match
 * the grid rows. Scrolling works out which rows are visible, and those rows become the fetchable
 * set. MyTool allocates controller parameter blocks for exactly those addresses and pushes each
 * update back into the entries. While a value cell is open, controller updates to that entry are
 * held back and applied when the edit ends. Ranges and view settings round-trip through XML, and
 * wizards move descriptions to and from CSV files.
 */
namespace Jalvador.PlugIns.TableViewer.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.TABLE;
    using Jalvador.SharedLibrary.Properties;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Functionalities;
    using Jalvador.SharedLibrary.StartupProgram.Generators;
    using Jalvador.SharedLibrary.Themes;
    using Jalvador.SharedLibrary.XSD;
    using Jalvador.Themes;

    public partial class TableViewerControl : UserControl, IToolControl, IHelp
    {
        /// <summary>
        /// Names of the XML elements and attributes used for saved ranges. _keyDescription is also
        /// the per-entry property name in the remote project data repository and the change name
        /// raised by DataRange.Description. _keyShowDescriptions is also the change name raised by
        /// MyTool.ShowDescriptions, and _keyIsExpanded is compared against the IsExpanded change of
        /// a range.
        /// </summary>
        private const string _keyRanges = "Ranges";
        private const string _keyRange = "Range";
        private const string _keyStartAddress = "StartAddress";
        private const string _keyEndAddress = "EndAddress";
        private const string _keyIsExpanded = "IsExpanded";
        private const string _keyDescription = "Description";
        private const string _keyShowDescriptions = "ShowDescriptions";

        /// <summary>
        /// Fixed at construction. It selects VR variables instead of table entries for every
        /// controller call, and also picks the title, help keyword and factory.
        /// </summary>
        private readonly bool _isVR;
        private MyTool _tool;
        /// <summary>
        /// The entry whose value cell is being edited, or null. OnBeginningEdit or the advanced
        /// editor sets it, the end of the edit clears it, and UpdateEntryValue writes the popup
        /// result into it.
        /// </summary>
        private MyDataEntry _edited;

        private static readonly Type _myType = typeof(TableViewerControl);
        /// <summary>
        /// Default floating size for new viewer windows, shared by both factories.
        /// </summary>
        private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 200,
            fheight = 600
        };

        /// <summary>
        /// One factory per mode, created once per process. The constructor picks one by isVR, and
        /// the menu and toolbar helpers below refer to these fields directly.
        /// </summary>
        private static readonly TableViewerToolFactory _factoryTable = new TableViewerToolFactory(false);
        private static readonly TableViewerToolFactory _factoryVR = new TableViewerToolFactory(true);

        /// <summary>
        /// Keys under which each mode's menu item and toolbar button are registered with the main
        /// window. InstallUIComponents and CreateDescription must use the same keys.
        /// </summary>
        private const string MenuToolsTableViewerTableKey = "MainWindow.Menu.Tools.TableViewerTable";
        private const string ToolbarTableViewerTableKey = "MainWindow.ToolBar.TableViewerTable";

        private const string MemuToolsTableViewerVRKey = "MainWindow.Menu.Tools.TableviewerVR";
        private const string ToolbarTableViewerVRKey = "MainWindow.ToolBar.TableViewerVR";

        /// <summary>
        /// Keys of the menu item and toolbar button templates in the plug-in resource dictionary,
        /// one pair per mode.
        /// </summary>
        private const string MenuToolsTableResourceKey = "miTableViewerTable";
        private const string ToolbarButtonTableResourceKey = "btnTableViewerTable";

        private const string MenuToolsVRResourceKey = "miTableViewerVR";
        private const string ToolbarButtonVRResourceKey = "btnTableViewerVR";

        /// <summary>
        /// Registers creators for the menu item and toolbar button of one mode only. The resource
        /// lookup sits inside the lambdas, so it runs when the factory calls the creator, not here.
        /// TableViewerToolFactory.OnApplyConfiguration calls this with the settings it found for
        /// the configured key.
        /// </summary>
        private static void InstallUIComponents(bool isVR, IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            if (isVR)
            {
                _factoryVR.AddUICreator("MainWindow.Menu.Tools", MemuToolsTableViewerVRKey, () => MyResources[MenuToolsVRResourceKey], fConfiguration, settings);
                _factoryVR.AddUICreator("MainWindow.ToolBar", ToolbarTableViewerVRKey, () => MyResources[ToolbarButtonVRResourceKey], fConfiguration, settings);
            }
            else
            {
                _factoryTable.AddUICreator("MainWindow.Menu.Tools", MenuToolsTableViewerTableKey, () => MyResources[MenuToolsTableResourceKey], fConfiguration, settings);
                _factoryTable.AddUICreator("MainWindow.ToolBar", ToolbarTableViewerTableKey, () => MyResources[ToolbarButtonTableResourceKey], fConfiguration, settings);
            }
        }

        private static ResourceDictionary MyResources
        {
            get { return TableViewerResourceDictionary.Instance; }
        }

        public static ToolFactory FactoryTable
        {
            get { return _factoryTable; }
        }

        public static ToolFactory FactoryVR
        {
            get { return _factoryVR; }
        }

        public bool IsVR
        {
            get { return _isVR; }
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// The setter writes through to the tool only when the value actually changes.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _tool.IsReadOnly; }

            internal set
            {
                if (_tool.IsReadOnly != value)
                {
                    _tool.IsReadOnly = value;
                }
            }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        /// <summary>
        /// Help topic made from a fixed prefix and a mode-specific suffix, so the VR and table
        /// viewers open different help pages.
        /// </summary>
        public string HelpKeyword
        {
            get { return "MotionPerfect/" + (IsVR ? "VR_Viewer" : "Table_Viewer"); }
        }

        /// <summary>
        /// True when no deferred fetch-set update is queued. DefferUpdateFetchables clears it while
        /// a dispatcher callback is pending, so a burst of scroll or collection events queues only
        /// one callback.
        /// </summary>
        private bool _noDefferredInit = true;

        /// <summary>
        /// The named columns and XAML resources exist only after InitializeComponent, so
        /// UpdateColumns and the converter lookups come after it. The timer is created after the
        /// tool, but the tool already forwards entry-collection changes to DefferUpdateFetchables.
        /// That method returns early while the timer is still null.
        /// </summary>
        public TableViewerControl(bool isVR)
        {
            this._isVR = isVR;
            _tool = new MyTool(this, isVR ? _factoryVR : _factoryTable);
            Tool.Title = isVR ? Localizable.TitleVRViewer : Localizable.TitleTableViewer;
            InitializeComponent();

            // Each deferred request restarts this timer, so the visible-row set is recomputed only
            // after 500 ms without new scroll or list changes.
            _timerUpdateFetchables = new DispatcherTimer();
            _timerUpdateFetchables.Interval = TimeSpan.FromMilliseconds(500);
            _timerUpdateFetchables.Tick += OnTimerUpdateFetchables_Tick;

            // The value, foreground and background converters declared in XAML get the tool as
            // their provider. Each one is optional and is skipped if its resource is missing.
            var c = TryFindResource("ValueAndStateConverter") as ValueAndStateConverter;
            if (c != null)
            {
                c.ConverterProvider = _tool;
            }

            var c1 = TryFindResource("ValueForegroundConverter") as BackgroundForegroundConverter;
            if (c1 != null)
            {
                c1.ConverterProvider = _tool;
            }

            var c2 = TryFindResource("ValueBackgroundConverter") as BackgroundForegroundConverter;
            if (c2 != null)
            {
                c2.ConverterProvider = _tool;
            }

            UpdateColumns();

            // When HasTableRanges changes, focus moves to the New Range button if the last range
            // is gone.
            _tool.PropertyChanged += _tool_PropertyChanged;
            var controller = this.Tool.Controller;
            // Removing before adding keeps exactly one subscription. OnHibernate detaches it
            // again.
            controller.TableProtectChanged -= TableProtectChanged;
            controller.TableProtectChanged += TableProtectChanged;

            SetFocusIfNecessary();

            // Adds one key binding per value presenter: its shortcut runs that presenter's
            // converter command with this control as the parameter, anywhere inside the control.
            foreach (var valuePresenter in _tool.ValuePresenters)
            {
                this.InputBindings.Add(new InputBinding(valuePresenter.ConverterCommand, valuePresenter.Shortcut) { CommandParameter = this });
            }
        }

        /// <summary>
        /// Protection changed for addresses e.Start to e.End inclusive. Only entries inside that
        /// span raise IsReadOnly, which makes MyDataEntry.IsReadOnly query the protection heap
        /// again.
        /// </summary>
        private void TableProtectChanged(object sender, TableProtectEventArgs e)
        {
            foreach (MyDataEntry entry in _tool.Entries.Where(x => e.Start <= x.Address && x.Address <= e.End))
            {
                entry.RaiseIsReadOnlyChanged();
            }
        }


        private void _tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasTableRanges")
                SetFocusIfNecessary();
        }

        /// <summary>
        /// Runs at Background priority, so focus is set after pending layout and binding work. The
        /// range check runs when the callback executes, not when it is queued, so it sees the
        /// ranges as they are at that moment.
        /// </summary>
        private void SetFocusIfNecessary()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                if (!_tool.HasTableRanges)
                {
                    this.btnNewRange.Focus();
                    Keyboard.Focus(this.btnNewRange);
                }
            }));
        }

        /// <summary>
        /// Every non-edited entry is marked as fetching first so stale values show as pending. Then
        /// a full read of all allocated blocks is queued.
        /// </summary>
        private void btnManualUpdate_Click(object sender, RoutedEventArgs e)
        {
            _tool.SetAllValuesToFetching();
            _tool.AsyncUpdate(true);
        }

        private void btnPeriodicUpdate_Checked(object sender, RoutedEventArgs e)
        {
            _tool.ActivatePeriodicUpdate();
        }

        private void btnPeriodicUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            _tool.DeactivatePeriodicUpdate();
        }

        /// <summary>
        /// Returns false if the user declined an overlap warning, otherwise true. Entries of
        /// oldRange are ignored so an edited range does not overlap itself; entries of all other
        /// ranges inside the new span are counted. For a new range 10..15, End minus Start is 5. An
        /// existing range 0..20 adds six entries, so the complete-overlap text is shown. An
        /// existing 14..20 adds two, so the partial text is shown. Only Yes continues; No and
        /// Cancel both reject.
        /// </summary>
        private bool CheckRange(TableRangeEditDlg.IRange oldRange, TableRangeEditDlg.IRange newRange)
        {
            int nOverlap = _tool.Entries.Count(entry => entry.Range != oldRange && entry.Address >= newRange.StartAddress && entry.Address <= newRange.EndAddress);

            if (nOverlap > 0)
            {
                if (nOverlap > newRange.EndAddress - newRange.StartAddress)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
                        Localizable.MsgRangeOverlap, Localizable.MsgNewRangeOverlappedCompletely,
                        Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel, Pelrorix.Windows.Controls.TaskDialogResult.None, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                        return false;
                }
                else
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
                        Localizable.MsgRangeOverlap, Localizable.MsgNewRangeOverlappedPartially,
                        Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel, Pelrorix.Windows.Controls.TaskDialogResult.None, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create a new  table range
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewRange_Click(object sender, RoutedEventArgs e)
        {
            // Create a new range dialog box
            TableRangeEditDlg d = new TableRangeEditDlg(_tool.MaxAddress, _isVR, false, 0, 0, String.Empty, TableRangeEditDlg.DefaultSelectedValue.None);
            // Only an accepted dialog changes anything; the focus check at the end runs either
            // way.
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, d, true, WindowLocation.LastWindowActivated) == true)
            {
                var range = d.MyRange;
                // A 2D grid range is not added to this list. Instead it opens a separate grid tool
                // of the same mode with the chosen start, rows, columns and description. That tool
                // copies this viewer's CanOpen rule and read-only state.
                if (range.Is2DGrid)
                {
                    TableViewer2DGridControl.MyFactory factory = null;
                    if (_isVR)
                    {
                        factory = TableViewer2DGridControl.FactoryVR;
                    }
                    else
                    {
                        factory = TableViewer2DGridControl.FactoryTABLE;
                    }
                    if (factory != null)
                    {
                        ToolFactory myFactory = _isVR ? TableViewerControl.FactoryVR : TableViewerControl.FactoryTable;

                        factory.CanOpen = myFactory.CanOpen;

                        TableViewer2DGridControl ctrl = TableViewer2DGridControl.OpenTool(factory, range.StartAddress, range.NumRows, range.NumColumns, range.Description) as TableViewer2DGridControl;
                        ctrl.IsReadOnly = _tool.IsReadOnly;
                    }
                }
                else
                    AddRange(d.MyRange);
            }

            SetFocusIfNecessary();
        }

        private void DeleteRange_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's DataContext is the DataRange of its header row; any other sender
            // is ignored.
            var feSender = sender as FrameworkElement;
            var range = feSender == null ? null : feSender.DataContext as DataRange;

            if (range == null)
                return;

            _tool.DeleteRange(range);
            SetFocusIfNecessary();
        }

        private void EditRange_Click(object sender, RoutedEventArgs e)
        {
            EditRange(sender, TableRangeEditDlg.DefaultSelectedValue.None);
        }


        private void EditDescription_Click(object sender, RoutedEventArgs e)
        {
            EditRange(sender, TableRangeEditDlg.DefaultSelectedValue.Description);
        }

        /// <summary>
        /// Shared by Edit Range and Edit Description; the second only preselects the description
        /// field in the dialog. A DataRange builds its entry array once, so a change of start or
        /// end deletes the range and adds a new one. The new range keeps the old expanded state and
        /// is inserted at its sorted position. A description-only change edits the existing range
        /// in place, so its entries and their values stay.
        /// </summary>
        private void EditRange(object sender, TableRangeEditDlg.DefaultSelectedValue defaultSeletedValue)
        {
            var feSender = sender as FrameworkElement;
            var range = feSender == null ? null : feSender.DataContext as DataRange;

            if (range == null)
                return;

            // Create a new range dialog box
            TableRangeEditDlg d = new TableRangeEditDlg(_tool.MaxAddress, _isVR, true, range.StartAddress, range.EndAddress, range.Description, defaultSeletedValue);
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, d, true, WindowLocation.LastWindowActivated) == true)
            {
                // The old range is passed so its own entries do not count as overlap. Declining
                // the warning leaves the range untouched.
                if (!CheckRange(range, d.MyRange))
                    return;

                if (ValueRangeIsChanged(range, d.MyRange))
                {
                    // Delete old range
                    bool wasExpanded = range.IsExpanded;
                    _tool.DeleteRange(range);

                    // Create new range
                    _tool.AddRange(new DataRange(_tool, d.MyRange, wasExpanded));
                }
                else
                {
                    range.Description = d.MyRange.Description;
                }
            }
        }

        /// <summary>
        /// Only the address bounds are compared, so a description change alone is not a range
        /// change. The same object passed twice is never a change.
        /// </summary>
        private static bool ValueRangeIsChanged(TableRangeEditDlg.IRange oldRange, TableRangeEditDlg.IRange newRange)
        {
            if (oldRange == newRange)
                return false;

            if (oldRange.StartAddress != newRange.StartAddress
                || oldRange.EndAddress != newRange.EndAddress)
                return true;

            return false;
        }

        /// <summary>
        /// Writes one value to the edited address and to every selected row, putting the edited
        /// address first if it is not selected. For example, editing 12 while 20 and 21 are
        /// selected writes 12, 20 and 21. VR writes stop at the first failed command. Table writes
        /// skip protected addresses with a log line but also stop at the first failed command. If
        /// the loop finishes, a full re-read follows so the grid shows the controller's values.
        /// </summary>
        private void SetValueToThisAndSelected(int address, double dValue)
        {
            var selectedItems = __dgTable.SelectedItems.OfType<MyDataEntry>();

            var selectedAddresses = selectedItems.Select(tde => tde.Address).ToList();

            if (!selectedAddresses.Contains(address))
                selectedAddresses.Insert(0, address);

            // Off to do the communications

            _tool.AsyncHelper.AddAction(context =>
            {
                // The controller can be gone by the time the queued action runs; then nothing is
                // written.
                var controller = Tool.Controller;
                if (controller == null)
                    return;

                if (_isVR)
                {
                    foreach (var addr in selectedAddresses)
                    {
                        var spec = new SystemVariable.InfoWithParam_t("VR", addr)
                        {
                            value = Command.ToStringForController(dValue)
                        };

                        if (!SystemVariable.ExecuteSet(controller.CommandQueue, spec, context))
                        {
                            Logger.LogMessage(LogMessageType.Error, Localizable.ErrValueUpdate + ": " + context.ErrorStringOrCancelReason());
                            return;
                        }
                    }
                }
                else
                {
                    foreach (var addr in selectedAddresses)
                    {
                        // Protection is checked here for each address, because the check in
                        // OnBeginningEdit only covers edits with a single selected row.
                        if (!TableRangeHeap.Instance.CheckIfAvailable(addr, 1, false))
                        {
                            Logger.LogMessage(LogMessageType.Error, String.Format(Localizable.StrTableValueOnAddress_0_IsProtected_, addr));
                            continue;
                        }

                        var spec = new RangeSet_t(addr, dValue);

                        if (!ExecuteSet(controller.CommandQueue, spec, context))
                        {
                            Logger.LogMessage(LogMessageType.Error, Localizable.ErrValueUpdate + ": " + context.ErrorStringOrCancelReason());
                            return;
                        }
                    }

                }

                _tool.GetValues(true, context);
            }, 2);
        }

        /// <summary>
        /// Starts editing the current cell; OnBeginningEdit decides whether that is allowed.
        /// </summary>
        private void SetValue_Click(object sender, RoutedEventArgs e)
        {
            __dgTable.BeginEdit();
        }

        /// <summary>
        /// The clicked element must belong to a range, but the queued update is a full update of
        /// all blocks, not of this range alone.
        /// </summary>
        private void UpdateRange_Click(object sender, RoutedEventArgs e)
        {
            var feSender = sender as FrameworkElement;
            var range = feSender == null ? null : feSender.DataContext as DataRange;
            if (range == null)
                return;

            _tool.AsyncUpdate(true);
            return;
        }

        /// <summary>
        /// Edits are refused by default and allowed only by the last line, so every early return
        /// cancels. Header rows, with address -1, are never editable. A value edit needs a writable
        /// entry whose state is Normal. For a single selected table row, the protection heap is
        /// also queried on a worker with a timeout, and a protected address shows an error. An
        /// accepted value edit marks the entry as edited so controller updates are held back. Other
        /// columns pass straight through.
        /// </summary>
        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;

            var entry = e.Row.DataContext as MyDataEntry;

            if (entry == null || entry.Address < 0)
                return;

            if (e.Column == __columnValue && entry.IsReadOnly)
            {
                e.Cancel = true;
                return;
            }

            if (e.Column == __columnValue)
            {
                if (entry.State != ToolValueState.Normal)
                    return;

                // Check that we are not editting a protected table value

                if (!IsVR && __dgTable.SelectedItems.Count == 1 && CancelableOperation.ExecuteWithResultInThread(
                    context => TableRangeHeap.Instance.CheckIfAvailable(entry.Address, 1, false),
                    new TimeoutCommunicationsContext(10000), 1000) == false)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this),
                        Localizable.StrReadOnly, Localizable.StrSelectedTableAddressValueIsProtected_, true);
                    return;
                }

                entry.IsEdited = true;
                _edited = entry;
            }




            e.Cancel = false;
        }

        /// <summary>
        /// On commit, the binding group is committed first so tde.Value holds the typed number
        /// before it is sent for this row and the selected rows. Clearing IsEdited then applies any
        /// controller value still held back. A cancelled value edit clears it the same way, so a
        /// controller value that arrived during the edit is then shown.
        /// </summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var tde = e.Row.DataContext as MyDataEntry;

            if (tde == null)
                return;

            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (e.Column == __columnValue)
                {
                    // Without the editing TextBox nothing is committed or sent.
                    var tb = DataGridTextColumnEx.TextBoxFromEditingElement(e.EditingElement);
                    if (tb == null)
                        return;

                    var bg = tb.BindingGroup;
                    if (bg != null)
                        bg.CommitEdit();

                    if (tde != null)
                        SetValueToThisAndSelected(tde.Address, tde.Value);

                    tde.IsEdited = false;
                    _edited = null;
                }
            }
            else if (e.Column == __columnValue)
            {
                tde.IsEdited = false;
                _edited = null;
            }
        }

        #region vertical scrolling support

        /// <summary>
        /// Hash of the DataGrid's own ScrollViewer, looked up on the first scroll event.
        /// ScrollChanged also bubbles up from nested scroll viewers, and only the grid's own viewer
        /// decides which rows are visible.
        /// </summary>
        private int? _dataGridScrollViewerHash = null;
        private DispatcherTimer _timerUpdateFetchables;

        /// <summary>
        /// Horizontal scrolling is ignored because it does not change the visible rows. Vertical
        /// offset, viewport height and extent height changes all do.
        /// </summary>
        private void OnTableScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            var fe = args.OriginalSource as FrameworkElement;

            if (!_dataGridScrollViewerHash.HasValue)
                _dataGridScrollViewerHash = __dgTable.FindVisualChildByType<ScrollViewer>(false)?.GetHashCode();

            if (fe == null || fe.GetHashCode() != _dataGridScrollViewerHash)
                return;

            if (args.VerticalChange != 0.0 || args.ViewportHeightChange != 0.0 || args.ExtentHeightChange != 0.0)
            {
                DefferUpdateFetchables();
            }
        }

        /// <summary>
        /// Coalesces requests: the first call queues one Background dispatcher callback and blocks
        /// further queuing until it runs. That callback restarts the 500 ms timer, so the tick
        /// fires only after requests stop. Nothing is queued while the timer does not exist yet or
        /// the grid has no valid row heights, because visible rows cannot be computed then.
        /// </summary>
        private void DefferUpdateFetchables()
        {
            if (!_noDefferredInit || _timerUpdateFetchables == null || __dgTable.HasValidHeightInfo == false)
                return;

            _noDefferredInit = false;

            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)
            (() =>
            {
                _noDefferredInit = true;
                if (_timerUpdateFetchables.IsEnabled)
                    _timerUpdateFetchables.Stop();
                _timerUpdateFetchables.Start();

            }));
        }

        /// <summary>
        /// The timer is stopped first, so it fires once per pause. The visible rows become the new
        /// fetchable set; rows 40 to 59, for example, give 20 entries. Header entries can be among
        /// them, but Initialise only uses addresses of 0 or more. The update runs on a worker with
        /// a timeout. Cancellation is silent; other errors are logged.
        /// </summary>
        private void OnTimerUpdateFetchables_Tick(object sender, EventArgs args)
        {
            try
            {
                _timerUpdateFetchables.Stop();

                if (__dgTable.HasValidHeightInfo == false)
                    return;

                var dataSource = _tool.Entries;

                var visibleRowRange = __dgTable.GetVisibleRowsRange(dataSource.Count);
                if (!visibleRowRange.IsValid)
                    return;

                // Inclusive count of visible indexes, or zero when the start lies past the end.
                var nVisibleRows = visibleRowRange.StartIndex <= visibleRowRange.EndIndex
                    ? visibleRowRange.EndIndex - visibleRowRange.StartIndex + 1
                    : 0; // that's an empty filtered out range -1 - -1 results here

                var irange = Enumerable.Range(visibleRowRange.StartIndex, nVisibleRows);

                // Distinct works on entry objects, so two ranges covering the same address still
                // give two entries, and both are fetched.
                var newFetchables = irange.OrderBy(ind => ind).Select(i => dataSource[i]).Distinct().ToArray();

                CancelableOperation.ExecuteInThread(oc => _tool.UpdateFetchables(newFetchables),
                    new TimeoutCommunicationsContext(10000), 1000);
            }
            catch (Exception e)
            {
                if (!e.IsCancel())
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// Adds a range after the overlap check; new ranges start expanded.
        /// </summary>
        public void AddRange(TableRangeEditDlg.IRange newRange)
        {
            if (CheckRange(null, newRange))
                _tool.AddRange(new DataRange(_tool, newRange, true));
        }

        /// <summary>
        /// The context menu raises Loaded each time it opens, and this flag stops the presenter
        /// items from being inserted more than once.
        /// </summary>
        private bool _menuItemsInserted = false;

        private void OnGridContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            if (_menuItemsInserted == false)
            {
                _menuItemsInserted = true;

                ToolValueConverterResourceDictionary.InsertPresenterMenuItems(sender as ContextMenu,
                    _tool, this.Resources);
            }
        }

        private void ShowDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            _tool.ShowDescriptions = !_tool.ShowDescriptions;
        }

        /// <summary>
        /// With descriptions shown, the value column sizes to its content. With them hidden, the
        /// value column fills the remaining width with a star size.
        /// </summary>
        internal void UpdateColumns()
        {
            if (_tool.ShowDescriptions)
            {
                __columnDescription.Visibility = Visibility.Visible;
                __columnValue.Width = DataGridLength.Auto;
            }
            else
            {
                __columnDescription.Visibility = Visibility.Collapsed;
                __columnValue.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
            }
        }

        // Commands
        private void Cmd_CutDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cut and copy are enabled only for a range whose entries have at least one non-blank
            // description. e.Handled stops the query from travelling further.
            var range = (sender as FrameworkElement)?.DataContext as DataRange;
            e.CanExecute = range != null && range.Entries.Any(de => !string.IsNullOrWhiteSpace(de.Description));
            e.Handled = true;
        }

        private void Cmd_CutDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CopyDescriptionsToClipboard((sender as FrameworkElement)?.DataContext as DataRange, true);
        }

        private void Cmd_CopyDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var range = (sender as FrameworkElement)?.DataContext as DataRange;
            e.CanExecute = range != null && range.Entries.Any(de => !string.IsNullOrWhiteSpace(de.Description));
            e.Handled = true;
        }

        private void Cmd_CopyDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CopyDescriptionsToClipboard((sender as FrameworkElement)?.DataContext as DataRange, false);
        }

        /// <summary>
        /// Paste needs a range under the command source and descriptions on the clipboard, as
        /// reported by Commands.HasDescriptionSetInClipboard.
        /// </summary>
        private void Cmd_PasteDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var range = (sender as FrameworkElement)?.DataContext as DataRange;

            e.CanExecute = range != null && Commands.HasDescriptionSetInClipboard();
            e.Handled = true;
        }

        private void Cmd_PasteDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PasteDescriptionsFromClipboard((sender as FrameworkElement)?.DataContext as DataRange);
        }

        /// <summary>
        /// From a range header's context menu the whole range is set. From anywhere else the
        /// selected rows are set, grouped into consecutive runs by MyTool. Only the boolean true
        /// protects; any other parameter, including null, unprotects.
        /// </summary>
        private void Cmd_TableProtect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is ContextMenu menu && menu.DataContext is DataRange range)
            {
                _tool.SetRangeProtectedLevel(range, e.Parameter as bool? == true);
                return;
            }

            var entries = __dgTable.SelectedItems.OfType<MyDataEntry>();
            if (entries != null && entries.Any())
            {
                _tool.SetValueProtectedLevel(entries.ToArray(), e.Parameter as Boolean? == true);
            }
        }

        public static readonly RoutedCommand Cmd_TableProtect = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrTableProtectRange, "Cmd_TableProtect", typeof(TableViewerControl));

        /// <summary>
        /// Enabled when the grid has a selection or the command comes from a range header.
        /// </summary>
        private void Cmd_CopyAsBasic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __dgTable.SelectedItems.Count > 0 || (sender as FrameworkElement)?.DataContext is DataRange;
        }

        public static readonly RoutedCommand Cmd_CopyAsBasic = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrCopyAsBasic, "Cmd_CopyAsBasic", typeof(TableViewer2DGridControl));

        /// <summary>
        /// A range header copies all of its entries; otherwise the selected rows are copied.
        /// </summary>
        private void Cmd_CopyAsBasic_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is DataRange range)
            {
                _tool.CopyAsBasic(IsVR, range.Entries.ToArray());
                return;
            }

            var entries = __dgTable.SelectedItems.OfType<MyDataEntry>();
            if (entries != null && entries.Any())
            {
                _tool.CopyAsBasic(IsVR, entries.ToArray());
            }
        }

        /// <summary>
        /// Puts two formats on the clipboard: a DescriptionSet array that keeps one slot per entry,
        /// empty ones included, and plain text with one description per line. Other applications
        /// can therefore paste the text form. Cutting then clears each description inside the lock
        /// from CreateRemoteProjectDataModifiedEventLock. Each cleared description still goes
        /// through the entry setter and UpdateDescription.
        /// </summary>
        private static void CopyDescriptionsToClipboard(DataRange range, bool cut)
        {
            var dataObject = new DataObject();

            dataObject.SetData("DescriptionSet", range.Entries.Select(entry => entry.Description).ToArray());

            var sb = new StringBuilder();
            foreach (var entry in range.Entries)
            {
                sb.AppendLine(entry.Description);
            }

            dataObject.SetText(sb.ToString());

            ClipboardHelper.SafeSetDataObject(dataObject);

            if (cut)
            {
                using (range.Tool.Controller.CreateRemoteProjectDataModifiedEventLock())
                {
                    foreach (var entry in range.Entries)
                        entry.Description = String.Empty;
                }
            }
        }

        /// <summary>
        /// Assigns by position and stops at the shorter list. Three names pasted onto a range of
        /// five entries set the first three and leave the last two unchanged; surplus names are
        /// dropped.
        /// </summary>
        private static void PasteDescriptions(DataRange range, string[] names)
        {
            using (range.Tool.Controller.CreateRemoteProjectDataModifiedEventLock())
            {
                for (int i = 0; i < Math.Min(names.Length, range.Entries.Count); i++)
                    range.Entries[i].Description = names[i];
            }
        }

        /// <summary>
        /// The DescriptionSet array is preferred. Plain text is split on line feeds, and each line
        /// loses a trailing carriage return, so CRLF text works. Text ending in a newline yields a
        /// final empty name: "A\r\nB\r\n" gives A, B and an empty string. With neither format on
        /// the clipboard, nothing is pasted.
        /// </summary>
        private static void PasteDescriptionsFromClipboard(DataRange range)
        {
            string[] names;

            if (Clipboard.ContainsData("DescriptionSet"))
            {
                names = Clipboard.GetData("DescriptionSet") as string[];
            }
            else if (Clipboard.ContainsText())
            {
                names = Clipboard.GetText().Split('\n');
                names = names.Select(ln => ln.TrimEnd('\r')).ToArray();
            }
            else
                return;

            PasteDescriptions(range, names);
        }

        /// <summary>
        /// Import and export are always enabled; without a range under the source, the wizard works
        /// on all ranges.
        /// </summary>
        private void Cmd_ImportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// The whole modal wizard, including its apply step, runs inside the lock from
        /// CreateRemoteProjectDataModifiedEventLock. The range under the source element, if any,
        /// becomes the only range the import preview covers.
        /// </summary>
        private void Cmd_ImportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            using (_tool.Controller.CreateRemoteProjectDataModifiedEventLock())
            {
                DataRange selectedRange = null;

                FrameworkElement source = e.Source as FrameworkElement;
                if (source != null)
                {
                    selectedRange = source.DataContext as DataRange;
                }

                var wizard = CreateImportNamesWizard(_tool.TableRanges, selectedRange);
                MPSingletons.MainWindow.ShowChildDialog(e.Source as FrameworkElement, wizard, true, WindowLocation.LastWindowActivated);
            }
        }

        private void Cmd_ExportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Cmd_ExportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            DataRange selectedRange = null;

            FrameworkElement source = e.Source as FrameworkElement;
            if (source != null)
            {
                selectedRange = source.DataContext as DataRange;
            }

            var wizard = CreateExportNamesWizard(_tool.TableRanges, selectedRange);
            MPSingletons.MainWindow.ShowChildDialog(e.Source as FrameworkElement, wizard, true, WindowLocation.LastWindowActivated);
        }

        /// <summary>
        /// Marking ToolTipOpening as handled stops the tooltip from being shown.
        /// </summary>
        private void Button_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sorts the addresses into a new array and splits them into runs of consecutive values,
        /// returned as (start, length) pairs. Example: 9, 3, 10, 4, 5 sorts to 3, 4, 5, 9, 10 and
        /// gives (3, 3) and (9, 2). Null or empty input gives an empty list.
        /// </summary>
        internal static List<Tuple<int, int>> GetRanges(int[] entriesAddress)
        {
            var ranges = new List<Tuple<int, int>>();
            if (entriesAddress != null && entriesAddress.Any())
            {
                entriesAddress = entriesAddress.OrderBy(x => x).ToArray();

                int length = 1;
                int start = entriesAddress.First();

                for (int i = 1; i < entriesAddress.Length; i++)
                {
                    if (entriesAddress[i - 1] == entriesAddress[i] - 1)
                    {
                        length++;
                    }
                    else
                    {
                        ranges.Add(Tuple.Create(start, length));
                        length = 1;
                        start = entriesAddress[i];
                    }
                }

                // The loop only closes a run when the next address breaks it, so the last run is
                // added here.
                ranges.Add(Tuple.Create(start, length));
            }
            return ranges;
        }

        /// <summary>
        /// Open edit popup window
        /// </summary>
        private void __columnValue_BeginAdvancedEdit(object sender, EventArgs e)
        {
            // The sender's DataContext is the editing TextBox. If no edit is open, the TextBox's
            // entry is marked as edited here, except header rows. The shown text is converted back
            // to a double with the current presenter in invariant culture, or kept as raw text if
            // the presenter returns UnsetValue. The popup then opens below the sender and reports
            // through UpdateEntryValue.
            var condition = sender as FrameworkElement;
            if (condition != null)
            {
                var textbox = condition.DataContext as TextBox;
                if (textbox != null)
                {
                    if (_edited == null)
                    {
                        var entry = textbox.DataContext as MyDataEntry;
                        if (entry == null || entry.Address < 0)
                            return;
                        entry.IsEdited = true;
                        _edited = entry;
                    }

                    string prefix;
                    if (_isVR)
                    {
                        prefix = string.Format(Localizable.StrEdit_0_value, Localizable.StrVR);
                    }
                    else
                    {
                        prefix = string.Format(Localizable.StrEdit_0_value, Localizable.StrTABLE);
                    }

                    var text = _tool.CurrentValuePresenter.ConvertBack(textbox.Text, typeof(double), null, System.Globalization.CultureInfo.InvariantCulture);
                    if (text.Equals(DependencyProperty.UnsetValue))
                    {
                        text = textbox.Text;
                    }
                    var rawValue = new Jalvador.CustomControlsLib.ViewModels.ValueModel(text, typeof(double), false);

                    var popup = new Jalvador.CustomControlsLib.ValueEditorPopup(prefix, rawValue, UpdateEntryValue, _tool.CurrentValuePresenter.Mask);
                    popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    popup.PlacementTarget = condition;
                    popup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="value"></param>
        public void UpdateEntryValue(Jalvador.CustomControlsLib.ViewModels.IRawValueModel value)
        {
            // Only double results are applied, and only while an edit is open. Committing the grid
            // edit then raises OnCellEditEnding, which sends the value to the controller.
            if (value.ValueType == typeof(double) && _edited != null)
            {
                _edited.Value = (double)((Jalvador.CustomControlsLib.ViewModels.ValueModel)value).Value;
                __dgTable.CommitEdit();
            }
        }

        /// <summary>
        /// Holds the ranges sorted by start address and the grouped entry list, and owns the
        /// controller parameter blocks for the visible entries. _blocksLock guards the block array
        /// and the fetchable set across the UI thread, worker threads and the async queue.
        /// _cancelUpdate lets AsyncInit interrupt a value read already in progress.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<TableViewerControl>, IToolWithSelectablePresenter
        {
            private int _maxAddress;
            private bool _showDescriptions;
            private readonly bool _showDescriptionsDefault;
            private IToolValueConverter _currentValuePresenter;
            private bool _cancelUpdate;
            private bool _updatingDescriptions;
            private IParamBlock[] _blocks;
            /// <summary>
            /// Entries of the visible rows. Blocks are built for their addresses only, so
            /// scrolled-out rows are not read and are put back to fetching.
            /// </summary>
            private MyDataEntry[] _fetchables;

            private List<DataRange> _tableRanges = new List<DataRange>();
            /// <summary>
            /// Groups come in pairs per range: a one-entry header group (DataRange.Me), followed by
            /// the range's entries group while it is expanded.
            /// </summary>
            private GroupList<MyDataEntry> _entries = new GroupList<MyDataEntry>();
            /// <summary>
            /// All known presenters. User settings store the current one as an index into this
            /// list, so the order of the list matters.
            /// </summary>
            private List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.EnumValuePresenters(ValuePresenterMask.All));
            private readonly object _blocksLock = new object();

            public int MaxAddress
            {
                get { return _maxAddress; }
                set
                {
                    _maxAddress = value;
                    NotifyPropertyChanged("MaxAddress");
                }
            }

            public bool ShowDescriptions
            {
                get { return _showDescriptions; }
                set
                {
                    if (_showDescriptions != value)
                    {
                        _showDescriptions = value;
                        NotifyPropertyChanged(_keyShowDescriptions);
                        _control.UpdateColumns();
                    }
                }
            }

            public bool HasTableRanges
            {
                get { return _tableRanges != null && _tableRanges.Any(); }
            }

            public IList<DataRange> TableRanges
            {
                get { return _tableRanges; }
            }

            public IList<MyDataEntry> Entries
            {
                get { return _entries; }
            }

            /// <summary>
            /// Descriptions are shown by default only in VR mode, and saved settings record
            /// ShowDescriptions only when it differs from that default. Read-only comes from the
            /// factory's ReadOnly functionality setting. Any change to the entry list schedules a
            /// new fetch set.
            /// </summary>
            internal MyTool(TableViewerControl control, ToolFactory factory)
                : base(control, factory)
            {
                CurrentValuePresenter = ValuePresenters.ElementAt(0);
                _showDescriptions = _showDescriptionsDefault = control._isVR;
                IsReadOnly = factory.IsSettingsChecked(factory.CreateToolName(), factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ReadOnly));
                _entries.CollectionChanged += (o, e) => _control.DefferUpdateFetchables();
            }

            public IEnumerable<IToolValueConverter> ValuePresenters
            {
                get { return _valuePresenters; }
            }

            /// <summary>
            /// Raising Value on every entry makes bindings run the converters again, so values are
            /// redrawn in the new presentation without a controller read.
            /// </summary>
            public IToolValueConverter CurrentValuePresenter
            {
                get { return _currentValuePresenter; }
                set
                {
                    if (_currentValuePresenter != value)
                    {
                        _currentValuePresenter = value;
                        NotifyPropertyChanged("CurrentValuePresenter");

                        if (Entries != null)
                        {
                            foreach (var entry in Entries)
                                entry.RaiseValueChanged();
                        }
                    }
                }
            }

            /// <summary>
            /// Reapplies read-only when the factory's functionality configuration changes, using
            /// the accessibility of its ReadOnly functionality key.
            /// </summary>
            private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
            {
                var factory = sender as ToolFactory;
                IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ReadOnly));
            }

            /// <summary>
            /// Runs when the tool becomes active. Handlers are removed before being added, so
            /// repeated wake-ups never double them. MaxAddress is the last valid index: 1000 table
            /// entries give 999.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                Jalvador.PlugIns.TableViewer.Properties.Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                Jalvador.PlugIns.TableViewer.Properties.Settings.Default.PropertyChanged += Settings_PropertyChanged;

                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettings_PropertyChanged;
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged += SharedLibSettings_PropertyChanged;

                var memory = ((baseController_t)Controller.StaticData).Memory;
                MaxAddress = (int)(_control._isVR ? (uint)memory.MaxVRs : memory.MaxTableEntries) - 1;

                (_control._isVR ? FactoryVR : FactoryTable).OnFunctionalityConfigurationChanged += FunctionalityConfigurationChangeHandler;
            }

            /// <summary>
            /// Undoes OnWakeUp's subscriptions and releases the parameter blocks on a worker with a
            /// timeout. A cancelled release is ignored; any other error propagates before
            /// base.OnHibernate runs.
            /// </summary>
            protected override void OnHibernate()
            {
                Jalvador.PlugIns.TableViewer.Properties.Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettings_PropertyChanged;
                (_control._isVR ? FactoryVR : FactoryTable).OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;

                try
                {
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        if (!oc.Cancel)
                            Reset(oc);
                    }, new TimeoutCommunicationsContext(10000), 1000);
                }
                catch (Exception ex)
                {
                    if (!ex.IsCancel())
                        throw;
                }

                var controller = Controller;
                if (controller != null)
                    controller.TableProtectChanged -= _control.TableProtectChanged;

                base.OnHibernate();
            }

            /// <summary>
            /// Project settings (userSettings false) hold the ranges and ShowDescriptions, the
            /// latter only when it differs from the mode default. User settings hold the presenter
            /// as its index in _valuePresenters. The result tells whether anything was written, by
            /// the base class or here.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool hasContent = base.ToXml(xeContent, userSettings);

                if (!userSettings)
                {
                    if (_tableRanges != null && _tableRanges.Count > 0)
                    {
                        xeContent.Add(new XElement(_keyRanges, _tableRanges.Select(trd => trd.ToXML())));
                        hasContent = true;
                    }

                    if (_showDescriptions != _showDescriptionsDefault)
                    {
                        xeContent.Add(new XAttribute(_keyShowDescriptions, _showDescriptions));
                        hasContent = true;
                    }
                }
                else
                {
                    xeContent.Add(new XAttribute("DisplayAs", _valuePresenters.IndexOf(CurrentValuePresenter)));
                    hasContent = true;
                }

                return hasContent;
            }

            /// <summary>
            /// Loading project settings replaces all existing ranges rather than merging with them.
            /// The refresh rate comes from the plug-in settings, not from the XML. For user
            /// settings the stored presenter index is clamped: 7 with four presenters selects index
            /// 3, and -2 selects 0.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    PeriodicUpdateRateMS = Jalvador.PlugIns.TableViewer.Properties.Settings.Default.TableViewerRefresh;
                    ShowDescriptions = xeToolContent.GetAttributeValueOrDefault(_keyShowDescriptions, _showDescriptionsDefault);

                    DeleteAllRanges();

                    var xeRanges = xeToolContent.Element(_keyRanges);
                    if (xeRanges != null)
                    {
                        foreach (var xeRange in xeRanges.Elements(_keyRange))
                        {
                            var range = DataRange.FromXML(this, xeRange);
                            if (range != null)
                                AddRange(range);
                        }
                    }
                }
                else
                {
                    int index = Math.Min(Math.Max(xeToolContent.GetAttributeValueOrDefault("DisplayAs", 0), 0), _valuePresenters.Count - 1);
                    CurrentValuePresenter = _valuePresenters[index];
                }
            }

            /// <summary>
            /// Queues a value read on the async queue; full updates use priority 0, partial ones
            /// -1.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(context => GetValues(fullUpdate, context), fullUpdate ? 0 : -1);
            }

            /// <summary>
            /// _cancelUpdate is set at once, so a GetValues loop already running stops at its next
            /// block and OnParamUpdated ignores late updates. The queued action then stops periodic
            /// updates, rebuilds the blocks and clears the flag. It reads all values and restarts
            /// periodic updates if they are enabled.
            /// </summary>
            public void AsyncInit()
            {
                _cancelUpdate = true;

                AsyncHelper.AddAction(context =>
                {
                    DeactivatePeriodicUpdate();
                    Initialise(context);
                    _cancelUpdate = false;
                    GetValues(true, context);

                    if (IsPeriodicUpdateEnabled)
                        ActivatePeriodicUpdate();
                });
            }

            /// <summary>
            /// Releases the old blocks, then allocates blocks for the distinct non-negative
            /// addresses of the fetchable entries. Each block takes at most MaxParams addresses,
            /// written as decimal aliases. For example, 250 addresses with MaxParams 100 give (250
            /// + 99) / 100 = 3 blocks of 100, 100 and 50. An uninitialised handler or zero capacity
            /// is an error; any ApplicationException is logged and Reset leaves no blocks behind.
            /// </summary>
            public void Initialise(ICommunicationsContext context)
            {
                lock (_blocksLock)
                {
                    var controller = _control._tool.Controller;

                    try
                    {
                        Reset(context);

                        var paramBlockHandler = controller.ParamBlockHandler;
                        int maxParams = paramBlockHandler.MaxParams;

                        if (paramBlockHandler.NotInitialised || maxParams == 0)
                            throw new ApplicationException(Localizable.ErrFailedToAllocateResources);

                        // With nothing fetchable no blocks exist afterwards, so IsInitialised
                        // stays false and GetValues does nothing.
                        if (_fetchables == null || _fetchables.Length == 0)
                            return;

                        // aliases is a lazy query over _fetchables; Any, Count and each Skip and
                        // Take enumerate it again.
                        var aliases = _fetchables.Where(entry => entry.Address >= 0).Select(entry => entry.Address.ToString()).Distinct();
                        if (!aliases.Any())
                            return;

                        int nBlocks = (aliases.Count() + maxParams - 1) / maxParams;
                        _blocks = new IParamBlock[nBlocks];

                        var blockType = _control._isVR ? PRMBLK.BlockType_t.VR : PRMBLK.BlockType_t.TABLE;

                        for (int i = 0; i < nBlocks; i++)
                        {
                            var items = new PRMBLK.ItemsList_t(blockType, aliases.Skip(i * maxParams).Take(maxParams).ToArray());

                            IParamBlock block;
                            // OnParamBlockReset detaches both handlers when the block is reset.
                            _blocks[i] = block = paramBlockHandler.AllocateBlock(items, context);
                            block.ParamUpdated += OnParamUpdated;
                            block.BlockReset += OnParamBlockReset;
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        Reset(context);
                    }
                }
            }

            /// <summary>
            /// Releases every block still present. An ApplicationException is logged, and _blocks
            /// is set to null even when a release throws.
            /// </summary>
            public void Reset(ICommunicationsContext context)
            {
                lock (_blocksLock)
                {
                    if (IsInitialised)
                    {
                        try
                        {
                            foreach (var block in _blocks)
                            {
                                if (block != null)
                                    block.ReleaseBlock(context);
                            }
                        }
                        catch (ApplicationException ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                        finally
                        {
                            _blocks = null;
                        }
                    }
                }
            }

            public bool IsInitialised
            {
                get { return _blocks != null; }
            }

            public bool IsUpdatingDescriptions
            {
                get { return _updatingDescriptions; }
            }

            /// <summary>
            /// With allValues, every non-edited entry is marked as fetching first. A failing block
            /// marks its aliases as failed and the loop moves on to the next block. _cancelUpdate
            /// is checked before each block.
            /// </summary>
            public void GetValues(bool allValues, ICommunicationsContext context)
            {
                lock (_blocksLock)
                {
                    if (!IsInitialised)
                        return;

                    if (allValues)
                        SetAllValuesToFetching();

                    foreach (var block in _blocks)
                    {
                        if (_cancelUpdate)
                            return;

                        if (block != null)
                        {
                            try
                            {
                                block.UpdateValues(allValues, context);
                            }
                            catch (ApplicationException ex)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                SetValuesFailed(block.Aliases);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Aliases are the decimal addresses written in Initialise, so they parse back to
            /// addresses. Only changed parameters update entries. Every fetchable entry with that
            /// address is set, for example when two ranges cover it. SetValueFromController holds
            /// the value back for an entry being edited.
            /// </summary>
            private void OnParamUpdated(IParamBlock block, ParamInfo param)
            {
                if (_cancelUpdate)
                    return;

                if (param != null && param.Changed)
                {
                    int address = int.Parse(param.Alias);
                    var entries = _fetchables.Where(e => e.Address == address);

                    if (entries.Count() > 0)
                    {
                        foreach (var entry in entries)
                            entry.SetValueFromController(Command.FromStringFromControllerToDouble(param.Value));
                    }
                }
            }

            /// <summary>
            /// Detaches from the reset block and clears its slot so GetValues and Reset skip it. A
            /// local copy of _blocks is used because Reset can set the field to null in the
            /// meantime.
            /// </summary>
            private void OnParamBlockReset(IParamBlock block)
            {
                var blocks = _blocks;

                block.BlockReset -= OnParamBlockReset;
                block.ParamUpdated -= OnParamUpdated;

                if (blocks != null)
                {
                    int index = Array.IndexOf(blocks, block);
                    if (index >= 0)
                        blocks[index] = null;
                }
            }

            /// <summary>
            /// Ignores a range that is already present. Ranges stay sorted by start, and a new one
            /// goes after any with the same start: with starts 0, 20 and 50, a new range starting
            /// at 20 goes to index 2. In the entry list it goes before the first group whose first
            /// entry's range starts later. Header entries also belong to their range, so header
            /// groups are compared the same way. The header group is inserted first, then the
            /// entries group right after it if the range is expanded.
            /// </summary>
            public void AddRange(DataRange range)
            {
                if (_tableRanges.Contains(range))
                    return;

                range.PropertyChanged -= OnRangePropertyChanged;
                range.PropertyChanged += OnRangePropertyChanged;

                int index = 0;
                while (index < _tableRanges.Count && _tableRanges[index].StartAddress <= range.StartAddress)
                    index++;

                _tableRanges.Insert(index, range);
                NotifyPropertyChanged("HasTableRanges");

                lock (_entries.SyncRoot)
                {
                    index = 0;
                    foreach (IList<MyDataEntry> group in _entries.Groups)
                    {
                        if (group != null && group.Count > 0 && group[0].Range.StartAddress > range.StartAddress)
                            break;
                        index++;
                    }

                    _entries.InsertGroup(index++, range.Me);
                    if (range.IsExpanded)
                        _entries.InsertGroup(index++, range.Entries);
                }
            }

            /// <summary>
            /// Removes the range and both of its groups from the entry list, so its rows leave the
            /// grid.
            /// </summary>
            public void DeleteRange(DataRange range)
            {
                range.PropertyChanged -= OnRangePropertyChanged;
                _tableRanges.Remove(range);
                NotifyPropertyChanged("HasTableRanges");

                lock (_entries.SyncRoot)
                {
                    _entries.RemoveGroup(range.Me);
                    _entries.RemoveGroup(range.Entries);
                }
            }

            /// <summary>
            /// Always deletes the first range until none are left, so the list is never changed
            /// under an enumerator.
            /// </summary>
            private void DeleteAllRanges()
            {
                while (_tableRanges.Count > 0)
                    DeleteRange(_tableRanges[0]);
            }

            /// <summary>
            /// Keeps the entry list in step with expansion: expanding inserts the entries group
            /// right after the range's header group, and collapsing removes it.
            /// </summary>
            private void OnRangePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var range = sender as DataRange;
                if (range == null)
                    return;

                if (e.PropertyName == _keyIsExpanded)
                {
                    if (range.IsExpanded)
                    {
                        lock (_entries.SyncRoot)
                        {
                            int index = _entries.IndexOfGroup(range.Me);
                            if (index >= 0)
                                _entries.InsertGroup(index + 1, range.Entries);
                        }
                    }
                    else
                    {
                        _entries.RemoveGroup(range.Entries);
                    }
                }
            }

            /// <summary>
            /// Descriptions live in the controller's remote project data repository, keyed by the
            /// entry's ItemId; null means none is stored.
            /// </summary>
            public string GetDescription(MyDataEntry source)
            {
                string description;
                if (!Controller.RemoteProjectDataRepository.GetProperty(source.ItemId, _keyDescription, out description))
                    return null;
                return description;
            }

            /// <summary>
            /// An empty description resets the stored property instead of storing an empty string.
            /// The first other entry with the same address, from an overlapping range, gets the
            /// same text. Its setter calls back into this method, and the _updatingDescriptions
            /// flag makes that nested call return at once.
            /// </summary>
            public void UpdateDescription(MyDataEntry source)
            {
                if (_updatingDescriptions)
                    return;

                try
                {
                    _updatingDescriptions = true;

                    string description = source.Description;
                    if (string.IsNullOrEmpty(description))
                        Controller.RemoteProjectDataRepository.ResetProperty(source.ItemId, _keyDescription);
                    else
                        Controller.RemoteProjectDataRepository.SetProperty(source.ItemId, _keyDescription, description);

                    var other = _entries.FirstOrDefault(e => e != source && e.Address == source.Address);
                    if (other != null)
                        other.Description = source.Description;
                }
                finally
                {
                    _updatingDescriptions = false;
                }
            }

            /// <summary>
            /// While the tool is awake, the refresh rate follows the plug-in setting.
            /// </summary>
            private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TableViewerRefresh")
                    PeriodicUpdateRateMS = Jalvador.PlugIns.TableViewer.Properties.Settings.Default.TableViewerRefresh;
            }

            /// <summary>
            /// A change to any of these three shared number-format settings triggers a full
            /// refresh.
            /// </summary>
            private void SharedLibSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "FloatsInNeutralLocale" || e.PropertyName == "WithoutTrailingZeros" || e.PropertyName == "NumDigits")
                    AsyncUpdate(true);
            }

            /// <summary>
            /// If the new set equals the old one, compared both ways with order ignored, there is
            /// nothing to do. Otherwise, entries that left the set and are not being edited go back
            /// to fetching. The set is replaced under the lock, and AsyncInit rebuilds the blocks
            /// outside it. Example: old {A, B, C} and new {B, C, D} set A to fetching and rebuild
            /// blocks for B, C and D.
            /// </summary>
            public void UpdateFetchables(MyDataEntry[] newFetchables)
            {
                lock (_blocksLock)
                {
                    bool newEmpty = newFetchables == null || newFetchables.Length == 0;
                    bool oldEmpty = _fetchables == null || _fetchables.Length == 0;

                    if ((newEmpty && oldEmpty)
                        || (!newEmpty && !oldEmpty && !newFetchables.Except(_fetchables).Any() && !_fetchables.Except(newFetchables).Any()))
                        return;

                    if (_fetchables != null)
                    {
                        IEnumerable<MyDataEntry> dropped = newFetchables != null ? _fetchables.Except(newFetchables) : _fetchables;

                        foreach (var entry in dropped)
                        {
                            if (!entry.IsEdited)
                                entry.State = ToolValueState.Fetching;
                        }
                    }

                    _fetchables = newFetchables;
                }

                AsyncInit();
            }

            /// <summary>
            /// Edited entries keep their state, so an open edit is not disturbed.
            /// </summary>
            public void SetAllValuesToFetching()
            {
                foreach (var entry in _entries)
                {
                    if (!entry.IsEdited)
                        entry.State = ToolValueState.Fetching;
                }
            }

            /// <summary>
            /// Aliases are decimal addresses; matching fetchable entries are marked as failed.
            /// </summary>
            private void SetValuesFailed(IEnumerable<string> addresses)
            {
                foreach (var alias in addresses)
                {
                    int iAddress = int.Parse(alias);
                    var entries = _fetchables.Where(e => e.Address == iAddress);

                    if (entries.Any())
                    {
                        foreach (var entry in entries)
                            entry.State = ToolValueState.Failed;
                    }
                }
            }

            /// <summary>
            /// VR values are dumped one variable at a time. Table values are kept within 0 to
            /// MaxAddress, sorted and grouped into consecutive runs. Each run is dumped from one
            /// shared value array, with the offset advancing by the run length. For example,
            /// addresses 3, 4, 5, 9, 10 give runs (3, 3) and (9, 2), which use values[0..2] and
            /// then values[3..4]. The text goes to the clipboard; an ApplicationException is only
            /// logged.
            /// </summary>
            public void CopyAsBasic(bool isVR, MyDataEntry[] entries)
            {
                try
                {
                    var sb = new StringBuilder();

                    if (isVR)
                    {
                        for (int i = 0; i < entries.Length; i++)
                            VRDump.DumpVariable(line => sb.AppendLine(line), entries[i].Address, entries[i].Value);
                    }
                    else
                    {
                        var validEntries = entries.OrderBy(x => x.Address).Where(entry => entry.Address <= MaxAddress && entry.Address >= 0).ToList();
                        var ranges = GetRanges(validEntries.Select(e => e.Address).ToArray());

                        int offset = 0;
                        double[] values = validEntries.Select(x => x.Value).ToArray();

                        foreach (var range in ranges)
                        {
                            TABLEDump.DumpTableValues(line => sb.AppendLine(line), range.Item1, values, offset, range.Item2,
                                ((baseController_t)Controller.StaticData).Programs.MaxCharsPerLine, 16);
                            offset += range.Item2;
                        }
                    }

                    ClipboardHelper.SafeSetText(sb.ToString());
                }
                catch (ApplicationException ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            /// <summary>
            /// On the async queue, keeps addresses within 0 to MaxAddress, groups them into
            /// consecutive runs and sends one protect command per run with an inclusive end. The
            /// run (9, 2) covers 9 to 10.
            /// </summary>
            public void SetValueProtectedLevel(MyDataEntry[] entries, bool isProtected)
            {
                AsyncHelper.AddAction(context =>
                {
                    var addresses = entries.OrderBy(x => x.Address).Where(entry => entry.Address <= MaxAddress && entry.Address >= 0).ToList().Select(e => e.Address).ToArray();

                    foreach (var range in GetRanges(addresses))
                        TABLE_PROTECT.ExecuteSet(Controller?.CommandQueue, range.Item1, range.Item1 + range.Item2 - 1, isProtected, context);
                });
            }

            /// <summary>
            /// One protect command covers the whole range, both bounds included.
            /// </summary>
            public void SetRangeProtectedLevel(DataRange range, bool isProtected)
            {
                AsyncHelper.AddAction(context =>
                {
                    TABLE_PROTECT.ExecuteSet(Controller?.CommandQueue, range.StartAddress, range.EndAddress, isProtected, context);
                });
            }
        }

        /// <summary>
        /// One factory per mode: VR tools register under a fixed name, table tools under this
        /// control's class name. Both are created with ConnectionState.Connected and expose the
        /// ReadOnly functionality.
        /// </summary>
        private class TableViewerToolFactory : ToolFactory
        {
            private readonly bool _isVR;
            private const string toolName = "VRViewerControl";

            public TableViewerToolFactory(bool isVR)
                : base(isVR ? toolName : _myType.Name, _defaultPosition, ConnectionState.Connected, KnownFunctionalities.ReadOnly)
            {
                _isVR = isVR;

                string title = isVR ? Localizable.TitleVRViewer : Localizable.TitleTableViewer;
                Jalvador.Themes.IconSet.ResKey icon = isVR ? Jalvador.SharedLibrary.Themes.IconSet.VR16 : Jalvador.SharedLibrary.Themes.IconSet.TableViewer_16;

                RegisterFunctionality(CreateToolName(), title, title, icon, FunctionalityPath.Tools);
            }

            /// <summary>
            /// When configuration is applied for a key, installs this mode's menu and toolbar
            /// creators; without settings for the key nothing is installed.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                    InstallUIComponents(_isVR, settings.Item1, settings.Item2);
            }

            /// <summary>
            /// CheckToolName validates the name before a control of this factory's mode is created.
            /// </summary>
            public override IToolControl CreateInstance(string toolName)
            {
                CheckToolName(toolName);
                return new TableViewerControl(_isVR);
            }

            /// <summary>
            /// Adds the menu item first; the toolbar button then reuses the menu component's text.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var description = base.CreateDescription(functionalityKey);

                if (_isVR)
                {
                    var menuItem = MyResources[MenuToolsVRResourceKey] as MenuItem;
                    var menuComponent = description.AddUIComponent(MemuToolsTableViewerVRKey, null, menuItem, "MainWindow.Menu.Tools", null, true);

                    var button = MyResources[ToolbarButtonVRResourceKey] as Button;
                    description.AddUIComponent(ToolbarTableViewerVRKey, menuComponent.Text, button, "MainWindow.ToolBar", null, true);
                }
                else
                {
                    var menuItem = MyResources[MenuToolsTableResourceKey] as MenuItem;
                    var menuComponent = description.AddUIComponent(MenuToolsTableViewerTableKey, null, menuItem, "MainWindow.Menu.Tools", null, true);

                    var button = MyResources[ToolbarButtonTableResourceKey] as Button;
                    description.AddUIComponent(ToolbarTableViewerTableKey, menuComponent.Text, button, "MainWindow.ToolBar", null, true);
                }

                return description;
            }

            public override void OnUninstall()
            {
                if (_isVR)
                {
                    _factoryVR.RemoveUIComponents(MPSingletons.MainWindow);
                    return;
                }

                _factoryTable.RemoveUIComponents(MPSingletons.MainWindow);
            }
        }

        #region Descriptions
        /// <summary>
        /// Export order: choose ranges, then the file. The range the command came from starts
        /// selected.
        /// </summary>
        private static WizardDialog CreateExportNamesWizard(IList<DataRange> ranges, DataRange currentRange)
        {
            var context = new MyExportNamesContext(ranges, currentRange);
            var wizard = new WizardDialog()
            {
                Title = Jalvador.SharedLibrary.Properties.Localizable.TitleExportDescriptions,
                DataContext = context
            };

            var selectRangePage = new Views.TableViewer_ExportNamesPage_Select(wizard, context.Ranges);
            wizard.AddPage(selectRangePage);

            var namesFilePage = new ExportNamesPage_File(wizard);
            wizard.AddPage(namesFilePage);

            return wizard;
        }

        /// <summary>
        /// Import order: the file page, then the selection page, then a preview. The range the
        /// command came from, if any, limits the preview to itself.
        /// </summary>
        private static WizardDialog CreateImportNamesWizard(IList<DataRange> ranges, DataRange currentRange)
        {
            var context = new MyImportNamesContext(ranges, currentRange);
            var wizard = new WizardDialog()
            {
                Title = Jalvador.SharedLibrary.Properties.Localizable.TitleImportDescriptions,
                DataContext = context
            };

            var namesFilePage = new ImportNamesPage_File(wizard);
            wizard.AddPage(namesFilePage);

            var selectRangePage = new Views.TableViewer_ImportNamesPage_Select(wizard);
            wizard.AddPage(selectRangePage);

            var previewDescriptionsPage = new Views.TableViewer_ImportNamesPage_Preview(wizard);
            wizard.AddPage(previewDescriptionsPage);

            return wizard;
        }

        /// <summary>
        /// Export properties that also supply the text for the header line written before each
        /// range's entries.
        /// </summary>
        private abstract class TableViewerExportProperty : Jalvador.SharedLibrary.ExportNamesWizard.ExportProperty<Views.TableViewerControl.MyDataEntry>
        {
            public abstract string GetExportRangePropertyInfo(Views.TableViewerControl.DataRange range);
        }

        /// <summary>
        /// Entry cells hold the address, and the range header holds "[start-end]", such as
        /// "[10-15]". IsAddressValue reads that form back as a range on import.
        /// </summary>
        private class ExportProperty_EntryIndex : TableViewerExportProperty
        {
            public override string DisplayName
            {
                get
                {
                    return Jalvador.SharedLibrary.Properties.Localizable.StrAddress;
                }
            }

            public override string GetFormattedText(Views.TableViewerControl.MyDataEntry entry)
            {
                return entry.Address.ToString();
            }

            public override string GetExportRangePropertyInfo(Views.TableViewerControl.DataRange range)
            {
                return String.Format("[{0}-{1}]", range.StartAddress, range.EndAddress);
            }
        }

        /// <summary>
        /// Entry cells hold the entry description; the range header holds the range's own
        /// description.
        /// </summary>
        private class ExportProperty_Description : TableViewerExportProperty
        {
            public override string DisplayName
            {
                get
                {
                    return Jalvador.SharedLibrary.Properties.Localizable.StrDescription;
                }
            }

            public override string GetFormattedText(Views.TableViewerControl.MyDataEntry entry)
            {
                return entry.Description;
            }

            public override string GetExportRangePropertyInfo(Views.TableViewerControl.DataRange range)
            {
                return range.Description;
            }
        }

        private class ExportRange : NotifyPropertyChangedBase, TableViewer_ExportNamesPage_Select.IRange
        {
            private bool _isSelected;

            public Views.TableViewerControl.DataRange Range
            {
                get;
                private set;
            }

            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            /// <summary>
            /// The range text followed by the description when it is not blank, such as "[10-15] -
            /// Motors"; otherwise only "[10-15]".
            /// </summary>
            public string Description
            {
                get
                {
                    if (!String.IsNullOrWhiteSpace(Range.Description))
                        return String.Format("{0} - {1}", Range.RangeText, Range.Description);
                    return Range.RangeText;
                }
            }

            public ExportRange(Views.TableViewerControl.DataRange range)
            {
                Range = range;
            }
        }

        private class MyExportNamesContext : Jalvador.SharedLibrary.ExportNamesWizard.ExportNamesContext<Views.TableViewerControl.MyDataEntry>
        {
            public Views.TableViewerControl.ExportRange[] Ranges { get; private set; }

            /// <summary>
            /// Wraps each range for the selection page and preselects the one the command came
            /// from. Both export properties are offered and preselected.
            /// </summary>
            public MyExportNamesContext(IList<Views.TableViewerControl.DataRange> ranges, Views.TableViewerControl.DataRange selectedRange)
            {
                Ranges = new Views.TableViewerControl.ExportRange[ranges.Count];
                for (int i = 0; i < ranges.Count; i++)
                {
                    var newRange = new Views.TableViewerControl.ExportRange(ranges[i]);
                    if (newRange.Range == selectedRange)
                        newRange.IsSelected = true;
                    Ranges[i] = newRange;
                }

                _availableProperties.Add(new ExportProperty_EntryIndex());
                _availableProperties.Add(new ExportProperty_Description());

                foreach (var prop in _availableProperties)
                {
                    this.PropertiesToExport.Add(prop);
                }
            }

            /// <summary>
            /// For each selected range, writes a header line with each exported property's range
            /// text, left empty for properties that are not TableViewerExportProperty. Then it
            /// writes one line per entry from FormatLine. For a range 10..15 with both properties,
            /// the header holds [10-15] and the range description, followed by six entry lines. All
            /// lines are collected first and written by a single ExportCSV call.
            /// </summary>
            public override void DoExport()
            {
                using (StreamWriter sw = new StreamWriter(FileName))
                {
                    List<string> lines = new List<string>();

                    foreach (var range in Ranges)
                    {
                        if (range.IsSelected)
                        {
                            List<string> exportedPropertyNames = new List<string>();
                            string exportedPropertyValue;
                            foreach (var prop in PropertiesToExport)
                            {
                                exportedPropertyValue = String.Empty;

                                if (prop is TableViewerExportProperty)
                                    exportedPropertyValue = ((TableViewerExportProperty)prop).GetExportRangePropertyInfo(range.Range);

                                exportedPropertyNames.Add(exportedPropertyValue);
                            }

                            lines.Add(CSVFile.CreateCSVLine(exportedPropertyNames, ','));

                            lines.AddRange(range.Range.Entries.Select(entry => FormatLine(entry)));
                        }
                    }

                    CSVFile.ExportCSV(lines, sw);
                }
            }
        }

        /// <summary>
        /// A preview row of one of two kinds. With an entry, it holds that entry's old and new
        /// description. With a null entry, it holds the range's own description change; it then has
        /// address -1 and shows the range text instead of an address.
        /// </summary>
        internal class MyImportedEntry : Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry
        {
            private Views.TableViewerControl.MyDataEntry _entry;
            private string _rangeDescription;

            public string AddressText
            {
                get;
                private set;
            }

            public Views.TableViewerControl.DataRange Range
            {
                get;
                private set;
            }
            /// <summary>
            /// Null and empty count as the same description.
            /// </summary>
            public bool HasDifferentDescription
            {
                get
                {
                    return (OldDescription ?? String.Empty) != (NewDescription ?? String.Empty);
                }
            }

            /// <summary>
            /// True exactly for range-description rows.
            /// </summary>
            public bool HasDifferentRangeDescription
            {
                get
                {
                    return _entry == null;
                }
            }

            public string OldDescription
            {
                get;
                private set;
            }

            public string NewDescription
            {
                get;
                private set;
            }

            /// <summary>
            /// The base address is -1 for range rows. Both the old and the new description come
            /// from the range side for range rows and from the entry side otherwise.
            /// </summary>
            public MyImportedEntry(Views.TableViewerControl.MyDataEntry entry, string description, Views.TableViewerControl.DataRange range, string rangeDescription = null)
                : base(entry?.Address ?? -1, description)
            {
                _entry = entry;
                Range = range;
                _rangeDescription = rangeDescription;
                OldDescription = entry == null ? range.Description : entry.Description;
                NewDescription = _entry == null ? _rangeDescription : description;
                AddressText = entry == null ? Range.RangeText : entry.Address.ToString();
            }

            /// <summary>
            /// The range text plus the old and new range descriptions when the file supplied one;
            /// otherwise only the range text.
            /// </summary>
            public string RangeText
            {
                get
                {
                    if (String.IsNullOrWhiteSpace(_rangeDescription))
                        return Range.RangeText;
                    return string.Format(Jalvador.PlugIns.TableViewer.Properties.Localizable.Str_Range_RangeText_OldDescription_Range_Description_NewDescription_rangeDescription_, Range.RangeText, Range.Description, _rangeDescription);
                }
            }

            /// <summary>
            /// An entry row sets the entry's description through its setter, so the text is stored
            /// and copied to an overlapping entry. Any row with a non-blank range description also
            /// sets the range description, so rows of the same range repeat that assignment.
            /// </summary>
            public override void Apply()
            {
                if (_entry != null)
                    _entry.Description = Description;

                if (!String.IsNullOrWhiteSpace(_rangeDescription))
                    Range.Description = _rangeDescription;
            }
        }

        internal class MyImportNamesContext : Jalvador.SharedLibrary.ImportNamesWizard.ImportNamesContext
        {
            private readonly DataRange _selectedDataRange;

            private bool _isValid = true;
            private bool _showAll = false;

            public IList<DataRange> Ranges { get; private set; }
            public IEnumerable<DescriptionDataItem> DescriptionDataItems { get; set; }

            /// <summary>
            /// A new all-false array with one flag per column of the first data row on each read;
            /// null when there is no data.
            /// </summary>
            public bool[] ImportArray
            {
                get
                {
                    if (Data == null || Data.Length == 0)
                        return null;
                    return new bool[Data[0].Length];
                }
            }

            public bool IsValid
            {
                set
                {
                    if (_isValid != value)
                    {
                        _isValid = value;
                        this.NotifyPropertyChanged("IsValid");
                    }
                }
                get
                {
                    return _isValid;
                }
            }

            public bool ShowAll
            {
                set
                {
                    if (_showAll != value)
                    {
                        _showAll = value;
                        this.NotifyPropertyChanged("ShowAll");
                    }
                }
                get
                {
                    return _showAll;
                }
            }


            public MyImportNamesContext(IList<DataRange> ranges, DataRange currentRange)
            {
                Ranges = ranges;
                _selectedDataRange = currentRange;
            }

            /// <summary>
            /// Nothing is previewed when there are no ranges or no address column has been chosen
            /// (LineIndexColumn below 0). A selected range restricts the preview to that range.
            /// </summary>
            public override List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry> GeneratePreview()
            {
                List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry> previewImportedData = new List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry>();

                if (_selectedDataRange == null && !Ranges.Any())
                    return previewImportedData;

                if (LineIndexColumn >= 0)
                {
                    var dataRanges = _selectedDataRange == null ? Ranges : new List<DataRange>() { _selectedDataRange };

                    return GeneratePreview(dataRanges, DescriptionDataItems.ToList());
                }

                return previewImportedData;
            }

            /// <summary>
            /// A file group counts only if every row in it is marked for import, and it is used for
            /// a table range when their spans overlap. The range description comes only from a
            /// group whose span equals the table range exactly. For example, table range [10-15]
            /// uses addresses from file groups [10-12] and [14-20], but takes no range description
            /// from either. Every entry of the table range gets a row, and an address missing from
            /// the file gets an empty new description.
            /// </summary>
            private List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry> GeneratePreview(IList<DataRange> ranges, List<DescriptionDataItem> importedItems)
            {
                List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry> previewImportedData = new List<Jalvador.SharedLibrary.ImportNamesWizard.ImportedEntry>();

                // An item can have multiple ranges in the file, but only one range in the table viewer
                // i.e if the file has [10-15] then [10-20] and you import on [10-15] - nothing will be imported

                foreach (var range in ranges)
                {
                    var groups = importedItems.GroupBy(item => item.Range).Where(r => r.Key.Import);

                    var selectedGroups = groups.Where(item => item.Key.RangeStartAddress <= range.EndAddress && range.StartAddress <= item.Key.RangeEndAddres).ToList();

                    if (selectedGroups.Any())
                    {
                        string rangeDescription = null;
                        var selectedGroup = groups.FirstOrDefault(r => r.Key.RangeStartAddress == range.StartAddress && r.Key.RangeEndAddres == range.EndAddress);
                        if (selectedGroup != null)
                            rangeDescription = selectedGroup.Key.Description;

                        // Range-description rows are left out of the address lookup; addresses are
                        // parsed from the chosen address column.
                        var dataItems = selectedGroups.SelectMany(item => item).Where(item => !item.IsRangeDescription).Select(item => new { Item = item, Address = int.Parse(item.GetColumnValue(LineIndexColumn)) }).ToList();

                        if (rangeDescription != null)
                        {
                            // A range row is added only when the file's range description differs
                            // from the current one, with null and empty counting as the same.
                            if ((rangeDescription ?? String.Empty) != (range.Description ?? String.Empty))
                            {
                                previewImportedData.Add(new MyImportedEntry(null, null, range, rangeDescription));
                            }
                        }

                        foreach (MyDataEntry entry in range.Entries)
                        {
                            var match = dataItems.FirstOrDefault(dataItem => dataItem.Address == entry.Address);
                            var desc = String.Empty;

                            if (match != null)
                                desc = match.Item.GetColumnValue(DescriptionColumn);

                            previewImportedData.Add(new MyImportedEntry(entry, desc, range, rangeDescription));
                        }
                    }
                }

                return previewImportedData;
            }

            /// <summary>
            /// Matches a bracketed "[start-end]" at the start of the text; anything after it, such
            /// as a description, is allowed.
            /// </summary>
            static Regex addressRangeRegex = new Regex(@"^\[(?<start>\d+)-(?<end>\d+)\]", RegexOptions.Compiled);

            internal static bool IsAddressValue(string value)
            {
                int addr, rangeStart, rangeEnd;

                return IsAddressValue(value, out addr, out rangeStart, out rangeEnd);
            }

            /// <summary>
            /// A plain integer is an address and is valid only when it is not negative; the range
            /// outputs then stay -1. " 42 " gives address 42 after trimming. "[10-15] Motors" is a
            /// range with address -1, start 10 and end 15. "-3" and "abc" are invalid.
            /// </summary>
            private static bool IsAddressValue(string value, out int address, out int rangeStartAddress, out int rangeEndAddress)
            {
                rangeStartAddress = -1;
                rangeEndAddress = -1;
                address = -1;
                string trimVal = value.Trim();

                if (int.TryParse(trimVal, out address))
                    return address >= 0;
                else
                    address = -1;

                var match = addressRangeRegex.Match(trimVal);
                if (match.Success && match.Index == 0)
                {
                    rangeStartAddress = int.Parse(match.Groups["start"].Value);
                    rangeEndAddress = int.Parse(match.Groups["end"].Value);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Groups rows in file order and stores each row's group in its Range. An address joins
            /// a group that already contains it, or extends the group that ends just before it;
            /// otherwise it starts a one-address group. A "[start-end]" row always starts a group
            /// with that span and description and is marked as a range description. Rows 10, 11,
            /// 12, 20 give [10-12] and [20-20]; a "[10-15]" row followed by 10 and 11 puts all
            /// three in one group. A blank or invalid address in any row clears every row's group
            /// and returns false.
            /// </summary>
            private static bool UpdateRange(IEnumerable<DescriptionDataItem> dataItems, int addressColumnIndex, int descriptionColumnIndex)
            {
                bool hasAndError = false;

                var ranges = new List<DataItemGroupRange>();

                foreach (var item in dataItems)
                {
                    int address;
                    int rangeStartAddress, rangeEndAddress;
                    string addressValue = item.GetColumnValue(addressColumnIndex);
                    if (String.IsNullOrWhiteSpace(addressValue) || !IsAddressValue(addressValue, out address, out rangeStartAddress, out rangeEndAddress))
                    {
                        hasAndError = true;
                        break;
                    }

                    if (address > -1)
                    {
                        var selectedRange = ranges.FirstOrDefault(item2 => item2.RangeStartAddress <= address && address <= item2.RangeEndAddres);
                        if (selectedRange != null)
                            selectedRange.Items.Add(item);
                        else
                        {
                            int prevAddress = address - 1;
                            selectedRange = ranges.FirstOrDefault(item2 => item2.RangeStartAddress <= prevAddress && prevAddress <= item2.RangeEndAddres);
                            if (selectedRange != null)
                            {
                                selectedRange.RangeEndAddres = address;
                                selectedRange.Items.Add(item);
                            }
                            else
                            {
                                ranges.Add(new DataItemGroupRange() { RangeStartAddress = address, RangeEndAddres = address, Items = { item } });
                            }
                        }
                    }
                    else
                    {
                        item.IsRangeDescription = true;
                        ranges.Add(new DataItemGroupRange() { RangeStartAddress = rangeStartAddress, RangeEndAddres = rangeEndAddress, Items = { item }, Description = item.GetColumnValue(descriptionColumnIndex) ?? String.Empty });
                    }
                }

                if (hasAndError)
                {
                    foreach (var item in dataItems)
                        item.Range = null;

                    return false;
                }


                ranges.ForEach(range => range.Items.ForEach(dataItem => dataItem.Range = range));

                return true;
            }


            /// <summary>
            /// Finds conflicting duplicates: the same address, or the same span keyed as
            /// "start-end", given twice with different descriptions. The localized message for the
            /// first conflict is returned. Equal duplicates and rows with invalid addresses pass.
            /// An empty string means there is no conflict. Rows "5,A" and "5,B" report address 5;
            /// "5,A" twice passes.
            /// </summary>
            public static string ValidateData(DescriptionDataItem[] dataItems, int addressColumnIndex, int descriptionColumnIndex)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();

                for (int i = 0; i < dataItems.Length; i++)
                {
                    string addressValue = dataItems[i].GetColumnValue(addressColumnIndex);

                    int address, rangeStartAddress, rangeEndAddress;

                    if (!String.IsNullOrWhiteSpace(addressValue) && IsAddressValue(addressValue, out address, out rangeStartAddress, out rangeEndAddress))
                    {
                        string descriptionValue = dataItems[i].GetColumnValue(descriptionColumnIndex);

                        if (values.ContainsKey(address.ToString()) || values.ContainsKey(String.Format("{0}-{1}", rangeStartAddress, rangeEndAddress)))
                        {
                            if (address == -1 && values[String.Format("{0}-{1}", rangeStartAddress, rangeEndAddress)] != descriptionValue)
                                return string.Format(Jalvador.PlugIns.TableViewer.Properties.Localizable.StrThereIsMoreThanOneRange_0_1_InTheFileWithDifferentDescription_, rangeStartAddress, rangeEndAddress);
                            else if (address != -1 && values[address.ToString()] != descriptionValue)
                                return string.Format(Jalvador.PlugIns.TableViewer.Properties.Localizable.StrThereIsMoreThanOneAddress_0_InTheFileWithDifferentDescription_, address);
                        }
                        else
                        {
                            if (address == -1)
                                values.Add(String.Format("{0}-{1}", rangeStartAddress, rangeEndAddress), descriptionValue);
                            else
                                values.Add(address.ToString(), descriptionValue);
                        }
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// Wraps each raw row in a DescriptionDataItem and groups the rows with UpdateRange.
            /// hasRanges receives UpdateRange's result, which is false when any address cell is
            /// invalid.
            /// </summary>
            internal List<DescriptionDataItem> GetDescriptionsWithRanges(int addressColumnIndex, int descriptionColumnIndex, out bool hasRanges)
            {
                var groupedList = new List<Views.TableViewerControl.DescriptionDataItem>();

                foreach (string[] item in Data)
                    groupedList.Add(new DescriptionDataItem(item));

                hasRanges = UpdateRange(groupedList, addressColumnIndex, descriptionColumnIndex);

                return groupedList;
            }
        }

        /// <summary>
        /// One imported CSV row: the raw cells, an Import flag that starts as true, and the group
        /// assigned by UpdateRange.
        /// </summary>
        internal class DescriptionDataItem : NotifyPropertyChangedBase
        {
            private bool _import;
            private DataItemGroupRange _range = null;

            public DescriptionDataItem(string[] data)
            {
                this.Data = data;
                Import = true;
            }
            public string[] Data
            {
                get;
                private set;
            }

            public bool Import
            {
                get
                {
                    return _import;
                }
                set
                {
                    if (_import != value)
                    {
                        _import = value;
                        NotifyPropertyChanged("Import");
                    }
                }
            }

            public DataItemGroupRange Range
            {
                get { return _range; }
                set
                {
                    if (_range != value)
                    {
                        _range = value;
                        NotifyPropertyChanged("Range");
                    }
                }
            }

            /// <summary>
            /// A negative or out-of-range column index gives an empty string instead of throwing.
            /// </summary>
            public string GetColumnValue(int columnIndex)
            {
                if (columnIndex >= 0 && Data.Length > columnIndex)
                    return Data[columnIndex];
                return String.Empty;
            }

            public bool IsRangeDescription { get; set; }
        }

        internal class DataItemRange : NotifyPropertyChangedBase
        {
            public int RangeStartAddress;
            public int RangeEndAddres;
            public string Description;

            /// <summary>
            /// For example "[10-15] Motors", or just "[10-15]" when the description is blank.
            /// </summary>
            public string FormatedRange
            {
                get
                {
                    return String.Format("[{0}-{1}]", RangeStartAddress, RangeEndAddres) + (String.IsNullOrWhiteSpace(Description) ? String.Empty : " " + Description);
                }
            }
        }
        internal class DataItemGroupRange : DataItemRange
        {
            /// <summary>
            /// Computed from the rows: true only when every row is marked for import, which
            /// includes a group with no rows. Because it is computed, a change must be announced
            /// through NotifyImportChanged.
            /// </summary>
            public bool Import
            {
                get
                {
                    if (Items.All(i => i.Import))
                        return true;
                    return false;
                }
            }

            public void NotifyImportChanged()
            {
                NotifyPropertyChanged("Import");
            }

            public List<DescriptionDataItem> Items = new List<DescriptionDataItem>();
        }
        #endregion

        #region IDataEntry

        /// <summary>
        /// Minimal view of an entry: its absolute and range-relative address, value, fetch state
        /// and writability.
        /// </summary>
        internal interface IDataEntry
        {
            int Address { get; }
            int RelativeAddress { get; }
            double Value { get; set; }
            ToolValueState State { get; }
            bool IsReadOnly { get; }
        }

        internal class MyDataEntry : DataEntry<DataRange>
        {
            public const string PropNameDescription = "Description";

            /// <summary>
            /// Null and empty count as equal, so switching between them neither notifies nor stores
            /// anything. A real change notifies and then writes through MyTool.UpdateDescription.
            /// </summary>
            public string Description
            {
                get { return _description; }
                set
                {
                    if (_description != value)
                    {
                        if (!String.IsNullOrEmpty(_description) || !String.IsNullOrEmpty(value))
                        {
                            _description = value;
                            NotifyPropertyChanged(PropNameDescription);

                            Range.Tool.UpdateDescription(this);
                        }
                    }
                }

            }

            /// <summary>
            /// VR entries use the base rule, which is never read-only. Table entries ask the
            /// protection heap on every read, and TableProtectChanged raises the change so bindings
            /// read it again.
            /// </summary>
            public override bool IsReadOnly
            {
                get
                {
                    if (Range.Tool.Control.IsVR)
                        return base.IsReadOnly;
                    else
                        return TableRangeHeap.Instance.CheckIfAvailable(this.Address, 1, false) == false;
                }
            }

            /// <summary>
            /// ItemId joins the mode prefix and the address, such as "TABLE42". The description is
            /// loaded straight into the field, so loading does not write it back through
            /// UpdateDescription.
            /// </summary>
            public MyDataEntry(DataRange range, int address, int relativeAddress)
                : base(range, address, relativeAddress)
            {
                ItemId = (range.Tool.Control._isVR ? "VR" : "TABLE") + address.ToString();
                _description = range.Tool.GetDescription(this);
            }

            private string _description;
            public string ItemId
            {
                get;
            }
        }

        /// <summary>
        /// Holds an entry's value and state, with controller values held back during edits. A value
        /// starts as NaN in the fetching state. While IsEdited is set, controller values go to
        /// _valueFromController instead of replacing what the user is typing.
        /// </summary>
        internal class DataEntry<T> : NotifyPropertyChangedBase, IDataEntry
        {
            private double _value = Double.NaN;

            private ToolValueState _state = ToolValueState.Fetching;
            private object _valueFromController = null;

            private bool _isEdited = false;


            public T Range { get; }
            public int Address { get; }
            public int RelativeAddress { get; }

            public virtual bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Any assignment sets the state to Normal, even when the value does not change. An
            /// assignment made while editing discards a held-back controller value, so an edit
            /// committed through Value keeps the user's number when IsEdited is cleared.
            /// </summary>
            public double Value
            {
                get
                {
                    return _value;
                }

                set
                {
                    State = ToolValueState.Normal;

                    if (_value != value)
                    {
                        _value = value;

                        NotifyPropertyChanged("Value");
                    }

                    if (_isEdited)
                        Interlocked.Exchange(ref _valueFromController, null);
                }
            }

            public void RaiseValueChanged()
            {
                NotifyPropertyChanged("Value");
            }
            public void RaiseIsReadOnlyChanged()
            {
                NotifyPropertyChanged("IsReadOnly");
            }

            /// <summary>
            /// Interlocked.Exchange keeps each swap of the held-back value atomic.
            /// </summary>
            public void SetValueFromController(double value)
            {
                if (_isEdited)
                    Interlocked.Exchange(ref _valueFromController, value);
                else
                {
                    Value = value;
                    Interlocked.Exchange(ref _valueFromController, null);
                }
            }

            /// <summary>
            /// Leaving the edit state applies the latest held-back controller value, if any,
            /// through Value. If 7.5 arrived during an edit that is then cancelled, the cell shows
            /// 7.5 afterwards.
            /// </summary>
            public bool IsEdited
            {
                get
                {
                    return _isEdited;
                }
                set
                {
                    if (_isEdited != value)
                    {
                        _isEdited = value;
                        if (value == false)
                        {
                            object valueFromController = Interlocked.Exchange(ref _valueFromController, null);

                            if (valueFromController is double)
                            {
                                double valueFromCtrl = (double)valueFromController;
                                this.Value = valueFromCtrl;
                            }
                        }
                    }
                }
            }

            public ToolValueState State
            {
                get
                {
                    return _state;
                }

                set
                {
                    if (_state != value)
                    {
                        _state = value;
                        NotifyPropertyChanged("State");
                    }
                }
            }

            public DataEntry(T range, int address, int relativeAddress)
            {
                Range = range;
                Address = address;
                RelativeAddress = relativeAddress;
            }
        }
        #endregion

        /// <summary>
        /// A contiguous address span with inclusive bounds. It has a one-element header list and
        /// one entry per address, both built once in the constructor, so a different span needs a
        /// new range.
        /// </summary>
        internal class DataRange : NotifyPropertyChangedBase, TableRangeEditDlg.IRange
        {
            private bool _isExpanded;
            private string _descriptoin;

            private readonly MyDataEntry[] _me;
            private readonly MyDataEntry[] _entries;


            public MyTool Tool { get; private set; }

            public int StartAddress { get; private set; }
            public int EndAddress { get; private set; }

            public bool IsExpanded
            {
                get
                {
                    return _isExpanded;
                }

                set
                {
                    if (_isExpanded == value)
                        return;

                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
            public string Description
            {
                get { return _descriptoin; }
                set
                {
                    if (_descriptoin != value)
                    {
                        _descriptoin = value;
                        NotifyPropertyChanged(_keyDescription);
                    }
                }
            }

            public string RangeText
            {
                get
                {
                    return String.Format("[{0}-{1}]", StartAddress, EndAddress);
                }
            }


            public IList<MyDataEntry> Me
            {
                get
                {
                    return _me;
                }
            }

            public IList<MyDataEntry> Entries
            {
                get
                {
                    return _entries;
                }
            }

            public DataRange(MyTool tool, int startAddress, int endAddress, bool isExpanded, string description)
            {
                Tool = tool;
                StartAddress = startAddress;
                EndAddress = endAddress;
                Description = description;

                _isExpanded = isExpanded;

                // The header is a single entry with address and relative address -1. It stands for
                // the range's own row in the grouped list and is neither fetched nor edited.
                _me = new MyDataEntry[1]
                       {
                        new MyDataEntry(this, -1 , -1)
                    };

                // The span is inclusive: start 10 and end 15 give six entries with relative
                // addresses 0 to 5.
                MyDataEntry[] entries = new MyDataEntry[endAddress - startAddress + 1];

                int j = startAddress;
                int k = 0;

                while (j <= endAddress)
                {
                    entries[k] = new MyDataEntry(this, j, k);
                    j++;
                    k++;
                }

                _entries = entries;

            }

            public DataRange(MyTool tool, TableRangeEditDlg.IRange range, bool isExpanded)
                : this(tool, range.StartAddress, range.EndAddress, isExpanded, range.Description)
            {
            }

            /// <summary>
            /// The saved attributes are the ones FromXML reads back. Missing attributes there
            /// default to 0, 0, expanded and an empty description.
            /// </summary>
            public XElement ToXML()
            {
                return new XElement("Range",
                                    new XAttribute("StartAddress", StartAddress),
                                    new XAttribute("EndAddress", EndAddress),
                                    new XAttribute("IsExpanded", IsExpanded),
                                    new XAttribute("Description", Description));
            }

            /// <summary>
            /// Any exception while reading or building returns null. MyTool.FromXML skips null
            /// ranges, so one bad entry is dropped without failing the whole load.
            /// </summary>
            public static DataRange FromXML(MyTool tool, XElement xmlRange)
            {
                if (xmlRange.Name == "Range")
                {
                    try
                    {
                        int startAddress = xmlRange.GetAttributeValueOrDefault("StartAddress", 0);
                        int endAddress = xmlRange.GetAttributeValueOrDefault("EndAddress", 0);

                        bool isExpanded = xmlRange.GetAttributeValueOrDefault("IsExpanded", true);
                        string description = xmlRange.GetAttributeValueOrDefault("Description", String.Empty);

                        return new DataRange(tool, startAddress, endAddress, isExpanded, description);
                    }
                    catch
                    {
                    }
                }
                return null;
            }
        }
    }
}
