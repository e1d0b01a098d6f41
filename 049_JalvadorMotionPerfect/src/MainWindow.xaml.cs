using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AvalonDock;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using Microsoft.VisualBasic;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;
using Jalvador.Themes;
using Window = System.Windows.Window;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow, IComponentHost
    {
        #region variables

        private readonly List<InputBinding> _commonInputBindings = new List<InputBinding>();
        private readonly List<CommandBinding> _commonCommandBindings = new List<CommandBinding>();
        private Controller _controller;
        private Project _project;
        private ProjectManager _projectManager;
        private bool _isClosing;
        private SolutionItem _solutionItem;

        /// <summary>
        /// Key under which the breakpoint navigator is stored.
        /// </summary>
        private const string BreakpointNavigatorKey = "MainWindow.Navigator.Breakpoints.BreakpointNavigator";
        private List<INavigator<IBreakpoint>> _breakpointNavigators = new List<INavigator<IBreakpoint>>();

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static readonly RoutedUICommand Cmd_CheckForUpdates = new RoutedUICommand(LocalResources.StringTable.Cmd_CheckForUpdates, "Cmd_CheckForUpdates", typeof(MainWindow));

        private bool _userCheckingForUpdates;
        private bool _updateNotificationIsDisplayed;
        private bool _updatesWindowOpen;

        private XmlLayoutSerializer _serializer;
        internal bool _allow4KHiResSupport;
        /// <summary>
        /// The tool map is static, so it is shared by every MainWindow instance and is not cleared
        /// when a window closes.
        /// </summary>
        private static Dictionary<ITool, LayoutAnchorable> _toolsMap = new Dictionary<ITool, LayoutAnchorable>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The documents open in the docking manager.
        /// </summary>
        public IEnumerable<IDocumentContainer> OpenDocuments => DocumentContainers;

        /// <summary>
        /// Reloads the project from the controller after an operation failed part way.
        /// </summary>
        public void ResyncProject(Exception reason = null)
        {
            if (reason != null)
                Logger.LogMessage(LogMessageType.Warning, reason.Message, reason);
            if (Project != null && Project.IsProject && Controller != null)
                ProjectSynchronize(Project, ProjectCreateMethod.SyncExisting);
        }

        /// <summary>
        /// The same, logging what failed (the message) before the reason.
        /// </summary>
        public void ResyncProject(string message, Exception reason)
        {
            Logger.LogMessage(LogMessageType.Warning, message, reason);
            ResyncProject(reason);
        }

        public static DependencyProperty SkipSizeChangedProperty = DependencyProperty.RegisterAttached(
            "SkipSizeChanged", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata(BoxedBool._false));

        private static DependencyPropertyDescriptor _dpdVisibility = DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(FrameworkElement));

        private ObservableCollection<IDocumentContainer> _documentContainers = new ObservableCollection<IDocumentContainer>();
        private IDocumentContainer _lastActiveDocument;
        private bool _notDeserializingLayout = true;
        private ItemContentsManagerImpl _itemContentsManager;
        private IToolBarPositionService _toolbarManager;
        /// <summary>
        /// Modal windows are tracked as a stack of weak references. This window does not keep a
        /// closed dialog alive.
        /// </summary>
        private Stack<WeakReference> _currentModalWindows = new Stack<WeakReference>();
        private List<WeakReference> _currentModelessWindows = new List<WeakReference>();
        private List<InstalledUIComponentInfo> _installedComponents = new List<InstalledUIComponentInfo>();

        internal const string _keyMotionPerfectLayout = "MotionPerfectLayout";
        private readonly string _filterLayoutBackupFile = StringTable.StrDesktopLayoutBackupFile;
        private bool _isCmd_ProgramFPGAFirstCall = true;
        private FileMemo _lastDesktopLoaded = new FileMemo();
        private FileMemo _lastItemContentsLoaded = new FileMemo();
        private FileMemo _lastUserSettingsLoaded = new FileMemo();
        private ProjectComponent _componentsToLoad = ProjectComponent.All;
        /// <summary>
        /// Stays null until the desktop is first saved for a connection state.
        /// </summary>
        private ConnectionState? _lastStateDesktopSaved;

        private bool _currentShowTestFirmwareWarning = true;
        private TaskDialog _currentTestFirmwareWarning;
        private bool _currentShowRightHandedSettingWarning;
        private TaskDialog _currentRightHandedSettingWarning;

        /// <summary>
        /// Win32 window class name used by standard common dialogs.
        /// </summary>
        private const string COMMON_DIALOGS_CLASS_NAME = "#32770";
        private bool _desktopSavedOnClosing;
        private RuntimeErrorWindow _runtimeErrorWnd;
        private bool _isReconnecting;
        private bool _reconnectionCancelled;
        private DispatcherOperation _controllerErrorHandlerInProgress;

        #endregion

        /// <summary>
        /// Standard constructor used for starting the application
        /// </summary>
        public MainWindow(SolutionItem si)
        {
            // The window is registered as the application's main window and as the static instance
            // before anything else runs, so code reached from the rest of this constructor already
            // sees this window.
            System.Windows.Application.Current.MainWindow = this;
            _instance = this;
            // The 4K flag is read once here and kept for the window's lifetime.
            _allow4KHiResSupport = AppMain.Is4kFullSupport();

            ToolsRegistry = new ToolsRegistry();
            XmlRegistry = new XmlRegistry();
            XmlUserRegistry = new XmlRegistry();
            HibernatedRegistry = new XmlRegistry();

            // The default skin passes null rather than its id, so branding is told no custom skin
            // is in use.
            BrandingHelper.Initialize(SkinService.Instance.IsDefaultSkin ? null : SkinService.Instance.SkinId);

            CanCancelClosing = true;

            _solutionItem = si;
            // Controller is assigned before Project, so the project created below is attached to
            // this controller by the Project setter.
            Controller = si.Controller;
            _projectManager = new ProjectManager(this);

            // The Project setter gives the new project the current Controller and raises
            // PropertyChanged.
            Project = new Project();

            // The output log must exist before the logger subscription below, because
            // AppendTextToOutput writes to it without a null check.
            OutputLog = new LogViewerTextBox();
            Logger.LogMessageEvent += AppendTextToOutput;

            Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            ProjectBackupSettings.Default.PropertyChanged += OnSettingsPropertyChanged;

            InitializeComponent();

            // SystemParameters keeps its DPI values in non-public static properties, so they are
            // read through reflection.
            PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            // GetValue returns a boxed int, so it is unboxed as int before widening to double;
            // unboxing straight to double would throw InvalidCastException.
            double dpiValueX = (int)dpiXProperty.GetValue(null, null);
            double dpiValue = (int)dpiProperty.GetValue(null, null);

            // Scaling is set from the system DPI before the skin applies its DPI-dependent
            // resources.
            UpdateAutoDpiScaling(dpiValueX, dpiValue);
            SkinService.ApplyCurrentDpi(SkinService.Instance.SkinId);

            // Add MenuItems in code, otherwise no changes in subcontrols will be reflected in menu
            IEnumerable projMenuItems = Resources["MenuItem_Project"] as IEnumerable;
            // The items are taken from a resource and added to the menu at run time, so changes in
            // their subcontrols show in the menu.
            foreach (object o in projMenuItems)
                __miProject.Items.Add(o);

            // The resource is looked up a second time for the status bar context menu instead of
            // reusing the first enumeration.
            projMenuItems = Resources["MenuItem_Project"] as IEnumerable;
            foreach (object o in projMenuItems)
                __contextMenuSB.Items.Add(o);

            // The serializer is bound to the docking manager, and its callback is used to rebuild
            // content while a saved layout is deserialized.
            _serializer = new XmlLayoutSerializer(MainDockingManager);
            _serializer.LayoutSerializationCallback += OnLayoutDeserialziation;

            // This window acts as the layout update strategy, deciding where new tools and
            // documents are placed.
            MainDockingManager.LayoutUpdateStrategy = this;
            // Documents are data-bound, so adding to or removing from DocumentContainers opens or
            // closes document tabs.
            MainDockingManager.DocumentsSource = DocumentContainers;
            MainDockingManager.LayoutChanging += OnLayoutChanging;
            MainDockingManager.LayoutChanged += OnLayoutChanged;
            MainDockingManager.ActiveContentChanged += OnActiveContentChanged;

            // Input bindings on this window are snapshotted here. Bindings added later are not
            // part of the common set.
            _commonInputBindings.AddRange(InputBindings.Cast<InputBinding>());
            var mainCommandBindings = CommandBindings.OfType<CommandBinding>();

            // Every command that has a key gesture on this window has its CommandBinding
            // collected. Tool windows can then reuse the same gesture and handler pairs through
            // CommonInputBindings and CommonCommandBindings.
            foreach (var ib in _commonInputBindings)
            {
                var cb = mainCommandBindings.FirstOrDefault(b => b.Command == ib.Command);
                // Several gestures can map to one command. The Contains check keeps each
                // CommandBinding in the list only once. A gesture whose command has no binding on
                // this window is skipped.
                if (cb != null && !_commonCommandBindings.Contains(cb))
                    _commonCommandBindings.Add(cb);
            }

            SkinService.Instance.SubscribeSkinChanged(OnThemeChanged);
            // the BASIC programs' breakpoint navigator, beside those the plug-ins install when the window opens
            InstallComponent("MainWindow.Navigator.Breakpoints", BreakpointNavigatorKey, ProgramEditorControl.BreakpointNavigator.Instance);
            RegistryMainWindowOpen.InvokeAll(this, true);
        }

        #region commands

        #region Cmd_ProjectCreate)
        
        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectCreate = new RoutedUICommand(
            StringTable.mhProjectCreateFromController, "Cmd_ProjectCreate", typeof(MainWindow));

        #endregion

        #region Cmd_ProjectLoad

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectLoad = new RoutedUICommand(
                StringTable.CmdProjectLoad, "Cmd_ProjectLoad", typeof(MainWindow));

        #endregion

        #region Cmd_ProjectChange

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectChange = new RoutedUICommand(
            StringTable.mhProjectChange, "Cmd_ProjectChange", typeof(MainWindow));

        #endregion

        #region Cmd_ProjectOpenRecent

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectOpenRecent = new RoutedUICommand(
            StringTable.CmdOpenRecentProject, "Cmd_ProjectOpenRecent", typeof(MainWindow));

        #endregion

        #region Cmd_ProjectCheck

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ProjectCheck = new RoutedUICommand(
            StringTable.CmdProjectCheck, "Cmd_ProjectCheck", typeof(MainWindow),
            new InputGestureCollection() { new KeyGesture(Key.P, ModifierKeys.Alt | ModifierKeys.Control) });
        #endregion

        #region Cmd_ControllerConnect, Cmd_ControllerConnectTo

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ControllerConnect = new RoutedUICommand(
                StringTable.CmdControllerConnect, "Cmd_ControllerConnect", typeof(ControllerTreeControl));

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: string connection string
        /// </summary>
        public static RoutedUICommand Cmd_ControllerConnectTo = new RoutedUICommand(
                StringTable.CmdControllerConnectTo, "Cmd_ControllerConnectTo", typeof(ControllerTreeControl));

        #endregion

        #region Cmd_Terminal

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_Terminal = new RoutedUICommand(
            StringTable.CmdTerminalWindow, "Cmd_Terminal", typeof(MainWindow));

        #endregion

        #region Cmd_ToolsConfiguration

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ToolsConfiguration = new RoutedUICommand(
            StringTable.CmdToolsConfiguration, "Cmd_ToolsConfiguration", typeof(MainWindow));

        #endregion

        #region Cmd_WatchVariable

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_WatchVariable = new RoutedUICommand(
            Localizable.CmdWatchVariable, "Cmd_WatchVariable", typeof(MainWindow));

        #endregion

        #region Cmd_ShowHideTool

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ShowHideTool = new RoutedUICommand(
            StringTable.CmdShowHideTool, "Cmd_ShowHideTool", typeof(MainWindow));

        #endregion

        #region Cmd_ReplaceAllinProject

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ReplaceAllInProject = new RoutedUICommand(
                                                                                StringTable.StrReplaceAll, "Cmd_ReplaceAllInProject", typeof(MainWindow));

        #endregion

        #region Cmd_ApplicationOptions

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ApplicationOptions = new RoutedUICommand(
            StringTable.CmdApplicationOptions, "Cmd_ApplicationOptions", typeof(MainWindow));

        #endregion

        #region Cmd_ManageSimulators

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ManageSimulators = new RoutedUICommand(
                                                                        StringTable.CmdManageSimulators, "Cmd_ManageSimulators", typeof(MainWindow));

        #endregion

        #region Cmd_ShowLastWorkWindow

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_ShowLastWorkWindow = new RoutedUICommand(
            StringTable.CmdWorkHistory, "Cmd_ShowLastWorkWindow", typeof(MainWindow));

        #endregion

        #region Cmd_RestoreLayout

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_RestoreLayout = new RoutedUICommand(
            StringTable.CmdRestoreLayout, "Cmd_RestoreLayout", typeof(MainWindow));

        #endregion

        #region Cmd_StoreLayout

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_StoreLayout = new RoutedUICommand(
            StringTable.CmdStoreLayout, "Cmd_StoreLayout", typeof(MainWindow));

        #endregion

        #region Cmd_OpenChannelSniffer

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// </summary>
        public static RoutedUICommand Cmd_OpenChannelSniffer = new RoutedUICommand(
            StringTable.CmdSnifferWindow, "Cmd_OpenChannelSniffer", typeof(MainWindow));

        #endregion

        #region Cmd_ModifyStartupProgram

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ModifyStartupProgram = new RoutedUICommand(
            StringTable.CmdModifySTARTUPProgram, "Cmd_ModifyStartupProgram", typeof(MainWindow));

        #endregion

        #region Cmd_LoadSystemSoftware

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_LoadSystemSoftware = new RoutedUICommand(
            StringTable.CmdLoadSystemSoftware, "Cmd_LoadSystemSoftware", typeof(MainWindow));

        #endregion

        #region Cmd_ProgramFPGA

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ProgramFPGA = new RoutedUICommand(
            StringTable.CmdProgramFPGA, "Cmd_ProgramFPGA", typeof(MainWindow));

        #endregion

        #region Cmd_LockControler

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_LockControler = new RoutedUICommand();

        #endregion

        #region Cmd_ResetControler

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ResetControler = new RoutedUICommand();

        #endregion

        #region Cmd_DownloadContents

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_DownloadContents = new RoutedUICommand(
            StringTable.CmdDownloadContents, "Cmd_DownloadContents", typeof(MainWindow));

        #endregion

        #region Cmd_EnableFeatures

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_EnableFeatures = new RoutedUICommand(
            StringTable.mhControllerEnableFeatures,
            "Cmd_EnableFeatures", typeof(MainWindow));

        #endregion

        #region Cmd_ClearOutputWindow

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ClearOutputWindow = new RoutedUICommand(
            StringTable.CmdClearOutputWindow,
            "Cmd_ClearOutputWindow", typeof(MainWindow));

        #endregion

        #region Cmd_MemoryCardManager

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedCommand Cmd_MemoryCardManager = new RoutedCommand();

        #endregion

        #region Cmd_ProjectExport

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ProjectExport = new RoutedUICommand();

        #endregion

        #region Cmd_ProjectEncrypt

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static RoutedUICommand Cmd_ProjectEncrypt = new RoutedUICommand();

        #endregion

        #region Cmd_CloseActiveTool

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>    
        public static RoutedUICommand Cmd_CloseActiveTool = new RoutedUICommand(StringTable.StrCloseWindow, "Cmd_CloseActiveTool",
    typeof(MainWindow), new InputGestureCollection() { new KeyGesture(System.Windows.Input.Key.F4, ModifierKeys.Control) });

        #endregion

        #region Cmd_CloseAllDocuments

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>  
        public static RoutedUICommand Cmd_CloseAllDocuments = new RoutedUICommand(StringTable.StrCloseAllDocuments, "Cmd_CloseAllDocuments",
    typeof(MainWindow));
        #endregion Cmd_CloseAllDocuments

        #region Cmd_ImportExportValues

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>    
        public static RoutedUICommand Cmd_ImportExportValues = new RoutedUICommand();
        #endregion Cmd_ImportExportValues

        #region Cmd_FactoryReset

        /// <summary>
        /// FactoryReset feature
        /// Parameter: None
        /// </summary>
        public static readonly RoutedCommand Cmd_FactoryReset =
            new RoutedUICommand(StringTable.mhSoftwareFactoryReset, "Cmd_FactoryReset", typeof(MainWindow));

        #endregion

        #region Cmd_TemplatesManager

        /// <summary>
        /// TemplatesManager feature
        /// Parameter: None
        /// </summary>
        public static readonly RoutedCommand Cmd_TemplatesManager =
            new RoutedUICommand(StringTable.mhOpenTemplatesManager, "Cmd_TemplatesManager", typeof(MainWindow));

        #endregion

        #region Cmd_PackageManager

        /// <summary>
        /// PackageManager feature
        /// Parameter: None
        /// </summary>
        public static readonly RoutedCommand Cmd_PackageManager =
            new RoutedUICommand(StringTable.mhOpenPackageManager, "Cmd_PackageManager", typeof(MainWindow));

        #endregion
    
        #region Cmd_ShowLayoutManagerWindow

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static readonly RoutedCommand Cmd_ShowLayoutManagerWindow = new RoutedUICommand(StringTable.TitleLayoutManager, "Cmd_ShowLayoutManagerWindow",
typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.L, ModifierKeys.Alt | ModifierKeys.Shift) });
        #endregion Cmd_ShowLayoutManagerWindow

        #region Cmd_OpenTabletPCSettings

        /// <summary>
        /// RoutedUI command is used as base so that the command can be explicitly remapped for alternative uses.
        /// Parameter: None
        /// </summary>
        public static readonly RoutedUICommand Cmd_OpenTabletPCSettings = new RoutedUICommand(
            StringTable.StrOpenTabletPCSettings, "Cmd_OpenTabletPCSettings", typeof(MainWindow));

        #endregion Cmd_OpenTabletPCSettings
        #endregion Commands

        #region Properties

        /// <summary>
        /// Each call returns a new read-only wrapper over the live list, not a snapshot.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<InputBinding> CommonInputBindings
        {
            get { return new ReadOnlyCollection<InputBinding>(_commonInputBindings); }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<CommandBinding> CommonCommandBindings
        {
            get { return new ReadOnlyCollection<CommandBinding>(_commonCommandBindings); }
        }

        public Controller Controller
        {
            get { return _controller; }
            private set
            {
                // Assigning the same controller again returns early. Without this check every
                // handler below would be subscribed a second time and would fire twice.
                if (_controller == value)
                    return;

                // All handlers are detached from the outgoing controller, so a replaced controller
                // can no longer call into this window.
                if (_controller != null)
                {
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_COMMUNICATIONS_FAILURE, OnControllerError);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_ERROR_RECEIVED, OnControllerError);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_BUFFER_OVERRUN, OnControllerBufferOverrun);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_RECONNECT_START, OnControllerReconnectStart);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_RECONNECT_STOP, OnControllerReconnectStop);
                    _controller.ControllerDirectoryCorrupted -= OnControllerDirectoryCorrupted;
                    _controller.ConnectionStateChangeSequenceChanged -= OnConnectionStateChangeSequenceChanged;
                    _controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
                    _controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                    _controller.RemoteProjectDataModified -= OnController_RemoteProjectDataModified;
                    _controller.ProgramStateChanged -= OnProgramStateChanged;
                    _controller.PropertyChanged -= OnControllerPropertyChanged;

                    // The removed event is raised while _controller still refers to the old
                    // controller, before the new one is stored.
                    RaiseControllerRemovedEvent();
                }

                _controller = value;

                // Assigning null leaves the window with no controller subscriptions.
                // PropertyChanged is still raised.
                if (_controller != null)
                {
                    _controller.PropertyChanged += OnControllerPropertyChanged;
                    _controller.ProgramStateChanged += OnProgramStateChanged;
                    _controller.RemoteProjectDataModified += OnController_RemoteProjectDataModified;
                    _controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
                    _controller.ConnectionStateChanging += OnControllerConnectionStateChanging;
                    _controller.ConnectionStateChangeSequenceChanged += OnConnectionStateChangeSequenceChanged;
                    _controller.ControllerDirectoryCorrupted += OnControllerDirectoryCorrupted;

                    // Reconnect start and stop, communication failures, received errors and buffer
                    // overruns arrive through the controller's typed event table rather than .NET
                    // events. They must be removed with the same event types in the remove block
                    // above.
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_RECONNECT_STOP, OnControllerReconnectStop);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_RECONNECT_START, OnControllerReconnectStart);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_COMMUNICATIONS_FAILURE, OnControllerError);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_ERROR_RECEIVED, OnControllerError);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.JALVADOR_EVENT_BUFFER_OVERRUN, OnControllerBufferOverrun);
                }

                // The notification is raised after the handlers are attached, so listeners that
                // react to it see a fully wired controller.
                NotifyPropertyChanged(nameof(Controller));
            }
        }

        public Project Project
        {
            get { return _project; }
            private set
            {
                // Assigning the same project again is ignored, so it is not reset.
                if (_project == value)
                    return;

                // The outgoing project is detached from the controller before Reset, so the reset
                // does not act through the controller.
                if (_project != null)
                {
                    _project.Controller = null;
                    _project.Reset();
                }

                _project = value;

                // The new project is bound to whichever controller is current at the time of
                // assignment. A later change of Controller does not update it here.
                if (_project != null)
                    _project.Controller = Controller;

                NotifyPropertyChanged(nameof(Project));
            }
        }

        public DockingManager MainDockingManager
        {
            get { return __DockingManager; }
        }

        public ToolsRegistry ToolsRegistry { get; private set; }
        public XmlRegistry XmlRegistry { get; private set; }
        public XmlRegistry XmlUserRegistry { get; private set; }
        public XmlRegistry HibernatedRegistry { get; private set; }
        public LogViewerTextBox OutputLog { get; private set; }
        public bool DisableOutputLogging { get; set; }
        /// <summary>
        /// Progress is the shared CancelableOperation indicator, not one owned by this window.
        /// </summary>
        public IProgressIndicator Progress { get { return CancelableOperation.Progress; } }
        public bool IsClosing { get { return _isClosing; } }
        public SolutionItem SolutionItem { get { return _solutionItem; } }

        /// <summary>
        /// Title text with the full version filled into the localized format string.
        /// </summary>
        public static string TitleWithBuild
        {
            get { return string.Format(StringTable.TitleMainWindowV_0_, UserInterface.Version); }
        }

        /// <summary>
        /// The properties from here on fill the short version into localized format strings so they
        /// can be used as binding sources.
        /// </summary>
        public static string MotionPerfectVX
        {
            get { return string.Format(StringTable.StrMotionPerfectV_0_, UserInterface.ShortVersion); }
        }

        public static string ttDisplayMotionPerfectv_0_Options
        {
            get { return string.Format(StringTable.ttDisplayMotionPerfectv_0_Options, UserInterface.ShortVersion); }
        }

        public static string mh_MotionPerfectV_0_Help
        {
            get { return string.Format(StringTable.mh_MotionPerfectV_0_Help, UserInterface.ShortVersion); }
        }

        public static string mh_AboutMotionPerfectV_0___
        {
            get { return string.Format(StringTable.mh_AboutMotionPerfectV_0___, UserInterface.ShortVersion); }
        }

        public static string ttMotionPerfectv_0_Help
        {
            get { return string.Format(StringTable.ttMotionPerfectv_0_Help, UserInterface.ShortVersion); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Handler for Logger.LogMessageEvent. Text must not be null, because EndsWith is called on
        /// it for every type except Error.
        /// </summary>
        public void AppendTextToOutput(LogMessageType type, string text, ExceptionInfo error = null, LogMessageSystemInfo logMessageSystemInfo = default(LogMessageSystemInfo))
        {
            // Messages are dropped while logging is disabled. Startup messages never reach the
            // output window.
            if (DisableOutputLogging || type == LogMessageType.Startup)
                return;

            // Non-error messages get a trailing newline, so "abc" becomes "abc\n" and "abc\n" is
            // left unchanged. Error text is appended exactly as given.
            if (type != LogMessageType.Error && !text.EndsWith("\n"))
                text += "\n";

            // The append is asynchronous, so it can be called from the controller's event threads.
            OutputLog.AsyncAppendMessage(text);
        }

        /// <summary>
        /// Opens or activates the output tool and scrolls to the latest line. Exceptions are
        /// handled by RunTryCatchBlock.
        /// </summary>
        public void OpenOutputWindow()
        {
            this.RunTryCatchBlock(() =>
            {
                OpenToolWindow(OutputWindow.Factory, true);
                // Scrolling happens after the tool is opened, so a newly created output view also
                // shows the end of the log.
                OutputLog.ScrollToEnd();
            });
        }

        /// <summary>
        /// Opens the sniffer tool for one channel. Each channel has its own reference name, so
        /// different channels get separate windows and the same channel reuses its window.
        /// </summary>
        /// <summary>
        /// The document containers open in the docking manager (its DocumentsSource).
        /// </summary>
        public ObservableCollection<IDocumentContainer> DocumentContainers => _documentContainers;

        /// <summary>
        /// False once the solution closes this window: closing can then no longer be cancelled.
        /// </summary>
        public bool CanCancelClosing { get; set; }

        /// <summary>
        /// The tool container whose content id is toolName, or null.
        /// </summary>
        internal LayoutAnchorable GetToolContainer(string toolName)
        {
            return MainDockingManager?.Layout?.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(a => a.ContentId == toolName);
        }

        /// <summary>
        /// The tool container that shows toolControl, or null.
        /// </summary>
        internal LayoutAnchorable GetToolContainer(IToolControl toolControl)
        {
            return MainDockingManager?.Layout?.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(a => a.Content == toolControl);
        }

        /// <summary>
        /// Runs action; returns false when it threw. Exceptions that isSilent accepts end it quietly,
        /// others are shown (showMessageBox) or only logged.
        /// </summary>
        public bool RunTryCatchBlock(Action action, bool showMessageBox = true, string title = null, Func<Exception, bool> isSilent = null)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                if (isSilent != null && isSilent(ex))
                    return false;
                if (showMessageBox)
                    MPErrorReport.ReportError(this, title ?? Localizable.StrError, ex);
                else
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// RunTryCatchBlock with title as the caption of the error shown.
        /// </summary>
        public bool RunTryCatchBlock(Action action, string title)
        {
            return RunTryCatchBlock(action, true, title);
        }

        /// <summary>
        /// The skin switches its icon sets by DPI only when high-resolution support is allowed and
        /// the system DPI is above 96 (100 %).
        /// </summary>
        private void UpdateAutoDpiScaling(double dpiX, double dpiY)
        {
            SkinService.DpiSwitchEnabled = _allow4KHiResSupport && (dpiX > 96 || dpiY > 96);
        }

        /// <summary>
        /// The autorun settings of the controller's programs, with selectedProgram chosen.
        /// </summary>
        private void ShowProgramAutorunDialog(IRunnableItem selectedProgram)
        {
            var remoteState = (selectedProgram as ProgramRemoteState) ?? (selectedProgram?.RemoteState as ProgramRemoteState);
            var dlg = new ProgramPowerUpWindow(Controller, remoteState) { Title = StringTable.TitleProgramAutorun };
            if (ShowChildDialog(this, dlg, true, WindowLocation.CenterOwner) != true)
                return;
            // each row whose power-up process changed goes to the controller (RUNTYPE)
            RunTryCatchBlock(() =>
            {
                foreach (var item in dlg.ProgramItems)
                {
                    var prs = item.RemoteState;
                    if (item.StartupProcess == (prs.IsAutorun ? prs.AutorunProcess : ProcessAffinityItem.InvalidProcessNumber))
                        continue;
                    if (item.StartupProcess == ProcessAffinityItem.InvalidProcessNumber)
                        Controller.ClearAutorun(prs);
                    else
                        Controller.SetAutorun(prs, item.StartupProcess);
                }
            });
        }

        /// <summary>
        /// The process each program runs on, with selectedProgram chosen.
        /// </summary>
        private void ShowProgramRunOnProcessDialog(IRunnableItem selectedProgram)
        {
            var remoteState = (selectedProgram as ProgramRemoteState) ?? (selectedProgram?.RemoteState as ProgramRemoteState);
            ShowChildDialog(this, new RunOnProcessWindow(remoteState), true, WindowLocation.CenterOwner);
        }

        /// <summary>
        /// Applies to the controller the key of each encryption group the project's encrypted items
        /// use (the default group is the empty name).
        /// </summary>
        private void ApplyProjectKeys(ICommunicationsContext context, ProjectKeyRegistry keys)
        {
            var groups = Project.Items.OfType<IEncryptableItem>().Where(i => i.IsItemEncrypted)
                                .Select(i => i.EncryptionGroup ?? string.Empty).Distinct().ToList();
            foreach (string group in groups)
            {
                if (context.Cancel)
                    throw new OperationCanceledException();
                keys.ApplyProjectKey(group);
            }
        }

        /// <summary>
        /// Opens the terminal for one channel; each channel has its own window.
        /// </summary>
        private void ShowTerminalWindow(int iChannel)
        {
            OpenOrCreateToolControl(TerminalControl.Factory.CreateRefName(iChannel), true);
        }

        private void ShowSnifferWindow(int iChannel)
        {
            this.RunTryCatchBlock(() =>
                                  {
                                      OpenOrCreateToolControl(ChannelSnifferWindow.Factory.CreateRefName(iChannel), true);
                                  });
        }

        #endregion
    }
}
