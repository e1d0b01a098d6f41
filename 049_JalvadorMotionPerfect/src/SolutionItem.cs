/*
 * Hosts the application's WPF side as a process-wide singleton. Init registers this object, wraps
 * the given Solution, and starts a dedicated STA thread that builds the App, Controller,
 * RemoteDeviceManager, session log and plug-ins. It blocks until that thread signals it is ready.
 * Later calls such as OpenMainWindow, ReloadSettings and ResetDesktop queue or run their work on
 * that thread's Dispatcher, while Controller property changes are re-raised as this object's own
 * events. Startup connection state, connection settings and project path raise ItemNeedsSave when
 * they change, unless raising is suspended. The project info round-trips through a ProjectInfo XML
 * element, and Dispose tears the whole stack down once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.MathLib;
using Jalvador.RemoteDeviceLib.Models;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;
using Jalvador.UI;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Themes;
using System.Security.Principal;
using Jalvador.SharedLibrary.Properties;
using Jalvador.BaseLib;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Besides the singleton state, it holds everything the UI thread creates (Dispatcher,
    /// Controller, plug-ins, session log), so most members need Init to have run first.
    /// </summary>
    public class SolutionItem : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing field for Instance; Init assigns it and Dispose clears it.
        /// </summary>
        private static SolutionItem _instance;
        /// <summary>
        /// Element and attribute names shared by CreateProjectInfoXmlCore and LoadFromXml, so
        /// writing and reading stay in step.
        /// </summary>
        internal const string _keyProjectInfo = "ProjectInfo";
        private const string _keyFileName = "FileName";
        private const string _keyStartupState = "StartupConnectionState";

        /// <summary>
        /// True is normal mode; false suspends ItemNeedsSave and makes SaveAsXml return a copy of
        /// _lastSavedState instead of the live values.
        /// </summary>
        private bool _raiseItemNeedsSaveEvent = true;

        public static SolutionItem Instance
        {
            get { return _instance; }
            set
            {
                // Only replacing one non-null instance with a different non-null instance throws;
                // assigning null (as Dispose does) or the same instance again is allowed.
                if (_instance != null &&
                    value != null &&
                    _instance != value)
                {
                    throw new ApplicationException(StringTable.StrSolutionItemSingletonInstanceAlreadyAssigned);
                }
                _instance = value;
            }
        }
        public SolutionWrapper Solution { get; private set; }
        public Dispatcher Dispatcher { get; private set; }
        public Controller Controller { get; private set; }
        public RemoteDeviceManager RemoteDeviceManager { get; private set; }
        /// <summary>
        /// Reads the static MainWindow.Instance rather than a field here, so it is null until a
        /// window exists and again after it is gone.
        /// </summary>
        public MainWindow MainWindow { get { return MainWindow.Instance; } }
        public bool HasMainWindow { get { return MainWindow != null; } }
        private ConnectionState _startupState;
        public ConnectionState StartupState
        {
            get { return _startupState; }
            set
            {
                // Assigning the current value returns early, so neither PropertyChanged nor
                // ItemNeedsSave fires for a no-op assignment.
                if (_startupState == value)
                {
                    return;
                }
                _startupState = value;
                NotifyPropertyChanged();
                if (RaiseItemNeedsSaveEvent)
                {
                    InvokeEvent(ItemNeedsSave);
                }   
            }
        }
        private ConnectionSettings _connectionSettings;
        public ConnectionSettings ConnectionSettings
        {
            get { return _connectionSettings; }
            set
            {
                // Same pattern as StartupState; the comparison uses ==, so assigning an
                // equal-by-operator settings object raises nothing.
                if (_connectionSettings == value)
                {
                    return;
                }
                _connectionSettings = value;
                NotifyPropertyChanged();
                if (RaiseItemNeedsSaveEvent)
                {
                    InvokeEvent(ItemNeedsSave);
                }
            }
        }
        private string _projectPath;
        public string ProjectPath
        {
            get { return _projectPath; }
            set
            {
                if (_projectPath == value)
                {
                    return;
                }
                _projectPath = value;
                NotifyPropertyChanged();
                // HasProjectPath is derived from the path, so its binding is refreshed here too;
                // ProjectPathChanged fires even while ItemNeedsSave is suspended.
                NotifyPropertyChanged("HasProjectPath");
                InvokeEvent(ProjectPathChanged);
                if (RaiseItemNeedsSaveEvent)
                {
                    InvokeEvent(ItemNeedsSave);
                }
            }
        }
        public event EventHandler ProjectPathChanged;
        /// <summary>
        /// Null and empty paths both count as having no project path.
        /// </summary>
        public bool HasProjectPath { get { return !string.IsNullOrEmpty(_projectPath); } }
        public bool RaiseItemNeedsSaveEvent
        {
            get { return _raiseItemNeedsSaveEvent; }
            set
            {
                // Acts only on a real transition. Switching from true to false snapshots the state
                // first, while the flag is still true, so SaveAsXml builds a fresh element via
                // SaveAsXmlCore. Switching back to true leaves the snapshot in place.
                if (_raiseItemNeedsSaveEvent != value)
                {
                    if (!value)
                    {  // suspend raising the ItemNeedsSave event.
                       // clone the "saved" project info in "suspended" mode
                        _lastSavedState = SaveAsXml();
                    }
                    _raiseItemNeedsSaveEvent = value;
                }
            }
        }
        /// <summary>
        /// Snapshot returned by SaveAsXml while ItemNeedsSave is suspended; set when suspending and
        /// replaced by LoadFromXml with a copy of the loaded element.
        /// </summary>
        private XElement _lastSavedState;
        public event EventHandler ItemNeedsSave;
        /// <summary>
        /// These forwarding members read Controller directly, so they only work between Init
        /// creating it and Dispose setting it to null.
        /// </summary>
        public ConnectionState ControllerConnectionState { get { return Controller.ConnectionState; } }
        public event EventHandler ControllerConnectionStateChanged;
        public string ControllerConnectionInfo { get { return Controller.ConnectionInfo; } }
        public event EventHandler ControllerConnectionInfoChanged;
        public int ControllerProductId { get { return this.Controller.ProductId; } }
        public event EventHandler ControllerProductIdChanged;
        public bool ControllerIsConnected { get { return this.Controller.IsConnected; } }
        public bool ControllerIsInChannelMode { get { return this.Controller.IsInChannelMode; } }
        public void ControllerDownloadContents(string destinationFolder,
            bool downloadPrograms,
            bool downloadHidenContent)
        {
            if (MainWindow.Instance?.Project != null)
            {
                // Invoke blocks the caller until the download finishes on the UI thread. Nothing
                // happens without an open project, and exceptions reach the caller.
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Controller.DownloadContents(destinationFolder, downloadPrograms, downloadHidenContent);
                    }
                    catch (System.Exception)
                    { throw; }
                });
            }
        }

        /// <summary>
        /// The null-conditional chain yields null or false when there is no main window or no open
        /// project.
        /// </summary>
        public string ProjectFriendlyName { get { return MainWindow?.Project?.FriendlyName; } }
        public bool ProjectIsProject { get { return MainWindow?.Project?.IsProject ?? false; } }
        public void ProjectSaveContentToFolder(string folderName,
            ProjectComponent components,
            FolderCleanupMode cleanupMode)
        {
            if (MainWindow.Instance?.Project != null)
            {
                // Same rules as ControllerDownloadContents: synchronous, requires an open project,
                // and exceptions reach the caller.
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        MainWindow.Instance.Project.SaveContentToFolder(folderName, components, cleanupMode);
                    }
                    catch (System.Exception)
                    { throw; }
                });
            }
        }

        /// <summary>
        /// Keys include every plug-in that loaded its info type; values hold null for plug-ins
        /// whose IsUsed flag was false.
        /// </summary>
        public IEnumerable<IPlugInInfo> PlugInInfos { get { return _plugIns.Keys; } }
        public IEnumerable<IPlugIn> PlugIns { get { return _plugIns.Values; } }

        /// <summary>
        /// Returns null both for an unknown info and for a known plug-in that was never
        /// instantiated.
        /// </summary>
        public IPlugIn GetPlugIn(IPlugInInfo info)
        {
            IPlugIn plugIn;
            if (!_plugIns.TryGetValue(info, out plugIn))
            {
                return null;
            }
            return plugIn;
        }

        /// <summary>
        /// Filled once on the UI thread during Init and emptied in Dispose.
        /// </summary>
        private Dictionary<IPlugInInfo, IPlugIn> _plugIns = new Dictionary<IPlugInInfo, IPlugIn>();
        /// <summary>
        /// Load failures collected during Init; DisplayPlugInExceptionMessages shows them and then
        /// clears the list.
        /// </summary>
        private List<ExceptionInfo> _plugInExceptions = new List<ExceptionInfo>();
        public List<ExceptionInfo> PlugInExceptions { get { return _plugInExceptions; } }
        public SessionLog SessionLog { get; private set; }
        /// <summary>
        /// Does nothing until the UI thread started by Init has created SessionLog.
        /// </summary>
        public void SaveSessionLog(string file, LogMessageSystemInfo sysInfo)
        {
            if (SessionLog != null)
            {
                AppLog.SaveSessionLog(file, SessionLog, sysInfo);
            }
        }
        private void LogPluginLoadException(ExceptionInfo ex)
        {
            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
        }
        /// <summary>
        /// Must be called once, from the hosting side; it returns only after the UI thread has
        /// finished setup and is about to run its dispatcher loop.
        /// </summary>
        public void Init(Solution solution)
        {
            // Makes principals on this domain's threads Windows principals.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            // Before UI thread is up we initialize the basic log, so every
            // crash that happens during the initialization phase is logged
            AppLog.DefaultInit(this);

            // Instance is assigned before the argument checks below, so a call that then throws
            // still leaves this object registered as the singleton.
            SolutionItem.Instance = this;
            if (solution == null)
            {
                throw new ArgumentNullException("solution");
            }
            // A second Init on the same object throws, because Solution is already set.
            if (Solution != null)
            {
                throw new ApplicationException(StringTable.StrSolutionItemAlreadyInitialized);
            }
            Solution = new SolutionWrapper(solution);

            // make sure we start the UI thread before solution begins sending
            // messages by accessing the automation peer
            AutomationPeer.ListenerExists(AutomationEvents.StructureChanged);

            // Signalled by the UI thread once setup is done; WaitOne at the end of Init waits on
            // it.
            AutoResetEvent eventThreadStarted = new AutoResetEvent(false);
            // start UI thread
            Thread uiThread = new Thread(() =>
            {
                // App is created on the new thread, so that thread owns the application's
                // dispatcher and UI objects.
                App app = new App();
                app.InitializeComponent();

                // Captured for later use by every member that marshals work to this thread,
                // including Dispose, which shuts it down.
                Dispatcher = Dispatcher.CurrentDispatcher;
                
                Controller = new Controller(this);
                Controller.PropertyChanged += OnControllerPropertyChanged;

                // This handler copies the controller's state into StartupState when a connection
                // change sequence exits.
                Controller.ConnectionStateChangeSequenceChanged += OnController_ConnectionChangesDepth_DepthChanged;

                RemoteDeviceManager = new RemoteDeviceManager();

                SessionLog = new SessionLog(System.IO.Path.Combine(AppFolders.s_AppDataAbsFolder, "SessionLogs"));

                // load plugins
                foreach (PlugInsManager.PlugInInfo p in solution.GetPlugIns())
                {
                    // Each plug-in is loaded in its own try, so one failure is recorded and the
                    // loop moves on; a failed plug-in never gets a _plugIns entry.
                    try
                    {
                        Assembly assembly = Assembly.LoadFrom(p.AssemblyLocation);
                        // If the named type does not implement IPlugInInfo, epInfo is null, and
                        // either the InstanceCreator call or the dictionary insert then throws
                        // into the catch below.
                        IPlugInInfo epInfo = Activator.CreateInstance(assembly.GetType(p.InfoTypeName)) as IPlugInInfo;

                        IPlugIn plugInEp = null;
                        // Unused plug-ins are still registered with their info, but with a null
                        // instance, and Initialize is never called on them.
                        if (p.IsUsed)
                        {
                            plugInEp = epInfo.InstanceCreator();

                            // Instantiate the plug-in here (and NOT in the app.xaml)
                            plugInEp.Initialize();
                        }

                        _plugIns[epInfo] = plugInEp;
                    }
                    catch (Exception ex)
                    {
                        // The same failure is kept in two places: _plugInExceptions for the
                        // warnings shown later, and the plug-in's own load exception list.
                        ExceptionInfo info = ExceptionInfo.FromException(ex);
                        _plugInExceptions.Add(info);
                        p.AddLoadException(info, true);
                    }
                    // Runs whether or not the try failed, writing every load exception of an
                    // incompatible plug-in to the log.
                    if (p.IsIncompatible)
                    {
                        foreach (var x in p.LoadExceptions)
                        {
                            LogPluginLoadException(x);
                        }
                    }
                }

                // The functionalities configuration is applied even with an empty profile; only a
                // non-blank profile is also stored as the startup profile.
                string strStartupProfile = AppMain.StartupProfile();
                app.FunctionalitiesManager.ApplyFunctioanlitiesConfiguration(strStartupProfile);
                if (string.IsNullOrWhiteSpace(strStartupProfile) == false)
                {
                    app.FunctionalitiesManager.SetStartupProfile(strStartupProfile);
                }


                // When a script file is given, the connection is reset to the void settings and
                // the project path cleared, through the setters, so their notifications fire.
                if (string.IsNullOrEmpty(AppMain.ScriptFileName()) == false)
                {
                    ConnectionSettings = ConnectionSettingsVoid.Instance;
                    ProjectPath = string.Empty;
                }

                // Setup is complete but the dispatcher loop has not started yet; work that other
                // threads queue with BeginInvoke runs once Dispatcher.Run begins.
                eventThreadStarted.Set();//signal the main thread exit the wait state

                // Counts swallowed Win32 exceptions per native error code, to decide when to stop
                // absorbing them.
                var shutDownExceptions = new Dictionary<int, int>();
                // After an exception is swallowed the loop calls Dispatcher.Run again; it ends
                // once shutdown has started, which Dispose triggers with InvokeShutdown.
                while (!Dispatcher.CurrentDispatcher.HasShutdownStarted)
                {
                    try
                    {
                        Dispatcher.Run();
                    }
                    catch (Exception ex) when (ex.CheckFor<NotImplementedException>() != null)
                    {
                        // A NotImplementedException found anywhere in the exception chain is
                        // logged as a warning; if logging itself fails the same way, that failure
                        // is ignored.
                        try
                        {
                            Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                        }
                        catch (Exception ex1) when (ex1.CheckFor<NotImplementedException>() != null)
                        { }
                    }
                    catch (Win32Exception ex)
                    {
                        // A Win32 exception is logged and swallowed until limits are reached. The
                        // same code reaching 10, or all counts summing to 20, rethrows and ends
                        // the thread. Example: codes A and B seen 9 times each and C twice gives a
                        // total of 20, which rethrows. Because the total grows by one per
                        // exception, the equality check cannot skip past 20.
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);

                        int amount;
                        if (shutDownExceptions.TryGetValue(ex.NativeErrorCode, out amount))
                        {
                            ++amount;
                        }
                        else
                        { //amount = 0 (not found)
                            amount = 1;
                        }
                        shutDownExceptions[ex.NativeErrorCode] = amount;
                        if (amount == 10 || shutDownExceptions.Values.Sum() == 20)
                        {
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        // For this clipboard COM error the loop logs, shows an error box and keeps
                        // running; if showing the box throws, break leaves the loop and the UI
                        // thread ends.
                        if (ex is COMException &&
                            (ex as COMException).ErrorCode == -2147221040) //Impossible to copy the selected text to 
                                                                           //the clipboard. The clipboard is opened 
                                                                           //by another application.
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            try
                            {
                                MPMessageBox.Show(MPMessageBox.Outlook.Error,
                                    MPSingletons.MainWindow.Window,
                                    Localizable.StrCannotCopyDataToTheClipboard,
                                    Localizable.ErrTheClipboardIsOpenByAnotherApplication,
                                    true);
                            }
                            catch (Exception e2) 
                            {
                                ex = e2;
                                break;
                            }
                            continue;
                        }
                        // A null reference raised from a method with this name is logged and the
                        // loop continues; any other exception falls through to be rethrown.
                        if (ex is NullReferenceException && ex.TargetSite.Name == "SetRootVisualToPopupRoot")
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            continue;//a popup opening exception of Avalonedit NullReferenceException: Object reference not set to an instance of an object.
                                    //at ICSharpCode.AvalonEdit.Rendering.HeightGapDecorationsMargin.SetRootVisualToPopupRoot(HeightGapDecorationInfo info) 
                                    //when ErrorProvider appears
                        }
                        // Rethrowing ends the dispatcher loop, leaving the exception unhandled on
                        // the UI thread.
                        throw;
                    }
                }


            });
            // WPF requires a single-threaded apartment for UI threads, so this must be set before
            // Start.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();

            // Init blocks here until the UI thread reaches the Set call above.
            eventThreadStarted.WaitOne();//waiting to start the UI queue and create UI components 
        }
        public void ReloadSettings(string typeName)
        {
            // Passes the infos of all registered plug-ins, including unused ones, and runs on the
            // UI thread.
            Dispatcher.ExecuteInUIContext(() => { SettingsHelper.ReloadSettings(_plugIns.Keys, typeName); });
        }

        public void ResetDesktop(bool resetToolSettings)
        {
            // Runs on the UI thread and does nothing when no main window is open;
            // SoftwareUpdateAvailable below follows the same rule.
            Dispatcher.ExecuteInUIContext(() =>
            {
                MainWindow window = MainWindow;
                if (window != null)
                {
                    window.ResetDesktop(resetToolSettings);
                }
            });
        }

        public void SoftwareUpdateAvailable(bool ignored)
        {
            Dispatcher.ExecuteInUIContext(() =>
            {
                MainWindow window = MainWindow;
                if (window != null)
                {
                    window.SoftwareUpdateAvailable(ignored);
                }
            });
        }

        /// <summary>
        /// Translates controller property names into this object's events. ConnectionSettings goes
        /// through the setter, so it may also raise ItemNeedsSave; other property names are
        /// ignored.
        /// </summary>
        private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Controller.ConnectionSettings):
                    ConnectionSettings = Controller.ConnectionSettings;
                    break;
                case nameof(Controller.ConnectionState):
                    InvokeEvent(ControllerConnectionStateChanged);
                    break;
                case nameof(Controller.ConnectionInfo):
                    InvokeEvent(ControllerConnectionInfoChanged);
                    break;
                case nameof(Controller.ProductId):
                    InvokeEvent(ControllerProductIdChanged);
                    break;
            }
        }

        /// <summary>
        /// When the connection sequence reaches the "connected" state,
        /// push the controller's connection state to the "startup" state... so the next time the app launches
        /// the connection is established again.
        /// </summary>
        private void OnController_ConnectionChangesDepth_DepthChanged(object sender, ConnectionStateChangeSequenceArgs e)
        {
            // Only the Exit phase of a sequence updates StartupState; because that goes through
            // the setter, ItemNeedsSave follows unless suspended.
            if (e.SequenceState == ConnectionStateChangeSequenceState.Exit)
            {
                StartupState = Controller.ConnectionState;
            }
        }
        private void OnSolutionIsMultiChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("IsMultiController");
        }

        /// <summary>
        /// Receives the delegate's value at the moment of the call; null means no subscribers, and
        /// nothing is raised.
        /// </summary>
        private void InvokeEvent(EventHandler eh)
        {
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name; the handler is copied into a
        /// local before the null check and the call.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        // Finailize/dispose pattern
        ~SolutionItem()
        {
            // A finalizer run after an explicit Dispose finds the flag already set and returns at
            // once.
            Dispose();
        }
        /// <summary>
        /// Set to 1 by the first Dispose through Interlocked.Exchange, which works on an int.
        /// </summary>
        int _wasDisposeCalled; //in 32-bit word-sized variable
        public void Dispose()
        {
            // Exchange returns the old value, so only the first caller, on any thread, sees 0 and
            // proceeds.
            if (Interlocked.Exchange(ref _wasDisposeCalled, 1) != 0)
            { // msut be first statement: make it quick
                return; // do not allow to dipose many times!
            }
            GC.SuppressFinalize(this);
            // Teardown only happens if Init created the Solution wrapper.
            if (Solution != null)
            {
                if (Dispatcher != null)
                {
                    // Invoke waits for the UI thread. The window closes first, with cancelling
                    // disabled, before the Controller and plug-ins it may use are disposed.
                    // Shutting the dispatcher down comes last, which also ends the loop in Init's
                    // thread.
                    Dispatcher.Invoke(() =>
                    {
                        MainWindow window = MainWindow;
                        if (window != null)
                        {
                            window.CanCancelClosing = false;
                            window.Close();
                        }
            
                        Controller.Dispose();
                        // Handlers are detached after Controller.Dispose, so events it raises
                        // while disposing still reach this object.
                        Controller.PropertyChanged -= OnControllerPropertyChanged;
                        Controller.ConnectionStateChangeSequenceChanged -= OnController_ConnectionChangesDepth_DepthChanged;
                        Controller = null;
                        // Null entries belong to unused plug-ins; exceptions from plug-in Dispose
                        // are swallowed so the remaining teardown still runs.
                        foreach (IPlugIn p in _plugIns.Values)
                        {
                            if (p != null)
                            {
                                try
                                {
                                    p.Dispose();
                                }
                                catch { }// the one who creats is the one who destroys
                            }
                        }
                        _plugIns.Clear();
                        App.Current.CleanUp();
                        Dispatcher.InvokeShutdown();
                        Dispatcher = null;
                        try
                        {
                            Jalvador.SharedLibrary.Help.DisplayHelp.DisposeHelpFileServices();
                        }
                        catch { }// the one who creats is the one who destroys
                    });
                }
                // Runs after the UI-thread work has completed; clearing Instance goes through the
                // setter, which accepts null.
                Solution.Dispose();
                SessionLog.Dispose();
                Solution = null;
                Instance = null;
            }
        }
        #region load and save project info as xml
        /// <summary>
        /// The ProjectInfo element carries the startup state and path as attributes, with the
        /// connection settings' own XML as a child; a null path is written as an empty string.
        /// </summary>
        XElement SaveAsXmlCore()
        {
            XElement child = CreateProjectInfoXmlCore(StartupState, ProjectPath ?? string.Empty);
            if (ConnectionSettings != null)
            {
                child.Add(ConnectionSettings.SaveAsXml());
            }
            return child;
        }
        internal static XElement CreateProjectInfoXmlCore(ConnectionState startupState, string projectPath)
        {
            // The state is stored by enum name, which LoadFromXml parses back with Enum.Parse.
            return new XElement(_keyProjectInfo, new XAttribute(_keyStartupState, startupState.ToString()), new XAttribute(_keyFileName, projectPath));
        }

        internal XElement SaveAsXml()
        {
            // In normal mode each call serializes the current values.
            if (_raiseItemNeedsSaveEvent)
            {// standard mode - create a new clone of the object requested
                return SaveAsXmlCore();
            }
            // While suspended, callers get a copy of the snapshot, so changes made during
            // suspension do not appear and callers cannot alter the stored snapshot.
            if (_lastSavedState == null)
            {// if _active project state was never saved - create it now and save it
                _lastSavedState = SaveAsXmlCore();
            }
            return new XElement(_lastSavedState);
        }

        internal string SaveAsXmlString()
        {
            return SaveAsXml().ToString();
        }

        internal void LoadFromXmlString(string xmlData)
        {
            // XElement.Parse throws on malformed XML before any state is changed.
            XElement child = XElement.Parse(xmlData);
            LoadFromXml(child);
        }

        internal void LoadFromXml(XElement child)
        {
            // Suspends ItemNeedsSave for the whole load, so applying each loaded value does not
            // mark the project as needing a save; the finally block restores the previous mode.
            bool preState = _raiseItemNeedsSaveEvent;
            try
            {
                // Turning the flag off snapshots the state as it was before loading; the snapshot
                // is replaced at the end of a successful load.
                RaiseItemNeedsSaveEvent = false;

                XElement connectionSettings = child.Element("Connection");
                // A Connection child that fails to parse is ignored, leaving the previous
                // ConnectionSettings in place.
                if (connectionSettings != null)
                {
                    try
                    {
                        ConnectionSettings = ConnectionSettings.CreateFromXml(connectionSettings);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Ensures ConnectionSettings is never null after loading, since the fallback below
                // reads its ConnectionType.
                if (ConnectionSettings == null)
                {
                    ConnectionSettings = ConnectionSettingsVoid.Instance;
                }

                XAttribute projectAttribute = child.Attribute(_keyFileName);
                // A missing file-name attribute clears the project path.
                ProjectPath = projectAttribute == null ? string.Empty : projectAttribute.Value;

                XAttribute inProductModeAttribute = child.Attribute(_keyStartupState);
                // Enum.IsDefined with a string matches member names only and is case-sensitive, so
                // a value such as "2" or "connsync" uses the fallback below.
                if (inProductModeAttribute != null && Enum.IsDefined(typeof(ConnectionState), inProductModeAttribute.Value))
                {
                    StartupState = (ConnectionState)Enum.Parse(typeof(ConnectionState), inProductModeAttribute.Value);
                }
                else //set to connected as the default
                {
                    // Fallback order: this connection type gives Disconnected, no project path
                    // gives ConnDirect, otherwise ConnSync.
                    if (ConnectionSettings.ConnectionType == ConnectionType.Type)
                    {
                        StartupState = ConnectionState.Disconnected;
                    }
                    else if (string.IsNullOrEmpty(ProjectPath))
                    {
                        StartupState = ConnectionState.ConnDirect;
                    }
                    else
                    {
                        StartupState = ConnectionState.ConnSync;
                    }
                }

                // The snapshot becomes a copy of the loaded element itself, so a save during a
                // later suspension returns exactly what was loaded, unknown parts included.
                _lastSavedState = new XElement(child);
            }
            finally
            {
                // Restoring true does not take a snapshot; only the true-to-false transition does.
                RaiseItemNeedsSaveEvent = preState;
            }

        }


        /// <summary>
        /// Shows a modal task dialog owned by the main window; userSelection is true only when
        /// DialogResult is true, and the state picked in the dialog content is returned either way.
        /// </summary>
        private ConnectionState PromptForConnectionState(out bool userSelection)
        {
            TaskDialog dialog = new TaskDialog();
            dialog.TaskDialogWindow.Title = StringTable.TitleSelectConnectionState;
            dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
            dialog.TaskDialogWindow.ShowInTaskbar = false;
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
            dialog.Header = StringTable.StrPleaseChooseWhatTheConnectionShouldBe;
            dialog.Detail = null;
            dialog.ParentWindowHandle = new WindowInteropHelper(MainWindow.Instance).Handle;
            dialog.TaskDialogWindow.Owner = MainWindow.Instance;
            dialog.TaskDialogButton = TaskDialogButton.OK;
            SelectStartupModeAction action = new SelectStartupModeAction(dialog.TaskDialogWindow);
            dialog.Content = action;
            dialog.Show();
            userSelection = dialog.TaskDialogWindow.DialogResult == null ? false : (bool)dialog.TaskDialogWindow.DialogResult;
            return action.ConnectionState;
        }

        /// <summary>
        /// Holding either Shift key, when checkShiftKey is set, forces the prompt regardless of the
        /// configured startup mode.
        /// </summary>
        private ConnectionState GetStartupConnectionState(bool checkShiftKey, out bool userSelection)
        {
            userSelection = false;
            if (checkShiftKey)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return PromptForConnectionState(out userSelection);
                }
            }
            // Each mode maps to the state of the same name. Unrecognised modes fall back to the saved StartupState.
            switch (Properties.Settings.Default.StartupMode)
            {
                case StartupMode.LastUsed:
                    return StartupState;
                case StartupMode.Disconnected:
                    return ConnectionState.Disconnected;
                case StartupMode.ConnDirect:
                    return ConnectionState.ConnDirect;
                case StartupMode.ConnTool:
                    return ConnectionState.ConnTool;
                case StartupMode.ConnSync:
                    return ConnectionState.ConnSync;
                case StartupMode.Prompt:
                    return PromptForConnectionState(out userSelection);
                default:
                    return StartupState;
            }
        }

        internal void SetConnectionSettingsFromString(string strConnection)
        {
            // Null or empty input selects the void settings; any other string is parsed, and parse
            // exceptions reach the caller.
            if (string.IsNullOrEmpty(strConnection))
            {
                ConnectionSettings = ConnectionSettingsVoid.Instance;
                return;
            }
            ConnectionSettings = ConnectionSettings.CreateFromString(strConnection);
        }


        /// <summary>
        /// Showing and then hiding a zero-size, borderless, transparent window makes it exist
        /// without being seen, so dialogs can use it.
        /// </summary>
        internal static void InitializeInvisibleWindow(System.Windows.Window window)
        {
            window.Width = 0;
            window.Height = 0;
            window.WindowStyle = System.Windows.WindowStyle.None;
            window.WindowState = System.Windows.WindowState.Normal;
            window.ShowInTaskbar = false;
            window.ShowActivated = false;
            window.BorderBrush = window.Foreground = window.Background = Brushes.Transparent;
            window.BorderThickness = new Thickness(0);
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
            window.Hide();
        }

        /// <summary>
        /// Queued on the dispatcher; the window is closed when the wizard ends, whether it
        /// succeeded or reported an error.
        /// </summary>
        private void RunProjectEncryptorWizard(MainWindow win)
        {
            InitializeInvisibleWindow(win); //needed for dialogs to show
            MPMessageBox.SetApplicationStyle(StringTable.TitleProjectEncryptor, IconSet.ProjectEncryptor);
            Dispatcher.BeginInvoke(new Action(() => 
            {
                try
                {
                    // A non-empty message from loading the encryption runtime counts as failure
                    // and is reported like any other exception.
                    string strMessageAssemblyLoad = FileEncryptor.TryLoadEncryptionRuntime();
                    if (!string.IsNullOrEmpty(strMessageAssemblyLoad))
                    {
                        throw new ApplicationException(strMessageAssemblyLoad);
                    }

                    using (var context = ProjectEncryptWizard.CreateContext(win)) 
                    {
                        ProjectEncryptorMain.ShowDialog(Singleton<ProjectEncryptorTaskRegistry>.Instance.GetTasks(context),
                                                        context,
                                                        (o, e) =>
                                                        { 
                                                            // The callback shows any pending plug-in load
                                                            // warnings when the wizard calls it.
                                                            DisplayPlugInExceptionMessages(); 
                                                        },
                                                        true);
                    }
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(win, Localizable.StrError, ex);
                }
                win.Close();
            }), null);
        }

        /// <summary>
        /// A startup size supplied through AppMain takes precedence; only without it is a saved
        /// window position restored.
        /// </summary>
        private void RunMainWindow(MainWindow win, bool checkShiftKey)
        {
            System.Drawing.Size size = AppMain.GetStartupWindowSize();
            if (!size.IsEmpty)
            {
                win.WindowState = System.Windows.WindowState.Normal;
                win.Height = size.Height;
                win.Width = size.Width;
            }
            else
            {
                string windowPositionPath = win.GetWindowPositionPathName();
                if (!string.IsNullOrEmpty(windowPositionPath))
                {
                    WindowPosition.RestoreWindowPositionFromFile(win, windowPositionPath);
                }
            }
            win.Show();
            global::Jalvador.MotionPerfect.Solution.SugestSendErrorReport();

            // Queued at Input priority so it runs after the window has been shown and laid out.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // Restore desktop should be called later so the main window can have the correct ActualHeight
                // when the desktop is being restored.

                win.DesktopLoad((Project)null);
                // No scripting context means an interactive session; plug-in warnings, temp-path
                // checks, startup connection and the what's-new window happen only then.
                if (MPSingletons.App.ScriptingContext == null)
                {
                    DisplayPlugInExceptionMessages();
                }
                
                //support scripting
                DiagnosticEventsLogger.Instance.Construct();
                var controller = Controller;
                if (MPSingletons.App.ScriptingContext == null) 
                {
                    string strOrigLocation = String.Empty;
                    if (TempFileManagement.CheckForFullTempPath(out strOrigLocation))
                    {
                        // If the cleanup utility reports failure, the application exits and none
                        // of the later startup steps run.
                        if (!TempFileManagement.RunCleanUpUtility(win, strOrigLocation)) // need to close and re-open MP
                        {
                            //close the application because other instances of MP are in memory
                            StaticCommands.Cmd_AppExit.Execute(null, win);
                            return;
                        }
                    }

                    bool userSelection = false;
                    ConnectionState state = GetStartupConnectionState(checkShiftKey, out userSelection);
                    // With void connection settings and no explicit user choice, ConnSync replaces
                    // whatever state was computed.
                    if (userSelection == false && controller.ConnectionSettings.GetType() == typeof(ConnectionSettingsVoid))
                    {
                        state = ConnectionState.ConnSync; //last project mode must not be selected by default
                    }
                    // Disconnected needs no action; a failed connection attempt is only logged, so
                    // startup continues.
                    if (state != ConnectionState.Disconnected)
                    {
                        try
                        {
                            win.SetConnectionState(state);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }
                    // The what's-new window opens once per stored version string; the new value is
                    // saved before opening, so it is not shown again on the next start.
                    if (Properties.ApplicationSettings.Default.WhatsNewDisplayedForVersion != "5.6.1.32404")
                    {
                        Properties.ApplicationSettings.Default.WhatsNewDisplayedForVersion = "5.6.1.32404";
                        Properties.ApplicationSettings.Default.Save();
                        if (App.Current.FunctionalitiesManager.IsAvailable("1", ReleaseNotesControl.Factory.Functionalities.First().Key))
                        {
                            win.OpenToolWindow(WhatsNewToolControl.Factory, true);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Each collected plug-in failure is shown as a warning once; clearing afterwards keeps
        /// later calls from repeating them.
        /// </summary>
        private void DisplayPlugInExceptionMessages()
        {
            foreach (var ex in PlugInExceptions)
            {
                MPErrorReport.DisplayWarning(this.MainWindow, StringTable.ErrPlugInCannotBeLoaded,
                    ex.Message, ex.InnerException != null ? ex.InnerException.Message : null, ex);
            }
            PlugInExceptions.Clear();
        }

        /// <summary>
        /// Queued on the UI thread, and ignored if a main window already exists.
        /// </summary>
        internal void OpenMainWindow(bool checkShiftKey)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MainWindow != null) 
                {
                    return;
                }

                // The controller receives the current connection settings before the window that
                // uses it is constructed.
                Controller.ConnectionSettings = ConnectionSettings;
                MainWindow window = new MainWindow(this);
                window.Closed += MainWindowClosedHandler;

                if (AppMain.IsProjectEncryptorMode())
                {
                    RunProjectEncryptorWizard(window);
                }
                else
                {
                    RunMainWindow(window, checkShiftKey);
                }

            }), null);
        }

        internal void CloseMainWindow()
        {
            MainWindow window = MainWindow;
            if (window != null)
            {
                // Close is queued on the window's dispatcher, so this can be called from any
                // thread and does not wait.
                window.Dispatcher.BeginInvoke(new Action(window.Close), null);
            }
        }

        private void MainWindowClosedHandler(object sender, EventArgs e)
        {
            MainWindow window = sender as MainWindow;
            // Unsubscribes first so the handler runs once per window.
            window.Closed -= MainWindowClosedHandler;
            Solution.Instance.ExecuteInMyContext((solution) => 
            {
                // This handler executes in an in remote dispatcher: we are not allowed to touch UI!
                AppSolution unmanagedSolution = AppSolution.Current;
                unmanagedSolution.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        Window mainWindow = unmanagedSolution.MainWindow;
                        // The hosting main window is closed only when the solution reports no open
                        // windows and that window is hidden.
                        if (solution.NoOpenWindows && mainWindow != null && mainWindow.IsVisible==false) 
                        {
                            mainWindow.Close();
                        }
                    }),null);
            });
        }
        #endregion
        #region IRemoteSolution

        /// <summary>
        /// Every overload simply invokes the delegate with this object on the calling thread,
        /// passing the extra arguments through and returning any result.
        /// </summary>
        internal void ExecuteInMyContext(Action<SolutionItem> action)
        {
            action(this);
        }
        internal void ExecuteInMyContext<T>(Action<SolutionItem, T> action, T p)
        {
            action(this, p);
        }
        internal void ExecuteInMyContext<T1, T2>(Action<SolutionItem, T1, T2> action, T1 p1, T2 p2)
        {
            action(this, p1, p2);
        }

        /* We begin execution  and wait to complete, and return the result */
        internal R ExecuteInMyContext<R>(Func<SolutionItem, R> action)
        {
            return action(this);
        }
        /* We begin execution  and wait to complete, and return the result */
        internal R ExecuteInMyContext<T, R>(Func<SolutionItem, T, R> action, T p)
        {
            return action(this, p);
        }
        /* We begin execution  and wait to complete, and return the result */
        internal R ExecuteInMyContext<T1, T2, R>(Func<SolutionItem, T1, T2, R> action, T1 p1, T2 p2)
        {
            return action(this, p1, p2);
        }

        #endregion
    }
}
