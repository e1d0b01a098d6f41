using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
        /// A drive that describes a reset function resets itself when the function is written over its data link
        /// (the controller's CoE channel).
        /// </summary>
        public bool SupportsReset(Drive drive)
        {
            return drive?.ModuleData?.FunctionDescriptors?.Any(f => f.number == (uint)RalvaToFunctionConstants.Reset && !f.isSubParameter) == true;
        }

        /// <summary>
        /// Writes the drive's reset function, then waits as the reset behaviour says.
        /// </summary>
        public IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, string processDisplayName, ICommunicationsContext context)
        {
            if (drive == null) throw new InvalidOperationException();
            if (drive.State.IsSON) throw new InvalidOperationException(Properties.Localizable.StrServoIsON);

            CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrResettingDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));
            Command reset = new Command(drive, RalvaToFunctionConstants.Reset);
            reset.Execute(reset.DefaultValue, context);
            return resetBehaviour.WaitForReset(drive, this, context);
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

        /// <summary>
        /// Asks the controller to take the drive (back) to Operational and waits until it is online; a drive that
        /// was put into bootstrap mode leaves it here.
        /// </summary>
        public void DriveReconnect(Drive drive, ICommunicationsContext context)
        {
            DriveData driveData = this._devices[drive];
            int slot = this._moduleControl.Module.Slot;

            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrReconnectingToDrive);
            if (!ETHERCAT.ExecuteSetSlaveState(this._controller.CommandQueue, slot, driveData._address, ETHERCAT.State_e.Operational, context))
                throw new ApplicationException(context.ErrorStringOrCancelReason());

            bool online = false;
            while (!online && !context.Cancel)
            {
                if (!ETHERCAT.ExecuteIsSlaveOnline(this._controller.CommandQueue, slot, driveData._address, out online, context)) break;
                if (!online) Thread.Sleep(1000);
            }
            context.CheckForCancelAndThrow();

            if (driveData._state != null)
            {
                driveData._state.UpdateIsBootstrap(false);
                driveData._state.UpdateIsConnected(online);
            }
        }

        /// <summary>
        /// The image goes to the drive as the file it is (through the controller, see DriveSendFirmware).
        /// </summary>
        public IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new FileNotFoundException(Properties.Localizable.StrInvalidFileNameSpecified, path);
            return new DriveFirmwareFile(path);
        }

        /// <summary>
        /// Sends the image over FoE (through the controller's memory card) to the drive, stored there as
        /// <paramref name="fileOnDevice"/>; then waits for the drive's restart where it needs one.
        /// </summary>
        public void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context)
        {
            DriveFirmwareFile firmware = file as DriveFirmwareFile;
            if (firmware == null) throw new ArgumentException(Properties.Localizable.StrInvalidConfigurationForFirmwareUpgrade, nameof(file));

            bool isProgressOpen = CancelableOperation.Progress.IsVisible;
            try
            {
                CancelableOperation.Progress.IsVisible = true;
                CancelableOperation.Progress.IsIndeterminate = false;
                CancelableOperation.Progress.LogMessage(Properties.Localizable.StrSendingToDrive_);
                FileAccess_EtherCAT.SendFile(this._controller, this._moduleControl.Module.Slot, this._devices[drive]._address, firmware.FileName, fileOnDevice, password, context);
            }
            finally
            {
                if (!isProgressOpen) CancelableOperation.Progress.IsVisible = false;
            }
            context.CheckForCancelAndThrow();

            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrStoring_);
            if (loadCompleted != null) loadCompleted();

            if (deviceNeedsRestart)
            {
                CancelableOperation.Progress.IsIndeterminate = true;
                using (resetBehaviour.WaitForReset(drive, this, context))
                {
                }
            }
            context.CheckForCancelAndThrow();
        }

        /// <summary>
        /// Reads the drive's file over FoE (through the controller's memory card) into the PC file.
        /// </summary>
        public void DriveTransferFile(Drive drive, string remoteFileName, string localFileName, ICommunicationsContext oc)
        {
            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrReceivingFile_);
            FileAccess_EtherCAT.ReceiveFile(this._controller, this._moduleControl.Module.Slot, this._devices[drive]._address, remoteFileName, localFileName, null, oc);
        }

        /// <summary>
        /// Asks the controller to take the drive to bootstrap mode and checks that it got there; when it did not, its
        /// AL status code tells why. The drive stays there until DriveReconnect.
        /// </summary>
        public IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText)
        {
            if (drive.State.IsSON) throw new InvalidOperationException(Properties.Localizable.StrServoIsON);

            DriveData driveData = this._devices[drive];
            int slot = this._moduleControl.Module.Slot;
            var queue = this._controller.CommandQueue;

            CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrSettingDevice_0_1_ToBOOTSTRAPMode_, drive.ProductName, drive.DataLink.ConnectionInfo));
            if (driveData._state != null)
            {
                driveData._state.UpdateIsConnected(false);
            }
            if (!ETHERCAT.ExecuteSetSlaveState(queue, slot, driveData._address, ETHERCAT.State_e.Bootstrap, context))
                throw new ApplicationException(string.Format(Properties.Localizable.StrFailedToBringDevice_0_1_ToBOOTSTRAPMode_2_, drive.ProductName, drive.DataLink.ConnectionInfo, context.ErrorStringOrCancelReason()));

            ETHERCAT.State_e state;
            if (!ETHERCAT.ExecuteGetSlaveState(queue, slot, driveData._address, out state, context) || state != ETHERCAT.State_e.Bootstrap)
            {
                ushort code;
                if (ETHERCAT.ExecuteGetESCValue(queue, slot, driveData._address, AL_CODE_REGISTER_ADDR, out code, new SimpleCommunicationsContext()))
                    throw new ApplicationException(string.Format(Properties.Localizable.StrDevice_0_1_NotInBootstrapMode_ALCode_0x_2_, drive.ProductName, drive.DataLink.ConnectionInfo, code.ToString("X")));
                throw new ApplicationException(string.Format(Properties.Localizable.StrDrive_0_1_NotInBootstrapMode, drive.ProductName, drive.DataLink.ConnectionInfo));
            }

            if (driveData._state != null)
            {
                driveData._state.UpdateIsBootstrap(true);
            }
            return null;
        }

        /// <summary>
        /// The memory block behind the CoE object at <paramref name="address"/>, read through the controller's SDO
        /// channel (the one the data link uses) in pieces of at most <paramref name="max_size"/> bytes.
        /// </summary>
        public System.IO.Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context)
        {
            DriveData driveData = this._devices[drive];
            if (driveData._state != null && !driveData._state.IsConnected)
                throw new ApplicationException(Properties.Localizable.StrCanNotReadObjectInThisNetworkState);
            return new SdoBlockStream(this._controller, this._moduleControl.Module.Slot, driveData._address, address, size, max_size, this, context);
        }

        #endregion

        /// <summary>
        /// The ESC register that holds the AL status code of a slave.
        /// </summary>
        private const uint AL_CODE_REGISTER_ADDR = 0x134;

        private class DriveFirmwareFile : IDriveFirmwareFile
        {
            public DriveFirmwareFile(string fileName)
            {
                FileName = fileName;
            }

            public string FileName { get; }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Reads the object piece by piece as the caller reads: each read of the object gives its next piece, as the
        /// octet-string text the controller prints (hex digits). The SDO channel is held from the first piece until
        /// the block is read or the stream disposed.
        /// </summary>
        private class SdoBlockStream : Stream
        {
            private IController _controller;
            private readonly int _slot;
            private readonly uint _device;
            private readonly uint _index;
            private readonly uint _maxSize;
            private readonly IDataMediumState _medium;
            private readonly ICommunicationsContext _context;
            private SdoChannelLock _channelLock;
            private uint _remaining;
            private byte[] _piece = new byte[0];
            private int _pieceOffset;
            private long _position;

            public SdoBlockStream(IController controller, int slot, uint device, uint index, uint size, uint maxSize, IDataMediumState medium, ICommunicationsContext context)
            {
                _controller = controller;
                _slot = slot;
                _device = device;
                _index = index;
                _remaining = size;
                _maxSize = maxSize == 0 ? size : maxSize;
                _medium = medium;
                _context = context;
                _channelLock = SdoChannelLock.GetOrCreate(controller);
                _channelLock.AcquireSdoChannel(context, false, medium);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => _position + (_piece.Length - _pieceOffset) + _remaining;
            public override long Position { get { return _position; } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_pieceOffset == _piece.Length && _remaining > 0 && _controller != null)
                {
                    ReadPiece();
                }
                int length = Math.Min(count, _piece.Length - _pieceOffset);
                Array.Copy(_piece, _pieceOffset, buffer, offset, length);
                _pieceOffset += length;
                _position += length;
                return length;
            }

            private void ReadPiece()
            {
                object text;
                if (!CO.ExecuteCANOpenRead(_controller.CommandQueue, _slot, _device, _index, 0, (int)Math.Min(_maxSize, _remaining), out text, _context))
                    throw new ApplicationException(_context.ErrorStringOrCancelReason() ?? Properties.Localizable.StrDriveFailedToExecuteCommand);

                _piece = FromOctetText(text as string);
                _pieceOffset = 0;
                // An empty piece ends the block early.
                _remaining = _piece.Length == 0 ? 0 : _remaining - Math.Min(_remaining, (uint)_piece.Length);
                if (_remaining == 0)
                {
                    ReleaseChannel();
                }
            }

            /// <summary>
            /// "0x0A1B2C", "0A 1B 2C" and "0A,1B,2C" all give the bytes 0x0A, 0x1B, 0x2C.
            /// </summary>
            internal static byte[] FromOctetText(string text)
            {
                string hex = (text ?? string.Empty).Trim();
                if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    hex = hex.Substring(2);
                hex = new string(hex.Where(c => !char.IsWhiteSpace(c) && c != ',').ToArray());
                if (hex.Length % 2 != 0)
                    throw new FormatException(hex);
                var bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return bytes;
            }

            private void ReleaseChannel()
            {
                if (_channelLock != null)
                {
                    _channelLock.ReleaseSdoChannel();
                    _channelLock.Dispose();
                    _channelLock = null;
                }
            }

            protected override void Dispose(bool disposing)
            {
                ReleaseChannel();
                _controller = null;
                base.Dispose(disposing);
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}
