/*
 * Part of the partial Controller class, covering group bookkeeping, the list of running processes,
 * the project-name system variables, SD card file commands, comms-bus module detection and soft
 * features. Most members that talk to the controller wrap one command in
 * CancelableOperation.ExecuteInThread or ExecuteWithResultInThread with a fresh
 * SimpleCommunicationsContext and send it through CommandQueue. They turn a false command result
 * into an ApplicationException carrying the context's error string. Access to the process list is
 * guarded by locking _processes. Module detection and feature setup read StaticData, so the
 * controller's configuration must be loaded before DetectModules (which throws otherwise) or
 * UpdateFeatures (which returns quietly otherwise).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class Controller : NotifyPropertyChangedBase, IController, IGroupManager, IDisposable
    {
        /// <summary>
        /// Last process count recorded by Processes_CollectionChanged. It is rewritten only when
        /// the count moves between zero and nonzero, so only whether it is zero is reliable.
        /// </summary>
        int _processCount;

        UserRobotProjectManager _urpManager;
        /// <summary>
        /// Passed as the delay argument to every CancelableOperation call in this file except
        /// mcFormat, which passes 0, and the feature calls, which pass 200.
        /// </summary>
        const int _defaultUIDelay = 500;

        public const string _mcFilesFolder = "MC_FILES";



        /// <summary>
        /// Detected comms-bus modules, sorted by slot. SetModules replaces the list and disposes
        /// the modules it held. Null until the first detection.
        /// </summary>
        List<ControllerModule> _modules;
        const int _defaultFirstAssignableAxis = 0;
        const int _defaultMaxAxes = 8;
        const string _extTokenTable = "tokentable";
        const string _extTokenTableLocked = "tokentable_locked";
        const string _extMCFILE = "mcfile";

        AxisInfoFetcher _axisInfoFetcher;
        AxisInfoFetcher.Locker _axisInfoFetcherLockerForPeriodicUpdate;

        private PropertyRepository _propertyRepository;
        private ControllerSystemVariables _sysVars;

        bool _isSDCardPresent;
        bool _hasSDCardError;

        controllerStaticData_t _staticData;

        string _productName;
        int _productId;
        string _productNumber;
        string _officialVersion;
        string _fullVersionString;
        double _firmwareVersion;
        ulong _hwdef_features;
        bool _isLocked;
        string _versionFPGA;
        string _serialNumber;

        ConnectionSettings _connectionSettings;
        int _realIN;
        int _realIO;
        int _realAIN;
        int _realAOUT;
        int _realDV;

        int _maxIN;
        int _maxIO;
        int _maxAIN;
        int _maxAOUT;
        int _maxDV;

        Channel9Parser _channel9Parser;

        ObservableCollection<RemoteStateBase> _remoteStates;
        ObservableCollectionEx<RemoteStateBase> _unknownRemoteStates;

        ControllerProjectDataManager _projectDataManager;

        bool _supportsDateAndTime;
        bool _supportsFPGAProgramming;

        ChangesDepth _connectionChangesDepth;

        bool _isModifiedMC_CONFIG;

        bool _isConnected;

        bool _controllerIsExitingChannelMode;
        bool _isInChannelMode;

        bool _isSynchronized;

        bool _isMPE5Supported;

        const int _defaultInternalInCount = 8;
        const int _defaultInternalIOCount = 16;
        const int _defaultTotalLineCount = 1024;
        const int _defaultInternalAInCount = 2;
        /// <summary>
        /// Besides its name, UpdateFeatures uses this value (32) as the minimum number of feature
        /// entries it builds.
        /// </summary>
        const int _defaultInternalAInOffset = 32;
        const int _defaultInternalAOutCount = 0;

        int _initIOLinesReentrancy;


        bool _controllerFilesChanged;

        bool _currentlyCheckingForControllerFileChanges;

        IEnumerable<ControllerCommsParameters> _commInterfaces;

        int _remoteProjectModifyLockCount;
        bool _remoteProjectModifyNeeded;
        XDocument _projectInfo;

        AsyncActionHelper _deferredProgramErrorHandler;
        AsyncActionHelper _deferredProgramVariablesHandler;
        AsyncActionHelper _deferredAxisErrorCheckHandler;

        bool _pendingProgramListUpdate;

        int _activeTransferLocks;

        const int UPDATE_LOCKED = 1;
        const int UPDATE_UNLOCKED = 0;
        int _isUpdatingProgramList;

        bool _hasProgramsRunning;

        #region IGroupManager Members

        /// <summary>
        /// Adds the item only if Contains finds no equal item already present, so repeated
        /// registration of one item leaves a single entry.
        /// </summary>
        public void AddGroupable(Jalvador.SharedLibrary.IGroupableItem item)
        {
            if (!_groupables.Contains(item))
            {
                _groupables.Add(item);
            }
        }
        public void RemoveGroupable(Jalvador.SharedLibrary.IGroupableItem item)
        {
            _groupables.Remove(item);
        }
        /// <summary>
        /// Returns the first item whose Id matches, or null when none does. If two items share an
        /// Id, the earlier one wins.
        /// </summary>
        public Jalvador.SharedLibrary.IGroupableItem FindGroupable(string id)
        {
            return _groupables.FirstOrDefault(g => g.Id == id);
        }
        /// <summary>
        /// The filter is lazy: it runs when the result is enumerated, so it reflects the collection
        /// at that moment, not at the call.
        /// </summary>
        public IEnumerable<IGroupableItem> EnumGroupables(IItemGroup owner)
        {
            return _groupables.Where((g) => { return g.Group == owner; });
        }
        /// <summary>
        /// Exposes the live collection rather than a copy, so later Add and Remove calls show
        /// through to holders of this value.
        /// </summary>
        public IEnumerable<Jalvador.SharedLibrary.IGroupableItem> Groupables
        {
            get
            {
                return _groupables;
            }
        }
        public IEnumerable<Jalvador.SharedLibrary.IItemGroup> Groups
        {
            get
            {
                return _groups;
            }
        }
        public void AddGroup(Jalvador.SharedLibrary.IItemGroup group)
        {
            if (!_groups.Contains(group))
            {
                _groups.Add(group);
            }
        }
        public void RemoveGroup(Jalvador.SharedLibrary.IItemGroup group, bool deletePrograms)
        {
            _groups.Remove(group);
        }
        public IDisposable DefferPurgeGroups(bool force)
        {
            return null;
        }

        /// <summary>
        /// Child groups can't be created through this manager; the call always throws
        /// NotSupportedException.
        /// </summary>
        public Jalvador.SharedLibrary.IItemGroup CreateChild(Jalvador.SharedLibrary.IItemGroup parent, string name)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Processes updating

        /// <summary>
        /// Handles changes to _processes. It first recounts processes for every remote state, then
        /// raises the programs-running notice when the total crosses zero.
        /// </summary>
        void Processes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateModuleProcesses();

            // True only when exactly one of the new count and the cached count is zero. For
            // example, cached 0 and now 2 gives product 0 and sum 2, so the cache becomes 2 and
            // true is reported. Cached 3 and now 1 gives product 3, so nothing happens and the
            // cache stays 3. Cached 3 and now 0 gives product 0 and sum 3, so the cache becomes 0
            // and false is reported.
            if (_processes.Count * _processCount == 0 && _processes.Count + _processCount != 0)
            {
                _processCount = _processes.Count;
                NotifyProgramsRunningChanged(_processCount != 0);
            }
        }

        void UpdateModuleProcesses()
        {
            foreach (RemoteStateBase state in _remoteStates)
            {
                UpdateModuleProcesses(state);
            }
        }

        /// <summary>
        /// Counts the processes that include this remote state's module and passes the count to the
        /// state, which updates its running state from it.
        /// </summary>
        void UpdateModuleProcesses(RemoteStateBase rs)
        {
            int processCount = 0;
            // The lock only covers the count; _UpdateRunningState is called after it is released.
            lock (_processes)
            {
                processCount = _processes.Count(p => p.HasModule(rs));
            }
            rs._UpdateRunningState(processCount);
        }

        private void AddProcess(RunningProcess p)
        {
            lock (_processes)
            {
                _processes.Add(p);
            }
        }

        /// <summary>
        /// Marks the process dead inside the same lock as the removal, so any code holding the lock
        /// sees a removed process already flagged.
        /// </summary>
        private void RemoveProcess(RunningProcess p)
        {
            lock (_processes)
            {
                _processes.Remove(p);
                p.IsDead = true;
            }
        }

        /// <summary>
        /// Returns null when no process has this ID. The lookup holds the _processes lock.
        /// </summary>
        public RunningProcess FindProcess(int processID)
        {
            lock (_processes)
            {
                return _processes.FirstOrDefault(r => r.ProcessID == processID);
            }
        }
        IRunningProcess IController.FindProcess(int processID)
        {
            return FindProcess(processID);
        }

        /// <summary>
        /// Resolves a process and rewrites pid to match it. A nonnegative pid is looked up first.
        /// If that finds nothing and rs is given, the first process containing rs is used instead.
        /// For example, pid 7 unknown with a process 12 containing rs returns process 12 and sets
        /// pid to 12. When a process is found by pid, rs is not checked against it.
        /// </summary>
        public IRunningProcess FindProcessOrDefault(ref int pid, IProjectItemRemoteState rs = null)
        {
            IRunningProcess prc = null;

            if (pid >= 0)
            {
                prc = FindProcess(pid);
            }

            // After this step pid is either the ID of a found process or -1. A negative pid passed
            // in always stays -1 here.
            if (prc == null)
            {
                pid = -1;
            }

            // Without rs there is no fallback search, so the result is the pid lookup or null.
            if (rs != null)
            {
                lock (_processes)
                {
                    if (pid < 0)
                    {
                        // With no processes at all, the result is null and pid is -1.
                        if (_processes.Count == 0)
                        {
                            pid = -1;
                            return prc;
                        }
                        // When several processes contain rs, the first in list order is chosen.
                        prc = _processes.FirstOrDefault(p => p.HasModule(rs));

                        pid = prc != null ? prc.ProcessID : -1;
                    }
                }
            }

            return prc;
        }

        /// <summary>
        /// Passing null for rs returns every process.
        /// </summary>
        public IEnumerable<IRunningProcess> EnumerateProcessesFor(IProjectItemRemoteState rs)
        {
            lock (_processes)
            {
                // The matches are copied into a new list while the lock is held, so callers can
                // enumerate the result after the lock is released without seeing later changes.
                List<IRunningProcess> prc = new List<IRunningProcess>();

                foreach (RunningProcess p in _processes)
                {
                    if (rs == null || p.HasModule(rs))
                    {
                        prc.Add(p);
                    }
                }

                return prc;
            }
        }

        /// <summary>
        /// True when at least one process includes the module of rs.
        /// </summary>
        public bool HasRunningProcessFor(IProjectItemRemoteState rs)
        {
            lock (_processes)
            {
                return _processes.FirstOrDefault(p => p.HasModule(rs)) != null;
            }
        }
        #endregion

        /// <summary>
        /// The name of the project stored on the controller (kept like ROBOT_PROJECT_NAME, in the
        /// PROJECT_NAME system variable). Reads on each access; failures are logged, not thrown,
        /// and read as an empty string.
        /// </summary>
        public string ProjectName
        {
            // If the variable can't be read, the lambda throws CancelableOperationException when
            // cancellation was forced, otherwise ApplicationException with the context's error
            // text. Whatever reaches the catch is logged.
            get
            {
                try
                {
                    return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, string>((oc) =>
                    {
                        SystemVariable.Info_t info = new SystemVariable.Info_t("PROJECT_NAME");
                        if (!SystemVariable.ExecuteGet(this.CommandQueue, info, null, oc))
                        {
                            throw oc.CancelReasons.IsForced() ? (Exception)new CancelableOperationException() :
                                              (Exception)new ApplicationException(oc.Error.ErrorString);
                        }
                        return info.value;
                    }, new SimpleCommunicationsContext(), _defaultUIDelay);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
                // Reached only after an exception was caught, so callers can't tell a failed read
                // from an empty name.
                return string.Empty;
            }
            set
            {
                try
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                    {
                        SystemVariable.Info_t info = new SystemVariable.Info_t("PROJECT_NAME");
                        // Stores the value as a quoted string with any double quotes removed. For
                        // example, My "Cell" becomes "My Cell", and null becomes a pair of quotes.
                        info.value = String.Format("\"{0}\"", (value ?? string.Empty).Replace("\"", string.Empty));
                        SystemVariable.ExecuteSet(this.CommandQueue, info, oc);
                    }, new SimpleCommunicationsContext(), _defaultUIDelay);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
                // Raised after the try/catch, so listeners are notified even when the write failed
                // and was only logged.
                NotifyPropertyChanged("ProjectName");
            }
        }

        #region Robot Support

        public IProjectManager URPManager
        {
            get { return _urpManager; }
        }

        /// <summary>
        /// Both accessors are inert unless the controller supports the Robot_Programs feature.
        /// </summary>
        public string RobotProjectName
        {
            get
            {
                // The feature check happens before any command is queued, so unsupported
                // controllers get an empty name without a round trip.
                if (!this.SupportsFeature("Robot_Programs"))
                {
                    return string.Empty;
                }
                try
                {
                    return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, string>((oc) =>
                    {
                        SystemVariable.Info_t info = new SystemVariable.Info_t("ROBOT_PROJECT_NAME");
                        if (!SystemVariable.ExecuteGet(this.CommandQueue, info, null, oc))
                        {
                            throw oc.CancelReasons.IsForced() ? (Exception)new CancelableOperationException() :
                                              (Exception)new ApplicationException(oc.Error.ErrorString);
                        }
                        return info.value;
                    }, new SimpleCommunicationsContext(), _defaultUIDelay);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
                return string.Empty;
            }
            set
            {
                // When the feature is unsupported the value is discarded silently and no change
                // notification is raised.
                if (this.SupportsFeature("Robot_Programs"))
                {
                    try
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                        {
                            SystemVariable.Info_t info = new SystemVariable.Info_t("ROBOT_PROJECT_NAME");

                            info.value = String.Format("\"{0}\"", (value ?? string.Empty).Replace("\"", string.Empty));

                            SystemVariable.ExecuteSet(this.CommandQueue, info, oc);
                        }, new SimpleCommunicationsContext(), _defaultUIDelay);
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                    }
                    NotifyPropertyChanged("RobotProjectName");
                }
            }
        }

        #region SD Card

        /// <summary>
        /// Every SD card method below calls this first, so on controllers without SD memory support
        /// nothing is sent and an ApplicationException is thrown.
        /// </summary>
        public void SDCardSupportCheck()
        {
            if (!StaticData.Memory.SupportsSDMemoryCard)
            {
                throw new ApplicationException(StringTable.StrSDCardNotSupported);
            }
        }


        /// <summary>
        /// Asks the controller whether a card is present and returns the answer. A failed command
        /// throws instead of returning false.
        /// </summary>
        public bool mcDetect()
        {
            this.SDCardSupportCheck();

            return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>((oc) =>
            {
                bool ret;
                if (!FILE.ExecuteDETECT(this.CommandQueue, out ret, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
                return ret;
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Returns the listing text exactly as the DIR command reported it.
        /// </summary>
        public string mcDir()
        {
            this.SDCardSupportCheck();

            return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, string>((oc) =>
            {
                string contents;
                if (!FILE.ExecuteDIR(this.CommandQueue, out contents, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
                return contents;
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Changes directory in one or more CD commands, each with an argument of at most 48
        /// characters. A null or empty directory sends no command.
        /// </summary>
        public void mcChDir(string directory)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                string tempDir = directory;

                while (!string.IsNullOrEmpty(tempDir))
                {
                    string subDir;
                    // For example, a 30-character name, a backslash and another 30-character name
                    // (61 in all) is split at index 30. CD is sent with the first name, and the
                    // 30-character remainder goes in a second CD.
                    if (tempDir.Length > 48)
                    {
                        int pos = 48;
                        // Scans backwards from index 48 for a backslash or slash. A segment of
                        // exactly 48 characters followed by a separator is still split at index
                        // 48.
                        for (; pos > 0 && tempDir[pos] != '\\' && tempDir[pos] != '/'; pos--) ;
                        // No separator was found in positions 1 to 48, so the path can't be cut
                        // into pieces of the allowed length.
                        if (pos == 0)
                        {
                            throw new ApplicationException(StringTable.StrDirectoryNameTooLongWrongPath);
                        }
                        // The separator itself is dropped: it ends neither the sent piece nor the
                        // remainder.
                        subDir = tempDir.Substring(0, pos);
                        tempDir = tempDir.Substring(pos + 1);
                    }
                    else
                    {
                        subDir = tempDir;
                        tempDir = null;
                    }

                    // A failing piece stops the loop, so earlier pieces may already have changed
                    // the controller's current directory.
                    if (!FILE.ExecuteCD(this.CommandQueue, subDir, oc))
                    {
                        throw new ApplicationException(oc.Error.ErrorString);
                    }
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Returns the controller's current directory as reported by the PWD command.
        /// </summary>
        public string mcPwDir()
        {
            this.SDCardSupportCheck();

            string directory = string.Empty;

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecutePWD(this.CommandQueue, out directory, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }

            }, new SimpleCommunicationsContext(), _defaultUIDelay);
            // The lambda writes the captured local, so it is read only after ExecuteInThread has
            // returned.
            return directory;
        }

        public void mcMkDir(string directory)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteMD(this.CommandQueue, directory, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }


        public void mcRmDir(string directory)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteRD(this.CommandQueue, directory, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public void mcRmFile(string file)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteDEL(this.CommandQueue, file, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Sends SAVE_PROJECT with the given directory. Like the other SD commands, a false result
        /// becomes an ApplicationException.
        /// </summary>
        public void mcSaveProject(string directory)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteSAVE_PROJECT(this.CommandQueue, directory, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public void mcSaveFile(string file)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteSAVE_PROGRAM(this.CommandQueue, file, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public void mcLoadFile(string file)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteLOAD_PROGRAM(this.CommandQueue, file, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }
        public void mcLoadProject(string projectFile)
        {
            this.SDCardSupportCheck();

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                if (!FILE.ExecuteLOAD_PROJECT(this.CommandQueue, projectFile, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Installs uiHelper as the static CancelableOperation.UIHelper only for the duration of
        /// the FORMAT command, and passes a delay of 0.
        /// </summary>
        public void mcFormat(string volumeName, CancelableOperation.IUIHelper uiHelper, IProgressIndicator progress)
        {
            this.SDCardSupportCheck();
            CancelableOperation.UIHelper = uiHelper;
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    if (!FILE.ExecuteFORMAT(this.CommandQueue, volumeName, oc))
                    {
                        throw new ApplicationException(oc.Error.ErrorString);
                    }
                }, new SimpleCommunicationsContext(), 0);
            }
            finally
            {
                // Cleared in finally so the helper doesn't carry over to later operations, even
                // when FORMAT fails.
                CancelableOperation.UIHelper = null;
            }
        }
        #endregion

        #region Module Management

        public IEnumerable<ControllerModule> Modules
        {
            get { return _modules; }
        }

        /// <summary>
        /// True only when configuration is loaded, it has comms-bus data, and that data reports
        /// external slots.
        /// </summary>
        public bool SupportsExternalModules
        {
            get { return StaticData != null && StaticData.CommsBus != null && StaticData.CommsBus.HasExternalSlots; }
        }
        public bool SupportsModules
        {
            get { return StaticData != null && StaticData.CommsBus != null; }
        }

        public bool HasExternalModules
        {
            get { return this.SupportsExternalModules && _modules != null && _modules.Count > 0; }
        }

        /// <summary>
        /// Both this and HasExternalModules need the matching support flag and a non-empty module
        /// list; a null list counts as having no modules.
        /// </summary>
        public bool HasModules
        {
            get { return this.SupportsModules && _modules != null && _modules.Count > 0; }
        }

        /// <summary>
        /// Scans every internal and external slot, builds a fresh module list and installs it with
        /// SetModules. An exception from any command aborts the scan and leaves the current list as
        /// it was.
        /// </summary>
        public void DetectModules(ICommunicationsContext context)
        {
            commsbusConfig_t summary = this.StaticData != null ? this.StaticData.CommsBus : null;

            if (summary == null)
            {
                throw new ApplicationException(StringTable.StrControllersConfigurationDataNotLoaded);
            }

            // Only when the comms-bus configuration has this parameter is COMMSPOSITION queried;
            // otherwise every module keeps position -1.
            bool isMPProduct = summary.HasCommsBusParameter;

            List<ControllerModule> tempModules = new List<ControllerModule>();

            IProgressIndicator progress = CancelableOperation.Progress;
            progress.LogMessage(StringTable.StrScanningModules);

            using (new SimpleProgressHelper(progress, true, false))
            {
                int internalCommsSlots = summary.InternalCommsSlots;
                int totalCommsSlots = summary.CommsSlots;
                double percentage = 100 / (totalCommsSlots + internalCommsSlots);


                // Internal slots get negative numbers. With 2 internal and 4 external slots, i
                // runs -2, -1, 0, 1, 2, 3.
                for (int i = -internalCommsSlots; i < totalCommsSlots; i++)
                {
                    int id = 0;
                    // Progress is driven by the zero-based index of the slot being scanned.
                    progress.Percentage = (i + internalCommsSlots) * percentage;

                    if (!COMMSTYPE.Execute(this.CommandQueue, i, out id, context))
                    {
                        throw new ApplicationException(string.Format(StringTable.StrCOMMSTYPEError, context.Error.ErrorString));
                    }

                    // An ID of 0 from COMMSTYPE means the slot is empty, so nothing is recorded
                    // for it.
                    if (id != 0)
                    {
                        int pos = -1;

                        if (isMPProduct && !COMMSPOSITION.Execute(this.CommandQueue, i, out pos, context))
                        {
                            throw new ApplicationException(string.Format(StringTable.StrCOMMSPOSITIONError, context.Error.ErrorString));
                        }

                        // An external slot reporting no position may be a module already found in
                        // an internal slot. Moving that module to slot i avoids listing the same
                        // module twice.
                        if (i >= 0 && pos < 0)
                        {
                            // The match must be in a negative slot, have the same ID and have no
                            // position. Once moved, its slot is no longer negative, so it can't be
                            // matched again.
                            ControllerModule u = tempModules.FirstOrDefault(m => m.Slot < 0 && m.Id == id && m.Position < 0);
                            if (u != null)
                            {
                                u.SetSlot(i);
                                continue;
                            }
                        }

                        // The FPGA version is queried per slot, so it is fetched only for slots
                        // that get a new module.
                        string version = this.GetVersionFPGAString(i, context);

                        ControllerModule newModule = new ControllerModule(this, id, version, i, pos);

                        tempModules.Add(newModule);
                    }
                }
            }

            // Sorts ascending by slot, so internal modules come first and any module moved to an
            // external slot takes that slot's place.
            tempModules.Sort((m1, m2) => m1.Slot - m2.Slot);

            // Reached only after a complete scan, which is why failures earlier leave the old
            // modules in place.
            SetModules(tempModules);
        }

        /// <summary>
        /// Replaces the module list and notifies the three properties that depend on it.
        /// </summary>
        void SetModules(List<ControllerModule> newModules)
        {
            // Passing the current list itself does nothing, which keeps it from being disposed and
            // cleared.
            if (_modules != newModules)
            {
                if (_modules != null)
                {
                    // The old modules are disposed and their list cleared, so callers still
                    // holding the previous Modules value will find it empty.
                    foreach (ControllerModule m in _modules)
                    {
                        m.Dispose();
                    }
                    _modules.Clear();
                }
                _modules = newModules;

                NotifyPropertyChanged("Modules");
                NotifyPropertyChanged("HasExternalModules");
                NotifyPropertyChanged("HasModules");
            }
        }

        #endregion

        #region Feature Management

        public List<Feature> Features
        {
            get { return _features; }
        }

        /// <summary>
        /// The private setter raises a change notification only when the value actually differs.
        /// </summary>
        public string SecurityCode
        {
            get { return _securityCode; }
            private set
            {
                if (value != _securityCode)
                {
                    _securityCode = value;
                    NotifyPropertyChanged("SecurityCode");
                }
            }
        }

        /// <summary>
        /// Builds the feature list on the first call that finds soft-feature configuration, then
        /// has the controller validate feature codes on every such call. Without that configuration
        /// it returns before any command is sent.
        /// </summary>
        public void UpdateFeatures()
        {
            softFeaturesConfig_t cfgFeatures = this.StaticData != null ? this.StaticData.Features : null;

            if (cfgFeatures == null) return;

            if (!cfgFeatures.HasSoftFeatures || cfgFeatures.SoftFeatures == null)
            {
                return;
            }

            softFeature_t[] features = cfgFeatures.SoftFeatures;
            // Entries are numbered from 0 up to the larger of 32 and the number of configured
            // features. For example, three configured features numbered 0, 3 and 5 give entries 0
            // to 31, of which 29 are unknown.
            int maxFeatures = Math.Max(_defaultInternalAInOffset, features.Length);

            // The list is built only while empty, so later calls keep the entries and names from
            // the first build even if configuration changes.
            if (_features.Count == 0)
            {
                for (int i = 0; i < maxFeatures; i++)
                {
                    // Numbers without configuration become unknown, visible entries with no
                    // dependencies or product code.
                    softFeature_t featureConf = features.FirstOrDefault(f => f.Number == i);

                    // A missing or empty description falls back to MsgFeature_0_ formatted with
                    // the feature number.
                    string name = featureConf != null && !String.IsNullOrEmpty(featureConf.Description) ? featureConf.Description : String.Format(StringTable.MsgFeature_0_, i);

                    _features.Add(new Feature()
                    {
                        IsUnknown = featureConf == null,
                        Number = i,
                        Name = name,
                        Dependencies = featureConf != null ? featureConf.Dependency : null,
                        ProductCode = featureConf != null ? featureConf.ProductCode : null,
                        IsVisible = featureConf != null ? featureConf.IsVisible : true,
                    });
                }

                // NoCodeFeatures lists feature numbers that are flagged as needing no code. This
                // is done only during the first build.
                int[] noCodeNeeded = cfgFeatures.NoCodeFeatures;
                if (noCodeNeeded != null && noCodeNeeded.Length > 0)
                {
                    for (int i = 0; i < noCodeNeeded.Length; i++)
                    {
                        Feature f = _features.FirstOrDefault(j => j.Number == noCodeNeeded[i]);

                        // Numbers outside the built range find no entry and are skipped.
                        if (f != null)
                        {
                            f.NoCodeNeeded = true;
                        }
                        
                    }
                }
            }

            // Runs on every call that gets past the configuration checks, including calls after
            // the list already exists.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                ValidateFeatureCodes(oc);
            }, new SimpleCommunicationsContext(), 200);
        }

        /// <summary>
        /// Sends one feature code for one feature number. A rejected code becomes an
        /// ApplicationException, and _features is not rebuilt or revalidated here.
        /// </summary>
        public void EnableFeature(int featureNumber, string featureCode)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
            {
                CancelableOperation.Progress.LogMessage(String.Format(StringTable.MsgManagingFeature_0_, featureNumber));
                if (!FEATURE_ENABLE.ExecuteSetFeatureCode(this.CommandQueue, featureNumber, featureCode, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), 200);
        }
        #endregion

        #region IController Members

        /// <summary>
        /// Forwards to the solution item, so it depends on SolutionItem being set.
        /// </summary>
        public IMainWindow MainWindow
        {
            get { return this.SolutionItem.MainWindow; }
        }
        #endregion
        #endregion

    }
}
