/*
 * Builds the controller tree tool window, a WPF tree of axes, memory, communication interfaces,
 * enabled features, hardware modules and program items, and routes its commands, keyboard
 * multi-selection and drag and drop to the shared command and project helpers. The nested MyTool
 * owns the periodic work. OnWakeUp subscribes to controller, axis and project events and builds
 * the module nodes, axis rows and item sources, and OnHibernate undoes these steps in reverse. The
 * axes node is bound to an ObservableCollection of AxesItem rows, rebuilt on the dispatcher
 * whenever axis selection, type or activity changes. ToXml and FromXML persist the selected axes
 * and the expansion state of the tree nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    public partial class ControllerTreeControl : UserControl, IToolControl, IHelp, INotifyPropertyChanged, ITreeViewControl, IProjectEditor
    {
        /// <summary>
        /// Resource key of the Window menu item. Both InstallUIComponents and the factory's
        /// CreateDescription read this key from MyResources.
        /// </summary>
        private const string MenuItemStaticResourceKey = "miControllerTreeWindow";
        private const string MenuWindowControllerTreeKey = "MainWindow.Menu.Window.ControllerTree";

        /// <summary>
        /// Tool object created in the constructor before InitializeComponent. It holds the
        /// controller, the periodic updater and the axes rows bound to the axes node.
        /// </summary>
        private MyTool _tool;
        private DragDropHelper _dragDropHelper;
        /// <summary>
        /// Created in the constructor and again in OnWakeUp when ReleaseMultiSelectManager has
        /// nulled it during OnHibernate. The key and mouse handlers call it without a null check,
        /// so it has to exist while the tree is live.
        /// </summary>
        private TreeViewMultiSelectManager _itemsSyncMultiSelectManager;
        private int _freeMemory;
        /// <summary>
        /// Module nodes added by AddModulesTreeViewItems, kept so they can be removed and their
        /// models disposed later. Null when no module node is present.
        /// </summary>
        private List<TreeViewItem> _moduleTreeViewItems;
        /// <summary>
        /// Fixed top-level nodes that OnTreeView_DragOver and OnTreeView_Drop never treat as drop
        /// targets.
        /// </summary>
        private readonly TreeViewItem[] _noDragDropOn;
        /// <summary>
        /// Functionality settings stored by ApplyConfiguration. It holds at most one entry per
        /// configuration Key string.
        /// </summary>
        private readonly IDictionary<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck> _fSettings = new Dictionary<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck>();

        private static ResourceDictionary MyResources
        {
            get { return ControllerTreeResourceDictionary.Instance; }
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        /// <summary>
        /// Help topic for the current selection. A selected diagram view model, or a TreeViewItem
        /// whose items include one, gives that diagram's own keyword. If no diagram object
        /// resolves, the intelligent-drives topic is used. Anything else gives the general
        /// controller-tree topic.
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                TreeViewItem selectedItem = __treeView.SelectedItem as TreeViewItem;
                if ((selectedItem != null && selectedItem.Items.OfType<IntelligentDeviceDiagramViewModel>().Any()) || __treeView.SelectedItem is IntelligentDeviceDiagramViewModel)
                {
                    IntelligentDeviceDiagramViewModel diagram = __treeView.SelectedItem as IntelligentDeviceDiagramViewModel
                        ?? selectedItem?.Items?.OfType<IntelligentDeviceDiagramViewModel>().FirstOrDefault();
                    if (diagram != null)
                    {
                        return diagram.HelpKeyword;
                    }
                    return "MotionPerfect/Intelligent_Drives";
                }
                return "MotionPerfect/Controller_Tree";
            }
        }

        internal void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
        {
            ApplyConfiguration(e.FunctionalityConfiguration, e.FunctionalityAccessibility);
        }

        /// <summary>
        /// Only configurations keyed by this tool's name are kept. An older entry with the same Key
        /// is looked up by its Key string rather than by reference and removed first, so a repeated
        /// configuration replaces its predecessor instead of throwing on a duplicate dictionary
        /// key.
        /// </summary>
        private void ApplyConfiguration(IFunctionalityConfiguration configuration, IFunctionalityAccessibilityCheck accessibilityCheck)
        {
            if (configuration.Key == Factory.CreateToolName())
            {
                KeyValuePair<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck> existing = _fSettings.FirstOrDefault(item => item.Key.Key == configuration.Key);
                if (existing.Key != null)
                {
                    _fSettings.Remove(existing.Key);
                }
                _fSettings.Add(configuration, accessibilityCheck);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so FreeMemory's setter raises
        /// PropertyChanged("FreeMemory") without passing a string.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Cmd_SelectAxes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Tool.Controller != null && Tool.Controller.Axes != null;
        }

        private void Cmd_SelectAxes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAxesCore();
        }

        private void OnLinkAxesMouseDown(object sender, RoutedEventArgs e)
        {
            // Info rows whose AxesCommand is set are shown as hyperlinks. Clicking one runs that
            // row's command (select axes or open axis parameters) inside the main window's
            // try/catch wrapper. Rows without a command ignore the click.
            Tool.MainWindow.RunTryCatchBlock(() =>
            {
                Hyperlink hyperlink = sender as Hyperlink;
                if (hyperlink != null)
                {
                    MyTool.AxesItemInfo info = hyperlink.DataContext as MyTool.AxesItemInfo;
                    if (info != null && info.IsAxesCommand)
                    {
                        info.AxesCommand();
                    }
                }
            });
        }

        private void OnAxesCommand_SelectAxes()
        {
            SelectAxesCore();
        }

        private void OnAxesCommand_AxesParameters()
        {
            Tool.MainWindow.OpenToolWindow(AxisParametersControl.Factory.CreateToolName(), true);
        }

        /// <summary>
        /// Opens the axis selection dialog seeded with the current AxesInUse. Only a true dialog
        /// result writes back, and the AxesInUse setter then queues a rebuild of the axes rows. A
        /// cancelled or null result leaves the selection untouched.
        /// </summary>
        private void SelectAxesCore()
        {
            AxisEnableWindow axisEnableWindow = new AxisEnableWindow(Tool.Controller, _tool.AxesInUse);
            if (MainWindow.Instance.ShowChildDialog(this, axisEnableWindow, true, Jalvador.Themes.WindowLocation.CenterOwner).GetValueOrDefault())
            {
                _tool.AxesInUse = axisEnableWindow.AxesInUse;
            }
        }

        private void Cmd_RenameAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // Enabled only when the command starts on an element whose DataContext is an AxesItem
            // wrapping a real axis. Info and link rows return a null Axis, so they can't be
            // renamed.
            e.CanExecute = element != null && element.DataContext is MyTool.AxesItem && (element.DataContext as MyTool.AxesItem).Axis != null;
        }

        private void Cmd_RenameAxis_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Whatever the rename dialog returns is assigned straight to the axis FriendlyName.
            // AxesItemAxis forwards the resulting FriendlyNameWithIndex change as a DisplayName
            // change.
            MyTool.AxesItem axesItem = (e.OriginalSource as FrameworkElement).DataContext as MyTool.AxesItem;
            if (axesItem != null)
            {
                IAxis axis = axesItem.Axis;
                if (axis != null)
                {
                    axis.FriendlyName = RenameDlg.ShowRenameDlg(e.OriginalSource as FrameworkElement ?? sender as FrameworkElement, axis.FriendlyName, null, null);
                }
            }
        }

        private void Cmd_EnableDrives_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IController controller = Tool.Controller;
            // Needs a connected controller and the "Controller.DrivesEnabled" functionality, the
            // same key that sets the visibility of the drive-enable toggle in OnWakeUp.
            // ContinueRouting is false, so ancestors never get a chance to answer this query.
            e.CanExecute = controller != null && controller.IsConnected && App.Current.FunctionalitiesManager.IsAvailable("Controller.DrivesEnabled");
            e.ContinueRouting = false;
        }

        private void Cmd_EnableDrives_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller controller = Tool.Controller as Controller;
            try
            {
                // Reads the current watchdog flag and writes its inverse on a worker through
                // CancelableOperation, passing 500 as the operation's last argument. A failure
                // surfacing as ApplicationException is logged below.
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(context =>
                {
                    bool watchdog = controller.SysVars.WDog;
                    controller.SetWDOG(!watchdog, context);
                }, new SimpleCommunicationsContext(), 500);

                ToggleButton toggleButton = e.OriginalSource as ToggleButton;
                if (toggleButton != null)
                {
                    // Re-reads the bound IsChecked value from the source, so the toggle button
                    // shows the watchdog state that resulted rather than the state the click alone
                    // produced.
                    BindingOperations.GetBindingExpressionBase(toggleButton, ToggleButton.IsCheckedProperty).UpdateTarget();
                }
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        private void Cmd_ClearAxisError_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IController controller = Tool.Controller;
            e.CanExecute = controller != null && controller.IsConnected;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Clears errors and warnings on every axis, then resets the datum and refreshes the axes
        /// error flag. For a faulted axis whose motor reports error details, a dialog offers to
        /// resolve the fault first. Once the user picks the third option, later axes are reset
        /// without asking. If a resolve attempt fails, the loop stops, later axes keep their state,
        /// and the datum reset still runs.
        /// </summary>
        private void Cmd_ClearAxisError_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller controller = Tool.Controller as Controller;
            try
            {
                // Makes sure controller modules are initialised before axis motors and their
                // parent devices are queried below.
                controller.InitializeModulesOnce();
                bool resetAll = false;
                foreach (Axis axis in controller.Axes.OfType<Axis>())
                {
                    IIntelligentAxis motor = axis.Motor;
                    // An axis counts as faulted when either the axis or its motor reports an error
                    // or a warning. Both flags are already evaluated, so the non-short-circuit |
                    // below gives the same result as ||.
                    bool axisFault = axis.IsInError || axis.IsInWarning;
                    bool motorFault = axis.Motor != null && (((IErrorLog)axis.Motor).IsInError || ((IErrorLog)axis.Motor).HasWarning);
                    if (axisFault | motorFault)
                    {
                        // The dialog appears only when the motor's error handler has non-empty
                        // details. Other faulted axes go straight to the flag reset.
                        if (motor != null && motor.ErrorHandler != null && !string.IsNullOrEmpty(motor.ErrorHandler.Details))
                        {
                            IIntelligentDevice device = ((IModuleControl)motor).Parent as IIntelligentDevice;
                            IControllerModuleControl moduleControl = device != null ? ((IModuleControl)device).Parent as IControllerModuleControl : null;
                            if (!resetAll)
                            {
                                // The caption names the device, module slot and address when the
                                // motor's parent device and that device's module control both
                                // resolve. Otherwise a generic remote-drive message is used. The
                                // icon is Error if the axis is in error and Warning otherwise.
                                Pelrorix.Windows.Controls.TaskDialogResult result = MPMessageBox.Show(
                                    axis.IsInError ? MPMessageBox.Outlook.Error : MPMessageBox.Outlook.Warning,
                                    Tool.MainWindow.Window,
                                    device != null && moduleControl != null
                                        ? string.Format(StringTable.StrDriveError_0_Slot_1_Address_2_, device.ProductName, moduleControl.Module.Slot, device.Address)
                                        : StringTable.StrRemoteDriveError,
                                    motor.ErrorHandler.Details,
                                    new string[] { StringTable.StrMoreDetails___, StringTable.StrTryToResetFault, StringTable.StrResetAll },
                                    Pelrorix.Windows.Controls.TaskDialogResult.Button1,
                                    true);
                                // Button1 calls TryResolve. Success falls through to the reset
                                // below, and failure leaves the axis loop. Any other result except
                                // Button3 also falls through to the reset.
                                if (result == Pelrorix.Windows.Controls.TaskDialogResult.Button1)
                                {
                                    if (!motor.ErrorHandler.TryResolve(sender as FrameworkElement))
                                    {
                                        break;
                                    }
                                }
                                else if (result == Pelrorix.Windows.Controls.TaskDialogResult.Button3)
                                {
                                    // Stops further dialogs. This axis and all later faulted axes
                                    // are reset without asking.
                                    resetAll = true;
                                }
                            }
                        }

                        // Local flags are cleared before the motor reset. A ResetFault failure is
                        // logged only as a warning and doesn't stop the loop.
                        axis.IsInError = false;
                        axis.IsInWarning = false;
                        if (motor != null)
                        {
                            try
                            {
                                motor.ResetFault();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                            }
                        }
                    }
                }
                // Runs after the loop, including when a failed resolve broke out of it early.
                controller.SetDATUM(0);
                controller.AsyncUpdateAxesErrorFlag(true, null);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Uses the command parameter when one is supplied. Otherwise it uses the tree's
            // current selection, and the same fallback applies in Execute.
            e.CanExecute = StaticCommands.OpenEditor_CanExecute(e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.OpenEditor_Execute(this, e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_OpenTempEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramTreeCommands.OpenTempEditor_Execute(e.Parameter);
        }

        private void Cmd_OpenTempEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProgramTreeCommands.OpenTempEditor_CanExecute(e.Parameter);
        }

        private void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramDebug_CanExecute(__treeView.SelectedItem);
        }

        private void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramDebug_Execute(this, __treeView.SelectedItem);
        }

        /// <summary>
        /// Appends one three-column row to the axes-info table, in the order name, value,
        /// description.
        /// </summary>
        private void AddItem(List<List<string>> items, string name, string value, string description)
        {
            List<string> item = new List<string>();
            item.Add(name);
            item.Add(value);
            item.Add(description);
            items.Add(item);
        }

        /// <summary>
        /// Builds the rows for the axes information dialog. The configured count counts axes whose
        /// Type is not 0, so three such axes out of eight give "3". Static limits are added only
        /// when their Specified flag is set. Without a controller the dialog is still shown, with
        /// no rows.
        /// </summary>
        private void Cmd_AxesInfo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            List<List<string>> items = new List<List<string>>();
            if (Tool.Controller != null)
            {
                int configuredAxes = 0;
                foreach (IAxis axis in Tool.Controller.Axes)
                {
                    if (axis.Type != 0)
                    {
                        configuredAxes++;
                    }
                }
                AddItem(items, StringTable.StrConfiguredAxes, configuredAxes.ToString(), StringTable.StrDescriptionInfoConfiguredAxes);

                // Casts the controller's static data to baseController_t. Null static data skips
                // the limit rows.
                baseController_t staticData = (baseController_t)Tool.Controller.StaticData;
                if (staticData != null)
                {
                    if (staticData.Axes != null)
                    {
                        AddItem(items, StringTable.StrMaxAxes, staticData.Axes.MaxAxes.ToString(), StringTable.StrDescriptionInfoMaxAxes);
                        if (staticData.Axes.MaxPhysicalAxesSpecified)
                        {
                            AddItem(items, StringTable.StrMaxPhysicalAxes, staticData.Axes.MaxPhysicalAxes.ToString(), StringTable.StrDescriptionInfoMaxPhysicalAxes);
                        }
                        if (staticData.Axes.ModuleAxesSpecified)
                        {
                            AddItem(items, StringTable.StrModuleAxes, staticData.Axes.ModuleAxes.ToString(), StringTable.StrModuleAxesDescription);
                        }
                    }
                    if (staticData.FEC != null)
                    {
                        if (staticData.FEC.MaxOnboardServoAxesSpecified)
                        {
                            AddItem(items, StringTable.StrMaxOnBoardServoAxes, staticData.FEC.MaxOnboardServoAxes.ToString(), StringTable.StrOnBoardAxes);
                        }
                        if (staticData.FEC.MaxOnboardStepperAxesSpecified)
                        {
                            AddItem(items, StringTable.StrMaxOnBoardStepperAxes, staticData.FEC.MaxOnboardStepperAxes.ToString(), StringTable.StrOnBoardAxes);
                        }
                        if (staticData.FEC.MaxRemoteAxesSpecified)
                        {
                            AddItem(items, StringTable.StrRemoteAxes, staticData.FEC.MaxRemoteAxes.ToString(), StringTable.StrRemoteAxesDescription);
                        }
                        if (staticData.FEC.MaxAnalogeAxesSpecified)
                        {
                            AddItem(items, StringTable.StrAnalogueAxes, staticData.FEC.MaxAnalogeAxes.ToString(), StringTable.StrAnalogueAxesDescription);
                        }
                    }
                }
            }

            // The dialog's DataContext is the list of rows. Nothing is shown if
            // MainWindow.Instance is null.
            FECAxesInfoWindow infoWindow = new FECAxesInfoWindow();
            infoWindow.DataContext = items;
            MainWindow mainWindow = MainWindow.Instance;
            if (mainWindow != null)
            {
                mainWindow.ShowChildDialog(this, infoWindow, true, Jalvador.Themes.WindowLocation.CenterOwner);
            }
        }

        private void Cmd_ProgramPause_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramPauseOrStep_CanExecute(__treeView.SelectedItem);
        }

        private void Cmd_ProgramPause_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramPauseOrStep_Execute(__treeView.SelectedItem);
        }

        /// <summary>
        /// Registers a lazy creator for the Window menu item. The item is fetched from the shared
        /// resource dictionary only when the UI is built. Called from the factory's
        /// OnApplyConfiguration.
        /// </summary>
        private static void InstallUIComponents(IFunctionalityConfiguration configuration, IFunctionalityAccessibilityCheck settings)
        {
            Factory.AddUICreator("MainWindow.Menu.Window", MenuWindowControllerTreeKey, () => MyResources[MenuItemStaticResourceKey], configuration, settings);
        }

        /// <summary>
        /// MyTool is created before InitializeComponent so Tool.Controller is available as the
        /// DataContext. The multi-select manager is created after it, because __treeView and
        /// __tviItemsSync exist only once the XAML has loaded.
        /// </summary>
        public ControllerTreeControl()
        {
            _dragDropHelper = new DragDropHelper(this);
            _tool = new MyTool(this);
            Controller controller = Tool.Controller as Controller;
            DataContext = controller;
            InitializeComponent();
            _itemsSyncMultiSelectManager = new TreeViewMultiSelectManager(__treeView, __tviItemsSync);

            // The features list view reads from the controller's Features collection. Filtering is
            // attached later, on Loaded.
            CollectionViewSource featuresSource = Resources["__featuresSource"] as CollectionViewSource;
            if (featuresSource != null)
            {
                featuresSource.Source = controller.Features;
            }

            __tviAxes.DataContext = _tool;
            __treeView.MouseRightButtonDown += UIExtensions.FocusOnRightButtonDown<TreeViewItem>;
            // Bring-into-view requests with an empty target rectangle are marked handled, so the
            // tree doesn't scroll for them.
            __treeView.RequestBringIntoView += (sender, e) =>
            {
                if (e.TargetRect.IsEmpty)
                {
                    e.Handled = true;
                }
            };

            // Removes the handler before adding it, so repeated Loaded events keep a single
            // subscription to settings changes. Unloaded removes it again.
            Loaded += (o, e) =>
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
                Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
                ApplyFeaturesFilter();
            };
            Unloaded += (o, e) =>
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
            };

            // Fixed container nodes that may not receive drops. The same set is checked in both
            // DragOver and Drop.
            _noDragDropOn = new TreeViewItem[] { __tviAxes, __tviMemory, __tviCommunications, __tviConfig, __tviDebugInfo, __tviEnabledFeatures, __tviItemsTool, __tviModules, __tviTempItems };
        }

        /// <summary>
        /// Removing and re-adding the Filter handler makes the CollectionViewSource re-run the
        /// filter over every feature. This is how a change to the DisplayUnknownFeatures setting is
        /// applied to an already populated list.
        /// </summary>
        private void ApplyFeaturesFilter()
        {
            CollectionViewSource featuresSource = Resources["__featuresSource"] as CollectionViewSource;
            if (featuresSource != null)
            {
                featuresSource.Filter -= FeaturesFilter;
                featuresSource.Filter += FeaturesFilter;
            }
        }

        /// <summary>
        /// Shows only visible features. Unknown features also need the DisplayUnknownFeatures
        /// setting, so an unknown visible feature shows only while that setting is true.
        /// </summary>
        private void FeaturesFilter(object sender, FilterEventArgs e)
        {
            Controller.Feature feature = e.Item as Controller.Feature;
            e.Accepted = feature != null && feature.IsVisible && (Properties.Settings.Default.DisplayUnknownFeatures || !feature.IsUnknown);
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayUnknownFeatures")
            {
                ApplyFeaturesFilter();
            }
        }

        /// <summary>
        /// Listens to remote-state collection changes only when the controller supports
        /// "Robot_Programs". The items-node visibility is updated in either case.
        /// </summary>
        private void BeginRobotTracking()
        {
            if (Tool.Controller.SupportsFeature("Robot_Programs"))
            {
                INotifyCollectionChanged remoteStates = (Tool.Controller as Controller).RemoteStates as INotifyCollectionChanged;
                if (remoteStates != null)
                {
                    remoteStates.CollectionChanged -= OnRemoteStatesCollectionChanged;
                    remoteStates.CollectionChanged += OnRemoteStatesCollectionChanged;
                }
            }
            UpdateItemsTreeViewVisibility();
        }

        /// <summary>
        /// The visibility update is posted to the control's dispatcher, so it runs on the UI thread
        /// whichever thread raised the collection event.
        /// </summary>
        private void OnRemoteStatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => UpdateItemsTreeViewVisibility()));
        }

        private void StopRobotTracking()
        {
            IController controller = Tool.Controller;
            if (controller != null)
            {
                INotifyCollectionChanged remoteStates = controller.RemoteStates as INotifyCollectionChanged;
                if (remoteStates != null)
                {
                    remoteStates.CollectionChanged -= OnRemoteStatesCollectionChanged;
                }
            }
            UpdateItemsTreeViewVisibility();
        }

        /// <summary>
        /// Only one items node is ever visible. ConnSync shows the synchronised (project) node,
        /// ConnTool shows the tool node, and any other state or a missing controller hides both.
        /// </summary>
        private void UpdateItemsTreeViewVisibility()
        {
            if (Tool.Controller != null && Tool.Controller.ConnectionState == ConnectionState.ConnSync)
            {
                __tviItemsTool.Visibility = Visibility.Collapsed;
                __tviItemsSync.Visibility = Visibility.Visible;
                return;
            }
            if (Tool.Controller != null && Tool.Controller.ConnectionState == ConnectionState.ConnTool)
            {
                __tviItemsSync.Visibility = Visibility.Collapsed;
                __tviItemsTool.Visibility = Visibility.Visible;
                return;
            }
            __tviItemsTool.Visibility = Visibility.Collapsed;
            __tviItemsSync.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switches the main window to the synchronised connection state inside its error wrapper.
        /// The resulting state change reaches UpdateItemsTreeViewVisibility through
        /// Controller_ConnectionStateChanged.
        /// </summary>
        private void SynchronizePrograms_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.Instance;
            MainWindowExtensions.RunTryCatchBlock(mainWindow, () =>
            {
                mainWindow.SetConnectionState(ConnectionState.ConnSync);
            });
        }

        /// <summary>
        /// Set from the periodic ?FREE query in AsyncUpdate. PropertyChanged is raised only when
        /// the value actually changes.
        /// </summary>
        public int FreeMemory
        {
            get { return _freeMemory; }
            private set
            {
                if (_freeMemory != value)
                {
                    _freeMemory = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fills the communications node. While enumeration runs, a placeholder item is shown.
        /// After it, the node shows either a "none detected" placeholder or the controller's
        /// interface list as ItemsSource. Errors replace the content with an error placeholder. The
        /// work is skipped when the node is already bound to the controller's current list.
        /// </summary>
        private void ReEnumerateCommInterfaces(bool forced)
        {
            Controller controller = Tool.Controller as Controller;
            try
            {
                if (__tviCommunications.ItemsSource == null || __tviCommunications.ItemsSource != controller.ControllerCommInterfaces)
                {
                    // ItemsSource is cleared first, because an ItemsControl refuses direct Items
                    // changes while ItemsSource is set.
                    __tviCommunications.ItemsSource = null;
                    __tviCommunications.Items.Clear();
                    __tviCommunications.Items.Add(__interfacesEnumerating);
                    __interfacesEnumerating.Visibility = Visibility.Visible;

                    // Runs synchronously. The forced flag comes from the rescan button and is
                    // false when the node is only expanded.
                    controller.EnumCommInterfaces(forced);

                    if (controller.ControllerCommInterfaces == null || !controller.ControllerCommInterfaces.Any())
                    {
                        __tviCommunications.Items.Clear();
                        __tviCommunications.Items.Add(__interfacesNoneDetected);
                        __interfacesNoneDetected.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        __tviCommunications.Items.Clear();
                        __tviCommunications.ItemsSource = controller.ControllerCommInterfaces;
                    }
                }
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message when there is one, since the outer
                // exception may only wrap the actual failure.
                Logger.LogMessage(LogMessageType.Error, ex.InnerException != null ? ex.InnerException.Message : ex.Message, ex, LogMessageSystemInfo.None);
                __tviCommunications.Items.Clear();
                __tviCommunications.Items.Add(__interfacesError);
                __interfacesError.Visibility = Visibility.Visible;
            }
        }

        private void CommunicationsTreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            ReEnumerateCommInterfaces(false);
        }

        private void CommunicationsInterfacesRescan_Click(object sender, RoutedEventArgs e)
        {
            ReEnumerateCommInterfaces(true);
        }

        private void ControllerCommInterfaceParameters_DblClick(object sender, MouseButtonEventArgs e)
        {
            OpenCommInterfaceParametersDlg(sender);
            e.Handled = true;
        }

        private void CommunicationInterfaceDirectEdit_Click(object sender, RoutedEventArgs e)
        {
            OpenCommInterfaceParametersDlg(sender);
            e.Handled = true;
        }

        /// <summary>
        /// Handles both FrameworkElement senders and FrameworkContentElement senders such as
        /// hyperlinks. The dialog opens only when the DataContext is a ControllerCommsParameters.
        /// </summary>
        private void OpenCommInterfaceParametersDlg(object sender)
        {
            object dataContext = null;
            if (sender is FrameworkElement)
            {
                dataContext = ((FrameworkElement)sender).DataContext;
            }
            else if (sender is FrameworkContentElement)
            {
                dataContext = ((FrameworkContentElement)sender).DataContext;
            }

            if (dataContext != null && dataContext is ControllerCommsParameters)
            {
                MainWindow.Instance.OpenCommInterfaceParametersDlg(dataContext as ControllerCommsParameters, true);
            }
        }

        /// <summary>
        /// Adds one top-level node per controller module with id 37, 42 or 56. Each node gets its
        /// own ModuleTreeViewItemModel, a context menu and expand/collapse handlers. A controller
        /// with no modules adds nothing and leaves _moduleTreeViewItems as it was.
        /// </summary>
        private void AddModulesTreeViewItems(Controller controller)
        {
            if (controller == null || controller.Modules == null || !controller.Modules.Any())
            {
                return;
            }

            try
            {
                // Each of the three handled ids gets its own header element from
                // ModuleTreeViewItem.Instance, with the module as DataContext. The filter on the
                // loop below lets only these ids through, so the NotSupportedException branch
                // isn't reached from there.
                Func<ControllerModule, object> createHeader = module =>
                {
                    FrameworkElement header = null;
                    switch (module.Id)
                    {
                        case 37:
                            header = ModuleTreeViewItem.Instance.RTEXHeader;
                            break;
                        case 42:
                            header = ModuleTreeViewItem.Instance.EtherCATHeader;
                            break;
                        case 56:
                            header = ModuleTreeViewItem.Instance.MSBusHeader;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                    header.DataContext = module;
                    return header;
                };

                _moduleTreeViewItems = new List<TreeViewItem>();
                foreach (ControllerModule module in controller.Modules)
                {
                    if (module.Id == 37 || module.Id == 42 || module.Id == 56)
                    {
                        ModuleTreeViewItemModel model = new ModuleTreeViewItemModel(module);

                        // Menu order: the intelligent-drives item from resources (when present),
                        // then the module's own items, a separator, and Help.
                        ContextMenu contextMenu = new ContextMenu();
                        MenuItem intelligentDrivesItem = Resources["miIntelligentDrives"] as MenuItem;
                        if (intelligentDrivesItem != null)
                        {
                            contextMenu.Items.Add(intelligentDrivesItem);
                        }

                        UIElement[] moduleMenuItems = module.Control.ContextMenuItems;
                        if (moduleMenuItems != null && moduleMenuItems.Any())
                        {
                            foreach (UIElement menuItem in moduleMenuItems)
                            {
                                contextMenu.Items.Add(menuItem);
                            }
                        }
                        contextMenu.Items.Add(new Separator());

                        MenuItem helpItem = new MenuItem
                        {
                            Header = Jalvador.SharedLibrary.Properties.Localizable.StrHelp,
                            Command = Jalvador.SharedLibrary.StaticCommands.Cmd_ShowHelp
                        };
                        contextMenu.Items.Add(helpItem);

                        // The node name keeps only ASCII letters and underscores from ShortName.
                        // For example, ShortName "EC-1" in slot 2 gives "__tviModulesItemECSlot2".
                        TreeViewItem moduleItem = new TreeViewItem
                        {
                            Name = string.Format("__tviModulesItem{0}Slot{1}", Regex.Replace(module.ShortName, "[^a-zA-Z_]", ""), module.Slot),
                            ItemsSource = model.DiagramViewModels,
                            ItemTemplate = (DataTemplate)ModuleTreeViewItem.Instance.DeviceTreeViewItemDataTemplate,
                            ItemContainerStyle = ModuleTreeViewItem.Instance.DeviceStyleTreeViewItem,
                            Header = createHeader(module),
                            ContextMenu = contextMenu,
                            DataContext = model
                        };
                        // The handler is removed before it is added, so each node holds at most
                        // one subscription per event.
                        moduleItem.Expanded -= TreeViewItem_Expanded;
                        moduleItem.Expanded += TreeViewItem_Expanded;
                        moduleItem.Collapsed -= TreeViewItem_Collapsed;
                        moduleItem.Collapsed += TreeViewItem_Collapsed;

                        __treeView.Items.Add(moduleItem);
                        _moduleTreeViewItems.Add(moduleItem);

                        // Modules that are already initialised get their diagram views built now.
                        // The rest are initialised on first expand in TreeViewItem_Expanded.
                        if (((IBaseModule)module.Control).IsInitialized.GetValueOrDefault())
                        {
                            model.ReInitializeDiagramViews();
                        }
                    }
                }
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// Removes each module node from the tree and disposes its model. The list is then set to
        /// null, so a second call returns at once.
        /// </summary>
        private void ReleaseModuleTreeViewItemLocks()
        {
            if (_moduleTreeViewItems == null)
            {
                return;
            }
            foreach (TreeViewItem moduleItem in _moduleTreeViewItems)
            {
                __treeView.Items.Remove(moduleItem);
                (moduleItem.DataContext as ModuleTreeViewItemModel).Dispose();
            }
            _moduleTreeViewItems = null;
        }

        /// <summary>
        /// The field is nulled before Dispose, so the manager is disposed once even if this runs
        /// again. OnWakeUp recreates it when it finds null.
        /// </summary>
        private void ReleaseMultiSelectManager()
        {
            TreeViewMultiSelectManager manager = _itemsSyncMultiSelectManager;
            _itemsSyncMultiSelectManager = null;
            if (manager != null)
            {
                manager.Dispose();
            }
        }

        /// <summary>
        /// Expanded bubbles up from nested items too, so only events whose original source is a
        /// module node with a ModuleTreeViewItemModel are handled. An uninitialised module is
        /// initialised in a worker before its views are cleared and the view-update lock is taken.
        /// TreeViewItem_Collapsed releases that lock.
        /// </summary>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem item = e.OriginalSource as TreeViewItem;
                ModuleTreeViewItemModel module = item?.DataContext as ModuleTreeViewItemModel;
                if (module == null || item == null)
                {
                    return;
                }

                // Errors from the initialisation are handled by RunTryCatchBlock, so the view
                // clearing and locking below still run afterwards.
                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(context =>
                    {
                        bool? isInitialized = ((IBaseModule)module.ControllerModule.Control).IsInitialized;
                        if (isInitialized == false)
                        {
                            ((IModuleControl)module.ControllerModule.Control).Initialize(false, false, context);
                        }
                    }, new SimpleCommunicationsContext(), 0);
                }, false);

                module.ClearDiagramViewsNoChildren();
                module.GetModuleViewUpdateLock();
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// Releases the view-update lock taken in TreeViewItem_Expanded, again only for module
        /// nodes.
        /// </summary>
        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem item = e.OriginalSource as TreeViewItem;
                ModuleTreeViewItemModel module = item?.DataContext as ModuleTreeViewItemModel;
                if (module == null || item == null)
                {
                    return;
                }
                module.ReleaseModuleViewUpdateLock();
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        private void __scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo = true, so wheel events already handled by inner
            // elements still scroll the outer ScrollViewer.
            __treeView.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(__treeView_MouseWheel), true);
        }

        /// <summary>
        /// Moves the outer scroll viewer by the raw wheel delta. For example, an offset of 300 with
        /// Delta 120 (wheel up) scrolls to 180.
        /// </summary>
        private void __treeView_MouseWheel(object sender, RoutedEventArgs e)
        {
            double delta = ((MouseWheelEventArgs)e).Delta;
            double offset = __scrollViewer.VerticalOffset - delta;
            __scrollViewer.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// Ctrl wins over Shift. Ctrl gives AddSingle. Shift with Up or Down held gives
        /// AddPrevVisible or AddNextVisible. Shift alone gives AddBetween. No modifier gives
        /// NotManaged.
        /// </summary>
        private static SelectMode CalculateCurrentSelectMode()
        {
            SelectMode mode = SelectMode.NotManaged;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                mode = SelectMode.AddSingle;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    mode = SelectMode.AddPrevVisible;
                }
                else if (Keyboard.IsKeyDown(Key.Down))
                {
                    mode = SelectMode.AddNextVisible;
                }
                else
                {
                    mode = SelectMode.AddBetween;
                }
            }
            return mode;
        }

        /// <summary>
        /// Only the four Ctrl/Shift keys count here. OnTreeViewPreviewKeyUp uses this so releasing
        /// a modifier doesn't end a keyboard range selection.
        /// </summary>
        private static bool IsSelectionModeKey(Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift || key == Key.RightShift;
        }

        /// <summary>
        /// Key.Next and Key.Prior are the PageDown and PageUp keys. With the arrows, these are the
        /// navigation keys that drop a multi-selection.
        /// </summary>
        private static bool ResetSelectionKeys(Key key)
        {
            switch (key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Next:
                case Key.Prior:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shift+Up or Shift+Down extends the selection and may consume the key. Because Up and
        /// Down are also reset keys, this check has to come first. Plain navigation keys then
        /// switch the manager back to unmanaged mode and clear its selection.
        /// </summary>
        private void OnTreeViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TreeViewItem item = TreeViewHelper.FindTreeViewItem(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                SelectMode mode = CalculateCurrentSelectMode();
                if (mode == SelectMode.AddNextVisible || mode == SelectMode.AddPrevVisible)
                {
                    e.Handled = _itemsSyncMultiSelectManager.UpdateSelection(mode, item.DataContext);
                    return;
                }
                if (ResetSelectionKeys(e.Key))
                {
                    _itemsSyncMultiSelectManager.SetMultiSelectMode(SelectMode.NotManaged);
                    _itemsSyncMultiSelectManager.ResetSelection(true);
                }
            }
        }

        /// <summary>
        /// Leaves keyboard range mode when the manager is in Add*Visible mode and the key released
        /// is not an arrow or a modifier while the current modifier state gives a different mode.
        /// Releasing Shift alone keeps the mode.
        /// </summary>
        private void OnTreeViewPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (TreeViewHelper.FindTreeViewItem(e.OriginalSource as DependencyObject) != null)
            {
                SelectMode mode = CalculateCurrentSelectMode();
                if (_itemsSyncMultiSelectManager.MultiSelectMode == SelectMode.AddNextVisible || _itemsSyncMultiSelectManager.MultiSelectMode == SelectMode.AddPrevVisible)
                {
                    if (_itemsSyncMultiSelectManager.MultiSelectMode != mode && e.Key != Key.Up && e.Key != Key.Down && !IsSelectionModeKey(e.Key))
                    {
                        _itemsSyncMultiSelectManager.SetMultiSelectMode(SelectMode.NotManaged);
                    }
                }
            }
        }

        /// <summary>
        /// A plain left click on an item ends any multi-selection. The mouse-up is always passed to
        /// the drag helper, so a pending drag is finished even when the click didn't hit an item.
        /// </summary>
        private void OnTreeViewPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TreeViewHelper.FindTreeViewItem(e.OriginalSource as DependencyObject) != null && CalculateCurrentSelectMode() == SelectMode.NotManaged)
            {
                _itemsSyncMultiSelectManager.ResetSelection(true);
            }
            _dragDropHelper.OnMouseUp(e.OriginalSource as FrameworkElement, e);
        }

        /// <summary>
        /// Ctrl or Shift clicks update the multi-selection first. The drag payload is then the
        /// clicked item when selection is unmanaged, or the manager's selected values otherwise. A
        /// single IDragDropSource starts its own drag. Any other non-empty payload is passed on as
        /// its IDragDropDataSource members.
        /// </summary>
        private void OnTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = TreeViewHelper.FindTreeViewItem(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                SelectMode mode = CalculateCurrentSelectMode();
                if (mode == SelectMode.AddBetween || mode == SelectMode.AddSingle)
                {
                    e.Handled = _itemsSyncMultiSelectManager.UpdateSelection(mode, item.DataContext);
                }
            }

            // With unmanaged selection and a click that missed every item, selectedValues stays
            // null and no drag is started.
            IReadOnlyCollection<object> selectedValues = null;
            if (_itemsSyncMultiSelectManager.MultiSelectMode == SelectMode.NotManaged)
            {
                if (item != null)
                {
                    selectedValues = new object[] { item.DataContext };
                }
            }
            else
            {
                selectedValues = _itemsSyncMultiSelectManager.SelectedValues;
            }

            if (selectedValues != null && selectedValues.Count == 1)
            {
                IDragDropSource dragDropSource = selectedValues.First() as IDragDropSource;
                if (dragDropSource != null)
                {
                    _dragDropHelper.OnMouseDown(dragDropSource, e);
                    return;
                }
            }
            if (selectedValues != null && selectedValues.Count > 0)
            {
                _dragDropHelper.OnMouseDown(selectedValues.OfType<IDragDropDataSource>(), e);
            }
        }

        /// <summary>
        /// Right-clicking an unselected item clears the multi-selection. Right-clicking a selected
        /// item keeps it, so context commands act on the whole selection. A click outside any item
        /// yields null, not false, and changes nothing.
        /// </summary>
        private void OnTreeViewPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TreeViewHelper.FindTreeViewItem(e.OriginalSource as DependencyObject)?.IsSelected == false)
            {
                _itemsSyncMultiSelectManager.ResetSelection(true);
            }
        }

        private void OnTreeViewPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragDropHelper.OnMouseUp(e.OriginalSource as FrameworkElement, e);
        }

        private void OnTreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                _dragDropHelper.OnMouseMove(e.OriginalSource as FrameworkElement, e);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// The drag data is read under IGroupableItem as either a single item or an enumerable of
        /// them. Only IGroupableItem members are kept. Anything else yields an empty sequence.
        /// </summary>
        private static IEnumerable<IGroupableItem> GetDraggedItems(DragEventArgs e)
        {
            IEnumerable<IGroupableItem> items = Enumerable.Empty<IGroupableItem>();
            object data = e.Data.GetData(typeof(IGroupableItem));
            IGroupableItem singleItem = data as IGroupableItem;
            if (singleItem != null)
            {
                items = new IGroupableItem[] { singleItem };
            }
            else
            {
                IEnumerable multipleItems = data as IEnumerable;
                if (multipleItems != null)
                {
                    items = multipleItems.OfType<IGroupableItem>();
                }
            }
            return items;
        }

        /// <summary>
        /// The effect starts as None, and the event is always marked handled. The drag helper gets
        /// the first look. If it doesn't handle the event, Move is allowed when at least one
        /// dragged item can be dropped on the target.
        /// </summary>
        private void OnTreeView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TreeViewItem target = TreeViewHelper.FindTreeViewItem(element);
                if (target != null && !_noDragDropOn.Contains(target))
                {
                    _dragDropHelper.OnDragOver(target, e);
                    if (!e.Handled)
                    {
                        IEnumerable<IGroupableItem> items = GetDraggedItems(e);
                        object targetData = target.DataContext;
                        foreach (IGroupableItem item in items)
                        {
                            bool canDrop = false;
                            // On the synchronised items node, CanDrop is asked with a null target,
                            // which stands for that root. Other nodes pass their DataContext.
                            if (__tviItemsSync == target)
                            {
                                canDrop = DragDropManager.CanDrop(null, item);
                            }
                            else
                            {
                                canDrop = DragDropManager.CanDrop(targetData, item);
                            }
                            if (canDrop)
                            {
                                e.Effects = DragDropEffects.Move;
                                break;
                            }
                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same target rules as DragOver. The helper's DoDrop runs first. Otherwise the groupable
        /// items go to DragDropManager.Drop with the project manager, and a null target again
        /// stands for the synchronised items node. Exceptions are reported through MPErrorReport
        /// rather than thrown to WPF.
        /// </summary>
        private void OnTreeView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                DependencyObject source = e.OriginalSource as DependencyObject;
                if (source != null)
                {
                    TreeViewItem target = TreeViewHelper.FindTreeViewItem(source);
                    if (target != null && !_noDragDropOn.Contains(target))
                    {
                        _dragDropHelper.DoDrop(target, e);
                        if (!e.Handled)
                        {
                            IEnumerable<IGroupableItem> items = GetDraggedItems(e);
                            object targetData = target.DataContext;
                            if (__tviItemsSync == target)
                            {
                                DragDropManager.Drop(null, items, _tool.MainWindow.ProjectManager);
                            }
                            else
                            {
                                DragDropManager.Drop(targetData, items, _tool.MainWindow.ProjectManager);
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void OnTestFirmwareWarningMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowTestFirmwareWarning();
        }

        /// <summary>
        /// Looks up fixed nodes by their XAML name. Any name other than the nine listed, including
        /// __tviDebugInfo, returns null.
        /// </summary>
        public TreeViewItem GetNode(string name)
        {
            switch (name)
            {
                case "__tviItemsTool":
                    return __tviItemsTool;
                case "__tviItemsSync":
                    return __tviItemsSync;
                case "__tviTempItems":
                    return __tviTempItems;
                case "__tviAxes":
                    return __tviAxes;
                case "__tviMemory":
                    return __tviMemory;
                case "__tviModules":
                    return __tviModules;
                case "__tviConfig":
                    return __tviConfig;
                case "__tviEnabledFeatures":
                    return __tviEnabledFeatures;
                case "__tviCommunications":
                    return __tviCommunications;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses only the tree's single SelectedItem and ignores the multi-select manager. The
        /// result is empty when that item isn't an IItemBase.
        /// </summary>
        public IEnumerable<IItemBase> GetSelectedItems()
        {
            IItemBase selectedItem = __treeView.SelectedItem as IItemBase;
            if (selectedItem != null)
            {
                return new IItemBase[] { selectedItem };
            }
            return Enumerable.Empty<IItemBase>();
        }

        /// <summary>
        /// Rename is routed by the type of the selection. Axes rows use Cmd_RenameAxis, collection
        /// groups use Cmd_RenameGroup, and everything else uses Cmd_ProgramRename.
        /// CmdRename_Executed follows the same order.
        /// </summary>
        private void CmdRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (__treeView.SelectedItem is MyTool.AxesItem)
            {
                e.CanExecute = Cmd_RenameAxis.CanExecute(__treeView.SelectedItem, null);
                return;
            }
            if (__treeView.SelectedItem is CollectionViewGroup)
            {
                e.CanExecute = Jalvador.SharedLibrary.StaticCommands.Cmd_RenameGroup.CanExecute(__treeView.SelectedItem, null);
                return;
            }
            e.CanExecute = Jalvador.SharedLibrary.Commands.Cmd_ProgramRename.CanExecute(__treeView.SelectedItem, null);
        }

        private void CmdRename_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (__treeView.SelectedItem is MyTool.AxesItem)
            {
                Cmd_RenameAxis.Execute(__treeView.SelectedItem, __treeView.SelectedItem as IInputElement);
                return;
            }
            if (__treeView.SelectedItem is CollectionViewGroup)
            {
                Jalvador.SharedLibrary.StaticCommands.Cmd_RenameGroup.Execute(__treeView.SelectedItem, null);
                return;
            }
            object selectedItem = __treeView.SelectedItem;
            if (Jalvador.SharedLibrary.Commands.Cmd_ProgramRename.CanExecute(selectedItem, null))
            {
                Jalvador.SharedLibrary.Commands.Cmd_ProgramRename.Execute(selectedItem, null);
            }
        }

        /// <summary>
        /// Collection groups and ItemGroupBase groups are deleted with Cmd_ProgramsDeleteAll. For
        /// other selections the multi-select manager's values are deleted as one batch when there
        /// are any. Otherwise the single selected item is deleted. Each branch checks CanExecute
        /// first.
        /// </summary>
        private void CmdDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object selectedItem = __treeView.SelectedItem;
            if (selectedItem is CollectionViewGroup)
            {
                if (Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.CanExecute(selectedItem, null))
                {
                    Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.Execute(selectedItem, null);
                }
            }
            else if (selectedItem is ItemGroupBase)
            {
                if (Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.CanExecute(selectedItem, null))
                {
                    Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.Execute(selectedItem, null);
                }
            }
            else
            {
                IReadOnlyCollection<object> selectedValues = _itemsSyncMultiSelectManager.SelectedValues;
                if (selectedValues.Count > 0)
                {
                    if (Jalvador.SharedLibrary.Commands.Cmd_ProgramDelete.CanExecute(selectedValues, null))
                    {
                        Jalvador.SharedLibrary.Commands.Cmd_ProgramDelete.Execute(selectedValues, null);
                    }
                }
                else if (Jalvador.SharedLibrary.Commands.Cmd_ProgramDelete.CanExecute(selectedItem, null))
                {
                    Jalvador.SharedLibrary.Commands.Cmd_ProgramDelete.Execute(selectedItem, null);
                }
            }
        }

        /// <summary>
        /// ItemGroupBase groups also need CanBeDeleted to be true. Other items use
        /// Cmd_ProgramDelete's CanExecute on the single selection.
        /// </summary>
        private void CmdDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            object selectedItem = __treeView.SelectedItem;
            if (selectedItem is CollectionViewGroup)
            {
                e.CanExecute = Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.CanExecute(selectedItem, null);
                return;
            }
            ItemGroupBase group = selectedItem as ItemGroupBase;
            if (group != null)
            {
                e.CanExecute = group.CanBeDeleted && Jalvador.SharedLibrary.StaticCommands.Cmd_ProgramsDeleteAll.CanExecute(selectedItem, null);
                return;
            }
            e.CanExecute = Jalvador.SharedLibrary.Commands.Cmd_ProgramDelete.CanExecute(selectedItem, null);
        }

        /// <summary>
        /// Static field initialisers run in textual order, so this field has to stay above Factory,
        /// which reads it. Placed below, the factory would receive null.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Left);

        public static ControllerTreeToolFactory Factory { get; } = new ControllerTreeToolFactory(_defaultPosition);

        /// <summary>
        /// Routed commands owned by this control. Cmd_Rename carries the F2 key gesture.
        /// </summary>
        public static RoutedUICommand Cmd_SelectAxes = new RoutedUICommand(StringTable.CmdSelectAxes, "SelectAxes", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_RenameAxis = new RoutedUICommand(StringTable.CmdRenameAxis, "RenameAxis", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_EnableDrives = new RoutedUICommand(StringTable.CmdDrivesEnabled, "Cmd_EnableDrives", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_ClearAxisError = new RoutedUICommand(StringTable.CmdAxisStatusError, "Cmd_ClearAxisError", typeof(ControllerTreeControl));
        public static readonly RoutedUICommand Cmd_AxesInfo = new RoutedUICommand(StringTable.TitleAxesInfo, "Cmd_AxesInfo", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_Rename = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdRename, "Cmd_Rename", typeof(ControllerTreeControl), new InputGestureCollection { new KeyGesture(Key.F2) });

        /// <summary>
        /// Tool state behind the control. It keeps the axes rows, the disposable item views for the
        /// tool and synchronised nodes, the periodic updater and the active-document tracker.
        /// OnWakeUp and OnHibernate attach and detach it from the controller and the project.
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<ControllerTreeControl>
        {
            /// <summary>
            /// Offset below _firstAssignableAxisIndex where the first info row's index starts. With
            /// a first assignable axis of 0, the info rows get indices -11 through -2.
            /// </summary>
            private const int AXES_ITEMS_COUNT = 11;

            /// <summary>
            /// Countdown counters for CheckTrigger. Starting at 0 makes both the SD and free-memory
            /// checks fire on the first eligible pass.
            /// </summary>
            private int _lastSDPresence;
            private int _lastFreeMemUpdate;
            private IDisposable _updater;
            private IDisposable _itemsSourceSync;
            private IDisposable _itemsSourceTool;
            private int[] _axesInUse;
            private int _firstAssignableAxisIndex;
            private AxesItemInfo _axesInfoMaxAxes;
            private AxesItemInfo _axesInfoMaxAxisIndex;
            private AxesItemInfo _axesInfoMaxPhysicalAxes;
            private AxesItemInfo _axesOnBoard;
            private AxesItemInfo _axesRemote;
            private AxesItemInfo _axesAnalogue;
            private AxesItemInfo _axesModules;
            private AxesItemInfo _axesInfoConfiguredAxes;
            private AxesItemInfo _axesInfoActivatedAxes;
            private AxesItemInfo _axesInfoSelectAxesLink;
            private AxesItemInfo _axesParametersLink;
            private ProgramTreeCommands.ActiveDocumentTracker _documentTracker;
            private ObservableCollection<AxesItem> _enabledAxes = new ObservableCollection<AxesItem>();
            /// <summary>
            /// Pass counter for AsyncUpdate. Starting at 1, the controller polling runs on the
            /// fourth pass and then on every fourth pass after that.
            /// </summary>
            private int _updateCount = 1;

            /// <summary>
            /// Replacing the value disposes the previous view. Only IDisposable values are kept,
            /// and any other value is stored as null. Setting null disposes the current view.
            /// </summary>
            public object ItemsSourceSync
            {
                get { return _itemsSourceSync; }
                private set
                {
                    if (!ReferenceEquals(_itemsSourceSync, value))
                    {
                        if (_itemsSourceSync != null)
                        {
                            _itemsSourceSync.Dispose();
                        }
                        _itemsSourceSync = value as IDisposable;
                        NotifyPropertyChanged("ItemsSourceSync");
                    }
                }
            }

            public object ItemsSourceTool
            {
                get { return _itemsSourceTool; }
                private set
                {
                    if (!ReferenceEquals(_itemsSourceTool, value))
                    {
                        if (_itemsSourceTool != null)
                        {
                            _itemsSourceTool.Dispose();
                        }
                        _itemsSourceTool = value as IDisposable;
                        NotifyPropertyChanged("ItemsSourceTool");
                    }
                }
            }

            /// <summary>
            /// Always notifies and queues a rebuild of the axes rows, even when the same array is
            /// assigned again.
            /// </summary>
            public int[] AxesInUse
            {
                get { return _axesInUse; }
                set
                {
                    _axesInUse = value;
                    NotifyPropertyChanged("AxesInUse");
                    AsyncUpdateAxisItems();
                }
            }

            public IEnumerable<AxesItem> EnabledAxes
            {
                get { return _enabledAxes; }
            }

            internal MyTool(ControllerTreeControl control)
                : base(control, ControllerTreeControl.Factory)
            {
                Title = StringTable.TitleController;

                // _firstAssignableAxisIndex is still 0 here, so the indices run from -11 upward.
                // UpdateAxesInfo renumbers the rows from the real first assignable axis.
                int index = _firstAssignableAxisIndex - AXES_ITEMS_COUNT;
                _axesInfoMaxAxes = new AxesItemInfo(StringTable.StrDescriptionInfoMaxAxes, index);
                index++;
                _axesInfoMaxAxisIndex = new AxesItemInfo(StringTable.StrDescriptionInfoMaxAxisIndex, index);
                index++;
                _axesInfoMaxPhysicalAxes = new AxesItemInfo(StringTable.StrDescriptionInfoMaxPhysicalAxes, index);
                index++;
                _axesOnBoard = new AxesItemInfo(StringTable.StrOnBoardAxes, index);
                index++;
                _axesRemote = new AxesItemInfo(StringTable.StrRemoteAxesDescription, index);
                index++;
                _axesAnalogue = new AxesItemInfo(StringTable.StrAnalogueAxesDescription, index);
                index++;
                _axesModules = new AxesItemInfo(StringTable.StrModuleAxes, index);
                index++;
                _axesInfoActivatedAxes = new AxesItemInfo(StringTable.StrNumberOfActivatedAxesAsReportedByAXISLIST, index);
                index++;
                _axesInfoConfiguredAxes = new AxesItemInfo(StringTable.StrDescriptionInfoConfiguredAxes, index);
                index++;
                _axesInfoSelectAxesLink = new AxesItemInfo(StringTable.ttClickToSelectAxes, index, control.OnAxesCommand_SelectAxes);
                // The axes-parameters link uses int.MaxValue as its index.
                _axesParametersLink = new AxesItemInfo(StringTable.ttClickToEditAxesParameters, int.MaxValue, control.OnAxesCommand_AxesParameters);
            }

            private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Type" || e.PropertyName == "IsActive")
                {
                    AsyncUpdateAxisItems();
                }
            }

            /// <summary>
            /// Posts the rebuild to the control's dispatcher, so axis events from any thread update
            /// the bound collection on the UI thread. Each call queues its own rebuild.
            /// </summary>
            private void AsyncUpdateAxisItems()
            {
                _control.Dispatcher.BeginInvoke(new Action(() => SyncAxesItems(false)));
            }

            /// <summary>
            /// Rebuilds the axes collection. With disposeOnly set, every row is removed and axis
            /// rows drop their event subscriptions. Otherwise only rows at or above the previous
            /// first assignable index are removed, then one row is added per selected axis that
            /// exists. The first assignable index is re-read, and the info rows are refreshed.
            /// </summary>
            private void SyncAxesItems(bool disposeOnly)
            {
                // Info rows have indices below the first assignable index, so the filter keeps
                // them. The parameters link's int.MaxValue index puts it among the removed rows,
                // and disposing an info row does nothing.
                List<AxesItem> itemsToRemove = disposeOnly
                    ? _enabledAxes.ToList()
                    : _enabledAxes.Where(item => item.Index >= _firstAssignableAxisIndex).ToList();
                foreach (AxesItem item in itemsToRemove)
                {
                    _enabledAxes.Remove(item);
                    item.Dispose();
                }
                // The select link's index lies below the threshold, so it is removed explicitly.
                // Remove on an item that is not in the collection simply returns false.
                _enabledAxes.Remove(_axesInfoSelectAxesLink);
                _enabledAxes.Remove(_axesParametersLink);
                _firstAssignableAxisIndex = 0;

                bool axesAdded = false;
                if (!disposeOnly && _axesInUse != null && base.Controller != null && base.Controller.Axes != null)
                {
                    foreach (int axisIndex in _axesInUse)
                    {
                        IAxis axis = base.Controller.Axes.FirstOrDefault(a => a.Index == axisIndex);
                        if (axis != null)
                        {
                            _enabledAxes.Add(new AxesItemAxis(axis));
                            axesAdded = true;
                        }
                    }
                    // Falls back to 0 when static data or its Axes part is missing. A value of 4,
                    // for example, renumbers the info rows from -7 to 2.
                    _firstAssignableAxisIndex = ((baseController_t)base.Controller.StaticData)?.Axes?.FirstAssignableAxis ?? 0;
                }

                // The select-axes link appears only when no selected axis resolved to a real axis.
                // The parameters link is always added last.
                if (!axesAdded)
                {
                    _enabledAxes.Add(_axesInfoSelectAxesLink);
                }
                _enabledAxes.Add(_axesParametersLink);
                UpdateAxesInfo();
            }

            /// <summary>
            /// Removes all nine info rows, renumbers them from the current first assignable index,
            /// refreshes their texts, and adds back only the rows whose data is present. Configured
            /// axes is shown whenever there is a controller. Activated axes needs the AXISLIST
            /// token. Each static limit needs its Specified flag.
            /// </summary>
            private void UpdateAxesInfo()
            {
                _enabledAxes.Remove(_axesInfoMaxAxes);
                _enabledAxes.Remove(_axesInfoMaxAxisIndex);
                _enabledAxes.Remove(_axesInfoMaxPhysicalAxes);
                _enabledAxes.Remove(_axesOnBoard);
                _enabledAxes.Remove(_axesRemote);
                _enabledAxes.Remove(_axesAnalogue);
                _enabledAxes.Remove(_axesModules);
                _enabledAxes.Remove(_axesInfoConfiguredAxes);
                _enabledAxes.Remove(_axesInfoActivatedAxes);

                // With _firstAssignableAxisIndex = 0: max axes -11, max axis index -10, max
                // physical -9, on-board -8, remote -7, analogue -6, module axes -5, configured -4,
                // activated -3, select link -2.
                int index = _firstAssignableAxisIndex - AXES_ITEMS_COUNT;
                _axesInfoMaxAxes.UpdateIndex(index);
                index++;
                _axesInfoMaxAxisIndex.UpdateIndex(index);
                index++;
                _axesInfoMaxPhysicalAxes.UpdateIndex(index);
                index++;
                _axesOnBoard.UpdateIndex(index);
                index++;
                _axesRemote.UpdateIndex(index);
                index++;
                _axesAnalogue.UpdateIndex(index);
                index++;
                _axesModules.UpdateIndex(index);
                index++;
                _axesInfoConfiguredAxes.UpdateIndex(index);
                index++;
                _axesInfoActivatedAxes.UpdateIndex(index);
                index++;
                _axesInfoSelectAxesLink.UpdateIndex(index);
                _axesParametersLink.UpdateIndex(int.MaxValue);

                // In one pass, the loop counts active axes and configured axes (Type not 0).
                if (base.Controller != null)
                {
                    int configuredAxes = 0;
                    int activeAxes = 0;
                    foreach (IAxis axis in base.Controller.Axes)
                    {
                        if (axis.IsActive)
                        {
                            activeAxes++;
                        }
                        if (axis.Type != 0)
                        {
                            configuredAxes++;
                        }
                    }

                    _axesInfoConfiguredAxes.SetInfo(string.Format(StringTable.StrConfiguredAxes_0_, configuredAxes));
                    _enabledAxes.Add(_axesInfoConfiguredAxes);

                    // The activated-axes row is shown only when the controller's token table has
                    // the AXISLIST token.
                    if (base.Controller.TokenTable.HasToken<Jalvador.CommunicationsLibrary.TOKENTABLE.TokenNormal_t>("AXISLIST"))
                    {
                        _axesInfoActivatedAxes.SetInfo(string.Format(StringTable.StrActivatedАxes_0_, activeAxes));
                        _enabledAxes.Add(_axesInfoActivatedAxes);
                    }

                    baseController_t staticData = (baseController_t)base.Controller.StaticData;
                    if (staticData != null)
                    {
                        if (staticData.Axes != null)
                        {
                            _axesInfoMaxAxes.SetInfo(string.Format(StringTable.StrMaxAxes_0_, staticData.Axes.MaxAxes));
                            if (staticData.Axes.MaxAxesSpecified)
                            {
                                _enabledAxes.Add(_axesInfoMaxAxes);
                            }
                            _axesInfoMaxAxisIndex.SetInfo(string.Format(StringTable.StrMaxAxisIndex_0_, staticData.Axes.MaxAxisIndex));
                            if (staticData.Axes.MaxAxisIndexSpecified)
                            {
                                _enabledAxes.Add(_axesInfoMaxAxisIndex);
                            }
                            _axesInfoMaxPhysicalAxes.SetInfo(string.Format(StringTable.StrMaxPhysicalAxes_0_, staticData.Axes.MaxPhysicalAxes));
                            if (staticData.Axes.MaxPhysicalAxesSpecified)
                            {
                                _enabledAxes.Add(_axesInfoMaxPhysicalAxes);
                            }
                            _axesModules.SetInfo(string.Format(StringTable.StrModuleAxes_0_, staticData.Axes.ModuleAxes));
                            if (staticData.Axes.ModuleAxesSpecified)
                            {
                                _enabledAxes.Add(_axesModules);
                            }
                        }
                        if (staticData.FEC != null)
                        {
                            // The on-board row shows servo plus stepper axes, so 4 servo and 2
                            // stepper display as 6. It is added only when the servo count is
                            // specified.
                            _axesOnBoard.SetInfo(string.Format(StringTable.StrOnBoardAxes_0_, staticData.FEC.MaxOnboardServoAxes + staticData.FEC.MaxOnboardStepperAxes));
                            if (staticData.FEC.MaxOnboardServoAxesSpecified)
                            {
                                _enabledAxes.Add(_axesOnBoard);
                            }
                            _axesRemote.SetInfo(string.Format(StringTable.StrRemoteAxes_0_, staticData.FEC.MaxRemoteAxes));
                            if (staticData.FEC.MaxRemoteAxesSpecified)
                            {
                                _enabledAxes.Add(_axesRemote);
                            }
                            _axesAnalogue.SetInfo(string.Format(StringTable.StrAnalogueAxes_0_, staticData.FEC.MaxAnalogeAxes));
                            if (staticData.FEC.MaxAnalogeAxesSpecified)
                            {
                                _enabledAxes.Add(_axesAnalogue);
                            }
                        }
                    }
                }

                _axesInfoSelectAxesLink.SetInfo(StringTable.StrSelectAxes___);
                _axesParametersLink.SetInfo(StringTable.StrAxesParameters___);
            }

            /// <summary>
            /// Runs when the tool becomes active. It rebinds the connection-state handler, replaces
            /// the document tracker, adds the module nodes and robot tracking, recreates the
            /// multi-select manager if needed, and starts the periodic updater. It then runs a full
            /// update, builds the axes rows, hooks the axis, project and functionality events, and
            /// picks the items source.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                base.Controller.ConnectionStateChanged -= Controller_ConnectionStateChanged;
                base.Controller.ConnectionStateChanged += Controller_ConnectionStateChanged;
                _documentTracker?.Dispose();
                // The tracker watches the synchronised items node. It is created before
                // UpdateSelectedItem is called further down.
                _documentTracker = new ProgramTreeCommands.ActiveDocumentTracker(base.MainWindow, _control.__tviItemsSync);

                Controller controller = base.Controller as Controller;
                _control.AddModulesTreeViewItems(controller);
                _control.BeginRobotTracking();
                if (_control._itemsSyncMultiSelectManager == null)
                {
                    _control._itemsSyncMultiSelectManager = new TreeViewMultiSelectManager(_control.__treeView, _control.__tviItemsSync);
                }
                _updater?.Dispose();
                // The WatchdogRefresh setting is multiplied by 1000 before being passed, so a
                // setting of 2 becomes 2000. The previous updater is disposed first.
                _updater = base.Controller.PeriodicUpdater.StartUpdate(Properties.Settings.Default.WatchdogRefresh * 1000);
                controller.TimeInterpolator.Enable();
                AsyncUpdate(true);
                SyncAxesItems(false);

                // Each axis is subscribed here and unsubscribed in OnHibernate. Type and IsActive
                // changes then rebuild the rows.
                foreach (IAxis axis in base.Controller.Axes)
                {
                    ((INotifyPropertyChanged)axis).PropertyChanged += OnAxisPropertyChanged;
                }
                controller.ActiveAxisListChanged += OnAxisListChanged;

                Project project = base.MainWindow.Project as Project;
                if (project != null && project.IsProject)
                {
                    project.GroupingChanged -= OnProject_GroupingChanged;
                    project.GroupingChanged += OnProject_GroupingChanged;
                    project.ProjectItemRenamed -= OnProject_ProjectItemRenamed;
                    project.ProjectItemRenamed += OnProject_ProjectItemRenamed;
                }

                // With an open project, the synchronised node shows the project's items and
                // groups. Otherwise the tool node shows the controller's remote states and groups.
                // Either way exactly one source is set, and the other is disposed and set to null.
                if (project != null && project.IsProject)
                {
                    ItemsSourceSync = new ProjectItemsCollectionView(project.Items, project.Groups);
                    ItemsSourceTool = null;
                }
                else
                {
                    ItemsSourceTool = new ProjectItemsCollectionView(controller.RemoteStates, controller.Groups);
                    ItemsSourceSync = null;
                }
                _documentTracker.UpdateSelectedItem();

                // Paired with the removal at the end of OnHibernate. Any stored configuration for
                // this tool is applied right away through ApplyConfiguration.
                ControllerTreeControl.Factory.OnFunctionalityConfigurationChanged += _control.FunctionalityConfigurationChangeHandler;
                Tuple<IFunctionalityConfiguration, FunctionalityItemBase> settings = ControllerTreeControl.Factory.GetFunctionalitySettings(ControllerTreeControl.Factory.CreateToolName());
                if (settings != null)
                {
                    _control.ApplyConfiguration(settings.Item1, settings.Item2);
                }

                // These four keys match the factory's SupportedGlobalFunctionalities. Each control
                // is collapsed when its functionality isn't available.
                SetVisibilityByFunctionality(_control.__btnMotionStop, "Controller.MotionStop");
                SetVisibilityByFunctionality(_control.__btnProgramStopAll, "Controller.StopAllPrograms");
                SetVisibilityByFunctionality(_control.__tbDriveEnable, "Controller.DrivesEnabled");
                SetVisibilityByFunctionality(_control.__btnResetMC, "Controller.ResetMC");
            }

            private void OnAxisListChanged(object sender, EventArgs e)
            {
                AsyncUpdateAxisItems();
            }

            private void SetVisibilityByFunctionality(UIElement element, string fKey)
            {
                element.Visibility = App.Current.FunctionalitiesManager.IsAvailable(fKey) ? Visibility.Visible : Visibility.Collapsed;
            }

            private void Controller_ConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
            {
                _control.UpdateItemsTreeViewVisibility();
            }

            /// <summary>
            /// Reverses OnWakeUp. It stops robot tracking, removes the module nodes and disposes
            /// their models, drops the event handlers and the multi-select manager, and disposes
            /// both item views. It then disables the interpolator, stops the updater and disposes
            /// every axes row so no row stays subscribed to an axis.
            /// </summary>
            protected override void OnHibernate()
            {
                _control.StopRobotTracking();
                _control.ReleaseModuleTreeViewItemLocks();

                Controller controller = base.Controller as Controller;
                controller.ConnectionStateChanged -= Controller_ConnectionStateChanged;
                _control.ReleaseMultiSelectManager();

                Project project = base.MainWindow.Project as Project;
                if (project != null)
                {
                    project.GroupingChanged -= OnProject_GroupingChanged;
                    project.ProjectItemRenamed -= OnProject_ProjectItemRenamed;
                }
                // Assigning null through the setters disposes both current views.
                ItemsSourceSync = ItemsSourceTool = null;

                foreach (IAxis axis in base.Controller.Axes)
                {
                    ((INotifyPropertyChanged)axis).PropertyChanged -= OnAxisPropertyChanged;
                }
                controller.ActiveAxisListChanged -= OnAxisListChanged;
                controller.TimeInterpolator.Disable();
                if (_updater != null)
                {
                    _updater.Dispose();
                    _updater = null;
                }
                SyncAxesItems(true);

                base.OnHibernate();
                ControllerTreeControl.Factory.OnFunctionalityConfigurationChanged -= _control.FunctionalityConfigurationChangeHandler;
            }

            protected override void Dispose()
            {
                if (_documentTracker != null)
                {
                    _documentTracker.Dispose();
                    _documentTracker = null;
                }
                if (_updater != null)
                {
                    _updater.Dispose();
                    _updater = null;
                }
                base.Dispose();
            }

            /// <summary>
            /// Non-user settings store the selected axes as one Index element per axis inside an
            /// AxesInUse element, and only when at least one axis is selected. User settings store
            /// the UI state of the fixed nodes plus the expanded groups under the synchronised
            /// node.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool hasContent = base.ToXml(xeContent, userSettings);
                if (!userSettings)
                {
                    if (AxesInUse != null && AxesInUse.Length != 0)
                    {
                        xeContent.Add(new XElement("AxesInUse", AxesInUse.Select(index => new XElement("Index", index))));
                        hasContent = true;
                    }
                }
                else
                {
                    XElement uiState = UIStateSerialize.UIStateToXML(_control, UIStateInfo);
                    AddPropertiesState(uiState, _control.__tviItemsSync, new DependencyProperty[] { TreeViewItem.IsExpandedProperty });
                    xeContent.Add(uiState);
                    hasContent = true;
                }
                return hasContent;
            }

            /// <summary>
            /// Walks every descendant container of root. Only expanded nodes whose DataContext is
            /// an IItemGroup are saved, keyed by the group's Id.
            /// </summary>
            private void AddPropertiesState(XElement xmlParent, TreeViewItem root, DependencyProperty[] properties)
            {
                TreeViewHelper.VisitChildren(root, tvi =>
                {
                    if (tvi.IsExpanded)
                    {
                        IItemGroup group = tvi.DataContext as IItemGroup;
                        if (group != null)
                        {
                            XElement state = UIStateSerialize.UIObjectStateToXML(tvi, ((IGroupableItem)group).Id, properties);
                            xmlParent.Add(state);
                        }
                    }
                    return TreeViewHelper.VisitChildrenContinue.All;
                });
            }

            /// <summary>
            /// Non-user settings set the update rate to 250 ms and restore AxesInUse with
            /// duplicates removed, so stored indices 1, 3, 1 become [1, 3]. An Index value that
            /// isn't a valid integer leaves AxesInUse unchanged. User settings restore the fixed
            /// nodes at once and the group nodes later.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (!userSettings)
                {
                    PeriodicUpdateRateMS = 250L;
                    XElement xeAxesInUse = xeToolContent.Element("AxesInUse");
                    if (xeAxesInUse != null)
                    {
                        try
                        {
                            AxesInUse = xeAxesInUse.Elements("Index").Select(xeAxisInUse => (int)xeAxisInUse).Distinct().ToArray();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    UIStateSerialize.UIStateFromXML(_control, xeToolContent, UIStateInfo);
                    // The group nodes are restored at ApplicationIdle priority, after the
                    // dispatcher's pending layout and binding work.
                    _control.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => RestoreUserState(xeToolContent)));
                }
            }

            private void RestoreUserState(XElement xeToolContent)
            {
                IEnumerable<XElement> elements = UIStateSerialize.GetUIStateElements(xeToolContent);
                if (elements != null && elements.Any())
                {
                    RestorePropertiesState(_control.__tviItemsSync, elements, new DependencyProperty[] { TreeViewItem.IsExpandedProperty });
                }
            }

            /// <summary>
            /// Visits each descendant container, restores saved properties on group nodes matched
            /// by Id, and after every group pumps the dispatcher until idle. This lets children
            /// generated by a newly expanded group exist before the visit goes on. Exceptions are
            /// logged as warnings.
            /// </summary>
            private void RestorePropertiesState(TreeViewItem root, IEnumerable<XElement> xElements, DependencyProperty[] properties)
            {
                if (root == null)
                {
                    return;
                }
                try
                {
                    TreeViewHelper.VisitChildren(root, tvi =>
                    {
                        IItemGroup group = tvi.DataContext as IItemGroup;
                        if (group != null)
                        {
                            XElement state = UIStateSerialize.GetElementByNameValue(xElements, ((IGroupableItem)group).Id);
                            if (state != null)
                            {
                                UIStateSerialize.UIObjectStateFromXML(tvi, ((IGroupableItem)group).Id, state, properties);
                            }

                            // The nested frame exits when the ApplicationIdle callback sets
                            // Continue to false. Until then, all higher-priority queued work runs.
                            DispatcherFrame frame = new DispatcherFrame();
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => frame.Continue = false), DispatcherPriority.ApplicationIdle);
                            Dispatcher.PushFrame(frame);
                        }
                        return TreeViewHelper.VisitChildrenContinue.All;
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }

            /// <summary>
            /// Counts down and fires when the counter reaches 0 or below, then reloads it with
            /// period. With period 3 it fires on every third call. A counter starting at 0 fires on
            /// the first call.
            /// </summary>
            private static bool CheckTrigger(ref int lastTrigger, int period)
            {
                lastTrigger--;
                if (lastTrigger <= 0)
                {
                    lastTrigger = period;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Queues the controller polling on the async helper, passing 0 for a full update and
            /// -1 otherwise. On the control's own thread it also refreshes the running-program
            /// markers of the visible items node.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(new AsyncActionHelper.CancelableAction(context =>
                {
                    Controller controller = base.Controller as Controller;
                    // Depends on the ConnectionState ordering: every state at or below Disconnected
                    // counts as not yet connected, and the whole pass is skipped.
                    if (controller == null || controller.ConnectionState <= Jalvador.SharedLibrary.ConnectionState.Disconnected)
                    {
                        return;
                    }
                    try
                    {
                        // _updateCount cycles 1, 2, 3, 4. Only the value 4 gives (4 + 4) % 4 == 0,
                        // which resets it to 1 and runs the checks, so polling happens once per
                        // four passes.
                        if ((_updateCount + 4) % 4 == 0)
                        {
                            _updateCount = 1;
                            // Combined with the every-fourth-pass gate, a SDPresenceRefresh of 3
                            // checks SD presence once per 12 passes. The program list is reloaded
                            // only when UpdateSDCardPresence returns true.
                            if (CheckTrigger(ref _lastSDPresence, Properties.Settings.Default.SDPresenceRefresh) && controller.UpdateSDCardPresence(context, false))
                            {
                                controller.UpdateControllerProgramList(StorageMask.sdcardStorage);
                            }
                            if (CheckTrigger(ref _lastFreeMemUpdate, Properties.Settings.Default.FreeMemoryRefresh))
                            {
                                int freeMemory;
                                // A failed ?FREE query throws an ApplicationException. The catch
                                // below logs it, and FreeMemory keeps its last value.
                                if (!FREE.Execute(controller.CommandQueue, out freeMemory, context))
                                {
                                    throw new ApplicationException(string.Format(StringTable.ErrCommandXFailedErrorY, "?FREE", context.Error.ErrorString));
                                }
                                _control.FreeMemory = freeMemory;
                            }
                        }
                        else
                        {
                            _updateCount++;
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrPeriodicUpdateErrorX, ex.Message), ex, LogMessageSystemInfo.None);
                    }
                }), fullUpdate ? 0 : -1);

                // The tree nodes are touched only when AsyncUpdate runs on the control's
                // dispatcher thread. Calls from other threads do only the queued polling.
                if (Dispatcher.CurrentDispatcher == _control.Dispatcher)
                {
                    try
                    {
                        Jalvador.SharedLibrary.ConnectionState connectionState = base.Controller.ConnectionState;
                        if (connectionState == Jalvador.SharedLibrary.ConnectionState.ConnTool)
                        {
                            ObservableProcessCollection.UpdateRunningPrograms(_control.__tviItemsTool);
                        }
                        else if (connectionState == Jalvador.SharedLibrary.ConnectionState.ConnSync)
                        {
                            ObservableProcessCollection.UpdateRunningPrograms(_control.__tviItemsSync);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.ErrPeriodicUpdateErrorX, ex.Message), ex, LogMessageSystemInfo.None);
                    }
                }
            }

            private void OnProject_GroupingChanged(object sender, EventArgs e)
            {
                if (_documentTracker != null)
                {
                    _documentTracker.UpdateSelectedItem();
                }
            }

            /// <summary>
            /// Pumps the dispatcher at Background priority inside a KeepUIState scope, so the tree
            /// rebuild after a rename runs before the scope's disposal restores the saved UI state
            /// of the synchronised items node.
            /// </summary>
            private void OnProject_ProjectItemRenamed(IProject project, ProjectItemRenamedEventArgs args)
            {
                using (TreeViewHelper.KeepUIState(_control.__treeView, _control.__tviItemsSync))
                {
                    DispatcherFrame frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => frame.Continue = false), DispatcherPriority.Background);
                    Dispatcher.PushFrame(frame);
                }
            }

            /// <summary>
            /// The fixed nodes whose IsExpanded state is saved and restored through
            /// UIStateSerialize, by XAML name.
            /// </summary>
            private static UIStateSerialize.Info[] UIStateInfo = new UIStateSerialize.Info[]
            {
                new UIStateSerialize.Info("__tviItemsTool", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviItemsSync", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviTempItems", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviAxes", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviMemory", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviModules", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviConfig", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviEnabledFeatures", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviCommunications", new DependencyProperty[] { TreeViewItem.IsExpandedProperty }),
                new UIStateSerialize.Info("__tviDebugInfo", new DependencyProperty[] { TreeViewItem.IsExpandedProperty })
            };

            /// <summary>
            /// Base of the rows shown under the axes node. Index holds an axis index for axis rows
            /// and a computed position for info rows. Axis is null for every row that doesn't wrap
            /// a real axis.
            /// </summary>
            public abstract class AxesItem : Jalvador.BaseLib.NotifyPropertyChangedBase, IDisposable
            {
                private int _index;

                protected AxesItem(int index)
                {
                    Index = index;
                }

                public abstract string DisplayName { get; }

                public abstract IAxis Axis { get; }

                public virtual void Dispose()
                {
                }

                /// <summary>
                /// The protected setter raises PropertyChanged only when the value changes.
                /// </summary>
                public int Index
                {
                    get { return _index; }
                    protected set
                    {
                        if (_index != value)
                        {
                            _index = value;
                            NotifyPropertyChanged("Index");
                        }
                    }
                }
            }

            /// <summary>
            /// A text row under the axes node. DisplayName stays null until SetInfo is called. A
            /// non-null AxesCommand makes the row a clickable link handled by OnLinkAxesMouseDown.
            /// </summary>
            public class AxesItemInfo : AxesItem
            {
                private string _info;

                public AxesItemInfo(string description, int index, Action axesCommand)
                    : base(index)
                {
                    Description = description;
                    AxesCommand = axesCommand;
                }

                public AxesItemInfo(string description, int index)
                    : this(description, index, null)
                {
                }

                /// <summary>
                /// Raises DisplayName rather than an Info property, because DisplayName returns the
                /// stored text.
                /// </summary>
                public void SetInfo(string info)
                {
                    _info = info;
                    NotifyPropertyChanged("DisplayName");
                }

                public void UpdateIndex(int index)
                {
                    Index = index;
                }

                public bool IsAxesCommand
                {
                    get { return AxesCommand != null; }
                }

                public Action AxesCommand { get; private set; }

                public override string DisplayName
                {
                    get { return _info; }
                }

                public string Description { get; private set; }

                public override IAxis Axis
                {
                    get { return null; }
                }
            }

            /// <summary>
            /// Row for one selected axis, using the axis's own index. It stays subscribed to the
            /// axis from construction until Dispose, and it forwards FriendlyNameWithIndex changes
            /// as DisplayName changes.
            /// </summary>
            private class AxesItemAxis : AxesItem
            {
                private IAxis _axis;

                public AxesItemAxis(IAxis axis)
                    : base(axis.Index)
                {
                    _axis = axis;
                    ((INotifyPropertyChanged)_axis).PropertyChanged += OnAxisPropertyChanged;
                }

                public override string DisplayName
                {
                    get { return _axis.FriendlyNameWithIndex; }
                }

                /// <summary>
                /// Disposing the row drops the PropertyChanged subscription. The wrapped axis object
                /// belongs to the controller. Afterwards _axis is null, so a second Dispose does
                /// nothing.
                /// </summary>
                public override void Dispose()
                {
                    if (_axis != null)
                    {
                        ((INotifyPropertyChanged)_axis).PropertyChanged -= OnAxisPropertyChanged;
                        _axis = null;
                    }
                }

                /// <summary>
                /// Only FriendlyNameWithIndex matters, because DisplayName reads it directly.
                /// </summary>
                private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "FriendlyNameWithIndex")
                    {
                        NotifyPropertyChanged("DisplayName");
                    }
                }

                public override IAxis Axis
                {
                    get { return _axis; }
                }
            }
        }

        /// <summary>
        /// Creates and describes the controller tree tool. The constructor registers the tool's
        /// window functionality and the four global functionality keys that OnWakeUp checks for
        /// button visibility.
        /// </summary>
        public class ControllerTreeToolFactory : ToolFactory<ControllerTreeControl>
        {
            public ControllerTreeToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.None)
            {
                RegisterFunctionality(CreateToolName(), StringTable.mhControllerTreeWindow, StringTable.mhControllerTreeWindow, null, FunctionalityPath.Window);
                SupportedGlobalFunctionalities = new string[] { "Controller.MotionStop", "Controller.StopAllPrograms", "Controller.DrivesEnabled", "Controller.ResetMC" };
            }

            /// <summary>
            /// Installs the Window menu item only when the settings found for the key belong to
            /// this tool's own name.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                Tuple<IFunctionalityConfiguration, FunctionalityItemBase> settings = GetFunctionalitySettings(key);
                if (settings != null && settings.Item1.Key == ControllerTreeControl.Factory.CreateToolName())
                {
                    ControllerTreeControl.InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            /// <summary>
            /// Extends the base description with the Window menu item taken from the shared
            /// resource dictionary, registered under MenuWindowControllerTreeKey beneath
            /// "MainWindow.Menu.Window".
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                FunctionalityItem description = base.CreateDescription(functionalityKey);
                MenuItem menuItem = ControllerTreeControl.MyResources[ControllerTreeControl.MenuItemStaticResourceKey] as MenuItem;
                description.AddUIComponent(ControllerTreeControl.MenuWindowControllerTreeKey, null, menuItem, "MainWindow.Menu.Window", null, true);
                return description;
            }
        }
    }
}
