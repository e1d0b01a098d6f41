using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// An EtherCAT slave on a module, as the bus reports it: its identity, its catalogue template,
    /// the profiles the controller knows for it, its ports and its CoE objects. Drives derive from
    /// it and add their axes as children.
    /// </summary>
    internal class EtherCATDevice : IntelligentDeviceBase<EtherCATModuleControl, IIntelligentDevice>
    {
        /// <summary>
        /// The four ports of an EtherCAT slave controller.
        /// </summary>
        public enum Port
        {
            P0,
            P1,
            P2,
            P3
        }

        /// <summary>
        /// The bits of a drive's status word (CiA 402).
        /// </summary>
        [Flags]
        public enum StatusFlags : ushort
        {
            None = 0,
            _00_ReadyToSwitchOn = 0x0001,
            _01_SwitchedOn = 0x0002,
            _02_OperationEnabled = 0x0004,
            _03_Fault = 0x0008,
            _04_VoltageEnabled = 0x0010,
            _05_QuickStop = 0x0020,
            _06_SwitchOnDisabled = 0x0040,
            _07_Warning = 0x0080,
            _08_ManufacturerSpecific = 0x0100,
            _09_Remote = 0x0200,
            _10_TargetReached = 0x0400,
            _11_InternalLimitActive = 0x0800,
            _12_OperationModeSpecific = 0x1000,
            _13_OperationModeSpecific = 0x2000,
            _14_ManufacturerSpecific = 0x4000,
            _15_ManufacturerSpecific = 0x8000,
        }

        /// <summary>
        /// The bits of a drive's control word (CiA 402).
        /// </summary>
        [Flags]
        public enum ControlFlags : ushort
        {
            None = 0,
            _00_SwitchOn = 0x0001,
            _01_EnableVoltage = 0x0002,
            _02_QuickStop = 0x0004,
            _03_EnableOperation = 0x0008,
            _04_OperationModeSpecific = 0x0010,
            _05_OperationModeSpecific = 0x0020,
            _06_OperationModeSpecific = 0x0040,
            _07_FaultReset = 0x0080,
            _08_Halt = 0x0100,
            _09_OperationModeSpecific = 0x0200,
            _10_Reserved = 0x0400,
            _11_ManufacturerSpecific = 0x0800,
            _12_ManufacturerSpecific = 0x1000,
            _13_ManufacturerSpecific = 0x2000,
            _14_ManufacturerSpecific = 0x4000,
            _15_ManufacturerSpecific = 0x8000,
        }

        /// <summary>
        /// The ESC's DL status register; bits 9, 11, 13 and 15 tell whether ports 0 to 3 communicate.
        /// </summary>
        private const uint _escDLStatus = 0x0110;
        /// <summary>
        /// The ESC's error counters (0x0300 to 0x0313); writing to the first resets them all.
        /// </summary>
        private const uint _escErrorCounters = 0x0300;

        private DeviceInfo_t _device;
        private Template_t _template;
        private ushort? _dlStatus;
        private ProfileInfo_t _profile;
        private bool _profileRead;
        private State_e? _state;
        private EtherCAT_CoE_InfoService _infoService;

        /// <summary>
        /// Creates the device from what the bus reports. A drive looks its template up itself once
        /// its axes exist, so it passes false for <paramref name="initTemplate"/>.
        /// </summary>
        public EtherCATDevice(EtherCATModuleControl moduleControl, DeviceInfo_t device, bool initTemplate)
            : base(moduleControl)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));

            AddInterconnectionInfo(EtherCATModuleControl.iiIN_OUT);

            Position = Address = device.position;
            VendorID = device.vendorID;
            ProductID = device.productID;
            ProductName = device.productName;

            if (initTemplate)
                InitTemplate();
        }

        #region Identity

        /// <summary>
        /// What the bus reported for the device.
        /// </summary>
        public DeviceInfo_t Device
        {
            get { return _device; }
        }

        /// <summary>
        /// The slot of the module the device is on.
        /// </summary>
        public int Slot
        {
            get { return ModuleControl.Module.Slot; }
        }

        /// <summary>
        /// The configured station alias.
        /// </summary>
        public uint Alias
        {
            get { return _device.alias; }
        }

        /// <summary>
        /// The catalogue template of the device; null when the catalogue has none.
        /// </summary>
        public Template_t Template
        {
            get { return _template; }
            private set
            {
                if (_template != value)
                {
                    _template = value;
                    NotifyPropertyChanged(nameof(Template));
                }
            }
        }

        /// <summary>
        /// Looks the device's template up in the catalogue and takes its pictures and outline.
        /// </summary>
        protected void InitTemplate()
        {
            Template = EtherCATDeviceCatalog.GetDeviceInfo(VendorID, ProductID, IsDrive ? TemplateOptions_e.Drive : TemplateOptions_e.None);
            if (_template != null)
            {
                SmallImageKey = EtherCATDeviceCatalog.FileResourceKey(_template.SmallImagePath);
                BigImageKey = EtherCATDeviceCatalog.FileResourceKey(_template.BigImagePath);
                ConnectorsInfo = _template.Geometry != null ? _template.Geometry.Connectors : null;
            }
        }

        public override string HelpKeyword
        {
            get { return @"MotionPerfect/EtherCAT_Device_Info"; }
        }

        #endregion

        #region Profiles

        /// <summary>
        /// The profiles the controller knows for the device's vendor and product; null while
        /// either is unknown.
        /// </summary>
        public IEnumerable<ProfileInfo_t> Profiles
        {
            get
            {
                if (VendorID == null || ProductID == null)
                    return null;
                return EtherCATStaticData.GetProfiles(VendorID.Value, ProductID.Value, null);
            }
        }

        /// <summary>
        /// The profile number the controller runs the node with (NODE_PROFILE); null when it
        /// cannot be read.
        /// </summary>
        public virtual int? ProfileNo
        {
            get
            {
                string value = null;
                if (GetValueInContext((ICommunicationsContext context, ref string val) =>
                        SystemVariable.ExecuteGet(ModuleControl.Module.Controller.CommandQueue, string.Format("NODE_PROFILE({0},{1})", Slot, Position), out val, context),
                        ref value) &&
                    int.TryParse(value, out int profileNo))
                    return profileNo;
                return null;
            }
        }

        /// <summary>
        /// The profile the node runs with, read once until <see cref="InvalidateProfile"/>; a
        /// negative profile number matches the device's profile whatever its number.
        /// </summary>
        public virtual ProfileInfo_t Profile
        {
            get
            {
                if (!_profileRead)
                {
                    var profiles = Profiles;
                    var profileNo = ProfileNo;
                    if (profiles != null && profileNo != null)
                    {
                        _profile = profiles.FirstOrDefault(p => p.Match(VendorID.Value, ProductID.Value, profileNo >= 0 ? profileNo : null));
                        _profileRead = true;
                    }
                }
                return _profile;
            }
        }

        /// <summary>
        /// Forgets the profile read, after the profiles or the node's configuration changed.
        /// </summary>
        public virtual void InvalidateProfile()
        {
            _profile = null;
            _profileRead = false;
            NotifyPropertyChanged(nameof(ProfileNo));
            NotifyPropertyChanged(nameof(Profile));
        }

        #endregion

        #region CoE

        /// <summary>
        /// The CoE object information of the device.
        /// </summary>
        public EtherCAT_CoE_InfoService InfoService
        {
            get { return _infoService ?? (_infoService = new EtherCAT_CoE_InfoService(this)); }
        }

        /// <summary>
        /// Starts the CoE object information afresh, after its details or categories were imported.
        /// </summary>
        public void RefreshInfoService()
        {
            _infoService = new EtherCAT_CoE_InfoService(this);
            NotifyPropertyChanged(nameof(InfoService));
            NotifyPropertyChanged(nameof(ProductName));
        }

        #endregion

        #region State and ports

        /// <summary>
        /// The slave's state, as last read; null before.
        /// </summary>
        public State_e? State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged(nameof(State));
                }
            }
        }

        /// <summary>
        /// Asks the master to bring the slave into <paramref name="state"/>, then reads the state
        /// the slave reports.
        /// </summary>
        public void ForceState(State_e state, ICommunicationsContext context)
        {
            var commandQueue = ModuleControl.Module.Controller.CommandQueue;
            if (!ExecuteLowLevel(commandQueue, context, true, Functions.EC_SET_SLAVE_STATE, Slot, Position, (int)state))
                throw new ApplicationException(context.ErrorStringOrCancelReason());
            UpdateState(context);
        }

        /// <summary>
        /// Reads the slave's state; false when it cannot be read.
        /// </summary>
        public bool UpdateState(ICommunicationsContext context)
        {
            if (ExecuteGetSlaveState(ModuleControl.Module.Controller.CommandQueue, Slot, Position, out State_e state, context))
            {
                State = state;
                return true;
            }
            State = null;
            return false;
        }

        /// <summary>
        /// Whether the port communicates, as last read by <see cref="UpdatePortStatus"/>.
        /// </summary>
        public bool IsPortOpen(Port port)
        {
            return _dlStatus.HasValue && (_dlStatus.Value & (1 << (9 + 2 * (int)port))) != 0;
        }

        /// <summary>
        /// Reads which ports communicate; false when the register cannot be read.
        /// </summary>
        public bool UpdatePortStatus(ICommunicationsContext context)
        {
            if (ExecuteGetESCValue(ModuleControl.Module.Controller.CommandQueue, Slot, Position, _escDLStatus, out ushort value, context))
            {
                _dlStatus = value;
                NotifyPropertyChanged("Ports");
                return true;
            }
            _dlStatus = null;
            NotifyPropertyChanged("Ports");
            return false;
        }

        /// <summary>
        /// Resets the slave's error counters when <paramref name="remoteReset"/> is set; the
        /// device's own error log is cleared by the caller.
        /// </summary>
        public override void ResetErrorCounters(bool remoteReset, ICommunicationsContext oc)
        {
            base.ResetErrorCounters(remoteReset, oc);
            if (remoteReset && !ExecuteSetESCValue(ModuleControl.Module.Controller.CommandQueue, Slot, Position, _escErrorCounters, (ushort)0, oc))
                throw new ApplicationException(oc.ErrorStringOrCancelReason());
        }

        /// <summary>
        /// A slave that is not operational while the network is reports an error.
        /// </summary>
        public override void CheckRemoteError(ICommunicationsContext context)
        {
            if (!UpdateState(context))
                return;
            if (ModuleControl.MasterState == State_e.Operational && State != State_e.Operational)
                RaiseError(string.Format("SLOT({0}) {1}", Slot, Position), EtherCATStateConverter.StateToString(State), null, LogMessageType.Warning);
        }

        public override void UpdateDeviceError()
        {
            CancelableOperation.ExecuteInThread(oc => CheckRemoteError(oc), new SimpleCommunicationsContext(), 500);
        }

        #endregion

        #region Extension, tool window and diagram

        protected override void CreateDeviceExtensionCore()
        {
            if (VendorID == null || ProductID == null)
                return;
            try
            {
                DeviceExtension = IntelligentDeviceExtensionRegistry.CreateDeviceExtension(
                    KnownModuleIDs.ModuleEtherCAT,
                    VendorID.Value,
                    ProductID.Value,
                    this,
                    ModuleControl,
                    ModuleControl.Module.Controller,
                    null);
            }
            catch (Exception e)
            {
                // A failed creation leaves the device without an extension.
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
            }
        }

        public override object ContextMenu
        {
            get
            {
                if (base.ContextMenu == null)
                    base.ContextMenu = EtherCATResourceDictionary.Instance[@"cmIntelligentDevice"];
                return base.ContextMenu;
            }
            protected set { base.ContextMenu = value; }
        }

        public override IToolControl OpenToolWindow(FrameworkElement sender)
        {
            var address = new EtherCATDeviceAddress(Slot, Address);
            return MPSingletons.MainWindow.OpenToolWindow(DeviceDialog.EtherCATDeviceControl.Factory.CreateRefName(address.combinedAddress), true);
        }

        #endregion
    }
}
