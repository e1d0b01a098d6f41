using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade
{
    /// <summary>
    /// Builds the firmware (DSP) or FPGA upgrade: choose devices (only on a network of several
    /// devices of the same kind), warning, choose the file, load it, send it to each device, reconnect,
    /// done. Any failure or abort ends on the done step.
    /// </summary>
    internal class FirmwareUpgradeBuilder : FunctionBuilder
    {
        private readonly bool _isDsp;
        private readonly FirmwareDescriptor _descriptor;
        private readonly IEnumerable<Drive> _drives;

        public FirmwareUpgradeBuilder(bool isDsp, FirmwareDescriptor descriptor, IEnumerable<Drive> drives)
        {
            _isDsp = isDsp;
            _descriptor = descriptor;
            _drives = drives;
        }

        public override IFunctionState Build(Function owner)
        {
            if (!(owner is FirmwareUpgrade))
                throw new ArgumentException("owner");

            FirmwareUpgrade upgrade = owner as FirmwareUpgrade;
            upgrade.Initialize(_isDsp, _descriptor, _drives);

            var states = new List<IFunctionState>();
            if (upgrade.IsMultiDeviceNetwork)
            {
                states.Add(new State_ChooseDevices(upgrade));
            }
            states.Add(new State_Prepare(upgrade));
            states.Add(new State_Initialize(upgrade));
            states.Add(new State_Load(upgrade));
            states.AddRange(upgrade.Devices.Select(target => new State_Send(upgrade, target)));
            states.Add(new State_Reconnect(upgrade));
            IFunctionState state_done = new State_Done(upgrade);
            states.Add(state_done);

            for (int i = 0; i < states.Count; i++)
            {
                states[i].Connect(i > 0 ? states[i - 1] : null, i + 1 < states.Count ? states[i + 1] : null, state_done);
            }

            return states[0];
        }
    }

    public class FirmwareUpgrade : Function
    {
        private FirmwareDescriptor _descriptor;
        private string _fileName;
        private IDriveFirmwareFile _firmwareFile;
        private readonly Dictionary<Drive, IDisposable> _bootstrapped = new Dictionary<Drive, IDisposable>();

        public FirmwareUpgrade(bool loadDsp, Drive drive, FirmwareDescriptor descriptor, IEnumerable<Drive> drives)
            : base(drive, new FirmwareUpgradeBuilder(loadDsp, descriptor, drives))
        {
        }

        internal void Initialize(bool isDsp, FirmwareDescriptor descriptor, IEnumerable<Drive> drives)
        {
            IsDSP = isDsp;
            _descriptor = descriptor;
            Devices = drives.Select(d => new Target(d)).ToList();
        }

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Firmware_Upgrade"; }
        }

        /// <summary>
        /// True for the firmware (DSP) image, false for the FPGA image.
        /// </summary>
        public bool IsDSP { get; private set; }

        /// <summary>
        /// The devices that the image can go to; when there are several the user chooses.
        /// </summary>
        public IList<Target> Devices { get; private set; }

        public bool IsMultiDeviceNetwork
        {
            get { return Devices != null && Devices.Count > 1; }
        }

        public string ProcedureName { get { return _descriptor.ProcedureName; } }
        public string FileNameFilter { get { return _descriptor.FileNameFilter; } }
        public string WarningShort { get { return _descriptor.WarningShort; } }
        public string WarningLong { get { return _descriptor.WarningLong; } }
        public string MessageOnSuccess { get { return _descriptor.MessageOnSuccess; } }

        public string MessageOnFailure
        {
            get { return string.IsNullOrEmpty(LastError) ? _descriptor.MessageOnFailure : _descriptor.MessageOnFailure + Environment.NewLine + LastError; }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Loads the chosen image through the drive that started the upgrade.
        /// </summary>
        public void LoadFile(ICommunicationsContext context)
        {
            ReleaseFile();
            _firmwareFile = Module.Drive.CtlLoadFirmware(IsDSP, FileName, context);
        }

        public void SetDeviceToBootstrap(Drive device, ICommunicationsContext context)
        {
            var resume = device.CtlBootstrap(context, ProcedureName);
            if (resume != null)
            {
                _bootstrapped[device] = resume;
            }
        }

        /// <summary>
        /// Sends the loaded image to the device, then ends its bootstrap mode.
        /// </summary>
        public void SendToDevice(Drive device, ICommunicationsContext context)
        {
            try
            {
                device.CtlSendFirmware(_firmwareFile, _descriptor.FileNameOnDevice, _descriptor.Password, null, _descriptor.DeviceNeedsRestart, context);
            }
            finally
            {
                IDisposable resume;
                if (_bootstrapped.TryGetValue(device, out resume))
                {
                    _bootstrapped.Remove(device);
                    resume.Dispose();
                }
            }
        }

        /// <summary>
        /// Reconnects the devices the image went to, unless they restart by themselves.
        /// </summary>
        public void ReconnectDevices(ICommunicationsContext context)
        {
            if (_descriptor.DeviceAutoRestarts)
            {
                return;
            }

            foreach (var target in Devices.Where(t => !IsMultiDeviceNetwork || t.IsSelected))
            {
                context.CheckForCancelAndThrow();
                target.Device.CtlReconnect(context);
            }
        }

        private void ReleaseFile()
        {
            if (_firmwareFile != null)
            {
                _firmwareFile.Dispose();
                _firmwareFile = null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            ReleaseFile();
            foreach (var resume in _bootstrapped.Values)
            {
                resume.Dispose();
            }
            _bootstrapped.Clear();
        }

        /// <summary>
        /// A device the image can go to; IsSelected is the user's choice.
        /// </summary>
        public class Target : NotifyPropertyChangedBase
        {
            private bool _isSelected = true;

            public Target(Drive device)
            {
                Device = device;
            }

            public Drive Device { get; private set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The warning step.
    /// </summary>
    class State_Prepare : FunctionState<FirmwareUpgrade>
    {
        public State_Prepare(FirmwareUpgrade owner)
            : base(owner)
        {
        }
    }

    /// <summary>
    /// The file choice: Next needs an existing file.
    /// </summary>
    class State_Initialize : FunctionState<FirmwareUpgrade>
    {
        public State_Initialize(FirmwareUpgrade owner)
            : base(owner)
        {
        }

        public override bool CanMoveNext
        {
            get { return base.CanMoveNext && !string.IsNullOrEmpty(Owner.FileName) && File.Exists(Owner.FileName); }
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FileName")
            {
                NotifyPropertyChanged("CanMoveNext");
            }
        }
    }

    class State_Load : AutoBackgroundFunctionState<FirmwareUpgrade>
    {
        public State_Load(FirmwareUpgrade owner)
            : base(owner)
        {
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            Owner.LoadFile(context);
        }
    }

    class State_Reconnect : AutoBackgroundFunctionState<FirmwareUpgrade>
    {
        public State_Reconnect(FirmwareUpgrade owner)
            : base(owner)
        {
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            Owner.ReconnectDevices(context);
        }
    }

    /// <summary>
    /// The last step; it shows the success or failure message.
    /// </summary>
    class State_Done : FunctionState<FirmwareUpgrade>
    {
        public State_Done(FirmwareUpgrade owner)
            : base(owner)
        {
        }

        public override bool CanMoveBack
        {
            get { return false; }
        }
    }
}
