/*
 * Presents one EtherCAT controller module: it brings the network up or re-reads it, builds device
 * and axis objects, tracks the master state, and keeps a per-slot error list. InitializeCore
 * either restarts the network protocol or only reads the device list, then builds EtherCATDevice
 * or EtherCATDrive children on the UI thread and initializes each one. Master state and errors
 * come from two sources that share _lastECatError and _errorListLock: polling in
 * UpdateMasterState, and asynchronous controller messages parsed in OnControllerAsyncMessage. A
 * state report after the first initialization queues a re-initialization on a background helper.
 * With diagnostics on, port status is read once and used to build a cached topology tree of branch
 * nodes by port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.SharedLibrary.DiagramWiringAdorner;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// A view-model to represent a single EtherCAT module.
    /// </summary>
    internal class EtherCATModuleControl : ControllerModuleControlBase<EtherCATDevice, EtherCATAxis>
    {
        /// <summary>
        /// Null while the state is unknown, for example after a failed link or state query; the
        /// first non-null value after null triggers a deferred re-initialization.
        /// </summary>
        private State_e? _masterState;
        /// <summary>
        /// Last EtherCAT error text passed to UpdateErrorList; the error is raised again only when
        /// this text changes.
        /// </summary>
        private string _lastECatError;
        /// <summary>
        /// Last masked unit system error, kept so each flag set is raised once rather than on every
        /// update.
        /// </summary>
        private SystemError _lastSystemError;
        /// <summary>
        /// True once every child has reported its port status; cleared when diagnostics are
        /// switched off so the next enable reads the ports again.
        /// </summary>
        private bool _portStatusUpdated;
        /// <summary>
        /// Cached topology tree, built on first request and dropped only by ClearNetworkTopology.
        /// </summary>
        private TopologyNode<IModuleControl> _topology;
        private bool _activeCountersTracking;

        public State_e? MasterState
        {
            get { return _masterState; }
            set
            {
                // Notifies only on a real change, so repeated polls with the same state don't
                // refresh bindings.
                if (_masterState != value)
                {
                    _masterState = value;
                    NotifyPropertyChanged(nameof(MasterState));
                }
            }
        }

        public override object ContextMenu
        {
            get
            {
                // Built lazily once; later calls return the same menu with the items from the
                // resource dictionary.
                if (base.ContextMenu == null)
                {
                    base.ContextMenu = new ContextMenu();
                    var defContextMenuItems = ContextMenuItems;
                    if (defContextMenuItems != null && defContextMenuItems.Any())
                        foreach (var item in defContextMenuItems)
                            ((ContextMenu)base.ContextMenu).Items.Add(item);
                }

                return base.ContextMenu;
            }
        }

        public override UIElement[] ContextMenuItems => EtherCATResourceDictionary.Instance["ModuleContextMenuArray"] as UIElement[];

        public override string RestartActionDisplayName => Jalvador.SharedLibrary.Properties.Localizable.StrRestartNetwork;
        public override string RestartInActionText => _restartInActionText;
        
        #region Construction and Destruction

        public EtherCATModuleControl(ControllerModule module)
            :base(module)
        {
            // The action text starts as the scanning message; RestartInActionTextModifier swaps it
            // temporarily and puts it back on dispose.
            _restartInActionText = ScanningNetworkText;
            _asyncInitHandler = new AsyncActionHelper();
            _errorListLock = new object();
            // The helper must be running before any state message arrives, because
            // DeferredInitialize queues work on it.
            _asyncInitHandler.Start();

            // Subscribed here and again in InitializeCore, which removes the handler before adding
            // it so it is never attached twice.
            module.Controller.AsyncMessage += OnControllerAsyncMessage;
            // Registers the three wiring kinds (IN/OUT, TIN/TOUT, PIN/POUT) that the diagram can
            // draw between devices.
            this.AddInterconnectionInfo(iiIN_OUT);
            this.AddInterconnectionInfo(iiTIN_TOUT);
            this.AddInterconnectionInfo(iiPIN_POUT);
        }

        #endregion

        private string _restartInActionText;

        private AsyncActionHelper _asyncInitHandler;

        private object _errorListLock;

        private static readonly string RestartingNetworkText = Jalvador.SharedLibrary.Properties.Localizable.StrRestartingNetwork___;
        private static readonly string ScanningNetworkText = Properties.Localizable.StrScanningEtherCATNetwork_;

        /// <summary>
        /// Only these two system error flags are reported by this module; other bits of the
        /// controller's SystemError are ignored.
        /// </summary>
        private const SystemError EtherCATSystemErrorMask = SystemError.ECATIOError | SystemError.ECATNodeError;

        /// <summary>
        /// Wraps the base initializer so that disposing the result both restores the previous
        /// action text and disposes the base one.
        /// </summary>
        public override IDisposable BeginExternalInitialize(bool? newDefaultState, bool setNewState, string displayText)
        {
            IDisposable uninitializer = base.BeginExternalInitialize(newDefaultState, setNewState, displayText);
            return new RestartInActionTextModifier(this, displayText, true, uninitializer);
        }

        protected override void OnIsInitializedChanged(bool? oldValue, bool? newValue)
        {
            // Runs only once initialization has a known result; while it is null nothing is
            // refreshed.
            if (newValue != null)
            {
                // On a worker thread, each child's device extension is initialized and its error
                // state refreshed so the children match the new module state.
                CancelableOperation.ExecuteInThread(oc =>
                {
                    if (Children != null)
                        foreach (var child in Children)
                        {
                            var vmDeviceExtensible = child.GetDeviceExtension();
                            vmDeviceExtensible?.Initialize(oc);
                            child.UpdateDeviceError();
                        }
                }, new SimpleCommunicationsContext(), 500);
            }
        }

        /// <summary>
        /// In remote mode the network is shut down and started again, which yields a fresh device
        /// list; otherwise the list is only read. The children and axes are then rebuilt on the UI
        /// thread, the master state is polled, and each device is initialized. Returns whether the
        /// protocol or device-info call succeeded.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            try
            {
                // Removing before adding keeps exactly one subscription, whether or not the
                // constructor's subscription is still in place.
                Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
                Module.Controller.AsyncMessage += OnControllerAsyncMessage;

                childrenNeedInit = false;
                
                var progress = CancelableOperation.Progress;
                var controller = Module.Controller;
                var slot = Module.Slot;
                var commandQueue = controller.CommandQueue;
                var disp = Application.Current.Dispatcher;
                
                var success = false;
                IEnumerable<DeviceInfo_t> devices;

                if (remote)
                {
                    using (new RestartInActionTextModifier(this, RestartingNetworkText, true, null))
                    {
                        progress.LogMessage(Localizable.StrShuttingDownEtherCATNetwork_);
                        ETHERCAT.ExecuteCloseProtocol(commandQueue, slot, context);
                        // A one-second pause between closing and reopening the protocol on the
                        // slot.
                        Thread.Sleep(1000);

                        progress.LogMessage(RestartInActionText);
                        var errors = new List<ErrorInfo_t>();
                        success = ETHERCAT.ExecuteInitProtocol(commandQueue, slot, out devices, errors, context);
                        if (!success || errors.Any())
                        {
                            // When the plug-in receives asynchronous messages, errors arrive
                            // through OnControllerAsyncMessage instead, so they are not added here
                            // a second time. A failed call reports the context error; a successful
                            // call with errors reports each one, with warnings only logged.
                            if (!EtherCATPlugIn.HasAsyncMessages)
                                if (!success)
                                {
                                    UpdateErrorList(context.Error.ErrorString);
                                    Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                                }
                                else
                                    foreach (var error in errors)
                                    {
                                        if (!error.IsWarning)
                                            UpdateErrorList(error.Message);
                                        Logger.LogMessage(error.IsWarning ? LogMessageType.Warning : LogMessageType.Error, error.Message);
                                    }
                        }
                        // Axes and I/O lines on the controller are refreshed after a restart,
                        // since the set of devices may have changed.
                        controller.UpdateAxes(context);
                        controller.UpdateIOLines(context);
                    }
                }
                else
                {
                    var errors = new List<ErrorInfo_t>();
                    success = ETHERCAT.ExecuteGetDevicesInfo(commandQueue, slot, out devices, errors, context);
                    if (!success || errors.Any())
                    {
                        if (!EtherCATPlugIn.HasAsyncMessages)
                            if (!success)
                            {
                                UpdateErrorList(context.Error.ErrorString);
                                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                            }
                            else
                                foreach (var error in errors)
                                {
                                    // On this read-only path, warnings also go into the error list
                                    // with the Warning type, unlike the remote path.
                                    UpdateErrorList(error.Message, error.Details, error.IsWarning ? LogMessageType.Warning : LogMessageType.Error);
                                    Logger.LogMessage(error.IsWarning ? LogMessageType.Warning : LogMessageType.Error, error.Message);
                                }
                    }
                }

                List<EtherCATDevice> iDevices = null;
                List<EtherCATAxis> iAxes = null;

                // Child objects are created on the UI thread. With no devices, Children and Axes
                // both become null rather than empty lists.
                disp.ExecuteInUIContext(() =>
                {
                    if (devices != null && devices.Any())
                    {
                        iDevices = new List<EtherCATDevice>();
                        iAxes = new List<EtherCATAxis>();
                        foreach (var device in devices)
                            CreateDeviceObject(Module.Controller, device, iDevices, iAxes);
                    }
                    Children = iDevices;
                    Axes = iAxes;
                });

                // The full update always queries the link and master state, whether or not
                // asynchronous messages are available.
                UpdateMasterState(true, context);

                var count = iDevices?.Count ?? 0;

                if (count > 0)
                {
                    double processed = 0;
                    // Each device adds an equal share of the progress bar; with 4 devices, plusPer
                    // is 25, so progress reads 25, 50, 75 and 100.
                    var plusPer = 100d / count;
                    using (new SimpleProgressHelper(progress))
                    {
                        progress.LogMessage(Localizable.StrInitializingEtherCATSlaveDevices);
                        foreach (var device in iDevices)
                        {
                            CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrInitializingCommunicationWithSlaveAtSlot_0_Address_1_, device.Slot, device.Address));
                            device.Initialize(remote, force, context);
                            progress.Percentage = ++processed * plusPer;
                        }

                        progress.ClearLog();
                    }
                }

                return success;
            }
            finally
            {
                // Set even if initialization throws, so later state reports can trigger
                // DeferredInitialize from then on.
                _initializedOnce = true;
            }
        }

        private bool _initializedOnce;

        /// <summary>
        /// A device counts as a drive when it reports axes. If it reports none while the module is
        /// in error, axes configured on the controller for its position make it a drive anyway.
        /// Each drive's axes are added to iAxes.
        /// </summary>
        private void CreateDeviceObject(IController controller, DeviceInfo_t device, List<EtherCATDevice> iDevices, List<EtherCATAxis> iAxes)
        {
            EtherCATDevice iDevice;
            IEnumerable<int> configAxes = null;
            var isDrive = device.axes?.Length > 0;
            if (!isDrive && IsInError)
            {
                configAxes = EtherCATAxis.GetConfiguredAxesIndeces(controller, Module.Slot, device.position);
                if (configAxes != null)
                    isDrive = true;
            }
            if (isDrive)
            {
                var iDrive = new EtherCATDrive(this, device, configAxes);
                iDevice = iDrive;
                iDevices.Add(iDrive);
                var devAxes = iDrive.Children;
                if (devAxes != null)
                    iAxes.AddRange(devAxes.Cast<EtherCATAxis>());
            }
            else
                iDevices.Add(iDevice = new EtherCATDevice(this, device, true));
        }

        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void DisposeCore()
        {
            // The helper is stopped and its queued actions dropped before base disposal, so no
            // deferred re-initialization runs on a disposed module.
            if (_asyncInitHandler != null)
            {
                _asyncInitHandler.ClearActionList();
                _asyncInitHandler.Stop();
                _asyncInitHandler = null;
            }

            base.DisposeCore();

            // Unsubscribed last so messages stop reaching a disposed control.
            Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
        }

        public override bool CanModifySTARTUP => true;

        public override IntelligentDeviceModuleViewModel CreateViewModel()
        {
            // The view model combines the diagram, two lists (drives and other devices) and the
            // footer buttons.
            return new IntelligentDeviceModuleViewModel(this, new EtherCATDiagramControl.ViewModel(this),
                new IModuleListViewModel[] { new EtherCATDrivesListViewModel(this), new EtherCATOtherDevicesListViewModel(this) }, 
                new ViewModel<EtherCATFooterButtons>());
        }
        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            // While IsInitialized is null, only full updates pass through; partial updates are
            // skipped.
            if (!IsInitialized.HasValue && !fullUpdate)
                return;

            base.SyncUpdateCore(fullUpdate, context);
            UpdateMasterState(fullUpdate, context);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UpdateMasterState(bool fullUpdate, ICommunicationsContext context)
        {
            // By default the cached error is kept and no query is made. Querying happens on a full
            // update, when the plug-in has no asynchronous messages, or when the state is still
            // unknown. In that case the error is reset and the link, then the master state, are
            // read. Any failure sets MasterState to null with a matching error text.
            State_e masterState = default;
            var error = _lastECatError;
            string details = null;
            if (fullUpdate || !EtherCATPlugIn.HasAsyncMessages || MasterState == null)
            {
                error = null;

                if (ETHERCAT.ExecuteGetLinkStatus(MPSingletons.CommandQueue, Module.Slot, out var hasConnection, context))
                {
                    if (hasConnection)
                    {
                        if (ETHERCAT.ExecuteGetMasterState(MPSingletons.CommandQueue, Module.Slot, out masterState, context))
                        {
                            // The move from an unknown state to a known one queues a
                            // re-initialization, for example after the link comes back.
                            var newState = MasterState == null;
                            MasterState = masterState;
                            if (newState)
                                DeferredInitialize();
                        }
                        else
                        {
                            error = Localizable.StrFailedToGetMasterSState;
                            details = context.ErrorStringOrCancelReason();
                            MasterState = null;
                        }
                    }
                    else
                    {
                        error = Localizable.StrNoConnectionBetweenMasterAndSlaves;
                        MasterState = null;
                    }
                }
                else
                {
                    error = Localizable.StrFailedToGetLinkStatus;
                    details = context.ErrorStringOrCancelReason();
                    MasterState = null;
                }
            }
            // Called on every path; when nothing was queried it passes the cached error, so
            // UpdateErrorList sees no change to the text but still re-checks the unit system
            // error.
            UpdateErrorList(error, details);
        }

        public override bool IsDiagnosticsEnabled
        {
            get => base.IsDiagnosticsEnabled;
            set
            {
                if (base.IsDiagnosticsEnabled != value)
                {
                    // Ports are read before the flag is raised, so bindings that react to the flag
                    // can already build the topology.
                    if (value)
                        UpdatePortStatus();
                    base.IsDiagnosticsEnabled = value;
                    if (!value)
                        _portStatusUpdated = false;
                }
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool UpdatePortStatus()
        {
            var anyPortInError = false;
            // Once a successful read is cached, later calls return true without touching the
            // devices.
            if (_portStatusUpdated)
                return true;

            try
            {
                // Every child is asked for its port status on a worker thread; one failing child
                // marks the whole read as failed, but the remaining children are still read.
                CancelableOperation.ExecuteInThread(oc =>
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrReadingPortStatusInformation_);

                    if (Children != null)
                        foreach (var child in Children)
                            if (!child.UpdatePortStatus(oc))
                                anyPortInError = true;
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                // An exception from the threaded operation counts as a port error, so nothing is
                // cached and false is returned.
                anyPortInError = true;
            }

            _portStatusUpdated = !anyPortInError;

            return !anyPortInError;
        }

        /// <summary>
        /// Dropping the cache makes the next Topology read rebuild the tree from fresh port data.
        /// </summary>
        public void ClearNetworkTopology()
        {
            _topology = null;
            NotifyPropertyChanged(nameof(Topology));
        } 

        /// <summary>
        /// Called once per link found, with the upstream device and its port number, the downstream
        /// device, the current branch counter and the downstream depth.
        /// </summary>
        public delegate void TopologyBranchHandler<T>(T outDevice, int outPort, T inDevice, int branch, int depth);
        // ReSharper disable HeuristicUnreachableCode

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public TopologyNode<IModuleControl> BuildNetworkTopology(TopologyBranchHandler<IModuleControl> onTopologyBranchFound = null)
        {
            // Errors, including the port-status failure thrown below, are caught here, raised on
            // the slot and logged, and the method returns null.
            try
            {
                var branch = 0;
                var depth = 0;

                // The tree is built only once. Later calls with a handler replay the cached tree
                // through TraverseTopology instead of reading ports again.
                if (_topology == null)
                {
                    // Building requires port status for all devices; if that fails, diagnostics
                    // are switched off before the exception is thrown.
                    if (!UpdatePortStatus())
                    {
                        IsDiagnosticsEnabled = false;
                        throw new ApplicationException("One or more port status values can not be obtained. Diagnostics mode is disabled.");
                    }

                    // The root holds this module itself. Devices are consumed in Children order,
                    // and each open port takes the next device from the enumerator as its
                    // neighbour.
                    TopologyNode<IModuleControl> root = new TopologyNode<IModuleControl>(this, null);
                    if (Children != null)
                        using (var deviceEnumerator = Children.GetEnumerator())
                            if (deviceEnumerator.MoveNext())
                            {
                                var device = deviceEnumerator.Current;
                                // A hidden first device gets no node of its own; the devices
                                // behind its open ports are attached directly under the root.
                                if (device.IsHidden)
                                    TraversePorts(deviceEnumerator, root, onTopologyBranchFound, ref branch, depth);
                                else
                                {
                                    root.branchPort1 = new TopologyNode<IModuleControl>(device, root);
                                    // The first visible device is reported as hanging off port 1
                                    // of the module, on branch 0 at depth 0.
                                    onTopologyBranchFound?.Invoke(this, 1, device, branch, depth);
                                    TraversePorts(deviceEnumerator, root.branchPort1, onTopologyBranchFound, ref branch, depth);
                                }
                            }
                    _topology = root;
                }
                else if (onTopologyBranchFound != null)
                {
                    TraverseTopology(_topology, onTopologyBranchFound, ref branch, depth);
                }

                return _topology;
            }
            catch (Exception e)
            {
                RaiseError($"SLOT({Module.Slot})", e.Message, string.Empty, LogMessageType.Warning);
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                return null;
            }
        }

        public TopologyNode<IModuleControl> Topology
        {
            get
            {
                // Null while diagnostics are off, so bound views show no tree.
                if (!IsDiagnosticsEnabled)
                    return null;
                try
                {
                    return BuildNetworkTopology();
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                    return null;
                }
            }
        }
        // ReSharper restore HeuristicUnreachableCode

        private void TraverseTopology(TopologyNode<IModuleControl> root, TopologyBranchHandler<IModuleControl> onTopologyBranchFound, ref int branch, int depth)
        {
            if (root != null && onTopologyBranchFound != null)
            {
                if (root.branchPort2 != null)
                {
                    branch++;
                    onTopologyBranchFound(root.device, 2, root.branchPort2.device, branch, depth + 1);
                    TraverseTopology(root.branchPort2, onTopologyBranchFound, ref branch, depth + 1);
                    branch++;
                }

                if (root.branchPort1 != null)
                {
                    onTopologyBranchFound(root.device, 1, root.branchPort1.device, branch, depth + 1);
                    TraverseTopology(root.branchPort1, onTopologyBranchFound, ref branch, depth + 1);
                }

                if (root.branchPort3 != null)
                {
                    branch++;
                    onTopologyBranchFound(root.device, 3, root.branchPort3.device, branch, depth + 1);
                    TraverseTopology(root.branchPort3, onTopologyBranchFound, ref branch, depth + 1);
                    branch++;
                }
            }
        }

        /// <summary>
        /// Descends only if the current device's port 0 is open. Its open ports 2, 1 and 3 are then
        /// visited in that order. Each open port consumes the next device from the shared
        /// enumerator and recurses into it, so Children order decides which device sits on which
        /// port. The depth grows by one per level.
        /// </summary>
        private void TraversePorts(IEnumerator<EtherCATDevice> deviceEnumerator, TopologyNode<IModuleControl> currentBranch, TopologyBranchHandler<IModuleControl> onTopologyBranchFound, ref int branch, int depth)
        {
            var currDevice = deviceEnumerator.Current;
            if (currDevice.IsPortOpen(EtherCATDevice.Port.P0))
            {
                // The check for an open port comes before MoveNext, so a closed port consumes no
                // device.
                if (currDevice.IsPortOpen(EtherCATDevice.Port.P2) && deviceEnumerator.MoveNext())
                {
                    branch++;
                    currentBranch.branchPort2 = new TopologyNode<IModuleControl>(deviceEnumerator.Current, currentBranch);
                    onTopologyBranchFound?.Invoke(currDevice, 2, deviceEnumerator.Current, branch, depth + 1);
                    TraversePorts(deviceEnumerator, currentBranch.branchPort2, onTopologyBranchFound, ref branch, depth + 1);
                    // Bumped after the port 2 subtree returns, so the port 1 chain that follows is
                    // numbered apart from devices inside that subtree.
                    branch++;
                }
                if (currDevice.IsPortOpen(EtherCATDevice.Port.P1) && deviceEnumerator.MoveNext())
                {
                    currentBranch.branchPort1 = new TopologyNode<IModuleControl>(deviceEnumerator.Current, currentBranch);
                    onTopologyBranchFound?.Invoke(currDevice, 1, deviceEnumerator.Current, branch, depth + 1);
                    TraversePorts(deviceEnumerator, currentBranch.branchPort1, onTopologyBranchFound, ref branch, depth + 1);
                }
                if (currDevice.IsPortOpen(EtherCATDevice.Port.P3) && deviceEnumerator.MoveNext())
                {
                    branch++;
                    currentBranch.branchPort3 = new TopologyNode<IModuleControl>(deviceEnumerator.Current, currentBranch);
                    onTopologyBranchFound?.Invoke(currDevice, 3, deviceEnumerator.Current, branch, depth + 1);
                    TraversePorts(deviceEnumerator, currentBranch.branchPort3, onTopologyBranchFound, ref branch, depth + 1);
                }
            }
        }

        /// <summary>
        /// Serialized by _errorListLock because it is called from the polling path, from the
        /// asynchronous message handler and from worker threads. A changed non-empty text is raised
        /// on the slot. The controller's system error is then checked, and the log is cleared once
        /// neither source holds an error.
        /// </summary>
        private void UpdateErrorList(string newEtherCatError, string details = null, LogMessageType messageType = LogMessageType.Error)
        {
            lock (_errorListLock)
            {
                // A changed text is recorded even when empty, so a later repeat of the same error
                // is raised again.
                if (newEtherCatError != _lastECatError)
                {
                    _lastECatError = newEtherCatError;
                    if (!string.IsNullOrEmpty(newEtherCatError))
                        RaiseError($"SLOT({Module.Slot})", newEtherCatError, details, messageType);
                }

                // Each slot owns one bit of UnitError; for slot 3 the key is 1 << 3 = 8. A
                // negative slot uses its absolute value.
                var unitErrorKey = 1u << Math.Abs(Module.Slot);
                if ((Module.Controller.SysVars.UnitError & unitErrorKey) == unitErrorKey)
                {
                    // Only the two EtherCAT flags are kept, and each set flag is raised separately
                    // under the name UNIT, but only when the masked value differs from the last
                    // one seen.
                    SystemError newSystemError = (Module.Controller.SysVars.SystemError & EtherCATSystemErrorMask);
                    if (newSystemError != _lastSystemError)
                    {
                        _lastSystemError = newSystemError;
                        if (_lastSystemError != SystemError.None)
                            foreach (var flag in SystemErrorInfoProvider.Flag.GetMultiple((uint)_lastSystemError))
                                RaiseError("UNIT", flag.Name, flag.Description, LogMessageType.Error);
                    }
                }
                else
                    _lastSystemError = SystemError.None;

                if (_lastSystemError == SystemError.None && string.IsNullOrEmpty(_lastECatError))
                    ClearErrorLog();
            }
        }

        public bool ActiveCountersTracking
        {
            get => _activeCountersTracking;
            set
            {
                // Notifies only on a real change.
                if (_activeCountersTracking != value)
                {
                    _activeCountersTracking = value;
                    NotifyPropertyChanged(nameof(ActiveCountersTracking));
                }
            }
        }

        public void ResetErrorCounters(bool remoteReset)
        {
            // Runs the overload below on a worker thread with a new communications context.
            CancelableOperation.ExecuteInThread(oc => ResetErrorCounters(remoteReset, oc), new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// resets the error counters of the slave devices
        /// </summary>
        public override void ResetErrorCounters(bool remoteReset, ICommunicationsContext oc)
        {
            // Resetting error counter
            CancelableOperation.Progress.LogMessage(Localizable.StrResettingErrorCounters_);
            // Each device resets its counters, clears its errors with force, and refreshes its
            // error state, in that order, so the refresh reflects the cleared state.
            if (Children != null)
                foreach (var device in Children)
                {
                    device.ResetErrorCounters(remoteReset, oc);
                    device.ClearErrors(true);
                    device.UpdateDeviceError();
                }
        }

        public override void ClearErrors(bool force)
        {
            // After the base clears its own errors, a worker thread re-initializes each child's
            // device extension and refreshes its error state, as OnIsInitializedChanged does.
            base.ClearErrors(force);
            CancelableOperation.ExecuteInThread(oc =>
            {
                if (Children != null)
                    foreach (var child in Children)
                    {
                        var vmDeviceExtensible = child.DeviceExtension;
                        vmDeviceExtensible?.Initialize(oc);
                        child.UpdateDeviceError();
                    }
            }, new SimpleCommunicationsContext(), 500);
        }

        public void SetNewState(State_e newState)
        {
            // Asking for the current state does nothing. Otherwise the change runs on a worker
            // thread with IsInitialized set to null for its duration.
            if (newState == MasterState)
                return;

            CancelableOperation.ExecuteInThread(oc =>
            {
                CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrChangingEtherCATNetworkStateTo_0_, EtherCATStateConverter.StateToString(newState)));
                // The diagnostics flag is saved here and set back after the re-initialization
                // below.
                var oldDiagEnabled = IsDiagnosticsEnabled;
                IsInitialized = null;
                try
                {
                    var errors = new List<ErrorInfo_t>();
                    if (!ETHERCAT.ExecuteSetRingState(Module.Controller.CommandQueue, Module.Slot, newState, errors, oc))
                    {

                        // With no reported errors, the context's error or cancel reason becomes
                        // the exception text; otherwise each error is logged, non-warnings enter
                        // the error list, and the first message is thrown.
                        if (errors.Count == 0)
                            throw new ApplicationException(oc.ErrorStringOrCancelReason());

                        foreach (var error in errors)
                        {
                            if (!error.IsWarning)
                                UpdateErrorList(error.Message);
                            Logger.LogMessage(error.IsWarning ? LogMessageType.Warning : LogMessageType.Error, error.Message);
                        }
                        throw new ApplicationException(errors[0].Message);
                    }
                }
                catch (Exception e)
                {
                    // A failed change leaves the module marked uninitialized, and the exception is
                    // rethrown with its stack preserved.
                    IsInitialized = false;
                    throw e.PreserveStack();
                }

                // A forced local re-initialization reloads devices and the master state after the
                // new state is applied.
                Initialize(false, true, oc);
                IsDiagnosticsEnabled = oldDiagEnabled;
            }, new SimpleCommunicationsContext(), 0);
        }

        public static InterconnectionInfo iiIN_OUT = new InterconnectionInfo(WiringOptions.StraightWithArrow, "IN", "OUT", Colors.Red);
        public static InterconnectionInfo iiTIN_TOUT = new InterconnectionInfo(WiringOptions.ReverseDirectionsDependant, "TIN", "TOUT", Color.FromRgb(0x3c, 0x66, 0x9b));
        public static InterconnectionInfo iiPIN_POUT = new InterconnectionInfo(WiringOptions.None, "PIN", "POUT", Colors.DarkRed);

        /// <summary>
        /// Matches text such as "%[ETHERCAT 2 STATE 8]", or "%[ETHERCAT 2 ERROR] message" with
        /// WARNING or ERROR. The final empty alternative also matches a bare "%[ETHERCAT 2 "
        /// prefix; then the type group is empty and the handler does nothing.
        /// </summary>
        private static Regex s_regexEtherCATChannel9Message = new Regex(@"%\[ETHERCAT\s+(?<slot>\d+)\s+(?:(?<type>STATE)\s+(?<state>\d+)\]|(?<type>WARNING|ERROR)\]\s+(?<message>.+)|)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Raised by the controller. It acts only on messages for this module's slot. State reports
        /// update MasterState and queue a re-initialization, and warnings or errors go to the error
        /// list and the log.
        /// </summary>
        private void OnControllerAsyncMessage(IController sender, string eventMsg)
        {
            var m = s_regexEtherCATChannel9Message.Match(eventMsg);
            if (m.Success)
            {
                var groups = m.Groups;
                // Messages addressed to other slots are ignored here, since every module on the
                // controller receives them.
                var slot = int.Parse(groups["slot"].Value);
                if (slot != Module.Slot)
                    return;

                var msgType = groups["type"].Value;
                switch (msgType)
                {
                    case "STATE":
                        var s = int.Parse(groups["state"].Value);
                        switch (s)
                        {
                            //MI_INIT 0x0001
                            case 1:
                                MasterState = State_e.Init;
                                break;
                            //MI_PREOPERATIONAL 0x0002
                            case 2:
                                MasterState = State_e.PreOperational;
                                break;
                            //MI_SAFEOPERATIONAL 0x0004
                            case 4:
                                MasterState = State_e.SafeOperational;
                                break;
                            //MI_OPERATIONAL 0x0008
                            case 8:
                                MasterState = State_e.Operational;
                                break;
                            default:
                                // A code other than 1, 2, 4 or 8 is stored as int.MinValue cast to
                                // State_e, so MasterState is not null and no longer equals any of
                                // the four states.
                                MasterState = (State_e)int.MinValue;
                                Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrUnknownETHERCATState_0_Reported, s));
                                break;
                        }
                        // Every state report, including an unknown code, queues a
                        // re-initialization.
                        DeferredInitialize();
                        break;
                    case "WARNING":
                    case "ERROR":
                        var message = groups["message"].Value;
                        // The message type sets both the error-list entry type and the log level.
                        UpdateErrorList(message, null, msgType == "ERROR" ? LogMessageType.Error : LogMessageType.Warning);
                        Logger.LogMessage(msgType == "ERROR" ? LogMessageType.Error : LogMessageType.Warning, string.Format(Localizable.StrETHERCATSlot_0_1_, slot, message));
                        break;
                }
            }
        }

        /// <summary>
        /// Queues a forced local re-initialization on the background helper, but only after
        /// InitializeCore has run at least once and while IsInitialized is not null. Exceptions are
        /// logged rather than thrown, so a failed attempt does not stop the helper.
        /// </summary>
        private void DeferredInitialize()
        {
            if (IsInitialized != null && _initializedOnce)
                _asyncInitHandler.AddAction(oc =>
                {
                    try
                    {
                        Initialize(false, true, oc);
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                    }
                });
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override IToolControl OpenToolWindow(FrameworkElement sender)
        {
            // The diagnostic wizard opens as a child dialog. Exceptions go to the main window's
            // try/catch wrapper, and no tool control is returned.
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                var wizard = new EtherCATDiagnosticInfoWizard(this);
                MPSingletons.MainWindow.ShowChildDialog(sender, wizard.Dialog);
            });

            return null;
        }

        /// <summary>
        /// Swaps the module's restart-in-action text for the lifetime of this object and notifies
        /// bindings. On dispose it can restore the old text, and it disposes an optional inner
        /// initializer. A second Dispose does nothing, because both references are cleared.
        /// </summary>
        private sealed class RestartInActionTextModifier : IDisposable
        {
            private string _oldText;
            private EtherCATModuleControl _module;
            private bool _restoreAtDispose;
            private IDisposable _initializeLock;

            public RestartInActionTextModifier(EtherCATModuleControl module, string newText, bool restoreAtDispose, IDisposable initializeLock)
            {
                _restoreAtDispose = restoreAtDispose;
                // The old text is captured before overwriting, so nested modifiers restore their
                // texts in reverse order.
                _oldText = module.RestartInActionText;
                _module = module;
                _module._restartInActionText = newText;
                _module.NotifyPropertyChanged(nameof(module.RestartInActionText));

                _initializeLock = initializeLock;
            }

            public void Dispose()
            {
                if (_module != null)
                {
                    if (_restoreAtDispose)
                    {
                        _module._restartInActionText = _oldText;
                        _module.NotifyPropertyChanged(nameof(_module.RestartInActionText));
                    }

                    _module = null;
                }

                // The inner initializer is disposed after the text is restored, whether or not
                // restoring was requested.
                if (_initializeLock != null)
                {
                    _initializeLock.Dispose();
                    _initializeLock = null;
                }
            }
        }
    }
}
