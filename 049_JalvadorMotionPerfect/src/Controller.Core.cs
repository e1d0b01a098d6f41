using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ControllerServices;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The core of the controller: its connection (settings, connect/disconnect, channel mode),
    /// what it reads from the controller when it connects (product, firmware, static data, token
    /// table, I/O and axes) and the IController members the other pieces of the class build on.
    /// </summary>
    public partial class Controller
    {
        #region Core fields

        readonly ControllerConnection _conn = new ControllerConnection();
        readonly object _lockMC = new object();

        readonly List<IGroupableItem> _groupables = new List<IGroupableItem>();
        readonly List<IItemGroup> _groups = new List<IItemGroup>();

        readonly ObservableCollection<RunningProcess> _processes = new ObservableCollection<RunningProcess>();
        ObservableCollectionEx<Axis> _axes = new ObservableCollectionEx<Axis>();
        List<Feature> _features = new List<Feature>();

        CommandFileTransferHelper _cmdFileTransferHelper = new CommandFileTransferHelper();
        bool _enableSDCardCheck = true;
        string _securityCode;

        readonly List<string> _controllerFileStateTrackerIgnoreList = new List<string>();
        readonly Dictionary<string, object> _attachedObjects = new Dictionary<string, object>();

        readonly TokenTable _tokenTable = new TokenTable();
        readonly PeriodicAsyncUpdater _periodicUpdater;
        ParamBlockHandler _paramBlockHandler;
        ProcessExecutionChangeNotifier _executionChangeNotifier;
        ControllerServiceProvider _programmingServices;

        List<IOLine> _digitalIOLines = new List<IOLine>();
        List<IOLine> _analogueIOLines = new List<IOLine>();

        int _firmwareVersionDigits;

        #endregion

        #region Construction

        /// <summary>
        /// One controller per solution item; it starts disconnected, with no connection settings
        /// chosen.
        /// </summary>
        public Controller(SolutionItem solutionItem)
        {
            SolutionItem = solutionItem;
            _connectionSettings = ConnectionSettingsVoid.Instance;
            _connectionChangesDepth = new ChangesDepth();
            _propertyRepository = new PropertyRepository();
            _remoteStates = new ObservableCollection<RemoteStateBase>();
            _unknownRemoteStates = new ObservableCollectionEx<RemoteStateBase>();
            _processes.CollectionChanged += Processes_CollectionChanged;
            _sysVars = new ControllerSystemVariables(this);
            _axisInfoFetcher = new AxisInfoFetcher(this);
            _channel9Parser = new Channel9Parser(this);
            _projectDataManager = new ControllerProjectDataManager(this);
            _urpManager = new UserRobotProjectManager(this);
            _periodicUpdater = new PeriodicAsyncUpdater(PeriodicUpdate);
            _executionChangeNotifier = new ProcessExecutionChangeNotifier(this);
            _programmingServices = new ControllerServiceProvider(this);
            // the services the editors, watch window and plug-ins ask for (one instance each, kept
            // until the connection leaves sync)
            _programmingServices.Register<ProgramService>(true);
            _programmingServices.Register<ValidationService>(true);
            _programmingServices.Register<ExecutionEnvironmentService>(true);
            _deferredProgramErrorHandler = new AsyncActionHelper();
            _deferredProgramVariablesHandler = new AsyncActionHelper();
            _deferredAxisErrorCheckHandler = new AsyncActionHelper();

            _channel9Parser.ProgramStateChanged += OnProgramStateChanged;
            _channel9Parser.ProgramBreakpoint += e => ProgramBreakpoint?.Invoke(e);
            _channel9Parser.COMPILEStateChanged += (s, e) => CompileStateChanged?.Invoke(this, e);
            _channel9Parser.ControllerFileStateChanged += (s, e) => FileStateChanged?.Invoke(this, e);
            _channel9Parser.AsyncMessage += (c, msg) => AsyncMessage?.Invoke(this, msg);
            // the heap records the range before the tools hear of it
            _channel9Parser.TableProtectChanged += TableRangeHeap.Instance.OnTableProtectChanged;
            _channel9Parser.TableProtectChanged += (s, e) => TableProtectChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The solution item (one controller of the solution) this controller belongs to.
        /// </summary>
        public SolutionItem SolutionItem { get; private set; }

        public ControllerProjectDataManager ProjectDataManager
        {
            get { return _projectDataManager; }
        }

        #endregion

        #region Events

        public event OnConnectionStateChange ConnectionStateChanging;
        public event OnConnectionStateChange ConnectionStateChanged;
        public event ConnectionStateChangeSequenceHandler ConnectionStateChangeSequenceChanged;
        public event ProgramStateChangedHandler ProgramStateChanged;
        public event EventHandler<COMPILEStateEventArgs> CompileStateChanged;
        public event EventHandler<ControllerFileStateEventArgs> FileStateChanged;
        public event ProgramBreakpointHandler ProgramBreakpoint;
        public event AsyncControllerEventMessageHandler AsyncMessage;
        public event EventHandler StaticCacheCleared;
        public event EventHandler IOLinesChanged;
        public event EventHandler<TableProtectEventArgs> TableProtectChanged;
        /// <summary>
        /// The project data kept on the controller changed (held back while a
        /// CreateRemoteProjectDataModifiedEventLock is alive).
        /// </summary>
        public event EventHandler RemoteProjectDataModified;

        public void RaiseStaticCacheCleared()
        {
            StaticCacheCleared?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseRemoteProjectDataModified()
        {
            // While a locker is alive the event is only remembered; the last locker raises it.
            if (_remoteProjectModifyLockCount > 0)
            {
                _remoteProjectModifyNeeded = true;
                return;
            }
            _remoteProjectModifyNeeded = false;
            RemoteProjectDataModified?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Connection state

        public ConnectionState ConnectionState
        {
            get
            {
                if (!_isConnected)
                {
                    return ConnectionState.Disconnected;
                }
                if (_isSynchronized)
                {
                    return ConnectionState.ConnSync;
                }
                return _isInChannelMode ? ConnectionState.ConnTool : ConnectionState.ConnDirect;
            }
        }

        public bool IsInConnectionStateChangeSequence
        {
            get { return _connectionChangesDepth.IsChangingDepth; }
        }

        /// <summary>
        /// Wraps a whole change of connection state (saving the old state's data, connecting,
        /// loading the new state's data); subscribers hear Enter when the outermost helper is
        /// created and Exit when it is disposed.
        /// </summary>
        public IDisposable CreateConnectionStateChangeSequenceHelper()
        {
            if (!_connectionChangesDepth.IsChangingDepth)
            {
                ConnectionStateChangeSequenceChanged?.Invoke(this, new ConnectionStateChangeSequenceArgs(ConnectionStateChangeSequenceState.Enter));
            }
            return new ConnectionStateChangeSequenceHelper(this, new ChangesDepth.Helper(_connectionChangesDepth));
        }

        private sealed class ConnectionStateChangeSequenceHelper : IDisposable
        {
            private Controller _ctrl;
            private ChangesDepth.Helper _depth;

            public ConnectionStateChangeSequenceHelper(Controller ctrl, ChangesDepth.Helper depth)
            {
                _ctrl = ctrl;
                _depth = depth;
            }

            public void Dispose()
            {
                Controller ctrl = Interlocked.Exchange(ref _ctrl, null);
                if (ctrl != null)
                {
                    _depth.Dispose();
                    if (!ctrl._connectionChangesDepth.IsChangingDepth)
                    {
                        ctrl.ConnectionStateChangeSequenceChanged?.Invoke(ctrl, new ConnectionStateChangeSequenceArgs(ConnectionStateChangeSequenceState.Exit));
                    }
                }
            }
        }

        private void SetConnectionState(bool isConnected, bool isInChannelMode, bool isSynchronized)
        {
            ConnectionState oldState = ConnectionState;
            ConnectionState newState = !isConnected ? ConnectionState.Disconnected :
                isSynchronized ? ConnectionState.ConnSync :
                isInChannelMode ? ConnectionState.ConnTool : ConnectionState.ConnDirect;
            if (oldState == newState)
            {
                return;
            }
            ConnectionStateChanging?.Invoke(this, new ConnectionStateChangeArgs(oldState, newState));
            _isConnected = isConnected;
            _isInChannelMode = isConnected && isInChannelMode;
            _isSynchronized = isConnected && isSynchronized;
            NotifyPropertyChanged("ConnectionState");
            NotifyPropertyChanged("IsConnected");
            NotifyPropertyChanged("IsInChannelMode");
            NotifyPropertyChanged("IsSynchronized");
            NotifyPropertyChanged("ConnectionInfo");
            // The deferred handlers (program errors and variables, axis errors) start with the
            // first connection; what is still queued at a disconnection is dropped.
            foreach (AsyncActionHelper handler in new[] { _deferredProgramErrorHandler, _deferredProgramVariablesHandler, _deferredAxisErrorCheckHandler })
            {
                if (isConnected)
                {
                    handler.Start();
                }
                else
                {
                    handler.ClearActionList();
                }
            }
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangeArgs(oldState, newState));
        }

        /// <summary>
        /// Setting true connects with ConnectionSettings and reads the controller's data; setting
        /// false leaves channel mode and closes the connection.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected && _conn.IsConnected; }
            set
            {
                if (value == IsConnected)
                {
                    return;
                }
                if (value)
                {
                    Connect();
                }
                else
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Tool mode: the command line runs in channel mode, so the controller's asynchronous
        /// messages (channel 9) and the other channels reach their clients.
        /// </summary>
        public bool IsInChannelMode
        {
            get { return _isInChannelMode; }
            set
            {
                if (value == _isInChannelMode || !IsConnected)
                {
                    return;
                }
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    if (!value)
                    {
                        _controllerIsExitingChannelMode = true;
                        try
                        {
                            _channel9Parser.IsEnabled = false;
                            _conn.DisableMpeReceiveDispatch();
                            _conn.EnableChannelMode(false, false, false, false, oc);
                        }
                        finally
                        {
                            _controllerIsExitingChannelMode = false;
                        }
                    }
                    else
                    {
                        if (!_conn.EnableChannelMode(true, true, false, false, oc))
                        {
                            throw new ApplicationException(oc.Error.ErrorString);
                        }
                        _conn.EnableMpeReceiveDispatch();
                        _channel9Parser.IsEnabled = true;
                    }
                }, new SimpleCommunicationsContext(), _defaultUIDelay);
                SetConnectionState(true, value, false);
            }
        }

        public bool IsSynchronized
        {
            get { return _isSynchronized; }
            internal set
            {
                if (value != _isSynchronized && _isConnected)
                {
                    SetConnectionState(true, _isInChannelMode, value);
                }
            }
        }

        public bool ConnectionCancel
        {
            get { return _conn.Cancel; }
            set { _conn.Cancel = value; }
        }

        /// <summary>
        /// The settings the next connection is made with; they cannot change while connected.
        /// </summary>
        public ConnectionSettings ConnectionSettings
        {
            get { return _connectionSettings; }
            set
            {
                if (IsConnected)
                {
                    throw new ApplicationException(StringTable.ErrConectionExists);
                }
                _connectionSettings = value ?? ConnectionSettingsVoid.Instance;
                NotifyPropertyChanged("ConnectionSettings");
                NotifyPropertyChanged("ConnectionInfo");
            }
        }

        IConnectionSettings IController.ConnectionSettings
        {
            get { return _connectionSettings; }
        }

        public Dictionary<string, string> GetConnectionParameters()
        {
            return _connectionSettings.ToDictionary();
        }

        /// <summary>
        /// What the user sees of the connection: the settings' description and, when connected,
        /// the product and its firmware version.
        /// </summary>
        public string ConnectionInfo
        {
            get
            {
                string description = _connectionSettings.Description;
                if (!IsConnected)
                {
                    return description;
                }
                return string.Format("{0} - {1} {2}", description, _productName, _officialVersion);
            }
        }

        void Connect()
        {
            ConnectionSettings settings = _connectionSettings;
            if (settings == null || !settings.CanCreateCommsPort)
            {
                throw new ApplicationException(StringTable.ErrUnsupportedConnectionType);
            }
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                _conn.Connect(settings, oc);
                try
                {
                    ReadControllerInfo(oc);
                }
                catch
                {
                    _conn.Disconnect();
                    throw;
                }
                // the parameter blocks that the axes, the system variables and the tools read through
                ((ParamBlockHandler)ParamBlockHandler).Initialise(this, oc);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);

            SetConnectionState(true, false, false);
            _cmdFileTransferHelper.Init(this);
            _periodicUpdater.Initialize();
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                UpdateIOLines(oc);
                _axisInfoFetcher.InitAxes(oc);
                // the axis block stays allocated between the periodic updates
                _axisInfoFetcherLockerForPeriodicUpdate = new AxisInfoFetcher.Locker(_axisInfoFetcher, oc);
                UpdateSDCardPresence(oc, true);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
            TableRangeHeap.Instance.Init((int)_staticData.Memory.MaxTableEntries);
            UpdateFeatures();
        }

        void Disconnect()
        {
            _periodicUpdater.Reset();
            ReleaseAxisBlockAndTableRanges();
            if (_conn.IsConnected)
            {
                _sysVars.Reset(new SimpleCommunicationsContext());
                _paramBlockHandler?.Reset(new SimpleCommunicationsContext());
            }
            if (_isInChannelMode && _conn.IsConnected)
            {
                IsInChannelMode = false;
            }
            _channel9Parser.IsEnabled = false;
            _conn.Disconnect();
            ClearControllerInfo();
            SetConnectionState(false, false, false);
        }

        // the axis block kept between the periodic updates and the TABLE ranges belong to one connection
        void ReleaseAxisBlockAndTableRanges()
        {
            _axisInfoFetcherLockerForPeriodicUpdate?.Dispose(new SimpleCommunicationsContext());
            _axisInfoFetcherLockerForPeriodicUpdate = null;
            TableRangeHeap.Instance.Reset();
        }

        /// <summary>
        /// Drops the connection at once, without leaving channel mode first (the controller no
        /// longer answers, e.g. after a reset).
        /// </summary>
        public void ForceDisconnect()
        {
            _periodicUpdater.Reset();
            _channel9Parser.IsEnabled = false;
            _conn.DisableMpeReceiveDispatch();
            _conn.Disconnect();
            ReleaseAxisBlockAndTableRanges();
            ClearControllerInfo();
            SetConnectionState(false, false, false);
        }

        public IDisposable OpenCapability(CommunicationsCapability_t capability, ICommunicationsContext context)
        {
            return _conn.OpenCapability(capability, context);
        }

        /// <summary>
        /// Gives a client the data that arrives on a controller channel (tool mode).
        /// </summary>
        public void RegisterChannelClient(Channel_t channel, DataEventHandler handler)
        {
            _conn.OnDataInChannel[(int)channel] += handler;
        }

        public void UnregisterChannelClient(Channel_t channel, DataEventHandler handler)
        {
            _conn.OnDataInChannel[(int)channel] -= handler;
        }

        /// <summary>
        /// The same, by channel number (the terminal's and the channel 9 log's channel).
        /// </summary>
        public void RegisterChannelClient(int channel, DataEventHandler handler)
        {
            RegisterChannelClient((Channel_t)channel, handler);
        }

        public void UnregisterChannelClient(int channel, DataEventHandler handler)
        {
            UnregisterChannelClient((Channel_t)channel, handler);
        }

        #endregion

        #region Communications

        public CommandQueue CommandQueue
        {
            get { return _conn.CommandQueue; }
        }

        public CommEvents Events
        {
            get { return _conn.Events; }
        }

        public bool TextFileLoader(Stream pc_stream, TextFileLoaderProtocol.transfer_mc_area mc_area, string mc_file, TextFileLoaderProtocol.transfer_protocol protocol, bool compression, int compression_level, bool decompression, bool timeout, int timeout_seconds, TextFileLoaderProtocol.transfer_direction direction, bool send_char_back_on_receive, ICommunicationsContext context, ManualResetEvent done)
        {
            return _conn.TextFileLoader(pc_stream, mc_area, mc_file, protocol, compression, compression_level, decompression, timeout, timeout_seconds, direction, send_char_back_on_receive, context, done);
        }

        public void AbortTextFileLoader()
        {
            _conn.AbortTextFileLoader();
        }

        /// <summary>
        /// Deletes a temporary file that TransferTmpFileToController put into the storage.
        /// </summary>
        public void RemoveTmpFile(string itemName, ProgramStorage_t storage)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                if (!FILE.ExecuteDEL(CommandQueue, itemName, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public PeriodicAsyncUpdater PeriodicUpdater
        {
            get { return _periodicUpdater; }
        }

        void PeriodicUpdate(ICommunicationsContext context)
        {
            if (IsConnected)
            {
                _sysVars.Update(context);
                UpdateAxes(context);
            }
        }

        public ProcessExecutionChangeNotifier ExecutionChangeNotifier
        {
            get { return _executionChangeNotifier; }
        }

        public ControllerServiceProvider ProgrammingServices
        {
            get { return _programmingServices; }
        }

        public List<string> ControllerFileStateTrackerIgnoreList
        {
            get { return _controllerFileStateTrackerIgnoreList; }
        }

        public IDisposable CreateRemoteProjectDataModifiedEventLock()
        {
            return new RemoteProjectDataModifiedEventLocker(this);
        }

        public PropertyRepository RemoteProjectDataRepository
        {
            get { return _propertyRepository; }
        }

        #endregion

        #region What the controller is

        /// <summary>
        /// Reads the product (CONTROL), the firmware (VERSION), the serial number and the lock
        /// state, then the static data and the token table that go with them, and detects the
        /// modules in the controller's slots. A product without static data is an error.
        /// </summary>
        void ReadControllerInfo(ICommunicationsContext oc)
        {
            string control;
            if (!SystemVariable.ExecuteGet(CommandQueue, "CONTROL", out control, oc))
            {
                throw new ApplicationException(oc.Error.ErrorString);
            }
            int controlId;
            if (!int.TryParse(control.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out controlId))
            {
                throw new ApplicationException(string.Format("CONTROL: {0}", control));
            }
            // the last three digits name the model
            _productId = controlId % 1000;

            string version;
            if (!SystemVariable.ExecuteGet(CommandQueue, "VERSION", out version, oc))
            {
                throw new ApplicationException(oc.Error.ErrorString);
            }
            version = version.Trim();
            double firmwareVersion;
            if (!double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out firmwareVersion))
            {
                throw new ApplicationException(string.Format("VERSION: {0}", version));
            }
            _firmwareVersion = firmwareVersion;
            int point = version.IndexOf('.');
            _firmwareVersionDigits = point < 0 ? 0 : version.Length - point - 1;
            double conventionalVersion;
            FeaturesHelper.IsTestFirmwareBuild(firmwareVersion, out conventionalVersion);
            _fullVersionString = version;
            _officialVersion = conventionalVersion.ToString("F" + _firmwareVersionDigits, CultureInfo.InvariantCulture);

            string serialNumber;
            _serialNumber = SystemVariable.ExecuteGet(CommandQueue, "SERIAL_NUMBER", out serialNumber, oc) ? serialNumber.Trim() : string.Empty;

            string lockCode;
            int lockValue;
            _isLocked = LOCK.ExecuteGetLockCode(CommandQueue, out lockCode, oc) &&
                int.TryParse((lockCode ?? string.Empty).Trim(), out lockValue) && lockValue != 0;

            try
            {
                ParameterRepository.LoadControllerParameters(_productId, _firmwareVersion, out _staticData);
            }
            catch (FileNotFoundException)
            {
                // no static data file names this product
                _staticData = null;
            }
            if (_staticData == null)
            {
                throw new ApplicationException(string.Format(SharedLibrary.Properties.Localizable.ErrNoDataForControllerXVersionYAvailable, _productId, _firmwareVersion));
            }
            _productName = _staticData.Name;
            _supportsFPGAProgramming = _staticData.SupportsFPGAProgramming;
            _versionFPGA = _staticData.HasFPGAVersion ? GetVersionFPGAString(-1, oc) : string.Empty;
            DateTime controllerDate;
            _supportsDateAndTime = DATE.ExecuteGet(CommandQueue, out controllerDate, oc);

            string tokenTable;
            if (TOKENTABLE.ExecuteGetRaw(CommandQueue, out tokenTable, oc))
            {
                _tokenTable.Set(tokenTable);
            }

            if (SupportsModules)
            {
                DetectModules(oc);
            }
        }

        void ClearControllerInfo()
        {
            _staticData = null;
            _tokenTable.Reset();
            _productId = 0;
            _productName = null;
            _firmwareVersion = 0;
            _firmwareVersionDigits = 0;
            _officialVersion = null;
            _fullVersionString = null;
            _serialNumber = null;
            _isLocked = false;
            _supportsFPGAProgramming = false;
            _versionFPGA = null;
            _commInterfaces = null;
            _supportsDateAndTime = false;
            _digitalIOLines = new List<IOLine>();
            _analogueIOLines = new List<IOLine>();
            RaiseStaticCacheCleared();
        }

        public int ProductId
        {
            get { return _productId; }
        }

        public string ProductName
        {
            get { return _productName; }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
        }

        public bool IsTestFirmwareBuild
        {
            get
            {
                double conventionalVersion;
                return FeaturesHelper.IsTestFirmwareBuild(_firmwareVersion, out conventionalVersion);
            }
        }

        public double FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        /// <summary>
        /// How many digits the controller gives after the point of its version.
        /// </summary>
        public int FirmwareVersionDigits
        {
            get { return _firmwareVersionDigits; }
        }

        public string OfficialVersion
        {
            get { return _officialVersion; }
        }

        public string FullVersionString
        {
            get { return _fullVersionString; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        public ulong HWDEF_FEATURES
        {
            get { return _hwdef_features; }
        }

        public string GetSecurityCode()
        {
            return _securityCode;
        }

        public string ControllerKey { get; private set; }

        public PROJECT_ENCRYPTION.KeyType_t ControllerKeyType { get; private set; } = PROJECT_ENCRYPTION.KeyType_t.NoKey;

        public controllerStaticData_t StaticData
        {
            get { return _staticData; }
        }

        public ITokenTable TokenTable
        {
            get { return _tokenTable; }
        }

        public IParamBlockHandler ParamBlockHandler
        {
            get { return _paramBlockHandler ?? (_paramBlockHandler = new ParamBlockHandler()); }
        }

        public IControllerSystemVariables SysVars
        {
            get { return _sysVars; }
        }

        public IControllerAxisParameters AxisParams
        {
            get { return _axisInfoFetcher; }
        }

        public bool IsSDCardPresent
        {
            get { return _isSDCardPresent; }
            private set
            {
                if (value != _isSDCardPresent)
                {
                    _isSDCardPresent = value;
                    NotifyPropertyChanged("IsSDCardPresent");
                }
            }
        }

        public bool HasSDCardError
        {
            get { return _hasSDCardError; }
        }

        void ClearSDCardError()
        {
            if (_hasSDCardError)
            {
                _hasSDCardError = false;
                NotifyPropertyChanged("HasSDCardError");
            }
        }

        public object GetAttachedObject(string name)
        {
            object obj;
            return _attachedObjects.TryGetValue(name, out obj) ? obj : null;
        }

        /// <summary>
        /// Keeps an object with the controller under a name; null removes it.
        /// </summary>
        public void SetAttachedObject(string name, object obj)
        {
            if (obj == null)
            {
                _attachedObjects.Remove(name);
            }
            else
            {
                _attachedObjects[name] = obj;
            }
        }

        #endregion

        #region Controller state

        public bool IsModifiedMC_CONFIG
        {
            get { return _isModifiedMC_CONFIG; }
            private set { SetIsModifiedMC_CONFIG(value); }
        }

        /// <summary>
        /// A program event may have changed the controller's files: the controller's program list
        /// is read again on a worker thread, one reading at a time; a change noted while a reading
        /// runs leads to one more reading after it.
        /// </summary>
        private void AsyncProcessControllerFilesChanges(bool filesChanged)
        {
            lock (_remoteStates)
            {
                _controllerFilesChanged |= filesChanged;
                if (!_controllerFilesChanged || _currentlyCheckingForControllerFileChanges)
                {
                    return;
                }
                _controllerFilesChanged = false;
                _currentlyCheckingForControllerFileChanges = true;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    if (IsConnected && IsInChannelMode)
                    {
                        UpdateControllerProgramList();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
                finally
                {
                    lock (_remoteStates)
                    {
                        _currentlyCheckingForControllerFileChanges = false;
                    }
                    AsyncProcessControllerFilesChanges(false);
                }
            });
        }

        /// <summary>
        /// The FPGA_VERSION of the module in the slot (-1: the controller itself).
        /// </summary>
        public int GetFPGAVersion(int slot, ICommunicationsContext context)
        {
            SystemVariable.Info_t siI = new SystemVariable.Info_t("FPGA_VERSION");
            SystemVariable.Modifier_t smI = new SystemVariable.Modifier_t("SLOT", slot);
            if (!SystemVariable.ExecuteGet(CommandQueue, siI, smI, 0, context))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
            int version;
            if (!int.TryParse(siI.value, out version))
            {
                throw new ApplicationException(string.Format(StringTable.MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_, siI.value));
            }
            return version;
        }

        /// <summary>
        /// The FPGA_VERSION of the module in the slot as the controller gives it; empty when the
        /// module reports none.
        /// </summary>
        public string GetVersionFPGAString(int slot, ICommunicationsContext context)
        {
            SystemVariable.Info_t siI = new SystemVariable.Info_t("FPGA_VERSION");
            SystemVariable.Modifier_t smI = new SystemVariable.Modifier_t("SLOT", slot);
            if (!SystemVariable.ExecuteGet(CommandQueue, siI, smI, 0, context))
            {
                return string.Empty;
            }
            return (siI.value ?? string.Empty).Trim();
        }

        /// <summary>
        /// The controller's clock, interpolated between readings (the time tools show it).
        /// </summary>
        public TimeInterpolator TimeInterpolator
        {
            get
            {
                if (_timeInterpolator == null)
                {
                    _timeInterpolator = new TimeInterpolator(this);
                }
                return _timeInterpolator;
            }
        }
        private TimeInterpolator _timeInterpolator;

        /// <summary>
        /// Reads the controller's date and time (DATE, then TIME in seconds since midnight).
        /// </summary>
        public bool GetDateTime(out DateTime dateTime, ICommunicationsContext context)
        {
            DateTime date;
            int seconds;
            dateTime = DateTime.Now;
            if (!DATE.ExecuteGet(CommandQueue, out date, context) || !TIME.ExecuteGet(CommandQueue, out seconds, context))
            {
                return false;
            }
            dateTime = date.Date.AddSeconds(seconds);
            return true;
        }

        /// <summary>
        /// Sets the controller's date and time.
        /// </summary>
        public void SetDateTime(DateTime dateTime, ICommunicationsContext context)
        {
            if (!DATE.ExecuteSet(CommandQueue, dateTime, context) || !TIME.ExecuteSet(CommandQueue, dateTime, context))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
        }

        /// <summary>
        /// Brings the axes' error and warning state (AXISSTATUS, ERRORMASK) up to date: read again
        /// from the controller when asked (after the errors were cleared); otherwise the values
        /// have just been read. axes: the axes to read, null for every active axis.
        /// </summary>
        internal void UpdateAxesErrorFlag(bool readAgain, int[] axes, ICommunicationsContext context)
        {
            if (readAgain)
            {
                _axisInfoFetcher.UpdateAxes(axes == null, context);
            }
        }

        /// <summary>
        /// UpdateAxesErrorFlag on the axis error handler's thread.
        /// </summary>
        public void AsyncUpdateAxesErrorFlag(bool readAgain, int[] axes)
        {
            _deferredAxisErrorCheckHandler.AddAction(oc => UpdateAxesErrorFlag(readAgain, axes, oc));
        }

        /// <summary>
        /// The controller's communications interfaces (the built-in interfaces of its static
        /// data), as EnumCommInterfaces last read them; null before.
        /// </summary>
        public IEnumerable<ControllerCommsParameters> ControllerCommInterfaces
        {
            get { return _commInterfaces; }
        }

        /// <summary>
        /// Reads the controller's communications interfaces; once, or again when forced. An
        /// interface that cannot be read is logged and left out.
        /// </summary>
        public void EnumCommInterfaces(bool forced)
        {
            if (_commInterfaces != null && !forced)
            {
                return;
            }
            List<ControllerCommsParameters> interfaces = new List<ControllerCommsParameters>();
            communicationsConfig_t comms = (_staticData != null) ? _staticData.Communications : null;
            if (comms != null && comms.BuiltInInterfaces != null)
            {
                foreach (commsInterface_t ci in comms.BuiltInInterfaces)
                {
                    try
                    {
                        interfaces.Add(ControllerCommsParameters.FromStaticData(this, ci));
                    }
                    catch (ApplicationException ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }
            _commInterfaces = interfaces;
            NotifyPropertyChanged("ControllerCommInterfaces");
        }

        /// <summary>
        /// The controller's own FPGA version (FPGA_VERSION SLOT(-1)); empty when it has none.
        /// </summary>
        public string VersionFPGA
        {
            get { return _versionFPGA ?? string.Empty; }
        }

        /// <summary>
        /// Writes characters straight to a channel (by its number) of the connection (the
        /// terminal's input).
        /// </summary>
        public bool WriteDirect(int channel, char[] data, int length, out string error, ICommunicationsContext context)
        {
            return _conn.WriteDirect((Channel_t)channel, data, length, out error, context);
        }

        /// <summary>
        /// Name of the remote project data entry that holds the axes' names.
        /// </summary>
        private const string _keyRemoteAxes = "Axes";

        /// <summary>
        /// Writes the project data kept for the controller (the names given to its axes) into the
        /// registry.
        /// </summary>
        internal void SerializeRemoteProjectData(XmlRegistry registry)
        {
            System.Xml.Linq.XElement xeAxes = new System.Xml.Linq.XElement(_keyRemoteAxes);
            foreach (Axis axis in _axes.Where(a => a.FriendlyName != a.DefaultFriendlyName))
            {
                xeAxes.Add(new System.Xml.Linq.XElement("Axis",
                    new System.Xml.Linq.XAttribute("Index", axis.Index),
                    new System.Xml.Linq.XAttribute("Name", axis.FriendlyName)));
            }
            registry.SetXmlContent(_keyRemoteAxes, xeAxes);
        }

        /// <summary>
        /// Takes the project data kept for the controller (the names given to its axes) from the
        /// registry; an axis without an entry gets its default name.
        /// </summary>
        internal void DeserializeRemoteProjectData(XmlRegistry registry)
        {
            System.Xml.Linq.XElement xeAxes = registry.FindXmlContent(_keyRemoteAxes);
            using (CreateRemoteProjectDataModifiedEventLock())
            {
                foreach (Axis axis in _axes)
                {
                    System.Xml.Linq.XElement xeAxis = (xeAxes == null) ? null : xeAxes.Elements("Axis").FirstOrDefault(
                        xe => (string)xe.Attribute("Index") == axis.Index.ToString(CultureInfo.InvariantCulture));
                    axis.FriendlyName = (xeAxis == null) ? null : (string)xeAxis.Attribute("Name");
                }
            }
        }

        /// <summary>
        /// Marks the controller's MC_CONFIG as changed (it takes effect at the next power-up).
        /// </summary>
        public void SetIsModifiedMC_CONFIG(bool isModified = true)
        {
            if (_isModifiedMC_CONFIG != isModified)
            {
                _isModifiedMC_CONFIG = isModified;
                NotifyPropertyChanged("IsModifiedMC_CONFIG");
            }
        }

        /// <summary>
        /// Why the SD card could not be used, while HasSDCardError is true.
        /// </summary>
        public string SDCardError { get; private set; }

        public void RaiseSDCardError(string message)
        {
            SDCardError = message;
            _hasSDCardError = true;
            NotifyPropertyChanged("SDCardError");
            NotifyPropertyChanged("HasSDCardError");
        }

        public bool SupportsFPGAProgramming
        {
            get { return _supportsFPGAProgramming; }
        }

        public bool SupportsDateAndTime
        {
            get { return _supportsDateAndTime; }
        }

        /// <summary>
        /// Switches the controller's watchdog (WDOG) on or off.
        /// </summary>
        public void SetWDOG(bool on, ICommunicationsContext context)
        {
            SystemVariable.Info_t info = new SystemVariable.Info_t("WDOG");
            info.value = on ? "1" : "0";
            if (!SystemVariable.ExecuteSet(CommandQueue, info, context))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
        }

        /// <summary>
        /// Runs DATUM(mode) on the controller (DATUM(0) clears the axes' errors).
        /// </summary>
        public void SetDATUM(int mode)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                if (!DATUM.Execute(CommandQueue, mode, oc))
                {
                    throw new ApplicationException(oc.Error.ErrorString);
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// The controller's answer to LOCK: the hint the lock dialog shows.
        /// </summary>
        public string GetLockCode(ICommunicationsContext context)
        {
            string response;
            if (!LOCK.ExecuteGetLockCode(CommandQueue, out response, context))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
            return (response ?? string.Empty).Trim();
        }

        /// <summary>
        /// Locks (LOCK(code)) or unlocks (UNLOCK(code)) the controller with the user's code.
        /// </summary>
        public void LockController(bool lockController, int lockCode, ICommunicationsContext context)
        {
            bool done = lockController ? LOCK.Execute(CommandQueue, lockCode, context) : UNLOCK.Execute(CommandQueue, lockCode, context);
            if (!done)
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
            if (_isLocked != lockController)
            {
                _isLocked = lockController;
                NotifyPropertyChanged("IsLocked");
            }
        }

        #endregion

        #region Axes and I/O

        /// <summary>
        /// Raised when the set of active axes changes.
        /// </summary>
        public event EventHandler ActiveAxisListChanged;

        /// <summary>
        /// Drops every axis (the controller's axes are read again).
        /// </summary>
        internal void ClearAxes()
        {
            foreach (Axis axis in _axes.ToList())
            {
                axis.Dispose();
            }
            _axes.Clear();
            NotifyPropertyChanged("Axes");
        }

        public IReadOnlyList<IAxis> Axes
        {
            get { return _axes; }
        }

        public void UpdateAxes(ICommunicationsContext context)
        {
            _axisInfoFetcher.UpdateAxes(false, context);
        }

        public int RealIN { get { return _realIN; } }
        public int RealIO { get { return _realIO; } }
        public int RealAIN { get { return _realAIN; } }
        public int RealAOUT { get { return _realAOUT; } }
        public int RealDV { get { return _realDV; } }
        public int MaxIN { get { return _maxIN; } }
        public int MaxIO { get { return _maxIO; } }
        public int MaxAIN { get { return _maxAIN; } }
        public int MaxAOUT { get { return _maxAOUT; } }
        public int MaxDV { get { return _maxDV; } }

        public IEnumerable<IIOLine> DigitalIOLines
        {
            get { return _digitalIOLines; }
        }

        public IEnumerable<IIOLine> AnalogueIOLines
        {
            get { return _analogueIOLines; }
        }

        /// <summary>
        /// Reads the controller's I/O map (IOSPACE) and makes one line for every digital and
        /// analogue point of its segments. Real counts are the points the map holds; the maxima
        /// are never below the controller's built-in lines.
        /// </summary>
        public void UpdateIOLines(ICommunicationsContext context)
        {
            if (Interlocked.Increment(ref _initIOLinesReentrancy) > 1)
            {
                Interlocked.Decrement(ref _initIOLinesReentrancy);
                return;
            }
            try
            {
                IOSPACE.IOSPACE_MAP digitalMap;
                IOSPACE.IOSPACE_MAP analogueMap;
                if (!IOSPACE.Execute(CommandQueue, out digitalMap, out analogueMap, context))
                {
                    throw new ApplicationException(context.Error.ErrorString);
                }

                var digital = LinesOf(digitalMap);
                var analogue = LinesOf(analogueMap);

                _realIN = digital.Count(l => l.Bank.direction == IOSPACE.Direction.Input);
                _realIO = digital.Count;
                _realAIN = analogue.Count(l => l.Bank.direction == IOSPACE.Direction.Input);
                _realAOUT = analogue.Count - _realAIN;
                _realDV = _defaultTotalLineCount;
                _maxIN = Math.Max(_realIN, _defaultInternalInCount);
                _maxIO = Math.Max(_realIO, _defaultInternalIOCount);
                _maxAIN = Math.Max(_realAIN, _defaultInternalAInCount);
                _maxAOUT = Math.Max(_realAOUT, _defaultInternalAOutCount);
                _maxDV = _defaultTotalLineCount;

                _digitalIOLines = digital;
                _analogueIOLines = analogue;
            }
            finally
            {
                Interlocked.Decrement(ref _initIOLinesReentrancy);
            }
            NotifyPropertyChanged("DigitalIOLines");
            NotifyPropertyChanged("AnalogueIOLines");
            IOLinesChanged?.Invoke(this, EventArgs.Empty);
        }

        static List<IOLine> LinesOf(IOSPACE.IOSPACE_MAP map)
        {
            var lines = new List<IOLine>();
            if (map == null)
            {
                return lines;
            }
            foreach (IOSPACE.Segment segment in map.Segments)
            {
                IOSPACE.Bank bank = segment.inputBank ?? segment.outputBank;
                if (bank == null)
                {
                    continue;
                }
                for (int i = segment.start; i < segment.start + segment.length; i++)
                {
                    lines.Add(new IOLine(i, bank));
                }
            }
            return lines;
        }

        #endregion

        #region Remote states

        public IEnumerable<RemoteStateBase> RemoteStates
        {
            get { return _remoteStates; }
        }

        public IEnumerable<RemoteStateBase> UnknownRemoteStates
        {
            get { return _unknownRemoteStates; }
        }

        IEnumerable<IProjectItemRemoteState> IController.RemoteStates
        {
            get { return _remoteStates; }
        }

        IEnumerable<IProjectItemRemoteState> IController.UnknownRemoteStates
        {
            get { return _unknownRemoteStates; }
        }

        /// <summary>
        /// Project items on the SD card.
        /// </summary>
        public int SdProjectItemsCount
        {
            get { return _remoteStates.Count(rs => rs.Storage == ProgramStorage_t.sdcardStorage); }
        }

        /// <summary>
        /// Files on the SD card that are no supported item.
        /// </summary>
        public int SdUnsupportedItemsCount
        {
            get { return _unknownRemoteStates.Count(rs => rs.Storage == ProgramStorage_t.sdcardStorage); }
        }

        /// <summary>
        /// Every item in the controller's memory, supported or not.
        /// </summary>
        public int InternalAllItemsCount
        {
            get { return InternalProjectItemsCount + InternalHiddenItemsCount + InternalTempItemsCount + InternalUnsupportedItemsCount; }
        }

        /// <summary>
        /// Items in the controller's memory that a project holds (not hidden, no temporary file).
        /// </summary>
        public int InternalProjectItemsCount
        {
            get { return _remoteStates.Count(rs => rs.Storage != ProgramStorage_t.sdcardStorage && !rs.IsHidden && !IsTempType(rs.Type)); }
        }

        /// <summary>
        /// Hidden items in the controller's memory.
        /// </summary>
        public int InternalHiddenItemsCount
        {
            get { return _remoteStates.Count(rs => rs.Storage != ProgramStorage_t.sdcardStorage && rs.IsHidden); }
        }

        /// <summary>
        /// Temporary files in the controller's memory.
        /// </summary>
        public int InternalTempItemsCount
        {
            get { return _remoteStates.Count(rs => rs.Storage != ProgramStorage_t.sdcardStorage && !rs.IsHidden && IsTempType(rs.Type)); }
        }

        /// <summary>
        /// Items in the controller's memory of a type this program does not support.
        /// </summary>
        public int InternalUnsupportedItemsCount
        {
            get { return _unknownRemoteStates.Count(rs => rs.Storage != ProgramStorage_t.sdcardStorage); }
        }

        private static bool IsTempType(ProgramType_t type)
        {
            return type == ProgramType_t.tempFile || type == ProgramType_t.tempVolatileFile || type == ProgramType_t.tempTextFile;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (IsConnected)
            {
                ForceDisconnect();
            }
            _processes.CollectionChanged -= Processes_CollectionChanged;
            SetModules(null);
            _deferredProgramErrorHandler.Stop();
            _deferredProgramVariablesHandler.Stop();
            _deferredAxisErrorCheckHandler.Stop();
        }

        #endregion
    }
}
