/*
 * Runs an EtherCAT network through the WinECAT library and exposes its slaves as remote devices.
 * Open starts the protocol on one adapter, or in auto mode on the first up adapter that finds
 * slaves, creates one device per slave with vendor, product and per-axis control and status word
 * properties, then begins background updates. Close stops updates, disposes devices and closes the
 * handle. The handle and the master state from NetworkState gate everything, with a state below 2
 * raising errors. SDO users share a spin lock in which writes take precedence over reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.RemoteDeviceLib.ViewModels;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.SharedLibrary.Themes;
using BellaDex.WinECAT;

namespace Jalvador.RemoteDeviceLib.Models.PCEcat
{
    internal class PCEcatRemoteDeviceGateway : RemoteDeviceGateway
    {
        /// <summary>
        /// Drive control handed out by Control, built in the constructor with a reference back to
        /// this gateway.
        /// </summary>
        private PCEcatGatewayControl _control;

        /// <summary>
        /// Sentinel meaning no open protocol; IsInitialized, NetworkState, Close and
        /// AcquireSdoChannel all compare _handle against it.
        /// </summary>
        public const int INVALID_HANDLE = -1;
        private int _handle = INVALID_HANDLE;

        /// <summary>
        /// Links added through RegisterDataLink; SuspendDataLinks acts on the links in this list at
        /// the moment it is called.
        /// </summary>
        private List<PCEcatGatewayDataLink> _dataLinks =
            new List<PCEcatGatewayDataLink>();

        /// <summary>
        /// Count of threads waiting in AcquireSdoChannel, one counter per priority: reads count in
        /// slot 0 and writes in slot 1, and a waiter gives way while any higher slot is nonzero.
        /// </summary>
        private volatile int[] _prioritiesWaitingCounters = new int[3];
        /// <summary>
        /// SDO channel flag, 0 when free and 1 when taken, changed only through Interlocked calls.
        /// </summary>
        private volatile int _busy;

#region Factory

        public PCEcatRemoteDeviceGateway(IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory)
            : base("EtherCAT", IconSet.Ethercat_16, owner, factory)
        {
            _control = new PCEcatGatewayControl(this);
        }

#endregion

        /// <summary>
        /// Three states: null while an initialization is in progress, false with no open protocol
        /// handle, true otherwise.
        /// </summary>
        public override bool? IsInitialized
        {
            get
            {
                if (IsInitializing)
                    return null;

                if (_handle == INVALID_HANDLE)
                    return false;

                return true;
            }
        }
        
        /// <summary>
        /// True only after a scan and with the master at state 2 or above; a failed state query
        /// gives -1 and so false.
        /// </summary>
        public bool IsMediumAvailable
        {
            get
            {
                return NetworkScanned && (NetworkState > 1);
            }
        }

        public bool NetworkScanned { get; set; }

        public void RegisterDataLink(PCEcatGatewayDataLink link)
        {
            _dataLinks.Add(link);
        }

        public void UnregisterDataLink(PCEcatGatewayDataLink link)
        {
            _dataLinks.Remove(link);
        }

        /// <summary>
        /// ToList makes Suspend run on every registered link right away, so links registered after
        /// this call are not suspended.
        /// </summary>
        public IDisposable SuspendDataLinks()
        {
            return new Suspender(_dataLinks.Select(dl => dl.Suspend()).ToList());
        }

        
        /// <summary>
        /// Holds the restore handles from SuspendDataLinks and disposes each in list order;
        /// _restore is cleared after the first Dispose, so a second Dispose restores nothing.
        /// </summary>
        private class Suspender : IDisposable
        {
            private IEnumerable<IDisposable> _restore;

            public Suspender(IEnumerable<IDisposable> restore)
            {
                _restore = restore;
            }

            public void Dispose()
            {
                if (_restore != null)
                {
                    foreach (var restoreObj in _restore)
                    {
                        restoreObj.Dispose();
                    }
                    _restore = null;
                }
            }
        }


        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Throws unless the protocol is running and an adapter is stored. Devices are removed and
        /// disposed on the calling thread; closing, a five second pause, reopening with the stored
        /// configuration and switching the master to newState are then handed to
        /// CancelableOperation.ExecuteInThread.
        /// </summary>
        public void Restart(int newState)
        {
            if (IsInitialized != true)
                throw new Exception("Protocol not running");
            
            if (string.IsNullOrEmpty(Configuration))
                throw new Exception("Adapter not selected.");

            foreach (var device in Devices.ToList())
            {
                RemoveDevice(device);
                device.Dispose();
            }

            CancelableOperation.ExecuteInThread(oc =>
            {
                Close(oc);
                System.Threading.Thread.Sleep(5000);
                Open(Configuration, true, oc);
                NetworkState = newState;
            }, new SimpleCommunicationsContext(), 500);
        }

        #region Shutting Down event

        public event EventHandler OnShuttingDown;

        /// <summary>
        /// The delegate is copied before the null check, so a handler removed by another thread
        /// between the check and the call cannot leave a null invocation.
        /// </summary>
        private void RaiseShuttingDown()
        {
            var h = OnShuttingDown;
            if (h != null)
                h(this, EventArgs.Empty);
        }


        #endregion

        #region Close and Open implementations

        /// <summary>
        /// Order matters: background updates stop and listeners hear of the shutdown before any
        /// device is disposed. The protocol closes even if the SDO channel cannot be taken.
        /// </summary>
        public override void Close(ICommunicationsContext oc)
        {
            using (new Initializer(this))
            {
                NetworkScanned = false;
                StopBackgroundUpdate();
                RaiseShuttingDown();

                foreach (var dev in Devices.ToList())
                {
                    RemoveDevice(dev);
                    dev.Dispose();
                }

                if (_handle != INVALID_HANDLE)
                {
                    bool acquired = false;
                    try
                    {
                        // Tries to take the channel at write priority so no SDO transfer is running
                        // when the protocol closes; the protocol closes even if the wait is cancelled.
                        try
                        {
                            AcquireSdoChannel(oc, true);
                            acquired = true;
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        CancelableOperation.Progress.LogMessage(Resources.StrEtherCATNetworkShuttingDown_);
                            
                        string iMestReply = string.Empty;
                        WinECAT.CloseProtocol(_handle, ref iMestReply);
                        // Resetting the handle makes IsInitialized report false and NetworkState
                        // return -1 from here on.
                        _handle = INVALID_HANDLE;
                    }
                    finally
                    {
                        // Runs even when CloseProtocol throws, so a channel taken here is never left busy.
                        if (acquired)
                            ReleaseSdoChannel();
                    }
                }
                
                // Errors are cleared once shutdown is done, so the closed gateway carries none of
                // the earlier network errors.
                ClearErrors();
            }
        }

        public override IDataLink CreateDataLink(uint address, ICommunicationsContext context)
        {
            // Each call builds a new link for the address; nothing here adds it to _dataLinks.
            return new PCEcatGatewayDataLink(address, this);
        }

        public override IDriveControl Control
        {
            get { return _control; }    
        }

        /// <summary>
        /// A master state below 2, including the -1 returned when no handle is open or the query
        /// fails, raises a gateway error; any other state clears gateway errors. The base update
        /// runs in both cases.
        /// </summary>
        protected override void UpdateDeviceState(ICommunicationsContext context)
        {
            // Check if network state is OK for communication.
            if (NetworkState < 2)
            {
                RaiseError(Resources.StrNetworkStateIsLessThanSAFE_OPAndCommunicationsAreNotPossible_,
                    LogMessageType.Error, true);
            }
            else
            {
                ClearErrors();
            }
            
            base.UpdateDeviceState(context);
        }
        
        /// <summary>
        /// The device first updates its own state, then WinECAT is asked whether the slave at
        /// device.Address is online. A nonzero return raises an error carrying that code, and an
        /// offline report raises another; this method never clears either error when the slave
        /// comes back.
        /// </summary>
        protected override void UpdateDeviceState(IRemoteDevice device, ICommunicationsContext context)
        {
            device.UpdateDeviceState(context);
            
            UInt32 online = 0;
            UInt16 result = 0;

            int nError = WinECAT.EcatIsSlaveOnline(_handle, (ushort)device.Address, ref online, ref result);
            if (nError != 0)
            {
                device.RaiseError(string.Format(Resources.StrFailedToCheckOnlineState_0_, nError),
                    LogMessageType.Error, true);
            }
            else if (online == 0)
            {
                device.RaiseError(Resources.StrDeviceIsOffline_, LogMessageType.Error, true);
            }
        }

        /// <summary>
        /// Does nothing while IsInitialized is true. An empty configuration or any startup failure
        /// is caught and raised as a gateway error rather than thrown, and background updates begin
        /// even after such a failure. With open false only the configuration is stored.
        /// </summary>
        public override void Open(string configuration, bool open, ICommunicationsContext oc)
        {
            if (IsInitialized != true)
            {
                using (new Initializer(this))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(configuration))
                            throw new Exception("Adapter not selected.");

                        Configuration = configuration;

                        if (open)
                        {
                            int slaveCount = 0;
                            // Auto mode tries each up adapter other than the auto entry in turn
                            // and keeps the first whose scan finds at least one slave. An adapter
                            // that opens but finds none is closed and its handle reset before the
                            // next try. If none succeeds, only the last exception caught is
                            // reported.
                            if (Configuration == "auto")
                            {
                                bool ok = false;
                                Exception openException = null;

                                // Try to get the correct adapter, but handle a case where an
                                // adapter is connected, but nothing is online.
                                var config = new PCEcatGatewayConfiguration();
                                foreach (var adapter in config.Interfaces)
                                {
                                    if (adapter.Id != "auto" && adapter.Up)
                                    {
                                        try
                                        {
                                            slaveCount = StartNetwork(adapter.Id);
                                            if (slaveCount > 0)
                                            {
                                                ok = true;
                                                break;
                                            }
                                            else
                                            {
                                                string iMestReply = string.Empty;
                                                WinECAT.CloseProtocol(_handle, ref iMestReply);
                                                _handle = INVALID_HANDLE;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            openException = e;
                                        }
                                    }
                                }

                                if (!ok)
                                {
                                    if (openException != null)
                                        throw new ApplicationException(string.Format(Resources.StrFailedToDetectConnectedDevices_0_, openException.Message), openException);
                                    throw new ApplicationException("Failed to detect connected devices.");
                                }
                            }
                            else
                            {
                                slaveCount = StartNetwork(Configuration);
                            }

                            NetworkScanned = true;

                            // Slave indexes run from 0 to slaveCount - 1, and each device is
                            // created from that slave's vendor ID, product code and position.
                            for (ushort i = 0; i < slaveCount; i++)
                            {
                                // Load slave information.
                                WinECAT.SlaveDataNet_t slaveInfo = new WinECAT.SlaveDataNet_t();
                                WinECAT.EcatGetSlave(_handle, i, ref slaveInfo);
                                
                                // Create the device.
                                var device = CreateDevice(slaveInfo.VendorID, slaveInfo.ProductCode, slaveInfo.Position, oc);

                                Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>> properties
                                    = new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>();
                                
                                // Get any axis mapping info if t's a drive
                                int baseAxis = -1;
                                int numAxes = 0;
                                // Control and status word properties are added only when the axis
                                // query returns 0 and reports at least one axis.
                                if (WinECAT.EcatGetSlaveAxisCount(_handle, i, ref baseAxis, ref numAxes) == 0 && numAxes > 0)
                                {
                                    // Add the control and status words as properties if the slave is a drive.
                                    for (int axis = baseAxis; axis < baseAxis + numAxes; axis++)
                                    {
                                        List<IIntelligentDeviceProperty> ctrlProps = new List<IIntelligentDeviceProperty>();
                                        ctrlProps.Add(new DeviceProperty_CtrlStatusWord("CONTROL_WORD", "CONTROL_WORD",
                                            string.Format("Axis({0})", axis), axis, true));
                                        ctrlProps.Add(new DeviceProperty_CtrlStatusWord("STATUS_WORD", "STATUS_WORD",
                                            string.Format("Axis({0})", axis), axis, false));

                                        // Axes are numbered from baseAxis: with baseAxis 4 and
                                        // numAxes 2, axes 4 and 5 map to child indexes 0 and 1. An
                                        // index past the last child, a null child, or a device
                                        // with no children falls back to the device itself as the
                                        // key.
                                        IRemoteDeviceModule key = device;
                                        if (device.Children != null)
                                        {
                                            int childIndex = axis - baseAxis;
                                            var child = (childIndex >= 0) && (childIndex < device.Children.Count()) ?
                                                        device.Children.ElementAt(childIndex) :
                                                        device;
                                            key = child ?? device;
                                        }
                                        // Axes that resolve to the same key, for example when
                                        // there are more axes than children, share one list.
                                        properties[key] = properties.ContainsKey(key) ? properties[key].Concat(ctrlProps).ToList() : ctrlProps;
                                    }
                                }

                                // VID and PID come first in the device's own list. Each lambda
                                // captures this iteration's slaveInfo, so every device reports its
                                // own IDs, formatted to four hex digits, for example a VendorID of
                                // 0x1A reads as 0x001A.
                                List<IIntelligentDeviceProperty> slaveProps = new List<IIntelligentDeviceProperty>();
                                slaveProps.Add(new IntelligentDeviceProperty(
                                    "VID",
                                    Localizable.StrVendorID, "DeviceInfo", "VendorID",
                                    () => (string.Format("0x{0:X4}", slaveInfo.VendorID))));
                                slaveProps.Add(new IntelligentDeviceProperty(
                                    "PID",
                                    Localizable.StrProductCode, "DeviceInfo", "ProductID",
                                    () => (string.Format("0x{0:X4}", slaveInfo.ProductCode))));

                                if (properties.ContainsKey(device))
                                {
                                    // Append any properties already existing for this device (from create) after the device information.
                                    slaveProps.AddRange(properties[device]);
                                }
                                
                                // Overwrites the device entry with the combined list, so control
                                // words keyed on the device itself end up after VID and PID rather
                                // than being lost.
                                properties[device] = slaveProps;
                                
                                AddDevice(device, properties);
                            }

                            // Checked only after every slave is added, so the devices stay
                            // registered even though this failure is then raised as a gateway
                            // error.
                            if (NetworkState < 2)
                                throw new Exception("Failed to set network to Pre-operational state.");
                        }
                    }
                    catch (Exception e)
                    {
                        // Log failure and flag not initialized.
                        RaiseError(e.Message, LogMessageType.Error, true);
                    }
                    
                    // Start background update mechanism.
                    BeginBackgroundUpdate();
                }
            }
        }

        /// <summary>
        /// Read-only property for one axis' control or status word. Value is 0 until Update
        /// succeeds, the setter ignores assignments, and in-place editing and auto update are both
        /// reported off.
        /// </summary>
        private class DeviceProperty_CtrlStatusWord : NotifyPropertyChangedBase, IIntelligentDeviceProperty
        {
            private int _axis;
            private bool _isCtrlWord;
            private int _value;
            private int _refCount;

            public DeviceProperty_CtrlStatusWord(string displayName, string id, string groupName, int axis, bool isCtrlWord)
            {
                DisplayName = displayName;
                ID = id;
                GroupName = groupName;
                
                _axis = axis;
                _isCtrlWord = isCtrlWord;
            }

            public string DisplayName { get; }

            public string ID { get; }

            public string GroupName { get; }

            public object Value
            {
                get { return (_value); }
                set { }
            }

            public bool SupportsInPlaceEdit
            {
                get { return (false); }
            }

            public bool HasValue
            {
                get { return (true); }
            }

            public bool IsVisible
            {
                get { return (true); }
            }

            public bool Showable
            {
                get { return true; }
            }

            public IIntelligentDevicePropertyEditor Editor
            {
                get { return null; }
            }

            public bool AutoUpdate
            {
                get { return false; }
            }
            
            public void AddRef()
            {
                Interlocked.Increment(ref _refCount);
            }

            /// <summary>
            /// Shares the reference count with AddRef; when Dispose brings the count to 0, the axis
            /// and the cached value are set back to 0.
            /// </summary>
            public void Dispose()
            {
                if (Interlocked.Decrement(ref _refCount) == 0)
                {
                    _axis = 0;
                    _value = 0;
                }
            }

            /// <summary>
            /// Reads both words for the axis in one call and keeps the one this property stands
            /// for; on a nonzero return the previous value is kept.
            /// </summary>
            public void Update(ICommunicationsContext context)
            {
                int ctrlWord = 0;
                int statWord = 0;

                if (WinECAT.EcatGetAxisData(_axis, ref ctrlWord, ref statWord) == 0)
                {
                    if (_isCtrlWord)
                        _value = ctrlWord;
                    else
                        _value = statWord;
                }
            }
        }


        /// <summary>
        /// Opens the protocol on the named adapter, storing the new handle in _handle, then
        /// rescans, asks for state 2 and returns the slave count. A nonzero result from the open
        /// throws with the library's reply text.
        /// </summary>
        private int StartNetwork(string adapterName)
        {
            // Log event.
            CancelableOperation.Progress.LogMessage(string.Format(Resources.StrEtherCATNetworkStartupOnAdapter_0_, adapterName));
            
            // Start the EtherCAT network.
            string iMestReply = string.Empty;
            if (WinECAT.OpenProtocol(adapterName, ref _handle, ref iMestReply) != 0)
            {
                throw new Exception(string.Format(Resources.StrProtocolFailedToInitializeWithStatus_0_, iMestReply));
            }

            // Log event.
            CancelableOperation.Progress.LogMessage(Resources.StrEtherCATNetworkScanning_);

            // Do the scan to get the cycle time.
            WinECAT.RescanEcatNetwork(_handle);

            // Put network into pre-operational state.
            NetworkState = 2;

            // Get number of slaves.
            ushort slaveCount = 0;
            WinECAT.EcatGetSlaveCount(_handle, ref slaveCount);

            return slaveCount;
        }

        public int Handle { get { return (_handle); } }

        #endregion

        
        #region WinECAT network management

        /// <summary>
        /// The getter queries the master on every read and gives -1 when no handle is open or the
        /// query fails. The setter does nothing without a handle or when the state already matches;
        /// otherwise it sends the request and then raises PropertyChanged for NetworkState.
        /// </summary>
        public int NetworkState
        {
            get
            {
                ushort state = 0;
                if (_handle == INVALID_HANDLE || WinECAT.GetProtocolMasterState(_handle, ref state) != 0)
                    return -1;

                return state;
            }
            set
            {
                if (_handle != INVALID_HANDLE && value != NetworkState)
                {
                    // Log event.
                    CancelableOperation.Progress.LogMessage(Resources.StrChangingEtherCATNetworkState_);

                    // Set the new network state.
                    WinECAT.SetProtocolMasterState(_handle, value, 0);
                    NotifyPropertyChanged("NetworkState");
                }
            }
        }

        #endregion

        #region WinECAT SDO access

        /// <summary>
        /// Spin lock over _busy with priority: the caller counts itself as waiting, takes the flag
        /// with CompareExchange, then releases it and retries if any higher slot has a waiter. For
        /// example, a reader holding the flag while the write counter is 1 lets go so the writer
        /// can take it. The wait throws OperationCanceledException when the handle closes, the
        /// state drops below 2, or a forced cancel arrives; these checks run only while the flag is
        /// busy.
        /// </summary>
        public void AcquireSdoChannel(ICommunicationsContext context, bool forWrite)
        {
            int writeIndex = forWrite ? 1 : 0;

            // Mark that we are waiting with a request of the given priority.
            try
            {
                Interlocked.Increment(ref _prioritiesWaitingCounters[writeIndex]);

                // Wait until the channel is taken and no higher priority is waiting.
                bool canTakeLock = false;
                while (!canTakeLock)
                {
                    // Wait until the channel is free.
                    while (Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
                    {
                        Thread.Sleep(1);
                        if (_handle == INVALID_HANDLE || NetworkState < 2)
                        {
                            throw new OperationCanceledException();
                        }

                        if (context.Cancel && ((context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced))
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    // Channel taken, so now check to see if we have a higher priority waiting.
                    canTakeLock = true;
                    for (int i = writeIndex + 1; canTakeLock && i < _prioritiesWaitingCounters.Length; i++)
                    {
                        canTakeLock = (_prioritiesWaitingCounters[i] == 0);
                    }

                    // Something of higher priority is waiting, so release the lock and try again.
                    if (!canTakeLock)
                    {
                        ReleaseSdoChannel();
                    }
                }
            }
            finally
            {
                // Runs on success and on cancellation alike, so a waiter never leaves its counter
                // raised.
                Interlocked.Decrement(ref _prioritiesWaitingCounters[writeIndex]);
            }
        }

        /// <summary>
        /// Clears the flag without checking who holds it, so only the caller that acquired the
        /// channel should call this.
        /// </summary>
        public void ReleaseSdoChannel()
        {
            Interlocked.Exchange(ref _busy, 0);
        }

        #endregion

        #region XML documentation members

        /// <summary>
        /// Loads saved settings into devices already found on the network: each device element is
        /// matched by its name attribute against DisplayName, and elements with no match are
        /// skipped. Every component of a matched device reads the whole device element, and each
        /// module element is matched by its module id to a child's DisplayName before that child's
        /// components read it.
        /// </summary>
        public override void FromXml(XElement element)
        {
            var devices = element.Elements(_keyDevice);
            if (devices != null && devices.Any())
            {
                for (int d = 0; d < devices.Count(); d++)
                {
                    string deviceName = devices.ElementAt(d).GetAttributeValueOrDefault(_keyName, default(string));
                    uint deviceVid = devices.ElementAt(d).GetAttributeValueOrDefault(_keyVendorId, 0u);
                    uint deviceProductId = devices.ElementAt(d).GetAttributeValueOrDefault(_keyProductId, 0u);
                    var device = Devices.FirstOrDefault(n => n.DisplayName == deviceName);

                    if (device != null)
                    {
                        //function to load device component data
                        foreach (var c in device.Components)
                        {
                            c.FromXml(devices.ElementAt(d));
                        }

                        // A device element without a modules element leaves modules null, which
                        // skips the module loop.
                        var modules = devices.ElementAt(d).Element(_keyModules)?.Elements(_keyModule);
                        if (modules != null)
                        {
                            foreach (var m in modules)
                            {
                                string moduleId = m.GetAttributeValueOrDefault(_keyModuleId, "");

                                var o = device.Children.FirstOrDefault(x => x.DisplayName == moduleId);
                                if (o == null)
                                    continue;

                                foreach (var component in o.Components)
                                {
                                    component.FromXml(m);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
