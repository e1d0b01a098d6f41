/*
 * Models an IEC 61131-3 task as a project item that can be run, stepped, stopped, compiled and
 * saved. Run control goes through the DebugManager while the task's content is loaded, and through
 * the Controller's remote state when it is not. A build saves the libraries, regenerates global
 * bindings, syncs the library external references into the native database and calls the native
 * compiler. After that it can size the online-change buffers and build a second time. Autorun,
 * autorun process and process affinity are copied between this object and the remote state in
 * either direction by the Update* helpers. Bookmarks, breakpoints and library dependency names are
 * kept as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jalvador;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PROCESS;
using Jalvador.PlugIns.IEC61131_3.Models.TaskManagement;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;
using Pelrorix.Windows.Controls;
using LogMessageSystemInfo = Jalvador.SharedLibrary.LogMessageSystemInfo;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Task item that also serves breakpoints, call stacks and variable bindings to the rest of the
    /// IDE. Most run and debug members ask the DebugManager first and fall back to RemoteState when
    /// it is null.
    /// </summary>
    public class ContainerTask : IECContainer, IBreakpointProvider, IRunnableItem, ICallStackInfo, IVariableBindingInfoService
    {
        /// <summary>
        /// Returned by ItemType to identify this kind of project item.
        /// </summary>
        public const string IECItemType = "IEC";
        internal static readonly string FixedSuffix = ".IEC";

        /// <summary>
        /// Element name written once per library dependency by SaveAsXml and matched by
        /// LoadFromXml.
        /// </summary>
        private const string s_keyDependency = "Dependency";

        /// <summary>
        /// Splits one online-change token into key (group 1) and value (group 2); "D8=120" gives
        /// key "D8" and value "120". Because .+ is greedy, a token with several '=' signs is split
        /// at the last one.
        /// </summary>
        private static Regex _regexKeyValuePair = new Regex(@"^\s*(.+)\s*=\s*(.*)\s*", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Owned by this task and created in the constructor; Apply commits its changes and Update
        /// refreshes it on project load.
        /// </summary>
        TaskSettings _projectSettings;
        /// <summary>
        /// Owned by this task; the breakpoint members below delegate to it, and metadata load and
        /// save go through it.
        /// </summary>
        BreakpointManager _bkpManager;
        /// <summary>
        /// Backing field for IsCompiled; SetDirtyCore resets it to false on every edit.
        /// </summary>
        bool _isCompiled;

        /// <summary>
        /// Dependency names read from and written to the project XML. LoadFromXml replaces the
        /// whole list.
        /// </summary>
        List<string> _libraryDependencies = new List<string>();

        /// <summary>
        /// When it has a value, IsHidden returns it and ignores the base class; null keeps the base
        /// behaviour.
        /// </summary>
        readonly bool? _isHiddenOverride;

        /// <summary>
        /// Local copy of the autorun flag, kept in step with the remote state by UpdateIsAutorun.
        /// </summary>
        private bool _isAutoRun;
        /// <summary>
        /// Local copy of the autorun process number, kept in step with the remote state by
        /// UpdateAutorunProcess.
        /// </summary>
        private int _autoRunProcess;

        private static readonly Regex s_regexUsedVariables = new Regex(@"^\s*(?'var_count'\d+)(.*)<(?'var_type'[\w\d]+)>\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Indicates process affinity number for task 0-64 running under Windows CE 
        /// </summary>
        private int _processAffinity = -1;

        public ContainerTask(IProject project, ProgramStorage_t? storage, string name,
                             bool? isHiddenOverride = null)
            : base(project, storage, name)
        {
            // Both helpers take this task as their owner, so they exist from construction, before
            // any content is loaded.
            _bkpManager = new BreakpointManager(this);
            _projectSettings = new TaskSettings(this);
            _isHiddenOverride = isHiddenOverride;
        }

        public override bool IsHidden
        {
            get
            {
                // An explicit override set at construction wins over whatever the base class
                // reports.
                if (_isHiddenOverride.HasValue)
                    return _isHiddenOverride.Value;
                return base.IsHidden;
            }
        }

        public bool IsRunning
        {
            get
            {
                // A live DebugManager is the source of truth. Without one, the task counts as
                // running only if the remote state is an IRunnableItem that reports running; with
                // no remote state the result is false.
                if (DebugManager != null)
                    return DebugManager.IsRunning;

                return RemoteState is IRunnableItem && (RemoteState as IRunnableItem).IsRunning;
            }
        }

        public bool IsDebugging
        {
            // False whenever there is no DebugManager, even if the remote copy is running.
            get { return DebugManager != null && DebugManager.IsDebugging; }
        }

        public bool CanBeRunMoreThanOnce
        {
            // The task is never run on more than one process at a time.
            get { return false; }
        }

        public bool IsAutorun
        {
            get { return _isAutoRun; }
            set
            {
                // The equality check ends the round trip: if the remote state echoes the value
                // back through UpdateIsAutorun(true), the second assignment changes nothing.
                if (_isAutoRun != value)
                {
                    _isAutoRun = value;
                    NotifyPropertyChanged("IsAutorun");
                    // Pushes the new value to the remote state and marks the project dirty, but
                    // only when a runnable remote state exists.
                    UpdateIsAutorun(copyFromRemoteState: false);
                }
            }
        }

        public int ProcessAffinity
        {
            get { return _processAffinity; }
            set
            {
                // Unlike the two autorun properties, this setter does not push to the remote
                // state. It only notifies and marks the project dirty; UpdateProcessAffinity(true)
                // copies values the other way.
                if (_processAffinity != value)
                {
                    _processAffinity = value;
                    NotifyPropertyChanged("ProcessAffinity");
                    if (Project != null)
                    {
                        Project.SetDirty();
                    }
                }
            }
        }

        public int AutorunProcess
        {
            get { return _autoRunProcess; }
            set
            {
                // The same guarded pattern as IsAutorun: notify, then push to the remote state
                // through UpdateAutorunProcess(false).
                if (_autoRunProcess != value)
                {
                    _autoRunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                    UpdateAutorunProcess(copyFromRemoteState: false);
                }
            }
        }

        public void Run(int processNumber)
        {
            // Three paths: not running with local content compiles if needed and starts the
            // debugger; not running without content asks the controller to run the remote program;
            // already running resumes the debugger.
            if (!IsRunning)
            {
                if (IsContentLoaded)
                {
                    // Compiling here may show the stop-before-build prompt and uploads on success,
                    // because it goes through Compile(false, ...).
                    if (!IsCompiled)
                    {
                        IEnumerable<ICompileCheckEntry> errors;
                        if (!Compile(false, out errors))
                        {
                            // The caller receives the compiler's entries inside the exception;
                            // nothing is started.
                            throw new CompileException(errors);
                        }
                    }
                    if (DebugManager != null)
                        DebugManager.Start(processNumber);
                }
                else
                {
                    // With no local content, processNumber is passed straight to the controller
                    // together with the remote state.
                    Controller.RunProgram(RemoteState, processNumber);
                }
            }
            else
            {
                // A running task that is started again is treated as a request to continue from a
                // pause.
                if (DebugManager != null)
                    DebugManager.Resume();
            }
        }


        public bool CanRun
        {
            get
            {
                // Without loaded content the answer depends only on the compiled flag and running
                // state. With content it needs a DebugManager, and then either the debugger's
                // CanStart while running or at least one program when idle.
                if (!IsContentLoaded)
                    return IsCompiled && !IsRunning;
                if (DebugManager == null)
                    return false;
                if (IsRunning)
                    return DebugManager.CanStart;
                return Programs.Any();
            }
        }

        /// <summary>
        /// Stops the task on whatever process it runs (-1).
        /// </summary>
        public void Stop()
        {
            // -1 is passed on as the process number, and the remote path hands it to the
            // controller.
            Stop(-1);
        }

        public void Stop(int processNumber)
        {
            try
            {
                // The debugger stop ignores processNumber; only the remote path uses it.
                if (DebugManager != null)
                {
                    DebugManager.Stop();
                }
                else if (RemoteState != null)
                {
                    Controller.StopProgram(RemoteState, processNumber);
                }
            }
            catch (Exception x)
            {
                // Cancellations are swallowed silently. Other failures are shown in an error
                // dialog and not rethrown, so callers such as Compile and OnDelete keep going.
                if (!x.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(MainWindow as DependencyObject), Localizable.TitleError, x);
            }
        }

        public bool CanStop
        {
            // Mirrors IsRunning, so a task with neither a DebugManager nor a runnable remote state
            // cannot be stopped.
            get { return IsRunning; }
        }

        public void Resume(int processNumber)
        {
            // FindProcessOrDefault takes processNumber by ref and only gates the call. The task is
            // then run on ProcessAffinity, not on the number passed in.
            if (Controller.FindProcessOrDefault(ref processNumber, RemoteState) != null)
            {
                Run(ProcessAffinity);
            }
        }
        public void StepRun(int processNumber)
        {
            // On a free-running task the first call pauses it; once the debugger can no longer
            // pause, further calls step in.
            if (IsRunning && DebugManager != null)
            {
                if (DebugManager.CanPause)
                    DebugManager.Pause();
                else
                    DebugManager.StepIn();
            }
        }

        public void StepIn(int processNumber)
        {
            if (IsRunning && DebugManager != null)
                DebugManager.StepIn();
        }

        public void SetLine(string programName, int processNumber, int line)
        {
            // Jumping to or starting from a given line is not available for IEC tasks; callers get
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public void StartFromLine(string programName, int line)
        {
            throw new NotSupportedException();
        }

        public bool CanStepRun(int processNumber)
        {
            // Stepping also needs a connected debugger, not just a running task.
            return IsRunning && DebugManager != null && DebugManager.IsConnected;
        }

        public bool IsInStepMode(int processNumber)
        {
            // A stopped debugger is reported as being in step mode as well as a stepping one.
            return (DebugManager != null) && (DebugManager.CurrentState == OState.Step || DebugManager.CurrentState == OState.Stop);
        }

        public override bool Compile(bool forOnlineChange, out IEnumerable<ICompileCheckEntry> errors)
        {
            errors = null;
            IMainWindow mainWindow = Project.MainWindow;
            // An online-change build may run while the task runs. A normal build asks the user
            // first, and Cancel returns false with errors left null.
            if (IsRunning && !forOnlineChange)
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mainWindow.Window,
                            Localizable.TitleIECTask, Localizable.PromptStopBeforeBuild,
                            TaskDialogButton.OKCancel) != TaskDialogResult.OK)
                {
                    return false;
                }
                // Stops the task on every process before rebuilding.
                Stop(-1);
            }
            // The return value of base.Compile is not used; the result comes from IsCompiled,
            // which the build sets.
            base.Compile(forOnlineChange, out errors);
            if (IsCompiled && !forOnlineChange)
                Upload();
            return IsCompiled;
        }

        public void ClearCompileError()
        {

        }

        public bool CanCompile
        {
            // Compiling needs loaded content, at least one program and a stopped task.
            get { return IsContentLoaded && Programs.Any() && !IsRunning; }
        }

        IProjectItemRemoteState IRunnableItem.RemoteState
        {
            get { return RemoteState; }
        }

        #region bool SupportsOnlineChange {get;set;}

        public bool IsOnlineChangeEnabled
        {
            // Read from the native database on every access; any nonzero result means enabled.
            // Nothing is cached locally.
            get { return NativeAPI.DBSrv.IsHotEnabled(DbClient, ProjectID) != 0; }
            set
            {
                // Compares against the native state, so notifications fire only on a real change.
                if (value != IsOnlineChangeEnabled)
                {
                    if (value)
                        NativeAPI.DBSrv.EnableHot(DbClient, ProjectID);
                    else
                        NativeAPI.DBSrv.DisableHot(DbClient, ProjectID);

                    NotifyPropertyChanged("IsOnlineChangeEnabled");
                }
            }
        }

        public void ApplyOnlineChangeSettings(IEnumerable<OnlineChangeItem> settings)
        {
            // When online change is enabled, the items are written as "name=max" pairs joined by
            // commas, for example "D8=120,D16=40". A null list sends nothing; disabled online
            // change sends an empty string.
            if (IsOnlineChangeEnabled)
            {
                StringBuilder sb = new StringBuilder();
                if (settings != null)
                {
                    foreach (OnlineChangeItem item in settings)
                    {
                        if (sb.Length != 0)
                            sb.Append(',');

                        sb.Append(string.Format("{0}={1}", item.ItemName, item.MaxValue));
                    }
                    NativeAPI.DBSrv.SetHotSizing(DbClient, ProjectID, sb.ToString());
                }


            }
            else
                NativeAPI.DBSrv.SetHotSizing(DbClient, ProjectID, string.Empty);
        }

        public IEnumerable<OnlineChangeItem> GetOnlineChangeSettings(TaskSettings owner, out bool isOnlineChangeConfigured)
        {
            // Builds the 13 online-change items from two sources: the configured maxima in the
            // native hot settings, and the used counts reported by the optimiser. The out flag is
            // true when any configured maximum is nonzero.
            isOnlineChangeConfigured = false;
            uint flags = 0;
            uint size = 0;
            IntPtr data = IntPtr.Zero;
            uint error = NativeAPI.DBSrv.GetHotSettings(DbClient, ProjectID, ref flags, ref size, ref data);
            // parse settings
            List<KeyValuePair<string, int>> values = new List<KeyValuePair<string, int>>();
            // A nonzero error leaves values empty, so every item's MaxValue falls back to 0.
            if (error == 0)
            {
                string s = data.PtrToStringUnicode();
                string[] tokens = s.Split(new char[] { ',' });
                // Tokens that do not match the key=value pattern, or whose value is not an
                // integer, are skipped. int.TryParse accepts the surrounding whitespace that group
                // 2 may capture.
                foreach (string token in tokens)
                {
                    Match match = _regexKeyValuePair.Match(token);
                    int v = 0;
                    if (match.Success && int.TryParse(match.Groups[2].Value, out v))
                    {
                        values.Add(new KeyValuePair<string, int>(match.Groups[1].Value, v));
                    }
                }
            }
            // get used variables report
            List<KeyValuePair<string, int>> usedVariableReport = new List<KeyValuePair<string, int>>();
            try
            {
                // The buffer holds 13 counters. Only a positive return fills the report, and any
                // exception leaves the report empty, so every item's Value stays 0.
                uint[] olc_info = new uint[13];
                int err = NativeAPI.DBOpt.GetOlcUsedQty(IECProjectPath, olc_info, (uint)olc_info.Length);
                if (err > 0)
                {
                    usedVariableReport.Add(new KeyValuePair<string, int>("D08U", (int)olc_info[0]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("D16U", (int)olc_info[1]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("D32U", (int)olc_info[2]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("D64U", (int)olc_info[3]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("TMRU", (int)olc_info[4]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("ATMU", (int)olc_info[5]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("STRU", (int)olc_info[6]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("SBFU", (int)olc_info[7]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("FBIU", (int)olc_info[8]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("FBIBUF", (int)olc_info[9]));
                    // Slot 11 is read into CTSU and slot 10 into PUBU, so the tag order in this
                    // list is not the slot order.
                    usedVariableReport.Add(new KeyValuePair<string, int>("CTSU", (int)olc_info[11]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("PUBU", (int)olc_info[10]));
                    usedVariableReport.Add(new KeyValuePair<string, int>("POU", (int)olc_info[12]));
                }  
            }
            catch (Exception)
            {}
            
            

            // Each item pairs a settings key with a report tag; "D8" takes its maximum from the D8
            // entry and its used count from D08U. A key that is missing from either list yields 0.
            OnlineChangeItem[] items = new[]
                                           {
                                               new OnlineChangeItem("D8", "D08U", Localizable.Str_D8, values, usedVariableReport, owner),
                                               new OnlineChangeItem("D16", "D16U", Localizable.Str_D16, values, usedVariableReport, owner),
                                               new OnlineChangeItem("D32", "D32U", Localizable.Str_D32, values, usedVariableReport, owner),
                                               new OnlineChangeItem("D64", "D64U", Localizable.Str_D64, values, usedVariableReport, owner),
                                               new OnlineChangeItem("TMR", "TMRU", Localizable.Str_TMR, values, usedVariableReport, owner),
                                               new OnlineChangeItem("ACTMR", "ATMU", Localizable.Str_ACTMR, values, usedVariableReport, owner),
                                               new OnlineChangeItem("STR", "STRU", Localizable.Str_STR, values, usedVariableReport, owner),
                                               new OnlineChangeItem("STRBUF", "SBFU", Localizable.Str_STRBUF, values, usedVariableReport, owner),
                                               new OnlineChangeItem("FBI", "FBIU", Localizable.Str_FBI, values, usedVariableReport, owner),
                                               new OnlineChangeItem("FBIBUF", "FBIBUF", Localizable.Str_FBIBUF, values, usedVariableReport, owner),
                                               new OnlineChangeItem("CT", "CTSU", Localizable.Str_CT, values, usedVariableReport, owner),
                                               new OnlineChangeItem("PUB", "PUBU", Localizable.Str_PUBU, values, usedVariableReport, owner),
                                               new OnlineChangeItem("POU", "POU", Localizable.Str_POU, values, usedVariableReport, owner),
                                           };
            // One nonzero maximum is enough for the settings to count as configured.
            foreach (var item in items)
            {
                if (item.MaxValue != 0)
                {
                    isOnlineChangeConfigured = true;
                    break;
                }
            }
            return items;
        }
        #endregion

        public override EditScope EditState
        {
            get
            {
                // Editing is blocked while this task runs. It is also blocked while any running
                // task is linked to this one through the digital image map or the direct map.
                EditScope scope = EditScope.All;
                // need to be in runtime mode, online mode, and digital image not locked
                if (IsRunning)
                    scope = EditScope.None;
                else
                {
                    foreach (ContainerTask wi in Project.Items.OfType<ContainerTask>())
                    {
                        IBindingManager memoryMap = Project.GetBindingManager(BindingType.DigitalImageMap);
                        IBindingManager directMap = Project.GetBindingManager(BindingType.DirectMap);
                        if (wi.IsRunning)
                        {
                            // DependOn is asked with this task's name first and the running task's
                            // name second, in both binding managers.
                            if (memoryMap.VirtualMemoryManager.DependOn(DisplayName, wi.DisplayName) ||
                                directMap.VirtualMemoryManager.DependOn(DisplayName, wi.DisplayName))
                            {
                                scope = EditScope.None;
                                break;
                            }
                        }
                    }
                }
                return scope;
            }
        }

        public override string GetExecutablePath(bool onlineChangeImage = false)
        {
            // Always the same file inside IECProjectPath; the onlineChangeImage flag does not
            // change the path.
            return Path.Combine(IECProjectPath, "Appli.xti");
        }

        public override bool IsExecutableType
        {
            get { return true; }
        }

        public override bool IsRunnableType
        {
            get { return true; }
        }

        public BreakpointManager BreakpointManager
        {
            get { return _bkpManager; }
        }

        public override bool IsLibrary
        {
            get { return false; }
        }

        public override bool IsCompiled
        {
            get { return _isCompiled; }
            set
            {
                // Notifies only on a real change; SetDirtyCore drives it to false and BuildProject
                // sets it from the parser result.
                if (_isCompiled != value)
                {
                    _isCompiled = value;
                    NotifyPropertyChanged("IsCompiled");
                }
            }
        }

        public TaskSettings Settings
        {
            get { return _projectSettings; }
        }

        public override IItemGroup Group
        {
            // Always resolves the shared IEC tasks group for the project; assignments are ignored.
            get { return ItemGroupIecTasks.GetOrCreate(Project, null); }
            set { }
        }
        #region IProjectItem Members

        public override string ItemType
        {
            get { return IECItemType; }
        }

        public override bool CreateContent()
        {
            try
            {
                // The order matters. Content must exist on disk before it is loaded, and globals
                // are merged before the default settings and library references are applied.
                // Packing happens after SetDirty so the packed content includes those changes.
                ProjectIO.CreateContent(this);
                LoadExisting(IECProjectPath);

                GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, false);

                ApplyDefaultSettings();
                UpdateLibraries(true);
                SetDirty("CreateContent");
                ProjectIO.PackContent(ProjectFolder, this);

                var taskConfigManager = TaskConfigurationManager.GetInstance(Project);
                // Task configurations are created under the display name only when a configuration
                // manager exists for the project.
                if (taskConfigManager != null)
                    taskConfigManager.CreateTaskConfigurations(DisplayName);
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
                // Every failure is logged and then rethrown as a load failure for this item, with
                // the original exception inside.
                throw new ProjectItemLoadFailedException(this, x.Message, x);
            }

            return true;
        }

        public override void SaveAsXml(XmlWriter sw)
        {
            // Writes one Dependency element per stored name, in list order, into the caller's
            // current element.
            foreach (string item in _libraryDependencies)
            {
                sw.WriteElementString(s_keyDependency, item);
            }
        }

        public override void LoadFromXml(XmlElement element)
        {
            // Only direct child elements named exactly Dependency are read; the comparison is
            // case-sensitive. Other children are ignored.
            _libraryDependencies.Clear();
            foreach (XmlElement xmlElement in element.ChildNodes.OfType<XmlElement>())
            {
                if (string.Compare(xmlElement.Name, s_keyDependency) == 0)
                {
                    _libraryDependencies.Add(xmlElement.InnerText);
                }
            }
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // Nothing happens without a controller or a dispatcher. Otherwise the work is queued
            // on the UI thread through ExecuteInUIContext.
            if (c != null)
            {
                Dispatcher dispatcher = Dispatcher;
                if (dispatcher != null)
                {
                    dispatcher.ExecuteInUIContext(() =>
                    {
                        // UploadAllButIgnoreData only stops the task and returns, skipping the
                        // merge, the compatibility check and the metadata save.
                        if (action == ProjectItemSyncAction.UploadAllButIgnoreData)
                        {
                            Stop(-1); // Bindings should be reevaluated
                            return;
                        }
                        else
                        {
                            if (IsContentLoaded)
                                GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, false);
                        }

                        // Runs for every action except UploadAllButIgnoreData; only the listed
                        // actions then save metadata.
                        PerformCompatibilityCheck(c);
                        switch (action)
                        {
                            case ProjectItemSyncAction.UploadDataWithMountingBoards:
                            case ProjectItemSyncAction.UploadProject:
                                SaveMetadata(null);
                                break;
                            case ProjectItemSyncAction.ResetPLC:
                                Bookmarks.Clear();  // bookmarks are kept on runtime
                                SaveMetadata(null);
                                break;
                            case ProjectItemSyncAction.UploadProjectAndData:
                                Bookmarks.Clear();  // bookmarks are kept on runtime
                                SaveMetadata(null);
                                break;
                        }

                    });
                }
            }
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            // Protected tasks refuse every removal before the item type is even checked.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            // Only POUs are removed; other sub-item types are ignored, and deleteLocalFiles is not
            // used here.
            IECObjectPOU program = item as IECObjectPOU;
            if (program != null)
            {
                if (IsRunning)
                {
                    // Declining the prompt leaves both the program and the running task untouched.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, null,
                                        Localizable.TitleDeleteProgram,
                                        Localizable.PromptIECRunningCantDeleteProgram,
                                        TaskDialogButton.OKCancel) != TaskDialogResult.OK)
                        return;
                    Stop(-1);
                }
                program.RemoveFromProject();
                
            }
        }

        public override void RenameContent(string newName)
        {
            // Rejects renames while the task is not editable, and rejects null or blank names.
            if (!IsEditable)
                throw new ApplicationException(Localizable.IECRunningCantRenameProgram);
            if (newName == null || newName.Trim().Length == 0)
                throw new ArgumentException("newName");
            // A name that differs only in letter case counts as unchanged and returns without
            // doing anything.
            if (string.Compare(DisplayName, newName, true) == 0) return;
            UserCancelEventArgs userCancelEventArgs = new UserCancelEventArgs();
            PrepareForProjectCheck(userCancelEventArgs);
            if (userCancelEventArgs.Cancel) return;
            // Every step of the rename runs inside the reference-updater scope, including the
            // deletion of the old files.
            using (new ProjectNameReferenceUpdater(this))
            {
                // Names and paths are captured before SetDisplayName changes them; the rollback
                // and the file cleanup below need the old values.
                string oldDisplayName = ItemName;
                string oldFileNameAndPath = FileNameAndPath;
                string oldMetadataFileNameAndPath = MetadataFilePath(null);

                SetDisplayName(newName);
                if (IsContentLoaded)
                {
                    // The native project is renamed first, then the content is saved under the new
                    // name and the task configurations follow.
                    NativeAPI.DBSrv.RenameProject(DbClient, ItemID, IECProjectPath);
                    try
                    {
                        ContentModified = true;
                        FileNeedsZipping = true;
                        SaveContentTo(ProjectFolder, false);
                        FileNeedsUpload = true;

                        TaskConfigurationManager taskConfigManager = TaskConfigurationManager.GetInstance(Project);
                        if (taskConfigManager != null)
                            taskConfigManager.RenameTaskConfigurations(oldDisplayName, newName);
                    }
                    catch (Exception x)
                    {
                        // On failure the display name is restored and the native project is
                        // renamed back before the wrapped exception is thrown.
                        SetDisplayName(oldDisplayName);
                        if (IsContentLoaded)
                            NativeAPI.DBSrv.RenameProject(DbClient, ItemID, IECProjectPath);
                        throw new ApplicationException(
                            string.Format(Localizable.FailedToRename_X, x.Message), x);
                    }
                }
                else
                {
                    if (oldFileNameAndPath != FileNameAndPath)
                    {
                        // Without loaded content, the packed file and the metadata are copied to
                        // the new paths. The metadata copy does not overwrite, so an existing
                        // target makes it throw.
                        File.Copy(oldFileNameAndPath, FileNameAndPath, true);
                        File.Copy(oldMetadataFileNameAndPath, MetadataFilePath(null));
                        FileNeedsUpload = true;
                    }
                }
                ProjectIO.DeleteFileObjectNoExceptions(oldFileNameAndPath);
                ProjectIO.DeleteFileObjectNoExceptions(oldMetadataFileNameAndPath);
            }
        }

        public override void OnDelete()
        {
            // Stop runs first because IsEditable depends on the running state; a task that stays
            // non-editable afterwards cannot be deleted.
            Stop(-1);
            if (!IsEditable)
                throw new ApplicationException(Localizable.IECRunningCantDeleteProgram);

            TaskConfigurationManager taskConfigManager = TaskConfigurationManager.GetInstance(Project);
            if (taskConfigManager != null)
                taskConfigManager.RemoveTaskConfigurations(DisplayName);
            // Global data is saved after the task configurations are removed.
            Project.GlobalData.SaveGlobalData(true,true);
        }

        internal override IProjectItemDescriptor GetDescriptor()
        {
            return ServiceManager.GetService<TaskDescriptor>();
        }

        void ApplyDefaultSettings()
        {
            // Defaults applied to newly created content. The cycle time comes from the plug-in's
            // settings, and Apply commits all the values together.
            Settings.IsFreeRun = false;
            Settings.CycleTiming = Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.DefaultCycleTime;
            Settings.CheckSFC = true;
            Settings.EnableArrayOfStructs = true;
            Settings.CheckArrayBounds = true;
            Settings.CheckBindings = true;
            Settings.AutoOnlineChangeSettings = true;
            Settings.WarnNoCoilAssigned = true;
            Settings.Apply();
        }

        protected override void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A running-state change is queued to the DebugManager on the dispatcher when one
            // exists; otherwise it is handled at once. The other three properties are copied from
            // the remote state into this object.
            if (string.Compare(e.PropertyName, "IsRunning") == 0)
            {
                if (DebugManager != null)
                    Dispatcher.BeginInvoke(new Action(DebugManager.UpdateRunningState));
                else
                    OnRunningStateChanged();
            }
            if (string.CompareOrdinal(e.PropertyName, "IsAutorun") == 0)
            {
                UpdateIsAutorun(true);
            }

            if (string.CompareOrdinal(e.PropertyName, "AutorunProcess") == 0)
            {
                UpdateAutorunProcess(true);
            }
            if (string.CompareOrdinal(e.PropertyName, "ProcessAffinity") == 0)
            {
                UpdateProcessAffinity(true);
            }
        }

        private void UpdateProcessAffinity(bool copyFromRemoteState)
        {
            // The direction is chosen by the flag: true pulls the remote value into this object,
            // false pushes the local value out. Nothing happens when the remote state is not an
            // IRunnableItem.
            var runnableRemoteState = RemoteState as IRunnableItem;
            if (runnableRemoteState != null)
            {
                if (copyFromRemoteState)
                {
                    ProcessAffinity = runnableRemoteState.ProcessAffinity;
                }
                else
                {
                    runnableRemoteState.ProcessAffinity = ProcessAffinity;
                }
            }
        }

        private void UpdateAutorunProcess(bool copyFromRemoteState)
        {
            // Same two-way copy as UpdateProcessAffinity, but the project is also marked dirty
            // whenever a runnable remote state exists, whichever way the value went.
            var runnableRemoteState = RemoteState as IRunnableItem;
            if (runnableRemoteState != null)
            {
                if (copyFromRemoteState)
                {
                    AutorunProcess = runnableRemoteState.AutorunProcess;
                }
                else
                {
                    runnableRemoteState.AutorunProcess = AutorunProcess;
                }
                if (Project != null)
                {
                    Project.SetDirty();
                }
            }
        }

        private void UpdateIsAutorun(bool copyFromRemoteState)
        {
            // Pushing from the IsAutorun setter and pulling from RemoteState_PropertyChanged both
            // meet here; the setter's equality check stops an echo from looping.
            var runnableRemoteState = RemoteState as IRunnableItem;
            if (runnableRemoteState != null)
            {
                if (copyFromRemoteState)
                {
                    IsAutorun = runnableRemoteState.IsAutorun;
                }
                else
                {
                    runnableRemoteState.IsAutorun = IsAutorun;
                }
                if (Project != null)
                {
                    Project.SetDirty();
                }
            }
        }
        #endregion

        protected override void OnProjectLoaded()
        {
            if (Project != null)
            {
                // Removing before adding keeps the task from being registered twice when the
                // project reloads.
                Project.RemoveGroupable(this);
                Project.AddGroupable(this);
            }
            GlobalDefines = new IECObjectGlobalDefines(this, RootFolder);

            // The online manager is not stored in a field here. The handlers below are attached to
            // the DebugManager and to the manager's breakpoint manager.
            OnlineManager mgr = new OnlineManager(this);
            DebugManager.PropertyChanged += OnDebugManagerPropertyChanged;
            mgr.BreakpointManager.PropertyChanged += OnBreakpointManagerPropertyChanged;

            // Settings are refreshed before any connection attempt, and ConnectIfNeeded attaches
            // the debugger only if the remote copy is already running.
            _projectSettings.Update();
            ConnectIfNeeded(true);
        }

        private void OnDebugManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Editability depends on these debugger states, so the change is announced for this
            // task and for each library returned by GetLibraryDependencies.
            if (e.PropertyName == "IsRunning" ||
                e.PropertyName == "IsDebugging" ||
                e.PropertyName == "IsConnected")
            {
                NotifyPropertyChanged("IsEditable");
                foreach (ContainerLibrary library in GetLibraryDependencies())
                    library.NotifyPropertyChanged("IsEditable");
            }
        }

        private void OnBreakpointManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards breakpoint list changes under the same property name, which AllBreakpoints
            // below exposes.
            if (string.Compare(e.PropertyName, "AllBreakpoints") == 0)
            {
                NotifyPropertyChanged("AllBreakpoints");
            }
        }

        public override void UpdateControlState(IItemView control, bool force)
        {
            // Dispatches to the view's task-specific update method.
            control.UpdateControlStateForTask(this, force);
        }

        protected override void LoadMetadata()
        {
            // No project path means there is nothing to load from.
            if (string.IsNullOrEmpty(IECProjectPath))
                return;
            string metadataFilename = MetadataFilePath(null);
            if (File.Exists(metadataFilename))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(metadataFilename);
                    foreach (var el in doc.ChildNodes.OfType<XmlElement>())
                    {
                        // Only top-level elements with the IEC root name are read, bookmarks
                        // before breakpoints. Any parse or IO error is logged and leaves whatever
                        // was already loaded.
                        if (string.Compare(s_keyIECRoot, el.Name) == 0)
                        {
                            LoadBookmarks(el);
                            LoadBreakpoints(el);
                        }
                    }
                }
                catch (Exception x)
                {
                    Logger.LogMessage(LogMessageType.Error, x.Message, x);
                }
            }
        }

        protected override void SaveMetadata(string path)
        {
            try
            {
                // Written as UTF-8 without a byte-order mark, indented by four spaces.
                // FileMode.Create replaces an existing file. The layout mirrors what LoadMetadata
                // reads back.
                var tw = ServiceManager.GetService<EncodingUTF8NoBom>();
                using (FileStream fw = new FileStream(MetadataFilePath(path),
                             FileMode.Create, FileAccess.ReadWrite))
                {
                    using (XmlTextWriter sw = new XmlTextWriter(fw, tw.Encoding))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;
                        sw.WriteStartDocument();
                        sw.WriteStartElement(s_keyIECRoot);
                        SaveBookmarks(sw);
                        SaveBreakpoints(sw);
                        sw.WriteEndElement();
                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Error, x.Message, x);
            }
        }

        private void LoadBreakpoints(XmlElement node)
        {
            // Existing breakpoints are cleared first, so metadata without a Breakpoints element
            // leaves the task with none.
            BreakpointManager.DeleteAllBreakpoints();

            foreach (XmlNode item in node.ChildNodes)
            {
                if (string.Compare(item.Name, "Breakpoints") == 0)
                {
                    BreakpointManager.LoadFromXml((object)item as XmlElement);
                }
            }
        }

        private void SaveBreakpoints(XmlWriter sw)
        {
            // Breakpoints are written by the manager itself inside the root element that
            // SaveMetadata opened.
            BreakpointManager.SaveToXml(sw);
        }

        internal override void UpdateDependentProjects()
        {

        }

        protected override void OnRunningStateChangedCore(bool notifyAll)
        {
            // State-dependent properties are announced before the base class runs its own
            // handling.
            NotifyPropertyChanged("IsRunning");
            NotifyPropertyChanged("IsDebugging");
            NotifyPropertyChanged("CanRun");
            NotifyPropertyChanged("CanStop");

            base.OnRunningStateChangedCore(notifyAll);

            // Once the task is editable again, the library check is queued on the dispatcher, so
            // its prompt appears after this notification finishes. Errors there are shown in a
            // dialog.
            if (IsEditable)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        CheckForOutofdateLibs();
                    }
                    catch (Exception x)
                    {
                        MPErrorReport.ReportError(MainWindow.Window, Localizable.TitleError, x);
                    }
                }));
            }
        }

        public void CheckForOutofdateLibs()
        {
            // The user is asked only when references differ and a new reference list could be
            // built. Answering Yes forces UpdateLibraries.
            if (IsContentLoaded && IsEditable)
            {
                ExternalReferenceList newReferences;
                if (CheckLibrariesNeedUpdate(out newReferences) && newReferences != null)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, MainWindow.Window,
                                Localizable.StrLibraryReferencesAreOutOfDate,
                                Localizable.StrDoYouWantToUpdateReferencesToTheLibraries_, TaskDialogButton.YesNo) == TaskDialogResult.Yes)
                    {
                        UpdateLibraries(true);
                    }
                }
            }
        }

        public string BreakpointsFilePath(string path)
        {
            // For ItemName "Main" and a null path this gives ProjectFolder\Main_Breakpoints.xml; a
            // non-empty path replaces the project folder.
            return string.IsNullOrEmpty(path) ? Path.Combine(ProjectFolder, string.Format("{0}_Breakpoints.xml", ItemName))
                       : Path.Combine(path, string.Format("{0}_Breakpoints.xml", ItemName));
        }

        internal override void SetDirty(string source)
        {
            // During a build the flag is set and requests are only counted; each request handled
            // normally resets the count to 0.
            if (_ignoreSetDirtyRequests)
            {
                _setDirtyRequests++;
                return;
            }
            _setDirtyRequests = 0;
            // Bindings and build output are discarded only for a loaded, compiled task that is not
            // being debugged. IsCompiled is cleared in every handled case through SetDirtyCore.
            if (!IsDebugging && IsContentLoaded && IsCompiled)
            {
                InvalidateBindings();
                CleanBuildResult();
            }
            SetDirtyCore();
        }

        internal override void SetDirtyCore()
        {
            // Any edit invalidates the last build result before the base class marks the item
            // dirty.
            IsCompiled = false;
            base.SetDirtyCore();
        }

        private void SetExternalReferences(ExternalReferenceList list)
        {
            // Serialises the list with empty namespace declarations and passes the XML text to the
            // native SelectExterns. GetExternalReferences makes the same call with null to read
            // the list back.
            XDocument doc = new XDocument();
            using (XmlWriter xmlWriter = doc.CreateWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ExternalReferenceList));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(xmlWriter, list, ns);
            }
            string s = doc.ToString();
            NativeAPI.DBOpt.SelectExterns(IECProjectPath, s);
        }

        private ExternalReferenceList GetExternalReferences()
        {
            try
            {
                // Returns null when no content is loaded, and also when reading or deserialising
                // fails; the failure is logged as a warning.
                if (!IsContentLoaded)
                    return null;

                StringReader stringReader = new StringReader(NativeAPI.DBOpt.SelectExterns(IECProjectPath, null).PtrToStringUnicode());
                XmlReader reader = XmlReader.Create(stringReader);
                XmlSerializer serializer = new XmlSerializer(typeof(ExternalReferenceList));
                return serializer.Deserialize(reader) as ExternalReferenceList;
            }
            catch (Exception x)
            {
                Logger.LogMessage(LogMessageType.Warning, x.Message, x);
                return null;
            }
        }

        static bool CompareLibraryReferences(ExternalReferenceList oldReferences, ExternalReferenceList newReferences)
        {
            // check if all libraries and used functions/funtion blocks match
            // and if there are no aditions
            // if so - do nothing
            // otherwise external references must be updated
            if (oldReferences != null &&
                oldReferences.Libraries != null && oldReferences.Libraries.Length != 0)
            {
                // Returns true when both lists name the same libraries. Libraries are matched by
                // short name, and each library present in the old list must also reference the
                // same set of objects. A null Libraries array is treated like an empty one.
                if (newReferences == null ||
                    newReferences.Libraries == null || newReferences.Libraries.Length == 0)
                    return false; // removed all references
                foreach (ExternalLibraryReference oldLib in oldReferences.Libraries)
                {
                    string shortName = GetShortLibName(oldLib.Path);
                    var newLib = newReferences.Libraries.FirstOrDefault((lib) => GetShortLibName(lib.Path) == shortName);
                    if (newLib == null)
                        return false; // other library
                    if (!AreSetsEqual(oldLib.Objects, newLib.Objects))
                    {
                        return false; // references to other objects
                    }
                }
            }
            else if (newReferences == null ||
                     newReferences.Libraries == null || newReferences.Libraries.Length == 0)
            {
                // Neither side has any library references, so the lists are equal.
                return true; // no references: old == null && new == null
            }

            if (newReferences != null &&
                newReferences.Libraries != null && newReferences.Libraries.Length != 0)
            {
                // The second pass only looks for libraries that are new. Object sets were already
                // compared for every library that exists in both lists.
                if (oldReferences == null ||
                    oldReferences.Libraries == null || oldReferences.Libraries.Length == 0)
                    return false; // added new libraries
                foreach (ExternalLibraryReference newLib in newReferences.Libraries)
                {
                    string shortName = GetShortLibName(newLib.Path);
                    var oldLib = oldReferences.Libraries.FirstOrDefault((lib) => GetShortLibName(lib.Path) == shortName);
                    // For example, old {A:[f,g]} and new {A:[f,g], B:[h]} pass the first loop, but
                    // B has no old counterpart, so the lists differ.
                    if (oldLib == null)
                        return false; // other library

                }
            }
            else
            {
                if (oldReferences != null && oldReferences.Libraries != null && oldReferences.Libraries.Length != 0)
                    return true; // [old != null] && new == null
            }

            // Reached when every check passed, meaning the references are considered equal.
            return true;
        }

        static string GetShortLibName(string path)
        {
            // Only the file name part of the path is used, so the same library found in two
            // different folders still matches.
            return ContainerLibrary.ExtractLibName(Path.GetFileName(path));
        }

        private bool CheckLibrariesNeedUpdate(out ExternalReferenceList newReferences)
        {
            // Compares the references stored in the native project with the references rebuilt
            // from the project's libraries. Returns true when they differ; newReferences carries
            // the rebuilt list.
            newReferences = null;
            // check if the external reference that are set in the project
            // are still present in the project / objects are still in the libraries
            ExternalReferenceList oldReferences = GetExternalReferences();
            List<ExternalLibraryReference> list = new List<ExternalLibraryReference>();
            bool newReferencesCreated = false;
            foreach (ContainerLibrary lib in Project.Items.OfType<ContainerLibrary>())
            {
                // A library with the library attribute stops the comparison. The method then
                // returns false and newReferences stays null.
                if (lib.HasLibraryAttribute())
                {
                    newReferencesCreated = true;
                    continue; // skip this library
                }

                // Libraries being deleted are left out, and so are libraries without programs;
                // each kept library lists its POU names.
                if (!lib.IsBeingDeleted)
                {
                    ExternalLibraryReference elib = new ExternalLibraryReference();
                    var objects = new List<ExternalObjectReference>();
                    foreach (IECObjectPOU pou in lib.Programs)
                    {
                        objects.Add(new ExternalObjectReference { Name = pou.ItemName });
                    }
                    if (objects.Any())
                    {
                        elib.Path = lib.IECProjectPath;
                        // Objects are sorted by name and libraries by path, so the rebuilt list
                        // has a stable order.
                        objects.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
                        elib.Objects = objects.ToArray();
                        list.Add(elib);
                    }
                }

            }
            if (!newReferencesCreated)
            {
                list.Sort((a, b) => { return a.Path.CompareTo(b.Path); });
                newReferences = new ExternalReferenceList();
                // An empty list becomes a null Libraries array, which CompareLibraryReferences
                // treats the same as an empty one.
                newReferences.Libraries = list.Any() ? list.ToArray() : null;
                return !CompareLibraryReferences(oldReferences, newReferences);
            }
            return false;
        }

        private void SyncGlobalData()
        {
            if (IsContentLoaded)
                GlobalVariablesManager.ManagerForProject(Project).MergeGlobals(this, true);
        }



        public override void UpdateLibraries(bool force)
        {
            // Skipped while the task is not editable, and on reentry, since the steps below can
            // lead back here.
            if (!IsEditable)
                return;

            if (_updatingLibraries)
                return; // avoid reentrancy
            try
            {
                // Online change is held off for the duration of the scope while external
                // references are rewritten.
                using (new DisableOnlineChange(this))
                {
                    _updatingLibraries = true;
                    bool needsBuild = NativeAPI.Cmp.NeedBuild(IECProjectPath, 0);

                    ExternalReferenceList newReferences = new ExternalReferenceList();
                    bool oldNewEqual = !CheckLibrariesNeedUpdate(out newReferences);

                    // With force set, dependencies are cleared even when nothing changed. The new
                    // references are written only when a list was built, which does not happen if
                    // a library carries the library attribute.
                    if (force || !oldNewEqual)
                    {
                        ClearLibraryDependencies(null);
                        if (newReferences != null)
                        {
                            SetExternalReferences(newReferences);
                            // After the externals are written, imported objects are refreshed, and
                            // the content is flagged as modified, needing upload and needing
                            // zipping.
                            UpdateImportedObjects();
                            RemoveImprotedLibraryObjects(null, true);
                            ContentModified = true;
                            FileNeedsUpload = true;
                            FileNeedsZipping = true;
                        }
                    }
                    needsBuild = NativeAPI.Cmp.NeedBuild(IECProjectPath, 0);
                }

            }
            finally
            {
                // Always reset, so an exception does not leave later updates blocked.
                _updatingLibraries = false;
            }
        }

        public override IEnumerable<ContainerLibrary> GetLibraryDependencies()
        {
            // With content loaded, every library in the project counts as a dependency, not just
            // the referenced ones.
            if (!IsContentLoaded)
                return new List<ContainerLibrary>();
            return Project.Items.OfType<ContainerLibrary>();
        }

        static bool FindElementInSet<T>(IEnumerable<T> set, T obj) where T : IComparable
        {
            // Linear search that uses CompareTo for equality.
            foreach (T item in set)
            {
                if (item.CompareTo(obj) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// setB is subset of setA
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="setA"></param>
        /// <param name="setB"></param>
        /// <returns></returns>
        static bool IsSubSetOf<T>(IEnumerable<T> setA, IEnumerable<T> setB) where T : IComparable
        {
            // Every element of setB is searched for in setA, so the cost grows with the product of
            // the two sizes.
            foreach (T elem in setB)
            {
                if (!FindElementInSet(setA, elem))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// setA = setB
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="setA"></param>
        /// <param name="setB"></param>
        /// <returns></returns>
        static bool AreSetsEqual<T>(IEnumerable<T> setA, IEnumerable<T> setB) where T : IComparable
        {
            // Order and repeats are ignored: [f, f, g] equals [g, f].
            return IsSubSetOf(setA, setB) && IsSubSetOf(setB, setA);
        }

        private void SaveLibraryDependencies(System.ComponentModel.CancelEventArgs args)
        {
            foreach (ContainerLibrary lib in GetLibraryDependencies())
            {
                // The first library whose save is cancelled stops the loop with
                // OperationCanceledException.
                lib.SaveContents(null, args);
                if (args != null && args.Cancel)
                    throw new OperationCanceledException();
            }
        }

        private IEnumerable<CompatibilityIssue> CheckLibraries(IController controller)
        {
            // Collects two kinds of issue: stale library references (only when editable and a
            // controller is given) and POU names that are defined more than once. Returns null
            // when there is nothing to report.
            var warnings = new List<CompatibilityIssue>();
            IEnumerable<ContainerLibrary> libraries = Project.Items.OfType<ContainerLibrary>();

            if (IsEditable && controller != null)
            {
                ExternalReferenceList newReferences = null;
                if (CheckLibrariesNeedUpdate(out newReferences) && newReferences != null)
                    warnings.Add(new CI_LibrariesNeedUpdate(this));
            }

            var dups = new Dictionary<string, List<IECContainer>>();
            bool hasDuplicateFunctions = false;
            // The task's own non-external programs are entered first, then each library's
            // programs. For example, Pump in the task and in library L gives dups["Pump"] = [task,
            // L].
            foreach (var func in Programs)
            {
                if (func.IsExternal) continue;
                if (dups.ContainsKey(func.ItemName))
                {
                    dups[func.ItemName].Add(this);
                    hasDuplicateFunctions = true;
                }
                else
                    dups.Add(func.ItemName, new List<IECContainer>() { this });
            }
            foreach (var lib in libraries)
            {
                foreach (var func in lib.Programs)
                {
                    if (dups.ContainsKey(func.ItemName))
                    {
                        dups[func.ItemName].Add(lib);
                        hasDuplicateFunctions = true;
                    }
                    else
                        dups.Add(func.ItemName, new List<IECContainer>() { lib });
                }
            }

            // Only names with more than one owner are reported, and only once all project items
            // have loaded.
            if (hasDuplicateFunctions && ProjectItemsLoaded)
            {
                warnings.Add(new CI_LibrariesDuplicateFunctions(this, dups.Where((func) => func.Value.Count > 1)
                                                                          .ToDictionary((x) => x.Key, (y) => y.Value)));
            }

            return warnings.Count > 0 ? warnings : null;
        }

        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            List<CompatibilityIssue> result = new List<CompatibilityIssue>();
            // A missing remote state is looked up among the controller's remote states by item
            // name; no match leaves it null.
            if (controller != null && RemoteState == null)
                RemoteState = controller.RemoteStates != null ? controller.RemoteStates.FirstOrDefault(rs => rs.ItemName == ItemName) : null;
            var arr = base.CompatibilityCheck(controller);
            if (arr != null)
            {
                result.AddRange(arr);
            }
            arr = CheckLibraries(controller);
            if (arr != null)
            {
                result.AddRange(arr);
            }
            // Flagged when online change is switched on in the settings but the controller lacks
            // the IEC_OnlineChange feature.
            if (controller != null && !controller.SupportsFeature("IEC_OnlineChange") && Settings.IsOnlineChangeEnabled)
            {
                result.Add(new CI_OnlineChangeNotSupported(this)); // Local toolchain does not support online change
            }
            if (controller != null && IsAutorun)
            {
                // Check if there is more than 1 task with autorun setting -  only one task can be set to autorun 
                var autorunTasksCount = Project.Items.Count((item) =>
                {
                    var task = item as ContainerTask;
                    return task != null && task.IsAutorun;
                });
                if (autorunTasksCount > 1)
                {
                    result.Add(new CI_MoreThanOneTaskIsAutoRun(controller, this));
                }
            }
            // Any retain variable produces an issue that carries the retain variable list.
            if (RetainVariables?.Variables?.Any() == true)
            {
                result.Add(new CI_RetainVariable(RetainVariables));
            }
            // Returns null rather than an empty list when nothing was found.
            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Appends [warnings and errors] to build log
        /// </summary>
        /// <param name="parser"></param>
        /// <returns>false if errors occured</returns>
        private bool CompatibilityCheckLibraryDependencies(IECBuildOutputParser parser)
        {
            // Each library's issues are added to the build log. The result is the logical AND of
            // AddDirectEntry's results, so a single false makes the whole check fail.
            bool result = true;
            var libraries = GetLibraryDependencies();
            foreach (ContainerLibrary lib in libraries)
            {
                var errors = lib.CompatibilityCheck(Controller);
                if (errors != null)
                {
                    foreach (var warn in errors)
                    {
                        var entry = warn.CreateBuildEntry(this);
                        if (entry != null)
                            result &= parser.AddDirectEntry(entry);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Check if variable is global in opened task or its libraries
        /// </summary>
        /// <param name="parser"></param>
        /// <param name="globalVariable"></param>
        /// <param name="allVariables"></param>
        /// <returns></returns>
        private bool CheckDuplicateVariables(IECBuildOutputParser parser, IECObjectVariable globalVariable, IEnumerable<IECObjectVariable> allVariables)
        {
            // Names are compared without regard to case under the invariant culture. The variable
            // itself is excluded by reference, so only a different variable with the same name
            // counts.
            if (allVariables.FirstOrDefault(v => v != globalVariable && string.Equals(v.DisplayName, globalVariable.DisplayName, StringComparison.InvariantCultureIgnoreCase)) != null)
            {
                // The error entry points at the variable and its group so the build output can
                // navigate to it.
                var entry = new BuildEntry(CompileCheckEntryType.Error, string.Format(Localizable.StrDuplicateVarName_0_, globalVariable.DisplayName), globalVariable.Group.DisplayNameForUI, -1, -1, -1, this);
                entry.ElementTarget = CodeElement.Target.Variable;
                entry.VariableName = globalVariable.DisplayName;
                parser.AddDirectEntry(entry);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if variable is in context of global, retain or task variables
        /// </summary>
        /// <param name="parser"></param>
        /// <returns></returns>
        private bool CheckDuplicateVariables(IECBuildOutputParser parser)
        {
            // Returns false as soon as a duplicate is found, which is the opposite sense of the
            // single-variable helper that returns true for a duplicate. Global variables are
            // checked first, then task variables, then retain variables. Only the first duplicate
            // is reported.
            bool result = true;
            var allVariables = this.AllVisibleFrom(null);
            if (result)
            {
                foreach (var v in this.GlobalVariables.Variables)
                {
                    if (CheckDuplicateVariables(parser, v, allVariables))
                    {
                        result = false;
                        break;
                    }
                }
            }
            if (result)
            {
                foreach (var v in this.TaskVariables.Variables)
                {
                    if (CheckDuplicateVariables(parser, v, allVariables))
                    {
                        result = false;
                        break;
                    }
                }
            }
            if (result)
            {
                foreach (var v in this.RetainVariables.Variables)
                {
                    if (CheckDuplicateVariables(parser, v, allVariables))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        protected override void BuildProject(IECBuildOutputParser parser, bool forOnlineChange)
        {
            // The whole build runs inside a cancelable UI operation, and progress messages go to
            // that operation's log.
            CancelableOperation.ExecuteInUIContext((controller) =>
            {
                CancelableOperation.UpdateUI();
                CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrCompiling_0_, DisplayName));

                foreach (var lib in GetLibraryDependencies())
                    lib.CheckForLegacyLibrary();

                Logger.LogMessage(LogMessageType.Info, string.Format("Begin compiling {0}...", DisplayName));
                // SetDirty is muted during the build, so the saves and binding regeneration below
                // do not clear IsCompiled part-way through. The previous value is restored in
                // finally.
                bool oldSetting = _ignoreSetDirtyRequests;
                _ignoreSetDirtyRequests = true;

                bool result = false;
                try
                {
                    using (DisableNotifications(false))
                    {
                        // Online-change builds skip the save and sync steps. A normal build saves
                        // the libraries, regenerates and merges the global bindings, recompiles
                        // the library bindings, forces a library update and saves the task, in
                        // that order.
                        if (!forOnlineChange)
                        {
                            // for safety - save all libraries and the task
                            CancelEventArgs cancelArgs = new CancelEventArgs {Cancel = false};
                            SaveLibraryDependencies(cancelArgs);
                            if (cancelArgs.Cancel)
                                throw new OperationCanceledException();

                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrUpdatingDataTypesAndGlobalVariables_);

                            CompileGlobalBindings();
                            SyncGlobalData();

                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrUpdatingLibraries_);
                            CompileLibrariesBindings();
                            UpdateLibraries(true);
                            SaveContents(null, cancelArgs);

                            if (cancelArgs.Cancel)
                                throw new OperationCanceledException();
                            // The build waits one second after saving before compiling.
                            Thread.Sleep(1000);
                        }
                        using (LogInterface logInterface = new LogInterface(this))
                        {
                            // Compiler lines are not written to the output directly. The callback
                            // collects them, and they reach the parser after the last compile.
                            logInterface.OutputAllowed = false;

                            if (Settings.IsDebugConfiguration)
                            {
                                // Warns in debug configurations when the task runs free with a
                                // positive threshold configured, or when its cycle time is below
                                // the threshold. With a threshold of 1.0 and a cycle time of 0.5
                                // the warning is added.
                                if ((Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.uiShortCycleTimeThreshold > 0d && Settings.IsFreeRun)
                                    || Settings.CycleTiming < Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.uiShortCycleTimeThreshold)
                                {
                                    parser.AddDirectEntry(new BuildEntry(CompileCheckEntryType.Warning,
                                                    Localizable.StrCycleTimeWarning, DisplayName, -1, -1, -1, this)
                                                    { ElementTarget = CodeElement.Target.None });
                                }
                            }
                            bool compatibilityCheckResult = true;
                            // Compatibility issues become build entries. If any entry fails, the
                            // short-circuit below skips the native compiler and the build result
                            // is false.
                            var checkResult = this.CompatibilityCheck(Controller);
                            if (checkResult != null)
                            {
                                foreach (var nc in checkResult)
                                {
                                    var entry = nc.CreateBuildEntry(this);
                                    if (entry != null)
                                        compatibilityCheckResult &= parser.AddDirectEntry(entry);
                                }
                            }
                            compatibilityCheckResult &= CompatibilityCheckLibraryDependencies(parser);

                            List<string> compilerMessages = new List<string>();
                            logInterface.LogLineCallback += (l) => compilerMessages.Add(l);
                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrCompilingBindings_);
                            CompileBindings();

                            IECObjectBindings globalBindings = GlobalBindings;
                            if (globalBindings != null)
                            {
                                globalBindings.Synchronize();
                            }

                            CancelableOperation.UpdateUI();
                            CancelableOperation.Progress.LogMessage(Localizable.StrCompilingCode_);

                            // Predefined settings are forced onto the task just before the native
                            // build.
                            TaskSettings.ForcePredefinedSettings(this);
                            try
                            {
                                result = compatibilityCheckResult && NativeAPI.Cmp.BuildDefault(IECProjectPath, logInterface.LogWindow);
                            }
                            catch (Exception cmpl)
                            {
                                Logger.LogMessage(LogMessageType.Error, cmpl.Message, cmpl);
                                result = false;
                            }

                            // After a successful normal build with auto sizing on, each buffer
                            // maximum is set to 110% of the used count, rounded up, with 1 as the
                            // basis when nothing is used. 45 gives 50 and 0 gives 2. The task is
                            // then rebuilt with these sizes, and the first build's messages are
                            // dropped.
                            if (result && !forOnlineChange && IsOnlineChangeEnabled && Settings.AutoOnlineChangeSettings)
                            {
                                bool isOnlineChangeConfigured = false;
                                Settings.OnlineChangeSettings = GetOnlineChangeSettings(Settings, out isOnlineChangeConfigured);
                                foreach (var oci in Settings.OnlineChangeSettings)
                                {
                                    // Increase all items of OLC buffer for additionl 10%
                                    oci.MaxValue = (int)Math.Ceiling((double)((oci.Value != 0 ? oci.Value : 1) * 1.1));
                                }
                                ApplyOnlineChangeSettings(Settings.OnlineChangeSettings);
                                compilerMessages.Clear();
                                result = NativeAPI.Cmp.BuildDefault(IECProjectPath, logInterface.LogWindow);
                            }
                            foreach (string msg in compilerMessages)
                            {
                                parser.AddLine(msg);
                            }

                            // if the error has not yet been catched by the compiler, check it manually
                            if (!result)
                            {
                                compatibilityCheckResult &= CheckDuplicateVariables(parser);
                            }

                            // Output is parsed only when every compatibility check passed.
                            // IsCompiled follows the parser's error state either way.
                            if (compatibilityCheckResult)
                                parser.ParseOutput(result);
                            IsCompiled = !parser.HasErrors;

                            Collection<BuildEntry> entries = new Collection<BuildEntry>();
                            parser.FillEntries(entries);
                            // Each entry with text is logged at the level matching its type;
                            // entries other than errors and warnings go to debug.
                            foreach (var ce in entries)
                            {
                                if (!string.IsNullOrEmpty(ce.Info))
                                {
                                    Logger.LogMessage(ce.Type == CompileCheckEntryType.Error ?
                                                        LogMessageType.Error : (ce.Type == CompileCheckEntryType.Warning ?
                                                        LogMessageType.Warning : LogMessageType.Debug), ce.Info);
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Cancellation is not logged, but it still becomes an error entry in the build
                    // output and leaves the task uncompiled.
                    if (!x.IsCancel())
                        Logger.LogMessage(LogMessageType.Error, x.Message, x);
                    parser.AddDirectEntry(new BuildEntry(CompileCheckEntryType.Error, x.Message, DisplayName, -1, -1, -1, this)
                        { ElementTarget = CodeElement.Target.None });
                    IsCompiled = false;
                }
                finally
                {
                    // Runs even after an exception. It sends a fixed event code to the native
                    // database, restores the SetDirty flag and logs the final compiler result.
                    NativeAPI.DBSrv.DispatchEvent(Container.DbClient, Container.ProjectID, 0x8000000Cu, 0);
                    _ignoreSetDirtyRequests = oldSetting;
                    Logger.LogMessage(LogMessageType.Info, string.Format(Localizable.StrFinishedCompiling_0_WithResult_1_, DisplayName, result));
                }
            }, 1000);
        }

        private void CompileLibrariesBindings()
        {
            // Compiles bindings for every library container in the project, whether the task uses
            // it or not.
            foreach (IProjectItem item in Project.Items)
            {
                IECContainer container = item as IECContainer;
                if (container != null && container.IsLibrary)
                {
                    container.CompileBindings();
                }
            }
        }

        private void CompileGlobalBindings()
        {
            // Global variables whose binding index is negative get new addresses. Each binding
            // type is handled by its own manager, and a manager that returns a negative start
            // index is skipped.
            using (IgnoreSetDirtyRequests())
            {
                List<Variable> dBinding = new List<Variable>();
                List<Variable> mBinding = new List<Variable>();
                List<Variable> otherBinding = new List<Variable>();

                IBindingManager iecDigitalManager = Project.GetBindingManager(BindingType.DigitalImageMap);
                IBindingManager iecMappingTable = Project.GetBindingManager(BindingType.DirectMap);
                IBindingManager iecBindingServices = Project.GetBindingManager(BindingType.IEC_BindingServices);

                foreach (Variable v in Project.GlobalData.Variables)
                {
                    if (v.Binding.VariableBindingType == BindingType.IEC_DBinding && v.Binding.Index < 0)
                    {
                        // the binding does not point to a valid address - needs to be regenerated
                        dBinding.Add(v);
                    }
                    if (v.Binding.VariableBindingType == BindingType.IEC_Mapping && v.Binding.Index < 0)
                    {
                        // the binding does not point to a valid address - needs to be regenerated
                        mBinding.Add(v);
                    }
                    if (v.Binding.VariableBindingType == BindingType.IEC_BindingServices && v.Binding.Index < 0)
                    {
                        // the binding does not point to a valid address - needs to be regenerated
                        otherBinding.Add(v);
                    }
                }

                // regenerate bindings for digital manager
                if (iecDigitalManager != null && dBinding.Any())
                {
                    // Indices are handed out one after another from the start index, advancing by
                    // each variable's size. With a start of 100 and sizes 4 and 2, the variables
                    // get 100 and 104, and the next free index is 106.
                    int index = iecDigitalManager.VirtualMemoryManager.GenerateGlobalBindings();
                    if (index >= 0)
                    {
                        using (iecDigitalManager.StartVirtualMemoryProcedure())
                        {
                            foreach (var v in dBinding)
                            {
                                VariableBinding newBinding = VariableBindingFactory
                                    .GetFactoryFor(BindingType.IEC_DBinding,
                                        IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller, v))
                                    .CreateBinding(v.Binding.ProfileName, Project.GlobalData);
                                newBinding.Index = index;
                                newBinding.ApplyTo(v);
                                index += v.Size;
                            }
                        }
                    }
                }
                // regenerate bindings for mapping table
                if (iecMappingTable != null && mBinding.Any())
                {
                    // Same allocation as for the digital image, using the direct-map manager and
                    // IEC_Mapping bindings.
                    int index = iecMappingTable.VirtualMemoryManager.GenerateGlobalBindings();
                    if (index >= 0)
                    {
                        using (iecMappingTable.StartVirtualMemoryProcedure())
                        {
                            foreach (var v in mBinding)
                            {
                                VariableBinding newBinding = VariableBindingFactory
                                    .GetFactoryFor(BindingType.IEC_Mapping,
                                        IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller, v))
                                    .CreateBinding(v.Binding.ProfileName, Project.GlobalData);
                                newBinding.Index = index;
                                newBinding.ApplyTo(v);
                                index += v.Size;
                            }
                        }
                    }
                }

                // regenerate bindings to other services

                if (iecBindingServices != null)
                {
                    // Same allocation for binding-service variables; here GenerateGlobalBindings
                    // is called whenever the manager exists.
                    int index = iecBindingServices.VirtualMemoryManager.GenerateGlobalBindings();
                    if (index >= 0)
                    {
                        using (iecBindingServices.StartVirtualMemoryProcedure())
                        {
                            foreach (var v in otherBinding)
                            {
                                VariableBinding newBinding = VariableBindingFactory
                                    .GetFactoryFor(BindingType.IEC_BindingServices,
                                        IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(Controller, v))
                                    .CreateBinding(v.Binding.ProfileName, Project.GlobalData);
                                newBinding.Index = index;
                                newBinding.ApplyTo(v);
                                index += v.Size;
                            }
                        }
                    }
                }
            }
        }

        public override void ConnectIfNeeded(bool outputProgress)
        {
            // Connects the debugger only for a non-library task that is not already being debugged
            // and whose remote copy on a controller reports running.
            if (!IsLibrary && DebugManager != null && !DebugManager.IsDebugging &&
                RemoteState != null && RemoteState.Controller != null &&
                (RemoteState as IRunnableItem).IsRunning && DebugManager != null)
            {
                DebugManager.Connect(RemoteState.Controller, outputProgress);
            }
        }

        public void DoOnlineChange()
        {
            // Connects to the task's controller before starting the online change.
            DebugManager.Connect(Controller);
            DebugManager.DoOnlineChange(Controller);
        }

        public bool IsDependentUpon(IECContainer item)
        {
            // Only libraries can be dependencies. Since GetLibraryDependencies returns every
            // project library, the result is true for any library in the project while content is
            // loaded.
            ContainerLibrary library = item as ContainerLibrary;
            if (library != null)
            {
                foreach (ContainerLibrary element in GetLibraryDependencies())
                {
                    if (library == element)
                        return true;
                }
            }
            return false;
        }

        public void Encrypt(string destinationFilePath)
        {
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                // An empty destination does nothing. The destination must differ from the task's
                // own file and from the project file, both compared without regard to case, and
                // the task must already be compiled.
                if (!string.IsNullOrEmpty(destinationFilePath))
                {
                    if (string.Compare(FileNameAndPath, destinationFilePath, true) == 0)
                        throw new ApplicationException(Localizable.StrSelectTaskDifferentFromDestination);
                    if (!string.IsNullOrEmpty(MainWindow.Project.FileName) && string.Compare(destinationFilePath, MainWindow.Project.FileName, true) == 0)
                        throw new ApplicationException(Localizable.StrNotPossibleToOverwriteProject);

                    if (!IsCompiled)
                        throw new ApplicationException("Task must be compiled before it is encrypted.");

                    var fn = Path.GetTempFileName();
                    // The task file is copied into a hidden temporary task, which is loaded and
                    // passed to the encryptor. The encrypted result is copied to the destination
                    // without overwriting and then removed from the project.
                    IECContainer sourceContainer = Project.CreateAndAddItem(Path.GetFileName(fn), ServiceManager.GetService<TaskDescriptor>().GetTaskDescriptorCreateHiddenTask()) as IECContainer;
                    File.Copy(FileNameAndPath, sourceContainer.FileNameAndPath, true);
                    sourceContainer.LoadContent();
                    var encryptedProject = ServiceManager.GetService<IECProgramEncryptor>().Encrypt(sourceContainer);
                    File.Copy(encryptedProject.FileNameAndPath, destinationFilePath);
                    Project.RemoveItem(encryptedProject, true);
                }

            }, 0);
        }

        #region IBreakpointProvider Members


        public IEnumerable<IBreakpoint> AllBreakpoints
        {
            // All three breakpoint members delegate directly to the task's BreakpointManager.
            get { return BreakpointManager.AllBreakpoints; }
        }

        public void DeleteBreakpoint(IBreakpoint bp)
        {
            BreakpointManager.DeleteBreakpoint(bp);
        }

        public void DeleteAllBreakpoints()
        {
            BreakpointManager.DeleteAllBreakpoints();
        }

        #endregion
        #region ICallStackInfo Members

        public bool HasCallStackInfo(ProcessEntry processEntry)
        {
            // A call stack is available only while debugging in step state, and only for the
            // process the debugger is running on.
            return DebugManager != null && DebugManager.IsDebugging && DebugManager.CurrentState == OState.Step &&
                DebugManager.RunningProcess == processEntry.processNumber;
        }

        public IEnumerable<ILocationPresentation> CallStack(ProcessEntry processEntry)
        {
            // Returns null for any other process or when there is no DebugManager.
            if (DebugManager != null && DebugManager.RunningProcess == processEntry.processNumber)
                return DebugManager.CallStack;
            return null;
        }

        #endregion // ICallStackInfo

        #region IVariableBindingInfoService Members

        IDisposable IVariableBindingInfoService.BeginBatchBindingEditing()
        {
            // The caller ends the batch by disposing the returned object.
            return DisableNotifications(true);
        }

        IEnumerable<VariableBindingInfo> IVariableBindingInfoService.GetBindings()
        {
            // Only variables bound as input, output or memory are reported; without loaded content
            // the result is empty.
            if (!IsContentLoaded)
                return Enumerable.Empty<VariableBindingInfo>();
            List<VariableBindingInfo> list = new List<VariableBindingInfo>();
            foreach (var v in AllVisibleFrom(null))
            {
                if (v.HasBinding)
                {
                    if (v.Binding.VariableBindingClass == BindingClass.Input || v.Binding.VariableBindingClass == BindingClass.Output ||
                        v.Binding.VariableBindingClass == BindingClass.Memory)
                        list.Add(FillBindingInfo(v));
                }
            }
            return list;
        }

        /// <summary>
        /// This is a list of items on which bindings can be applied
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IBindingTarget> GetBindingTargets()
        {
            // Task variables plus the variables of non-external programs. Union drops entries that
            // appear twice.
            return TaskVariables.Variables.Union(Programs.Where(prog => !prog.IsExternal).SelectMany(p => p.ProgramVariables));
        }
        #endregion

        /// <summary>
        /// Raised by OnRaiseEvent for binding-relevant changes to task variables and groups.
        /// </summary>
        public event EventHandler<BindingDataChangedArgs> DataChanged;

        public override void OnRaiseEvent(IECObject bindingTarget, GlobalDataManager.ModificationType modificationType)
        {
            IECObjectVariable variable = bindingTarget as IECObjectVariable;
            // Changes inside structures or unions, external groups or UDFB groups are not
            // forwarded, whether the target is a variable in such a group or the group itself.
            if (variable != null && (variable.Group.IsStructureOrUnion || variable.Group.IsExternal || variable.Group.IsUDFBGroup))
                return;
            IECObjectGroup group = bindingTarget as IECObjectGroup;
            if (group != null && (group.IsStructureOrUnion || group.IsExternal || group.IsUDFBGroup))
                return;
            DataChanged?.Invoke(this, new BindingDataChangedArgs()
            {
                BindingTarget = bindingTarget,
                ModificationType = modificationType
            });
        }

        /// <summary>
        /// One online-change buffer row. ItemName is the settings key, Value is the used count from
        /// the report and MaxValue is the configured limit written back by
        /// ApplyOnlineChangeSettings.
        /// </summary>
        public class OnlineChangeItem : NotifyPropertyChangedBase
        {
            private string _itemName;
            private string _displayName;
            private int _value;
            private int _maxValue;

            public OnlineChangeItem(string itemName, string reportTag, string displayName,
                                    List<KeyValuePair<string, int>> values,
                                    List<KeyValuePair<string, int>> usedVariablesReport,
                                    TaskSettings owner)
            {
                ItemName = itemName;
                DisplayName = displayName;
                Owner = owner;
                MaxValue = 0;
                if (values != null)
                {
                    // FirstOrDefault on the pair list yields a default pair when the key is
                    // absent, so a missing key gives a maximum of 0.
                    MaxValue = values.FirstOrDefault(v => v.Key == itemName).Value;
                }
                Value = 0;
                if (usedVariablesReport != null && !string.IsNullOrEmpty(reportTag))
                {
                    // Same fallback for the used count: a missing tag or a null or empty report
                    // leaves Value at 0.
                    Value = usedVariablesReport.FirstOrDefault(v => v.Key == reportTag).Value;
                }
            }

            /// <summary>
            /// The settings object the row belongs to, as passed in by GetOnlineChangeSettings.
            /// </summary>
            public TaskSettings Owner { get; }

            public string ItemName
            {
                get { return _itemName; }
                private set
                {
                    if (_itemName != value)
                    {
                        _itemName = value;
                        NotifyPropertyChanged("ItemName");
                    }
                }
            }

            public string DisplayName
            {
                get { return _displayName; }
                private set
                {
                    if (_displayName != value)
                    {
                        _displayName = value;
                        NotifyPropertyChanged("DisplayName");
                    }
                }
            }

            public int Value
            {
                get { return _value; }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        NotifyPropertyChanged("Value");
                    }
                }
            }

            public int MaxValue
            {
                get { return _maxValue; }
                // Set from the parsed settings, or by the build's auto sizing before
                // ApplyOnlineChangeSettings writes it out.
                set
                {
                    if (_maxValue != value)
                    {
                        _maxValue = value;
                        NotifyPropertyChanged("MaxValue");
                    }
                }
            }
        }
    }
}
