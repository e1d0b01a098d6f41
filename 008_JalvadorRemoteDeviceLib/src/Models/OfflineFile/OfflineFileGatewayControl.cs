/*
 * Implements IDriveControl for the offline file gateway, where nearly every drive operation is
 * refused: bootstrap, reset, firmware load and send, and file transfer throw, SupportsReset
 * reports false, and memory reads return null. Drives are registered through Initialize into a
 * dictionary keyed by drive, which Address reads and Release removes from. Each Initialize call
 * reruns Update, which marks every registered drive connected and refreshes its restart flag, and
 * DriveReconnect forwards to the gateway's Restart.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Models.PCEcat;

namespace Jalvador.RemoteDeviceLib.Models.OfflineFile
{
    internal class OfflineFileGatewayControl : IDriveControl
    {
        /// <summary>
        /// Gateway given at construction; its PropertyChanged event is subscribed in the
        /// constructor, and Restart is the only gateway operation called from this class.
        /// </summary>
        private OfflineFileRemoteDeviceGateway _gateway;
        
        public OfflineFileGatewayControl(OfflineFileRemoteDeviceGateway gateway)
        {
            _gateway = gateway;
            _gateway.PropertyChanged += OnGatewayPropertyChanged;
        }

        private void OnGatewayPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Walks all registered drives: a drive with a ModuleState is reported as connected, and a
        /// drive carrying a Component_State has UpdateNeedsRestart called with null; either step is
        /// skipped when its part is absent, so a drive registered with a null state still gets the
        /// restart call.
        /// </summary>
        private void Update()
        {
            // Update connection state of any registered devices.
            foreach (var dev in _devices.Values)
            {
                if (dev._state != null)
                {
                    dev._state.UpdateIsConnected(true);
                }

                var driveComponentState = dev._drive.GetComponent<Component_State>();
                if (driveComponentState != null)
                {
                    driveComponentState.UpdateNeedsRestart(null);
                }
            }
        }

        /// <summary>
        /// Per-drive record built once in Initialize and held in _devices until Release.
        /// </summary>
        private class DriveData
        {
            // Take a reference to the drive object.
            public Drive _drive;

            // Intelligent device information.
            public ModuleState _state;

            // Data/informatio about device.
            public string _fwVersion;

            // Address of the device.
            public uint _address;
        }

        /// <summary>
        /// Keyed by the drive object itself, so each drive has at most one record, and every lookup
        /// needs the same instance that was passed to Initialize.
        /// </summary>
        private Dictionary<Drive, DriveData> _devices = new Dictionary<Drive, DriveData>();

        #region Information

        /// <summary>
        /// Returns the address stored at Initialize; the dictionary indexer throws
        /// KeyNotFoundException for a drive that was never initialized or was already released.
        /// </summary>
        public uint Address(Drive drive)
        {
            return _devices[drive]._address;
        }

        public bool SupportsReset(Drive drive)
        {
            // Resetting is not supported
            return false;
        }


        /// <summary>
        /// Releasing a drive that is not registered does nothing, and the drive object itself is
        /// not disposed here.
        /// </summary>
        public void Release(Drive drive)
        {
            if (_devices.ContainsKey(drive))
                _devices.Remove(drive);
        }

        #endregion

        #region IO operations / blocks

        public System.IO.Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context)
        {
            return null;
        }
        
        #endregion

        #region Reset and Reconnect operations

        public IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText)
        {
            throw new NotSupportedException("BOOTSTRAP not supported");
        }

        #endregion

        #region Firmware load operations

        public IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context)
        {
            throw new NotSupportedException("Firmware update not supported");
        }

        #endregion

        #region Reconnections and resets

        /// <summary>
        /// Ignores the drive and context and restarts the whole gateway, so every drive on it is
        /// affected.
        /// </summary>
        public void DriveReconnect(Drive drive, ICommunicationsContext oc)
        {
            _gateway.Restart();
        }

        public IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, string processDisplayName, ICommunicationsContext context)
        {
            throw new NotSupportedException("Reset not supported");
        }

        public IDisposable DriveResetWaitOnOff(Drive drive, ICommunicationsContext context)
        {
            throw new NotSupportedException("Reset not supported");
        }

        public IDisposable DriveResetReadFlag(Drive drive, DriveValue flag, ICommunicationsContext context)
        {
            throw new NotImplementedException("Reset not supported");
        }


        #endregion

        #region File operations / upload firmware

        public void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, string fileOnDevice, string password,
            Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context)
        {
            throw new NotSupportedException("Firmware update not supported");
        }

        public void DriveTransferFile(Drive drive, string remoteFileName, string localFileName, ICommunicationsContext oc)
        {
            throw new NotImplementedException("File transfer not supported");
        }

        #endregion

        #region Initialization

        /// <summary>
        /// A drive already present keeps its first record, and the new address, state and firmware
        /// version are dropped. Update runs either way and refreshes all registered drives, not
        /// only this one.
        /// </summary>
        public void Initialize(Drive drive, uint address, ModuleState state, string fwVersion, ICommunicationsContext context)
        {
            if (!_devices.ContainsKey(drive))
                _devices[drive] = new DriveData() { _drive = drive, _address = address, _state = state, _fwVersion = fwVersion };

            Update();
        }
        
        #endregion
    }
}
