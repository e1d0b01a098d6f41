using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Drive control of an EtherCAT drive reached through the controller's EtherCAT module. The
    /// medium counts as available while the controller is connected.
    /// </summary>
    public class DriveControl_EtherCAT : IDriveControl, IDataMediumState
    {
        private IIntelligentDevice _device;
        private IControllerModuleControl _moduleControl;
        private IController _controller;
        private DriveExtension_EtherCATDescriptor _descriptor;
        private string _fwVersion;
        private int _restartTimeoutMS;
        private Dictionary<Drive, DriveData> _devices = new Dictionary<Drive, DriveData>();

        private class DriveData
        {
            public uint _address;
            public ModuleState _state;
            public string _fwVersion;
        }

        public DriveControl_EtherCAT(IIntelligentDevice device, IControllerModuleControl moduleControl, IController controller, DriveExtension_EtherCATDescriptor descriptor, string fwVersion, int restartTimeoutMS)
        {
            this._device = device;
            this._moduleControl = moduleControl;
            this._controller = controller;
            this._descriptor = descriptor;
            this._fwVersion = fwVersion;
            this._restartTimeoutMS = restartTimeoutMS;
        }

        #region IDataMediumState Members

        public bool IsAvailable
        {
            get { return this._controller != null && this._controller.IsConnected; }
        }

        #endregion

        #region IDriveControl Members

        public uint Address(Drive drive)
        {
            return this._devices[drive]._address;
        }

        /// <summary>
        /// A drive initialized again keeps its first address and state; only the connection state
        /// is refreshed.
        /// </summary>
        public void Initialize(Drive drive, uint address, ModuleState state, string fwVersion, ICommunicationsContext context)
        {
            if (!this._devices.ContainsKey(drive))
            {
                this._devices[drive] = new DriveData() { _address = address, _state = state, _fwVersion = fwVersion ?? this._fwVersion };
            }
            if (this._devices[drive]._state != null)
            {
                this._devices[drive]._state.UpdateIsConnected(this.IsAvailable);
            }
        }

        public void Release(Drive drive)
        {
            this._devices.Remove(drive);
        }

        /// <summary>
        /// The controller gives no drive reset command for EtherCAT drives here.
        /// </summary>
        public bool SupportsReset(Drive drive)
        {
            return false;
        }

        public IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, string processDisplayName, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Waits until the device drops off the bus, then the restart time, then until it is back
        /// online. A failed online check ends a wait early.
        /// </summary>
        public IDisposable DriveResetWaitOnOff(Drive drive, ICommunicationsContext context)
        {
            if (drive == null) throw new InvalidOperationException();

            DriveData driveData = this._devices[drive];
            if (driveData._state != null)
            {
                driveData._state.UpdateIsConnected(false);
            }
            int slot = this._moduleControl.Module.Slot;
            bool online = true;
            while (online && !context.Cancel)
            {
                if (!ETHERCAT.ExecuteIsSlaveOnline(this._controller.CommandQueue, slot, this._device.Address, out online, context)) break;
                Thread.Sleep(10);
            }

            CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));
            if (this._restartTimeoutMS > 0)
                Thread.Sleep(this._restartTimeoutMS);
            context.CheckForCancelAndThrow();

            online = false;
            while (!online && !context.Cancel)
            {
                if (!ETHERCAT.ExecuteIsSlaveOnline(this._controller.CommandQueue, slot, this._device.Address, out online, context)) break;
                if (!online) Thread.Sleep(1000);
            }
            if (driveData._state != null)
            {
                driveData._state.UpdateIsConnected(online);
            }
            return null;
        }

        /// <summary>
        /// Polls the flag once a second after the restart time until it reads back as 0.
        /// </summary>
        public IDisposable DriveResetReadFlag(Drive drive, DriveValue flag, ICommunicationsContext context)
        {
            if (drive == null) throw new InvalidOperationException();

            CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));
            if (this._restartTimeoutMS > 0)
                Thread.Sleep(this._restartTimeoutMS);
            context.CheckForCancelAndThrow();

            while (!context.Cancel)
            {
                flag.Value.State = ValueState.Invalid;
                drive.DataLink.TryReadObjectValue(flag, context, 3);
                if (flag.Value.State == ValueState.OK && flag.Value.DisplayValue == "0")
                    break;

                context.CheckForCancelAndThrow();
                Thread.Sleep(1000);
            }
            return null;
        }

        public void DriveReconnect(Drive drive, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        public IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        public void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        public void DriveTransferFile(Drive drive, string remoteFileName, string localFileName, ICommunicationsContext oc)
        {
            throw new NotSupportedException();
        }

        public IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText)
        {
            throw new NotSupportedException();
        }

        public System.IO.Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
