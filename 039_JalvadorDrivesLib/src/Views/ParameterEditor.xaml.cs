/*
 * Shows a drive module's parameters in a DataGrid and lets the user read, write, restore, import,
 * export, filter and search them, and reset the drive. The nested ParameterEditorViewModel wraps a
 * Component_Parameters, builds a flat list of group headers and values on a worker thread, and
 * exposes it through a CollectionViewSource that the grid uses as its ItemsSource. The control
 * sets that view's Filter to one of two predicates, chosen by whether the module state reports
 * high authority, and every toggle, search or authority change runs UpdateVisibilityFilter again.
 * Scroll events are debounced through a DispatcherTimer so that only realized rows still Unknown
 * or Fetching are read asynchronously. Dispose stops the timer, removes every event subscription
 * and disposes the view model, after which Context is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.DrivesLib.Models.Parameters.ConfigurationValidation;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Properties;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Pelrorix.Windows.Controls;
using System.Collections;
using System.Text.RegularExpressions;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for ParameterEditor.xaml
    /// </summary>
    public partial class ParameterEditor : UserControl, IQuickFindTarget, IDisposable, INavigator<string>, INotifyPropertyChanged
    {
        #region Dependency properties
        /// <summary>
        /// XAML bindings and styles call SetValue directly, so the info panel only collapses when
        /// code assigns a non-Visible value through this wrapper.
        /// </summary>
        public Visibility DescriptionVisibility
        {
            get { return (Visibility)GetValue(DescriptionVisibilityProperty); }
            set { if (value != Visibility.Visible) __expandableInfoPanel.IsExpanded = false;
                SetValue(DescriptionVisibilityProperty, value); }
        }

        public static readonly DependencyProperty DescriptionVisibilityProperty = DependencyProperty.Register(nameof(DescriptionVisibility), typeof(Visibility), typeof(ParameterEditor));

        /// <summary>
        /// A plain CLR property that raises the control's own PropertyChanged. It re-filters the
        /// list on change and is also passed as ignoreAuthorityLevel to every read the editor
        /// starts.
        /// </summary>
        public bool AlwaysShowAdvancedParameters
        {
            get { return _alwaysShowAdvancedParameters; }
            set
            {
                if (_alwaysShowAdvancedParameters != value)
                {
                    _alwaysShowAdvancedParameters = value;
                    NotifyPropertyChanged(nameof(AlwaysShowAdvancedParameters));

                    UpdateVisibilityFilter();
                }
            }
        }


        #endregion

        #region commands
        /// <summary>
        /// Routed commands whose display text comes from the localized resources; the OnXxxExecute
        /// and OnXxxCanExecute methods below carry the matching names.
        /// </summary>
        public static RoutedCommand Cmd_Read = new RoutedUICommand(Properties.Localizable.StrRead, "Cmd_Read", typeof(ParameterEditor));
        public static RoutedCommand Cmd_Write = new RoutedUICommand(Properties.Localizable.StrWrite, "Cmd_Write", typeof(ParameterEditor));
        public static RoutedCommand Cmd_Restore = new RoutedUICommand(Properties.Localizable.StrRestore, "Cmd_Restore", typeof(ParameterEditor));
        public static RoutedCommand Cmd_Import = new RoutedUICommand(Properties.Localizable.StrImport, "Cmd_Import", typeof(ParameterEditor));
        public static RoutedCommand Cmd_Export = new RoutedUICommand(Properties.Localizable.StrExport, "Cmd_Export", typeof(ParameterEditor));
        public static readonly RoutedCommand Cmd_ResetDrive = new RoutedUICommand(Properties.Localizable.StrResetDevice, "Cmd_ResetDrive", typeof(ParameterEditor));
        public static readonly RoutedCommand Cmd_Expand = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrExpandAll, "Cmd_Expand", typeof(ParameterEditor));
        public static readonly RoutedCommand Cmd_Collapse = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrCollapseAll, "Cmd_Collapse", typeof(ParameterEditor));
        public static readonly RoutedCommand Cmd_ViewFilterClicked = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrViewFilterClicked, "Cmd_ViewFilterClicked", typeof(ParameterEditor));

        private static readonly string _filterSettingsFiles = Localizable.CmdDeviceParametersFiles;
        #endregion

        #region ParameterEditor context

        /// <summary>
        /// View model bound as the control's DataContext. It forwards property changes from the
        /// component, holds the Show* filter toggles, and keeps _flatView in step with group
        /// expansion so that collapsed groups contribute only their header row.
        /// </summary>
        public class ParameterEditorViewModel : NotifyPropertyChangedBase, IDisposable
        {
            #region Export/Import field definitions
            /// <summary>
            /// Element and attribute names shared by ExportParametersToFile and
            /// ImportParametersFromFile. Changing them means files written under the old names no
            /// longer match on import.
            /// </summary>
            private const string _keyParameters = "Parameters";
            private const string _keyParameter = "Parameter";
            private const string _keyParameterNumber = "Number";
            private const string _keyParameterValue = "Value";
            #endregion

            private ParameterEditor _control;
            /// <summary>
            /// Subscribes to the component first, then fills _flatView inside
            /// CancelableOperation.ExecuteInThread. The CollectionViewSource over _flatView is
            /// created only after that call returns.
            /// </summary>
            public ParameterEditorViewModel (Component_Parameters parameters, ParameterEditor control)
            {
                _parameters = parameters;
                _control = control;
                _parameters.PropertyChanged += OnParametersPropertyChanged;
                
                // call GetGroups,AddGroup, GetParameters and AddParameters in a thread to avoid UI freeze
                CancelableOperation.ExecuteInThread(oc =>
                {
                    // Grouped mode: AddGroup places each group by ID, so the order of Groups does
                    // not matter.
                    if (_parameters.HasGroups)
                    {
                        // fill view list with groups (groups with parameters)
                        foreach (var group in _parameters.Groups)
                        {
                            AddGroup(group);
                        }
                    }
                    else // if grouping is not supported
                    {
                        // Ungrouped mode collects every supported top-level parameter, followed by
                        // its children, into a single list. A child whose parent is unsupported is
                        // skipped. Only this branch hooks ParameterValue_PropertyChanged, and only
                        // for top-level values.
                        List<DriveValue> allValues = new List<DriveValue>();

                        // add parameters only
                        foreach (var parameter in _parameters.Parameters)
                        {
                            if (_parameters.Module.DataLink.IsObjectSupported(parameter))
                            {
                                if (parameter.Parent == null)
                                {
                                    (parameter.Value as INotifyPropertyChanged).PropertyChanged += ParameterValue_PropertyChanged;
                                    allValues.Add(parameter);
                                }
                                if (parameter.HasChildren)
                                {
                                    foreach (var child in parameter.Children)
                                    {
                                        allValues.Add(child);
                                    }
                                }
                            }
                        }

                        // The whole ungrouped list goes in as one group, so there are no header
                        // rows and the expand and collapse handlers have nothing to act on.
                        _flatView.AddGroup(allValues);
                    }

                }
                , new SimpleCommunicationsContext()
                , 5000);

                // Bindings to HasChanges are notified only through ParameterValue_PropertyChanged.
                // HasChanges itself is recomputed on every read.
                _parametersCollectionViewSource = new CollectionViewSource() { Source = _flatView };
            }

            /// <summary>
            /// A State change may move a value into or out of Modified, so HasChanges is
            /// re-announced. Other value properties are ignored.
            /// </summary>
            private void ParameterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IValue.State))
                {
                    NotifyPropertyChanged("HasChanges");
                }
            }

            /// <summary>
            /// Forwards two component properties. Only IsReadOnly has a matching property on this
            /// view model.
            /// </summary>
            private void OnParametersPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Component_Parameters.IsReadOnly))
                {
                    NotifyPropertyChanged(nameof(IsReadOnly));
                }
                else if (e.PropertyName == nameof(Component_Parameters.RequiresResetDrive))
                {
                    NotifyPropertyChanged(nameof(Component_Parameters.RequiresResetDrive));
                }
            }

            private Component_Parameters _parameters;
            private CollectionViewSource _parametersCollectionViewSource;
            public IEnumerable<Parameter> Parameters { get { return _parameters.Parameters; } }
            /// <summary>
            /// Null when the component has no module. The control's filters and access-mask checks
            /// use `?.` on this value.
            /// </summary>
            public IModuleState State => _parameters.Module == null ? null : _parameters.Module.State;
            /// <summary>
            /// Stored on the component rather than here. The setter re-filters through the owning
            /// control, because QuickFilter reads this flag.
            /// </summary>
            public bool ShowSubParams
            {
                get { return _parameters.ShowSubParams; }
                set
                {
                    if (_parameters.ShowSubParams != value)
                    {
                        _parameters.ShowSubParams = value;
                        NotifyPropertyChanged("ShowSubParams");

                        _control.UpdateVisibilityFilter();
                    }
                }
            }

            bool _showNonDefaults = false;
            /// <summary>
            /// When the flag turns on, parameters still Unknown or Fetching are read synchronously
            /// first, so that IsValueDefault reflects the device before the filter runs. Turning it
            /// off reads nothing.
            /// </summary>
            public bool ShowNonDefaults
            {
                get { return _showNonDefaults; }
                set
                {
                    if (_showNonDefaults != value)
                    {
                        _showNonDefaults = value;
                        if (_showNonDefaults)
                            ReadParameters(Parameters.Where(p => p.Value.State == ValueState.Fetching || p.Value.State == ValueState.Unknown).ToList(), _control.AlwaysShowAdvancedParameters);
                        NotifyPropertyChanged("ShowNonDefaults");

                        _control.UpdateVisibilityFilter();
                    }
                }
            }
            bool _showNotValid = false;
            /// <summary>
            /// Same read-before-filter pattern as ShowNonDefaults, because IsValid also needs a
            /// read value.
            /// </summary>
            public bool ShowNotValid
            {
                get { return _showNotValid; }
                set
                {
                    if (_showNotValid != value)
                    {
                        _showNotValid = value;
                        if (_showNotValid)
                            ReadParameters(Parameters.Where(p => p.Value.State == ValueState.Fetching || p.Value.State == ValueState.Unknown).ToList(), _control.AlwaysShowAdvancedParameters);
                        NotifyPropertyChanged("ShowNotValid");

                        _control.UpdateVisibilityFilter();
                    }
                }
            }
            bool _showModifiedParameters = false;
            /// <summary>
            /// No read is needed here: Modified is local edit state, so the filter only has to be
            /// refreshed.
            /// </summary>
            public bool ShowModifiedParameters
            {
                get { return _showModifiedParameters; }
                set
                {
                    if (_showModifiedParameters != value)
                    {
                        _showModifiedParameters = value;
                        NotifyPropertyChanged("ShowModifiedParameters");

                        _control.UpdateVisibilityFilter();
                    }
                }
            }

            /// <summary>
            /// True when any parameter is Modified, ignoring advanced parameters whose whole access
            /// mask is not granted. Example: mask 0b0110 with current mask 0b0100 gives 0b0100 ≠
            /// 0b0110, so the parameter is skipped. With no State the lifted `&amp;` yields null,
            /// which also differs, so every advanced parameter is skipped.
            /// </summary>
            public bool HasChanges => Parameters.Any(pn =>
                                                        {
                                                            if (pn.Info.isAdvancedParameter && (pn.Info.advancedAccessMask & State?.CurrentAccessMask) != pn.Info.advancedAccessMask)
                                                                return false;
                                                            else 
                                                                return pn.Value.State == ValueState.Modified;
                                                        });

            public bool SimpleMode => _parameters.SimpleMode;
            /// <summary>
            /// True once Dispose has cleared _parameters. This disables the write, restore, import
            /// and reset commands.
            /// </summary>
            public bool IsReadOnly => _parameters == null || _parameters.IsReadOnly;
            internal Drive Drive => _parameters.Module?.Drive;
            internal Module Module => _parameters.Module;

            /// <summary>
            /// The returned predicate keeps only parameters whose value differs from the default.
            /// It ignores this view model's Show* toggles and the control's search. Export uses it.
            /// </summary>
            public Predicate<object> CreateVisibilityFilter()
            {
                var vf = new VisibilityFilterPredicate(true, false, false);
                return vf.Filter;
            }

            /// <summary>
            /// Combines its enabled conditions with AND. Note the constructor's argument order:
            /// non-defaults, then modified, then invalid.
            /// </summary>
            private class VisibilityFilterPredicate
            {
                bool ShowNonDefaults;
                bool ShowNotValid;
                bool ShowModifiedParameters;

                public VisibilityFilterPredicate(bool showNonDefaults, bool showModified, bool showInvalid)
                {
                    ShowNonDefaults = showNonDefaults;
                    ShowNotValid = showInvalid;
                    ShowModifiedParameters = showModified;
                }

                /// <summary>
                /// Non-Parameter items, such as group headers, are always rejected. Each enabled
                /// flag can only narrow the result, and a false result skips the later checks.
                /// </summary>
                public bool Filter(object parameter)
                {
                    Parameter param = parameter as Parameter;
                    bool show = (param != null);
                    if (show)
                    {
                        if (ShowNonDefaults)
                        {
                            show = !param.Value.IsValueDefault;
                        }
                        if (show && ShowNotValid)
                        {
                            show = !param.Value.IsValid;
                        }
                        if (show && ShowModifiedParameters)
                        {
                            show = param.Value.State == ValueState.Modified;
                        }
                    }
                    return show;
                }
            }

            /// <summary>
            /// The view the grid displays. The control assigns its Filter, and the view refreshes
            /// each time it does.
            /// </summary>
            public ICollectionView ParametersItemList
            {
                get { return this._parametersCollectionViewSource.View; }
            }

            /// <summary>
            /// The methods from here to RestoreParameters pass straight to the component. A null
            /// list is passed on unchanged.
            /// </summary>
            internal void ReadParameters(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel = false)
            {
                _parameters.ReadParameters(parameters, ignoreAuthorityLevel);
            }

            internal void ReadAsyncParameters(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel)
            {
                _parameters.ReadParametersAsync(parameters, ignoreAuthorityLevel);
            }

            internal void WriteParameters(IEnumerable<Parameter> parameters)
            {
                _parameters.WriteParameters(parameters);
            }

            internal void RestoreParameters(IEnumerable<Parameter> parameters)
            {
                _parameters.RestoreParameters(parameters);
            }

            internal bool CanRestoreParameters => _parameters != null && _parameters.CanRestoreParameters;

            /// <summary>
            /// Writes `&lt;Parameters&gt;&lt;Parameter Number=… Value=…/&gt;…&lt;/Parameters&gt;`
            /// from top-level parameters that have been read at least once (not Unknown). Advanced
            /// parameters are included only when the current access mask covers their whole mask.
            /// Values are written as DisplayValue text, not raw values.
            /// </summary>
            internal void ExportParametersToFile(string fileName)
            {
                XElement xml = new XElement(_keyParameters,
                    Parameters
                    .Where(p =>
                   p.Parent == null &&
                   (p.Value.State != ValueState.Unknown) &&
                   ((p.Info.isAdvancedParameter && (p.Info.advancedAccessMask & _parameters.Module.State.CurrentAccessMask) == p.Info.advancedAccessMask) ||
                    (p.Info.isAdvancedParameter == false)))
                    .Select
                        (
                             p => new XElement(_keyParameter, new XAttribute(_keyParameterNumber, p.DisplayNO), new XAttribute(_keyParameterValue, p.Value.DisplayValue))
                        )
                 );

                xml.Save(fileName);
            }
            /// <summary>
            /// Loads the file into a Number→Value map. ToDictionary throws if a Number appears
            /// twice. Only top-level parameters whose DisplayNO is in the map get their
            /// DisplayValue set. Nothing is written to the drive here, and file entries without a
            /// matching parameter are ignored.
            /// </summary>
            internal void ImportParametersFromFile(string fileName)
            {
                XElement xml = XElement.Load(fileName);

                Dictionary<string, string> dictionary = xml.Elements(_keyParameter).ToDictionary(x => x.GetAttributeValueOrDefault<string>(_keyParameterNumber, null), y => y.GetAttributeValueOrDefault<string>(_keyParameterValue, null));

                foreach (var param in Parameters.Where(p => p.Parent == null).Cast<Parameter>())
                {
                    if (dictionary.ContainsKey(param.DisplayNO))
                    {
                        param.Value.DisplayValue = dictionary[param.DisplayNO];
                    }
                }
            }

            /// <summary>
            /// Runs on a worker thread. The object returned by CtlReset stays alive until
            /// CtlReconnect returns. Without a drive the operation does nothing.
            /// </summary>
            internal void ResetDrive()
            {
                CancelableOperation.ExecuteInThread(oc =>
                {
                    Drive drive = Drive;
                    if (drive != null)
                    {
                        using (drive.CtlReset(oc, Localizable.StrRestartDevice_))
                        {
                            drive.CtlReconnect(oc);
                        }
                    }
                }
                , new SimpleCommunicationsContext()
                , 500);
            }

            /// <summary>
            /// Setting IsExpanded on each group raises OnGroup_PropertyChanged, which inserts or
            /// removes that group's value rows in _flatView.
            /// </summary>
            internal void DoExpandCollapseAll(bool expand)
            {
                foreach (DriveValueGroup driveValuesGroup in _parameters.Groups)
                {
                    driveValuesGroup.IsExpanded = expand;
                }
            }

            #region IDisposable Members

            /// <summary>
            /// Unhooks the value handlers over all parameters, which covers the ones hooked in the
            /// constructor. Clearing _parameters makes IsReadOnly true and CanRestoreParameters and
            /// CanResetDrive false.
            /// </summary>
            public void Dispose()
            {
                if (_parameters != null)
                {
                    _parameters.PropertyChanged -= OnParametersPropertyChanged;
                    foreach (var param in _parameters.Parameters)
                    {
                        (param.Value as INotifyPropertyChanged).PropertyChanged -= ParameterValue_PropertyChanged;
                    }
                    _parameters = null;
                }
                _control = null;
            }

            #endregion

            /// <summary>
            /// Reset needs a connected module whose state is not IsSON and a drive that reports
            /// CtrlCanReset. A disposed view model or a missing module returns false before any
            /// State access.
            /// </summary>
            internal bool CanResetDrive
            {
                get
                {
                    return _parameters != null &&
                           _parameters.Module != null &&
                            !_parameters.Module.State.IsSON &&
                           _parameters.Module.State.IsConnected &&
                           _parameters.Module.Drive != null &&
                           _parameters.Module.Drive.CtrlCanReset;
                }
            }

            /// <summary>
            /// Sequence of groups the grid shows flattened. Each DriveValueGroup adds a one-item
            /// header group (its Me entry), followed by a group with its DriveValues while it is
            /// expanded. Because it is filled from a worker thread, insertions lock SyncRoot.
            /// </summary>
            private GroupList<DriveValue> _flatView = new GroupList<DriveValue>();
            /// <summary>
            /// Add a new group to list of groups
            ///
            /// Notify list to add parameters of that group
            /// </summary>
            /// <param name="group"></param>
            private void AddGroup(DriveValueGroup group)
            {
                // unsubscribe to be sure for only one subscription
                group.PropertyChanged -= OnGroup_PropertyChanged;
                group.PropertyChanged += OnGroup_PropertyChanged;

                lock (_flatView.SyncRoot)
                {
                    // find inserting index for group and its parameters
                    int index = 0;
                    foreach (var g in _flatView.Groups)
                    {
                        if (g != null && g.Count > 0 && g[0].Group.ID > group.ID)
                        {
                            break;
                        }
                        index++;
                    }

                    // insert new group control
                    _flatView.InsertGroup(index++, group.Me);

                    // if expanded => insert parameters of group also
                    if (group.IsExpanded)
                    {
                        _flatView.InsertGroup(index, group.DriveValues);
                    }
                }
            }

            /// <summary>
            /// After expand or collapse, the values group is inserted right after the group's
            /// header, or removed. If the header is not found (index -1), expanding inserts
            /// nothing.
            /// </summary>
            private void OnGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(DriveValueGroup.IsExpanded))
                {
                    DriveValueGroup group = sender as DriveValueGroup;
                    if (group == null)
                        return;

                    // search for expander 
                    int index = _flatView.IndexOfGroup(group.Me);

                    // if parameter is an expander
                    if (e.PropertyName == nameof(DriveValueGroup.IsExpanded))
                    {
                        // if expanded => add parameters after group-control
                        if (group.IsExpanded)
                        {
                            lock (_flatView.SyncRoot)
                            {
                                if (index >= 0)
                                {
                                    _flatView.InsertGroup(index + 1, group.DriveValues);
                                }
                            }
                        }
                        // else is collapsing => remove all parameters in the group
                        else
                        {
                            _flatView.RemoveGroup(group.DriveValues);
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Wraps one grid column for column-chooser UI. A column that is not AccessibleForUser
        /// starts collapsed and can never be made Visible again through this wrapper.
        /// </summary>
        public class GridColumn : NotifyPropertyChangedBase, IDisposable
        {
            DataGridColumn _column;
            readonly string _source;


            public GridColumn(DataGridColumn column, string source, bool _accessibleForUser)
            {
                _column = column;
                _source = source;
                AccessibleForUser = _accessibleForUser;
                if (AccessibleForUser == false)
                {
                    Visibility = Visibility.Collapsed;
                }
            }

            public bool AccessibleForUser { get; }

            /// <summary>
            /// Null when the column header is not a plain string.
            /// </summary>
            public string Text => _column.Header as string;

            /// <summary>
            /// Returns the live column visibility. For inaccessible columns, requests to become
            /// Visible are silently dropped, while Hidden or Collapsed are still applied.
            /// </summary>
            public Visibility Visibility
            {
                get { return _column.Visibility; }
                set
                {
                    if (_column.Visibility != value)
                    {
                        if (AccessibleForUser == false && value == Visibility.Visible)
                            return;
                        _column.Visibility = value;
                        NotifyPropertyChanged("Visibility");
                    }
                }
            }
            public int DisplayIndex => _column.DisplayIndex;

            /// <summary>
            /// Source is the name produced by GetColumnSourceByIndex, for example "DisplayName" for
            /// the column at display index 1.
            /// </summary>
            internal bool IsForSource(string source)
            {
                return source == _source;
            }

            public void Dispose()
            {
                _column = null;
            }
        }
        /// <summary>
        /// Change notification for the control's own CLR properties, such as
        /// AlwaysShowAdvancedParameters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Appended by the message builders when a list of parameter numbers is truncated.
        /// </summary>
        private const string CONTINUE_DOTS = @" ...";
        /// <summary>
        /// True while no deferred timer restart is queued. A burst of scroll events queues only one
        /// dispatcher callback.
        /// </summary>
        private bool _noDefferredInit = true;
        ParameterEditorViewModel _context;
        const string _extParametersFile = "cdv1p";
        /// <summary>
        /// Scroll events bubble up from nested scroll viewers too. This hash identifies the grid's
        /// own ScrollViewer so that only its scrolling triggers reads.
        /// </summary>
        int? _dataGridScrollViewerHash; //hash for datagrids scrollviewer
        ScrollChangedEventArgs _lastScrollArgs = null;
        System.Windows.Threading.DispatcherTimer _timer = null;
        private bool _updateScrollViewer = false;
        bool _alwaysShowAdvancedParameters;
        Func<Parameter, bool> _customFilter;
        Component_Parameters _componentParameters;
        IMainWindow _mainWindow;
        string _quickFindTextUpperCase;
        bool _quickFindDispatched = false;
        /// <summary>
        /// Height restored to the description panel's grid row when the panel is expanded. It
        /// starts at 80 and afterwards follows the user's resizing.
        /// </summary>
        double lastDescriptionHeight = 80;
        /// <summary>
        /// Module the test-configuration button works on. While it is null the button does nothing.
        /// </summary>
        Module _moduelForTestConfiguration;
        
        /// <summary>
        /// Cache of column wrappers built by GetGridColumns. It is rebuilt whenever HiddenColumns
        /// changes.
        /// </summary>
        List<GridColumn> _gridColumns;
        /// <summary>
        /// Source names of columns the user may not show. They come from HiddenColumns, given as
        /// indices or names.
        /// </summary>
        private List<string> _hiddenColumnsSources = new List<string>();

        /// <summary>
        /// The view model is created before InitializeComponent so that XAML bindings find their
        /// DataContext. ItemsSource is assigned afterwards because __params only exists once the
        /// XAML is loaded. The 500 ms timer is the debounce for reading visible rows after
        /// scrolling.
        /// </summary>
        public ParameterEditor(Component_Parameters parameters, IMainWindow mainWindow = null)
        {
            _mainWindow = mainWindow;
            DataContext = _context = new ParameterEditorViewModel(parameters, this);
            _componentParameters = parameters;
            _componentParameters.ReadParametersFinished += Parameters_ReadParametersFinished;

            InitializeComponent();

            __params.ItemsSource = Context.ParametersItemList;
            UpdateVisibilityFilter();

            Context.State.PropertyChanged += DriveState_PropertyChanged;

            // init timer for delayed readout of visible-parameters
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += _timer_Tick;
        }

        internal ParameterEditorViewModel Context => _context;

        /// <summary>
        /// State events may arrive off the UI thread, so the work is posted to the dispatcher. An
        /// authority or mask change re-filters directly only when authority is low; on connection
        /// the visible editor re-filters through the high-authority path and reads its visible
        /// rows.
        /// </summary>
        void DriveState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.State.IsHighAuthority) || e.PropertyName == nameof(Context.State.CurrentAccessMask))
            {
                this.Dispatcher.BeginInvoke(() => { if (!IsHighAuthority) UpdateVisibilityFilter(); });
            }
            else if (e.PropertyName == nameof(Context.State.IsConnected))
            {
                this.Dispatcher.BeginInvoke(() => 
                {
                    if (IsConnected && this.IsVisible)
                    {
                        FilterOnVisualizationByHighAuthority();
                        ReadAsyncVisibleParameters(); 
                    }
                });
            }
        }

        /// <summary>
        /// Each time the editor becomes visible it re-filters and reads the rows now on screen.
        /// Cancellation is silent, and other failures are only logged.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.NewValue))
            {
                FilterOnVisualizationByHighAuthority();
                try
                {
                    ReadAsyncVisibleParameters();
                }
                catch (Exception ex)
                {
                    if (!ex.IsCancel())
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// The cells are not always refreshed after reading. Therefore update them here.
        /// </summary>
        private void Parameters_ReadParametersFinished(object sender, EventArgs e)
        {
            // Posted at ApplicationIdle so that command CanExecute handlers, such as Write's
            // HasChanges check, are requeried after the new values have arrived.
            this.Dispatcher.BeginInvoke(() => 
            { 
                CommandManager.InvalidateRequerySuggested(); 
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Only acts when visible and in high authority. Setting _updateScrollViewer makes the next
        /// scroll event look up the grid's ScrollViewer again.
        /// </summary>
        private void FilterOnVisualizationByHighAuthority()
        {
            if (this.IsVisible && IsHighAuthority)
            {
                UpdateVisibilityFilter();
                _updateScrollViewer = true;
            }
        }

        /// <summary>
        /// Returns only parent parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private IEnumerable<Parameter> ParentParametersOnly(IEnumerable<Parameter> parameters)
        {
            // Maps each child to its parent and removes duplicates into a list, because reads and
            // writes work on top-level parameters. Null or empty input gives null, so an empty
            // selection reaches ReadParameters as null and is reported as reading all parameters.
            return parameters?.Any() == true ? parameters.Select(param => param.Parent ?? param).Distinct().ToList() : null;
        }

        /// <summary>
        /// Returns null when there is no error. A null selection checks all parameters, and
        /// advanced ones are then limited by the access mask unless a selection is given with
        /// AlwaysShowAdvancedParameters on.
        /// </summary>
        private string CheckParamtersForError(IEnumerable<Parameter> selectedParameters)
        {
            if (Context == null)
                return null;

            bool checkHighAuthority = (selectedParameters == null || !AlwaysShowAdvancedParameters);
            // Take(4) is applied before mapping to parents. Four erroneous values from four
            // parents give three entries plus " ...". If two of the four share a parent, only
            // three entries remain and no dots are added.
            var allParameters = ParentParametersOnly(
                                    (selectedParameters ?? Context.Parameters)
                                        .Where(pn => pn.HasError && (!checkHighAuthority || !pn.Info.isAdvancedParameter || (pn.Info.advancedAccessMask & Context.State.CurrentAccessMask) == pn.Info.advancedAccessMask))
                                        .Take(4));

            if (allParameters != null && allParameters.Any())
            {
                // format 'DysplayNO: LastError' for first 3 items
                var resultString = String.Join("; ", allParameters.Take(3).Select(pn => String.Format(Properties.Localizable.StrParametersHasErrors, pn.DisplayNO, pn.LastError)));
                if (allParameters.Count() <= 3)
                    return resultString;
                else
                    return resultString + CONTINUE_DOTS;
            }

            return null;
        }

        /// <summary>
        /// Shows the message for one second below the row, after the UI is idle. If the row has no
        /// realized container the element is null and nothing is shown.
        /// </summary>
        private void ShowToolTipOnSuccess(UIElement element, string message)
        {
            if (element != null)
            {
                var toolTip = new TooltipPopup();
                toolTip.StaysOpen = false;
                this.Dispatcher.BeginInvoke(() => { toolTip.Show(element, PlacementMode.Bottom, message, TimeSpan.FromSeconds(1)); }, DispatcherPriority.ApplicationIdle);
            }
        }
        /// <summary>
        /// Joins up to eight distinct parent numbers with ", " and adds " ..." when there are more.
        /// For example, ten parents give eight numbers and the dots. Count enumerates the query a
        /// second time.
        /// </summary>
        private string GetFormatedDisplayNumbers(IEnumerable<Parameter> parameters)
        {
            var allParameters = parameters.Select(param => (param.Parent != null) ? param.Parent : param).Distinct();
            var resultString = String.Join(", ", allParameters.Take(8).Select(param => param.DisplayNO));
            if (allParameters.Count() <= 8)
                return resultString;
            return resultString + CONTINUE_DOTS;
        }

        /// <summary>
        /// Debounce: the first event from the grid's ScrollViewer clears the gate and posts one
        /// Background callback, which reopens the gate and restarts the timer. Reading therefore
        /// happens 500 ms after the latest restart, once scrolling has settled.
        /// </summary>
        private void __params_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var eventSource = e.OriginalSource as FrameworkElement;
            if (!_dataGridScrollViewerHash.HasValue || _updateScrollViewer)
            {
                var scrollViewer = this.__params.FindVisualChildByType<ScrollViewer>(false);
                _dataGridScrollViewerHash = scrollViewer?.GetHashCode();
                _updateScrollViewer = false;
            }
            if (eventSource?.GetHashCode() == _dataGridScrollViewerHash)
            {
                _lastScrollArgs = e;
                if (_noDefferredInit == true && _timer != null)
                {
                    _noDefferredInit = false;
                    this.Dispatcher.BeginInvoke(() => 
                    {
                        _noDefferredInit = true;
                        if (_timer != null)
                        {
                            if (_timer.IsEnabled)
                                _timer.Stop();
                            _timer.Start();
                        }
                    }, DispatcherPriority.Background);
                }
            }
        }
        /// <summary>
        /// Stopping first makes the timer one-shot. The next scroll burst restarts it.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            try
            {
                ReadAsyncVisibleParameters();
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Expanding restores the saved height into grid row 2. Collapsing first stores the panel's
        /// current height, then sets the row to Auto so that the collapsed header sizes itself.
        /// </summary>
        private void __expandableInfoPanel_IsExpandedChanged(object sender, EventArgs e)
        {
            if (__expandableInfoPanel.IsExpanded && !Double.IsNaN(lastDescriptionHeight))
            {
                __mainGrid.RowDefinitions[2].Height = new GridLength(lastDescriptionHeight);
            }
            else if (!__expandableInfoPanel.IsExpanded)
            {
                lastDescriptionHeight = __expandableInfoPanel.ActualHeight;
                __mainGrid.RowDefinitions[2].Height = GridLength.Auto;
            }
        }

        /// <summary>
        /// While the panel is expanded its height, minus 2, is remembered. Any height change then
        /// pushes that value into ExpandedHeight, so the panel reopens at the size the user left
        /// it.
        /// </summary>
        private void __expandableInfoPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (__expandableInfoPanel.IsExpanded && __expandableInfoPanel.ActualHeight != lastDescriptionHeight)
            {
                lastDescriptionHeight = __expandableInfoPanel.ActualHeight - 2;
            }

            if (e.HeightChanged && __expandableInfoPanel.ExpandedHeight != lastDescriptionHeight)
            {
                __expandableInfoPanel.ExpandedHeight = lastDescriptionHeight;
            }
        }

        /// <summary>
        /// Leaving an edited value box writes that single parameter immediately. Read-only or
        /// unmodified parameters are not written, and cancellation is ignored.
        /// </summary>
        private void Value_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Parameter param = (sender as TextBox)?.DataContext as Parameter;
                if (param != null && param.Value.State == ValueState.Modified && param.IsReadOnly == false)
                {
                    WriteParameters(param);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, String.Format(Localizable.StrWriteFailed, ex.Message));
            }
        }

        /// <summary>
        /// An increment or decrement step writes the parameter at once when its value became
        /// Modified. There is no read-only check here, unlike Value_LostFocus.
        /// </summary>
        private void TextBoxValueWithUpDownLinear_CommandIncreaseDecreaseExecuted(object sender, EventArgs e)
        {
            try
            {
                Parameter param = (sender as TextBoxValueWithUpDownLinear)?.DataContext as Parameter;
                if (param != null && param.Value.State == ValueState.Modified)
                {
                    WriteParameters(param);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, String.Format(Localizable.StrWriteFailed, ex.Message));
            }
        }

        /// <summary>
        /// A null parameter means every Modified parameter. Either way the set is reduced to
        /// top-level parents before writing.
        /// </summary>
        private void WriteParameters(Parameter parameter)
        {
            var context = Context;
            if (context != null)
            {
                var modifiedParameters = (parameter == null) ? context.Parameters.Where(p => p.Value.State == ValueState.Modified).ToArray() : new[] { parameter };
                var parents = ParentParametersOnly(modifiedParameters);
                if (parents != null && parents.Any())
                {
                    CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        try
                        {
                            // Only invalid parents in Modified or Sync state prompt the dialog. If
                            // it returns Yes the write is abandoned; any other result continues.
                            if (parents.Any(p => !p.Value.IsValid && (p.Value.State == ValueState.Modified || p.Value.State == ValueState.Sync)))
                            {
                                if (MPMessageBox.Show(MPMessageBox.Outlook.Red, this, Localizable.StrOutOfRangeParameters, Localizable.StrWarningHasNotValidValuesOnWriting, null, Localizable.StrInfoHasFilterToShowNotValidValues, TaskDialogIcon.Warning, new[] { Localizable.StrContinue, TaskDialogButton.Cancel.ToString() }, TaskDialogResult.Yes) == TaskDialogResult.Yes)
                                {
                                    return;
                                }
                            }

                            // After the write, the same parents are checked for LastError, and any
                            // errors are reported as a write failure.
                            try
                            {
                                // create list of parameters without any children
                                context.WriteParameters(parents);

                                // validate parameters
                                var error = CheckParamtersForError(parents);
                                if (error != null)
                                {
                                    MPErrorReport.ReportError(this, Properties.Localizable.StrWriteFailed, error);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex.IsCancel())
                                    return;
                                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, (parameter == null) ? String.Format(Localizable.StrWritingAllParameterFailed, ex.Message) : String.Format(Localizable.StrWriteParametersFailed, GetFormatedDisplayNumbers(parents), ex.Message));
                            }
                        }
                        finally
                        {
                            // Runs on every path, including abandoning the write, so the list
                            // reflects the new Modified or valid states.
                            UpdateVisibilityFilter();
                        }
                    }, 500);
                }
            }
        }

        /// <summary>
        /// Reads asynchronously only the parameters whose rows the grid has realized. Virtualized
        /// rows off screen have no container and are skipped until they are scrolled into view.
        /// </summary>
        private void ReadAsyncVisibleParameters()
        {
            if (Context != null)
            {
                // Relies on the ValueState ordering: when every value is past Fetching, nothing is
                // pending and the method returns without touching the grid.
                if (Context.Parameters.All(p => p.Value.State > ValueState.Fetching))     // if no async readout is needed => wait for next readout
                    return;

                List<Parameter> parameterList = Context.Parameters.
                    Where(p =>
                                (__params.ItemContainerGenerator.ContainerFromItem(p) != null) &&
                                ((p.Value.State == ValueState.Unknown) || (p.Value.State == ValueState.Fetching))
                            ).
                    ToList();

                var parents = ParentParametersOnly(parameterList);
                if (parents != null && parents.Any())
                {
                    Context.ReadAsyncParameters(parents, AlwaysShowAdvancedParameters);
                }
            }
        }



        /// <summary>
        /// Three-choice dialog: the first button yields null, the second true and the third false.
        /// A DialogResult of false always maps to false; otherwise the value recorded by the
        /// clicked button is returned, which stays null if none was clicked.
        /// </summary>
        private bool? ShowOptionsDialog(string taskDialogCaption, string option1Title, string option1Detatils, string option2Title, string option2Detatils, string option3Title, string option3Detatils)
        {
            bool? result = null;
            var taskDialog = new TaskDialog();
            MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Green);
            taskDialog.Header = taskDialogCaption;
            taskDialog.TaskDialogWindow.ShowInTaskbar = false;
            var taskDialogWindow = taskDialog.TaskDialogWindow;
            // With no host window the dialog has no owner, so it goes to the taskbar and stays
            // topmost. Otherwise it is owned by, and centred on, this control's window.
            var windowHandle = Window.GetWindow(this) != null ? new WindowInteropHelper(Window.GetWindow(this)).Handle : IntPtr.Zero;
            taskDialog.ParentWindowHandle = windowHandle;
            if (windowHandle == IntPtr.Zero)
            {
                taskDialogWindow.ShowInTaskbar = true;
                taskDialogWindow.Topmost = true;
            }
            else
            {
                taskDialogWindow.Owner = taskDialogWindow.ParentWindow = Window.GetWindow(this);
                taskDialogWindow.ParentWindowHandle = windowHandle;
                taskDialogWindow.ShowInTaskbar = false;
            }

            // Each button gets its own AlignedImage because a WPF element can have only one visual
            // parent.
            var icon = new AlignedImage { Source = Theme.Instance[IconSet.GreenArrow] as ImageSource, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
            var header1 = new TaskDialogCommandButtonHeader { Title = option1Title, Details = option1Detatils, Icon = icon };
            var button1 = new TaskDialogCommandButton() { Content = header1 };
            button1.Click += (o, _) => 
            {
                result = null;
                taskDialog.TaskDialogWindow.DialogResult = true;
                taskDialog.TaskDialogWindow.Close();
            };
            icon = new AlignedImage { Source = Theme.Instance[IconSet.GreenArrow] as ImageSource, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
            var header2 = new TaskDialogCommandButtonHeader { Title = option2Title, Details = option2Detatils, Icon = icon };
            var button2 = new TaskDialogCommandButton() { Content = header2 };
            button2.Click += (o, _) => 
            {
                result = true;
                taskDialog.TaskDialogWindow.DialogResult = true;
                taskDialog.TaskDialogWindow.Close();
            };
            icon = new AlignedImage { Source = Theme.Instance[IconSet.GreenArrow] as ImageSource, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
            var header3 = new TaskDialogCommandButtonHeader { Title = option3Title, Details = option3Detatils, Icon = icon };
            var button3 = new TaskDialogCommandButton() { Content = header3 };
            button3.Click += (o, _) => 
            {
                result = false;
                taskDialog.TaskDialogWindow.DialogResult = false;
                taskDialog.TaskDialogWindow.Close();
            };
            var stackPanel = new StackPanel() { Orientation = Orientation.Vertical };
            stackPanel.Children.Add(button1);
            stackPanel.Children.Add(button2);
            stackPanel.Children.Add(button3);
            taskDialog.Content = stackPanel;

            taskDialogWindow.CenterWindowOnFrameworkElement(this);
            taskDialog.Show();
            return (taskDialog.TaskDialogWindow.DialogResult == false) ? (bool?)false : result;
        }

        /// <summary>
        /// Searches by DisplayNO, first the parameter itself and then its children. A top-level
        /// match ends the whole search, while a child match ends only that parent's children loop.
        /// An advanced target whose mask is not fully granted is not selected, and the method
        /// returns false.
        /// </summary>
        public bool NavigateTo(string pnName)
        {
            if (!string.IsNullOrEmpty(pnName))
            {
                Parameter target = null;

                ParameterEditorViewModel context = Context;
                if (context != null)
                {
                    foreach (Parameter p in context.Parameters)
                    {
                        if (p.DisplayNO == pnName)
                        {
                            target = p;
                            break;
                        }

                        if (p.Children != null)
                        {
                            foreach (Parameter p2 in p.Children)
                            {
                                if (p2.DisplayNO == pnName)
                                {
                                    target = p2;
                                    break;
                                }
                            }
                        }
                    }

                    if (target != null)
                    {
                        if (!target.Info.isAdvancedParameter || (context != null && (target.Info.advancedAccessMask & context.State.CurrentAccessMask) == target.Info.advancedAccessMask))
                        {
                            __params.SelectedItem = target;
                            __params.ScrollIntoView(target);

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same DisplayNO lookup and access-mask rule as NavigateTo, but only over
        /// Context.Parameters without looking into children, and it does not select anything.
        /// </summary>
        public bool IsTarget(object container, string target)
        {
            if (!string.IsNullOrEmpty(target))
            {
                var context = Context;
                if (context != null)
                {
                    Parameter parameter = context.Parameters.FirstOrDefault(p => p.DisplayNO == target);

                    if (parameter != null)
                    {
                        if (!parameter.Info.isAdvancedParameter || (context != null && (parameter.Info.advancedAccessMask & context.State.CurrentAccessMask) == parameter.Info.advancedAccessMask))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool NavigateTo(string target, object parameter)
        {
            return this.NavigateTo(target);
        }

        /// <summary>
        /// Command to read all selected parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReadExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var paramList = ((e == null) || bool.Parse(e.Parameter.ToString())) ? null : __params.SelectedItems.OfType<Parameter>().ToList();
                ReadParameters(paramList);
            }
            finally
            {
                UpdateVisibilityFilter();
            }
        }

        /// <summary>
        /// Synchronous read followed by an error check on the same parents. A null list reads all
        /// parameters and checks all of them.
        /// </summary>
        private void ReadParameters(IEnumerable<Parameter> parameters)
        {
            bool isSuccess = true;
            var parents = ParentParametersOnly(parameters);
            try
            {
                if (Context != null)
                {
                    Context.ReadParameters(parents, AlwaysShowAdvancedParameters);

                    var error = CheckParamtersForError(parents);
                    if (error != null)
                    {
                        MPErrorReport.ReportError(this, Properties.Localizable.StrReadFailed, error);
                        isSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, (parents == null) ? String.Format(Localizable.StrReadingAllParameterFailed, ex.Message) : String.Format(Localizable.StrReadParametersFailed, GetFormatedDisplayNumbers(parents), ex.Message));
                isSuccess = false;
            }

            // The success tooltip is shown only for an explicit selection. It is anchored to the
            // last parent's row once the UI is idle.
            if (isSuccess && parents != null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {

                    var ui = __params.ItemContainerGenerator.ContainerFromItem(parents.LastOrDefault()) as UIElement;
                    ShowToolTipOnSuccess(ui, string.Format(Localizable.StrReadIsSuccessful, GetFormatedDisplayNumbers(parents)));

                }, DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnReadCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Command to write
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWriteExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                WriteParameters(null);
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, String.Format(Properties.Localizable.StrWriteFailed, ex.Message));
            }
        }

        /// <summary>
        /// Write is enabled only when something is Modified. HasChanges scans every parameter on
        /// each requery.
        /// </summary>
        private void OnWriteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Context != null && !Context.IsReadOnly && Context?.HasChanges == true);
        }

        private void OnRestoreExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var context = Context;
                if (context != null)
                {
                    // Restore runs only after OK. With "True" or no args it covers all parameters,
                    // otherwise only the selection.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Standard, this, Properties.Localizable.StrEditParameters, Properties.Localizable.StrRestoreParametersQuestion, TaskDialogButton.OK, TaskDialogResult.Cancel) == TaskDialogResult.OK)
                    {
                        var paramList = ((e == null) || bool.Parse(e.Parameter.ToString())) ? null : __params.SelectedItems.OfType<Parameter>().ToList();
                        context.RestoreParameters(paramList);
                    }

                    // The error check over all parameters runs whether or not the user confirmed.
                    var error = CheckParamtersForError(null);
                    if (error != null)
                    {
                        MPErrorReport.ReportError(sender, Localizable.StrRestoreFailed, error);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex, String.Format(Localizable.StrRestoringAllParameterFailed, ex.Message));
            }
        }

        /// <summary>
        /// Restore also needs a writable, non-simple-mode component that supports restoring, and a
        /// drive state that is not IsSON.
        /// </summary>
        private void OnRestoreCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //  context of the ParameterEditor can be null after disposing
            e.CanExecute = (Context != null && !Context.IsReadOnly && !Context.SimpleMode && Context.CanRestoreParameters && (Context?.Drive?.State?.IsSON != true));
        }

        private void OnImportExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Import goes through the import wizard on the drive, not through the view model's
            // file-based ImportParametersFromFile.
            Parameters.Import.Wizard.Run(this, new ImportParameters(Context.Drive), _mainWindow);
        }

        private void OnImportCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Context != null && !Context.IsReadOnly && (Context?.Drive?.State?.IsSON != true));
        }

        private void OnExportExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var context = Context;
                if (context != null)
                {
                    // Export is refused while a top-level parameter the user may see is still
                    // Fetching. That means any parameter in high authority, otherwise non-advanced
                    // ones only.
                    if (ParentParametersOnly(context.Parameters).FirstOrDefault(p => p.Value.State == ValueState.Fetching && (IsHighAuthority || !p.Info.isAdvancedParameter)) != null)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Red, this, Jalvador.SharedLibrary.Properties.Localizable.StrWarning, Localizable.StrWarningFetchingParametersOnExport);
                        return;
                    }

                    // The wizard receives the view model's default-only predicate, not the grid's
                    // current filter.
                    Parameters.Export.Wizard.Run(this, new ExportParameters(context.Drive, _mainWindow, Context.CreateVisibilityFilter()), _mainWindow);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, Localizable.StrExportParametersFailed, ex);
            }
        }

        /// <summary>
        /// Reset drive
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnResetDriveExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Only an explicit OK proceeds to the reset.
                var question = Jalvador.SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Red, Window.GetWindow(this), Localizable.TitleResetDevice,
                                                    Localizable.StrSoftwareRestartDeviceWarning,
                                                    TaskDialogButton.OK, TaskDialogResult.OK);
                if (question != TaskDialogResult.OK)
                    return;

                if (Context != null)
                {
                    Context.ResetDrive();
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Localizable.StrResetDriveFailed, ex);
            }
        }
        private void OnResetDriveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Answers only when this view model is the DataContext. Marking the event handled
            // stops the CanExecute query from routing further.
            if (DataContext is ParameterEditorViewModel)
            {
                e.CanExecute = Context != null && Context.CanResetDrive && !Context.IsReadOnly;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Expand all groups in the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            DoExpandCollapseAll(sender, true);
        }

        /// <summary>
        /// Collapse all groups in the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCollapseExecute(object sender, ExecutedRoutedEventArgs e)
        {
            DoExpandCollapseAll(sender, false);
        }

        private void DoExpandCollapseAll(object sender, bool expand)
        {
            try
            {
                if (Context != null)
                {
                    Context.DoExpandCollapseAll(expand);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsCancel())
                    return;
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void ViewFilterClicked_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup edits the view model's Show* toggles, and their setters re-filter the
            // list.
            Popup popup = new ViewFilterEditorPopup(Context);
            popup.PlacementTarget = sender as UIElement;
            popup.IsOpen = true;
        }
        private void ViewFilterClicked_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Context != null;
        }

        /// <summary>
        /// Extra predicate that every parameter must pass inside QuickFilter. A new value
        /// re-filters immediately.
        /// </summary>
        public Func<Parameter, bool> CustomFilter
        {
            get { return _customFilter; }
            set
            {
                if (_customFilter != value)
                {
                    _customFilter = value;
                    UpdateVisibilityFilter();
                }
            }
        }

        private void DeferredQuickFind()
        {
            UpdateVisibilityFilter();
            _quickFindDispatched = false;
        }

        /// <summary>
        /// Stores the search text in upper case (null clears the search). Calls made before the
        /// posted refresh runs only update the text, so a burst of keystrokes produces a single
        /// re-filter at ApplicationIdle.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            _quickFindTextUpperCase = (p != null) ? p.SearchString.ToUpper() : null;
            if (_quickFindDispatched)
                return;

            _quickFindDispatched = true;
            this.Dispatcher.BeginInvoke(new Action(DeferredQuickFind), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Setting Filter while the grid has an open edit transaction throws, so any edit is
        /// cancelled first; the two calls end a cell edit and then a row edit. Errors are
        /// swallowed, including the one raised when Context is null after Dispose.
        /// </summary>
        private void UpdateVisibilityFilter()
        {
            try
            {
                __params.CancelEdit();
                __params.CancelEdit();
                Context.ParametersItemList.Filter = IsHighAuthority ? new Predicate<object>(HighAuthorityVisiblityFilter) : new Predicate<object>(LowAuthorityVisibilityFilter);
            }
            catch
            {
            }
        }

        private bool IsHighAuthority => Context?.State?.IsHighAuthority == true;

        private bool IsConnected => Context?.State?.IsConnected == true;

        /// <summary>
        /// Low authority: a header row, meaning a DriveValue with a null DisplayName, is visible
        /// when any parameter of its group is. A parameter must be showable (or simple mode is on),
        /// and then either AlwaysShowAdvancedParameters is on, which also skips the toggles and
        /// search, or neither it nor its parent is advanced and it passes QuickFilter.
        /// </summary>
        private bool LowAuthorityVisibilityFilter(object obj)
        {
            Parameter param = obj as Parameter;
            if (param == null)
            {
                // group header is visible if any parameter of its group is visible
                DriveValue groupHeader = obj as DriveValue;
                return groupHeader != null && groupHeader.DisplayName == null && ((IEnumerable<DriveValue>)groupHeader.Group.DriveValues).Any(driveValue =>
                {
                    Parameter child = driveValue as Parameter;
                    return child != null &&
                           (child.Info.showable || Context.SimpleMode) &&
                           (AlwaysShowAdvancedParameters ||
                            (!child.Info.isAdvancedParameter && (child.Parent == null || !child.Parent.Info.isAdvancedParameter) && QuickFilter(child)));
                });
            }

            return (param.Info.showable || Context.SimpleMode) &&
                   (AlwaysShowAdvancedParameters ||
                    (!param.Info.isAdvancedParameter && (param.Parent == null || !param.Parent.Info.isAdvancedParameter) && QuickFilter(param)));
        }

        /// <summary>
        /// High authority: advanced parameters are limited by the access mask instead of being
        /// hidden, and QuickFilter always applies. Headers follow the same any-member rule.
        /// </summary>
        private bool HighAuthorityVisiblityFilter(object obj)
        {
            Parameter param = obj as Parameter;
            if (param == null)
            {
                // group header is visible if any parameter of its group is visible
                DriveValue groupHeader = obj as DriveValue;
                return groupHeader != null && groupHeader.DisplayName == null && ((IEnumerable<DriveValue>)groupHeader.Group.DriveValues).Any(driveValue =>
                {
                    Parameter child = driveValue as Parameter;
                    return child != null && (child.Info.showable || Context.SimpleMode) && AccessMaskFilter(child) && QuickFilter(child);
                });
            }

            return (param.Info.showable || Context.SimpleMode) && AccessMaskFilter(param) && QuickFilter(param);
        }

        /// <summary>
        /// For a child, the advanced flag comes from its parent while the mask comes from the
        /// child. Example: mask 0b0011 with current 0b0111 gives 0b0011, which equals the mask, so
        /// the parameter is shown. A missing State makes the lifted `&amp;` null, so the parameter
        /// is hidden.
        /// </summary>
        private bool AccessMaskFilter(Parameter p)
        {
            if (p == null)
                return false;

            bool isAdvanced = (p.Parent != null) ? p.Parent.Info.isAdvancedParameter : p.Info.isAdvancedParameter;
            if (!isAdvanced)
                return true;

            return (p.Info.advancedAccessMask & Context?.State?.CurrentAccessMask) == p.Info.advancedAccessMask;
        }

        /// <summary>
        /// Applies the view model toggles as successive ANDs. A search then matches on name or
        /// number only if that column is currently visible, so with both columns hidden no
        /// parameter matches. The custom filter comes next. A parent also passes when any child
        /// passes, recursively, so matching children keep their parent's row.
        /// </summary>
        private bool QuickFilter(Parameter param)
        {
            bool show = true;
            if (Context != null)
            {
                if (!Context.ShowSubParams)
                    show &= !param.HasParent;
                if (show && Context.ShowNonDefaults)
                    show &= !param.Value.IsValueDefault;
                if (show && Context.ShowNotValid)
                    show &= !param.Value.IsValid;
                if (show && Context.ShowModifiedParameters)
                    show &= param.Value.State == ValueState.Modified;
            }

            bool nameMatches = true;
            bool numberMatches = true;
            if (show && _quickFindTextUpperCase != null)
            {
                nameMatches = false;
                numberMatches = false;
                if (CanParticipateInSearch(nameof(Parameter.DisplayName)))
                {
                    // Example: search "TORQUE" matches a DisplayName containing "Torque", because
                    // the comparison ignores case under the current culture. The number is checked
                    // only when the name did not match.
                    nameMatches = !string.IsNullOrWhiteSpace(param.DisplayName) && param.DisplayName.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1;
                }
                if (show && !nameMatches && CanParticipateInSearch(nameof(Parameter.DisplayNO)))
                {
                    numberMatches = !string.IsNullOrWhiteSpace(param.DisplayNO) && param.DisplayNO.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1;
                }
            }

            return ((CustomFilter == null || CustomFilter(param)) && show && (nameMatches | numberMatches))
                || (param.HasChildren && param.Children.Any(ch => QuickFilter(ch)));
        }

        /// <summary>
        /// The timer is stopped first so that no tick reads through a disposed context. Context is
        /// nulled before DataContext is cleared, and the handlers above check Context (or catch)
        /// before using it.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= _timer_Tick;
                _timer = null;
            }
            if (_componentParameters != null)
            {
                _componentParameters.ReadParametersFinished -= Parameters_ReadParametersFinished;
                _componentParameters = null;
            }
            ParameterEditorViewModel cntx = _context;
            _context = null;
            DataContext = null;
            if (cntx != null)
            {
                if (cntx.State != null)
                {
                    cntx.State.PropertyChanged -= DriveState_PropertyChanged;
                }
                cntx.Dispose();
            }
        }

        /// <summary>
        /// Start automatic parameter configuration validation process
        /// </summary>
        private void __btnTestConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (_moduelForTestConfiguration != null)
            {
                // The Component_Advanced is looked up on the module first, then on its drive.
                var driveAdvanced = _moduelForTestConfiguration.GetComponent<Component_Advanced>() ?? _moduelForTestConfiguration.Drive.GetComponent<Component_Advanced>();
                driveAdvanced.EnterHighAuthority(true);

                //Cancel boolean is need for surrounding try{}catch() construct
                bool operationCanceled = false;

                ReadParameters(null);

                var validator = new ModuleParametersValidator(_moduelForTestConfiguration);
                try
                {
                    validator.ValidateParameters();
                }
                catch (OperationCanceledException)
                {
                    operationCanceled = true;
                }
                catch (CancelableOperationException)
                {
                    operationCanceled = true;
                }
                finally
                {
                    WriteParameters(null);
                }
                // Only an uncancelled run saves a timestamped CSV under the user's documents
                // folder, opens Explorer with the file selected and resets the drive. Other
                // exceptions propagate after the write.
                if (!operationCanceled)
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ParameterValidation_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".csv");
                    validator.SaveValidationResultToFile(path);

                    string args = string.Format("/select, \"{0}\"", path);
                    System.Diagnostics.Process.Start("explorer.exe", args);

                    var parameterEditorViewModel = this.DataContext as ParameterEditorViewModel;
                    parameterEditorViewModel?.ResetDrive();
                }
            }
        }


        
        /// <summary>
        /// Comma-separated list of columns the user may not show, given as display indices or
        /// source names. It binds two-way by default.
        /// </summary>
        public string HiddenColumns
        {
            get { return (string)GetValue(HiddenColumnsProperty); }
            set { SetValue(HiddenColumnsProperty, value); }
        }

        public static readonly DependencyProperty HiddenColumnsProperty =
            DependencyProperty.Register("HiddenColumns", typeof(string), typeof(ParameterEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HiddenColumnsChanged));
              

        /// <summary>
        /// Example: "2,Units" becomes ["Value", "Units"]. An index outside 0–5 adds an empty
        /// string, and the column cache is always rebuilt afterwards.
        /// </summary>
        private static void HiddenColumnsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as ParameterEditor;
            if (view != null)
            {
                view._hiddenColumnsSources.Clear();
                var value = e.NewValue as string;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    foreach (var item in value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int index;
                        if (int.TryParse(item, out index))
                        {
                            view._hiddenColumnsSources.Add(GetColumnSourceByIndex(index));
                        }
                        else
                        {
                            view._hiddenColumnsSources.Add(item);
                        }
                    }
                }
                view.GetGridColumns(true);
            }
        }
        
        public IEnumerable<GridColumn> GetGridColumns()
        {
            return GetGridColumns(false);
        }

        /// <summary>
        /// Returns the cache unless forced. Each column's source comes from its current
        /// DisplayIndex, so after the user reorders columns, a source follows the position rather
        /// than the original column.
        /// </summary>
        private IEnumerable<GridColumn> GetGridColumns(bool force)
        {
            if (_gridColumns != null && !force)
                return _gridColumns;

            _gridColumns = new List<GridColumn>();
            foreach (DataGridColumn item in __params.Columns)
            {
                var source = GetColumnSourceByIndex(item.DisplayIndex);
                _gridColumns.Add(new GridColumn(item, source, !_hiddenColumnsSources.Contains(source)));
            }

            return _gridColumns;
        }

        /// <summary>
        /// Searches only columns that exist under that source and are Visible right now. Hiding a
        /// column takes it out of QuickFind.
        /// </summary>
        private bool CanParticipateInSearch(string source)
        {
            var columnInitField = GetGridColumns().FirstOrDefault(item => item.IsForSource(source));
            return columnInitField != null && columnInitField.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Fixed position-to-source map shared by HiddenColumns parsing and GetGridColumns. Any
        /// other index maps to an empty string.
        /// </summary>
        private static string GetColumnSourceByIndex(int index)
        {
            switch (index)
            {
                case 0: return nameof(Parameter.DisplayNO);
                case 1: return nameof(Parameter.DisplayName);
                case 2: return nameof(Parameter.Value);
                case 3: return nameof(IParameterValue.DisplayDefaultValue);
                case 4: return nameof(IParameterValue.DisplayValueRange);
                case 5: return nameof(IParameterValue.Units);
                default: return string.Empty;
            }
        }
    }
}
