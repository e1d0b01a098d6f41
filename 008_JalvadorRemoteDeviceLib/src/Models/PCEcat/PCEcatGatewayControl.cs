/*
 * Drives EtherCAT devices behind one PCEcat gateway through the WinECAT native API. It keeps a
 * per-drive record of bus address, module state and firmware version, and the operations look that
 * record up. Initialize registers a drive. Changes to the gateway's NetworkState or IsInitialized
 * push the connected flag into each registered module state and, when connected, start a
 * needs-restart check. Memory reads go through a stream that a segmented CoE SDO callback fills,
 * and the stream holds the gateway's SDO channel until it is disposed. Firmware work is staged:
 * DriveBootstrap moves the network and device into bootstrap, DriveLoadFirmware wraps the path,
 * DriveSendFirmware pushes it over FoE while polling progress, and the DriveReset* methods wait
 * out the restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using BellaDex.WinECAT;

namespace Jalvador.RemoteDeviceLib.Models.PCEcat;

class PCEcatGatewayControl : IDriveControl
{
    /// <summary>
    /// Gateway that supplies the native handle, the network state and the SDO channel lock used by
    /// the calls below.
    /// </summary>
    PCEcatRemoteDeviceGateway _gateway;

    /// <summary>
    /// AL status and AL code register offsets, read with EcatReadEscMem when DriveBootstrap checks
    /// that the device entered bootstrap.
    /// </summary>
    private const int AL_STATUS_REGISTER_ADDR = 0x130;
    private const int AL_CODE_REGISTER_ADDR = 0x134;
    /// <summary>
    /// Both low AL status bits must be set for bootstrap to count: 0x0003 &amp; 0x03 equals the
    /// mask and passes, while 0x0002 &amp; 0x03 gives 0x02 and fails.
    /// </summary>
    private const int BOOTSTRAP_MODE_BITMASK = 0x03;

    /// <summary>
    /// Registered drives. Only Initialize adds entries and only Release removes them; methods that
    /// index the dictionary directly throw KeyNotFoundException for a drive that was never
    /// registered.
    /// </summary>
    private Dictionary<Drive, DriveData> _devices = new();
        
    /// <summary>
    /// Per-drive record. Update tolerates a null _state, but DriveBootstrap,
    /// DriveBeginReadMemoryBlock and DriveResetWaitOnOff dereference it, so those need a state
    /// passed to Initialize.
    /// </summary>
    private class DriveData: object
    {
        public Drive _drive;
        public ModuleState _state;
        public string _fwVersion;
        /// <summary>
        /// Bus address handed to WinECAT calls; it is cast to ushort where the API takes one.
        /// </summary>
        public uint _address;
    }

    public PCEcatGatewayControl(PCEcatRemoteDeviceGateway gateway)
    {
        _gateway = gateway;
        // The handler is never unsubscribed, so the gateway keeps this object reachable for as
        // long as the gateway lives.
        _gateway.PropertyChanged += OnGatewayPropertyChanged;
    }

    private void OnGatewayPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only these two properties affect connectivity; other property changes are ignored.
        if(e.PropertyName == "NetworkState" || e.PropertyName == "IsInitialized")
        {
            Update();
        }
    }

    private void Update()
    {
        // Connected requires initialization and a network state ordered above Initialise; the
        // result is pushed to every registered module state.
        bool nodeConnected = _gateway.IsInitialized==true && _gateway.NetworkState>NetworkState.Initialise;
        foreach (DriveData device in _devices.Values)
        {
            if(device._state != null)
            {
                device._state.UpdateIsConnected(nodeConnected);
            }
            
            if(nodeConnected)
            {
                // For each connected drive that has a state component, the needs-restart check
                // runs through CancelableOperation.ExecuteInThread with a fresh context and the
                // argument 500.
                Component_State state = device._drive.GetComponent<Component_State>();
                if(state != null)
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                    {
                        state.UpdateNeedsRestart(oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException if the drive was never initialized.
    /// </summary>
    public uint Address(Drive drive)
    {
        return _devices[drive]._address;
    }
    /// <summary>
    /// Reset counts as supported when a Command for the Reset function can be built for this drive;
    /// any exception from the constructor means no, and the command is never executed.
    /// </summary>
    public bool SupportsReset(Drive drive)
    {
        try
        {
            Command resetCommand = new Command(drive, RalvaToFunctionConstants.Reset);
        }
        catch (Exception e)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An unknown drive is ignored. Once a drive is removed, it no longer gets Update
    /// notifications, and the methods that index the dictionary throw for it.
    /// </summary>
    public void Release(Drive drive)
    {
        if (_devices.ContainsKey(drive))
        {
            _devices.Remove(drive);
        }
    }
        
    /// <summary>
    /// Returns null for an unregistered drive instead of throwing, and throws while the module
    /// state reports disconnected. Otherwise the returned stream owns the gateway SDO channel, so
    /// the caller must dispose it.
    /// </summary>
    public Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context)
    {
        if (!_devices.ContainsKey(drive))
        {
            return null;
        }

        DriveData driveData = _devices[drive];
        if (!driveData._state.IsConnected)
        {
            throw new ApplicationException(Localizable.StrCanNotReadObjectInThisNetworkState);
        }
        // The caller's address argument becomes the SDO index passed to
        // EcatBeginReadCoeSdoSegmented, and the drive's bus address is passed as the device
        // address.
        return new SegmentedSdoStream(_gateway, driveData._address, address, size, context);
    }
        
    /// <summary>
    /// Read-only, non-seekable stream over a MemoryPipe. The native segmented-read callback writes
    /// each received segment into the pipe's sender, and Read drains the receiver. Length and
    /// Position both report the receiver's Length.
    /// </summary>
    private class SegmentedSdoStream : Stream
    {
        PCEcatRemoteDeviceGateway _gateway;
        MemoryPipe _pipe;
        /// <summary>
        /// The delegate is kept in a field so it stays referenced, and is not collected, while
        /// native code may still call it.
        /// </summary>
        WinECAT.ReadCoeSdoSegmentedCallback _readCoeSdoSegmentedCb;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
            
        public override long Length => _pipe.Receiver.Length;

        public override long Position { get { return _pipe.Receiver.Length; } set => throw new NotSupportedException(); }

        public override void Flush()
        {
        }

        public SegmentedSdoStream(PCEcatRemoteDeviceGateway gateway, uint address, uint index, uint size, ICommunicationsContext context)
        {
            _gateway = gateway;
            // The channel is acquired first, so the catch below releases it on any failure, and
            // Dispose releases it after success.
            _gateway.AcquireSdoChannel(context, false);
            try
            {
                _pipe = new MemoryPipe(261424);
                _readCoeSdoSegmentedCb = ReadCoeSdoSegmented;
                // Any non-zero status counts as failure; the catch then releases the channel and
                // rethrows with the original stack.
                int status = WinECAT.EcatBeginReadCoeSdoSegmented(_gateway.Handle, 0, address, index, 0, (int)size, _readCoeSdoSegmentedCb);
                if (status != 0)
                {
                    throw new Exception(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrReadFailedWithStatus_0_, status));
                }
            }
            catch (Exception e)
            {
                _gateway.ReleaseSdoChannel();

                throw e.PreserveStack();
            }
        }
            
        /// <summary>
        /// Native code calls this once per segment. Returning dataLen reports every byte as
        /// consumed, and data that arrives after Dispose has cleared _pipe is dropped.
        /// </summary>
        private int ReadCoeSdoSegmented(byte[] data, int dataLen)
        {
            if (_pipe != null)
            {
                _pipe.Sender.Write(data, 0, dataLen);
            }
            return dataLen;
        }

        /// <summary>
        /// Calling Dispose twice is harmless, because nulling _gateway and _pipe makes the second
        /// call skip both blocks. The native read is ended before the channel is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_gateway != null)
            {
                WinECAT.EcatEndReadCoeSdoSegmented(_gateway.Handle);
                _gateway.ReleaseSdoChannel();
                _gateway = null;
            }

            if (_pipe != null)
            {
                _pipe.Receiver.Dispose();
                _pipe.Sender.Dispose();
                _pipe = null;
            }
            base.Dispose(disposing);
        }
   
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delegates to the pipe receiver; after Dispose, _pipe is null and this throws
        /// NullReferenceException.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return _pipe.Receiver.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
        
    /// <summary>
    /// Firmware handle that carries only the file path, so Dispose has nothing to release.
    /// DriveSendFirmware accepts only this type.
    /// </summary>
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
    /// Refuses to run while the servo is on. It steps the whole network to Initialise and then
    /// Bootstrap, marks the module disconnected and requests bootstrap on this device. It then
    /// waits and checks the AL status register, and on success flags the module state as bootstrap.
    /// </summary>
    public IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText)
    {
        if(drive.State.IsSON) throw new InvalidOperationException(Localizable.StrServoIsON);

        IDisposable resumeAction = null;
        DriveData driveData = _devices[drive];
        try
        {   
            CancelableOperation.Progress.LogMessage(Localizable.StrSettingNetworkToInitMode_);
            resumeAction = null;
            // Network states are stepped in order, Initialise before Bootstrap; a non-zero status
            // from either step aborts before the device is touched.
            int status = WinECAT.SetProtocolMasterState(_gateway.Handle, 1, (int)NetworkState.Initialise);
            if (status != 0) throw new ApplicationException(string.Format(Localizable.StrFailedToBringNetworkToInitMode_0_, status));
            status = WinECAT.SetProtocolMasterState(_gateway.Handle, 1, (int)NetworkState.Bootstrap);
            if (status != 0) throw new ApplicationException(string.Format(Localizable.StrFailedToBringNetworkToInitMode_0_, status));
            // From here on the module is reported disconnected, even if the device steps below
            // fail.
            driveData._state.UpdateIsConnected(false);
            
            CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrSettingDevice_0_1_ToBOOTSTRAPMode_, drive.ProductName, drive.DataLink.ConnectionInfo));
            status = WinECAT.EcatSetSlaveState(_gateway.Handle, (ushort)driveData._address, (ushort)NetworkState.Bootstrap);
            if (status != 0) throw new ApplicationException(string.Format(Localizable.StrFailedToBringDevice_0_1_ToBOOTSTRAPMode_2_, drive.ProductName, drive.DataLink.ConnectionInfo, status));

            // Fixed 3000 ms pause before AL status is read; the context is not checked for cancel
            // during it.
            Thread.Sleep(3000);

            int size = 2;
            byte[] data = new byte[size];
            // size is passed by ref as the byte count to read, 2 here for one ushort register.
            status = WinECAT.EcatReadEscMem(_gateway.Handle, 0, driveData._address, AL_STATUS_REGISTER_ADDR, ref size, ref data);
            if (status != 0) throw new ApplicationException(string.Format(Localizable.StrFailedToReadDrive_0_1_State, drive.ProductName, drive.DataLink.ConnectionInfo));
            if ((BitConverter.ToUInt16(data, 0) & BOOTSTRAP_MODE_BITMASK) != BOOTSTRAP_MODE_BITMASK)
            {
                ushort code = 0;
                size = 2;
                // When the status check fails, the AL code register is read for the message; if
                // that read fails as well, a message without the code is thrown. For example, code
                // 26 is formatted by ToString("X") as "1A".
                status = WinECAT.EcatReadEscMem(_gateway.Handle, 0, driveData._address, AL_CODE_REGISTER_ADDR, ref size, ref data);
                if (status == 0)
                {
                    code = BitConverter.ToUInt16(data, 0);
                    throw new ApplicationException(string.Format(Localizable.StrDevice_0_1_NotInBootstrapMode_ALCode_0x_2_, drive.ProductName, drive.DataLink.ConnectionInfo, code.ToString("X")));
                }
                throw new ApplicationException(string.Format(Localizable.StrDrive_0_1_NotInBootstrapMode, drive.ProductName, drive.DataLink.ConnectionInfo));
            }
            driveData._state.UpdateIsBootstrap(true);
        }
        catch (Exception e)
        {
            // Disposes any resume handle, then rethrows with the original stack.
            if (resumeAction != null) resumeAction.Dispose();

            throw e.PreserveStack();
        }

        return resumeAction;
    }

    public IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context)
    {
        // No file work happens here; the path is only wrapped for DriveSendFirmware, which hands
        // it to FoEWriteFile.
        return new DriveFirmwareFile(path);
    }

    public void DriveReconnect(Drive drive, ICommunicationsContext oc)
    {
        // Restarts the whole gateway at its current network state, so every drive on it is
        // affected, not only the one passed in.
        _gateway.Restart(_gateway.NetworkState);
    }

    /// <summary>
    /// Rejects a null drive and an enabled servo. It then executes the drive's Reset command with
    /// its default value and lets the reset behaviour choose how to wait, passing this control so
    /// the behaviour can call one of the DriveReset* waiters.
    /// </summary>
    public IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, string processDisplayName, ICommunicationsContext context)
    {
        if(drive == null) throw new InvalidOperationException();

        if(drive.State.IsSON) throw new InvalidOperationException(Localizable.StrServoIsON);

        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrResettingDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));
        Command reset = new Command(drive, RalvaToFunctionConstants.Reset);
        reset.Execute(reset.DefaultValue, context);
        return resetBehaviour.WaitForReset(drive, this, context);
    }

    /// <summary>
    /// Suspends the gateway data links and marks the module disconnected. It polls
    /// EcatIsSlaveOnline every 10 ms until the device goes offline, waits 5000 ms, then polls every
    /// second until the device is back. The suspension handle is returned for the caller to
    /// dispose; it is disposed here only when the cancel check after the delay throws.
    /// </summary>
    public IDisposable DriveResetWaitOnOff(Drive drive, ICommunicationsContext context)
    {
        if(drive == null) throw new InvalidOperationException();

        uint address = _devices[drive]._address;
        ModuleState state = _devices[drive]._state;

        int delayOfReset = 5000;
        IDisposable resumeAction = _gateway.SuspendDataLinks();
        state.UpdateIsConnected(false);

        bool onlineFlag = true;
        while (onlineFlag && !context.Cancel)
        {
            uint isOnline = 0;
            ushort wkc = 0;
            int status = WinECAT.EcatIsSlaveOnline(_gateway.Handle, (ushort) address, ref isOnline, ref wkc);
            // A failing online query ends the wait instead of throwing; the same holds for the
            // second loop.
            if (status != 0) break;
    
            onlineFlag = isOnline != 0;
            Thread.Sleep(10);
        }

        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));

        //wait the delay
        if (delayOfReset > 0)
            Thread.Sleep(delayOfReset);
        try
        {
            context.CheckForCancelAndThrow();
        }
        catch
        {
            resumeAction?.Dispose();
            throw;
        }

        onlineFlag = false;
        while (!onlineFlag && !context.Cancel)
        {
            uint isOnline = 0;
            ushort wkc = 0;

            int status = WinECAT.EcatIsSlaveOnline(_gateway.Handle, (ushort) address, ref isOnline, ref wkc);
            if (status != 0) break;
    
            onlineFlag = isOnline != 0;
            Thread.Sleep(1000);
        }            
        return resumeAction;
    }

    /// <summary>
    /// Waits 5000 ms, then reads the flag once per second until it reads OK with display value "0",
    /// checking for cancel each round. It returns null, so the caller has nothing to dispose.
    /// </summary>
    public IDisposable DriveResetReadFlag(Drive drive, DriveValue flag, ICommunicationsContext context)
    {
        if(drive == null) throw new InvalidOperationException();

        int delayOfReset = 5000;

        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));

        //wait the delay
        if (delayOfReset > 0)
            Thread.Sleep(delayOfReset);
        context.CheckForCancelAndThrow();

        bool valueMatch = false;
        while (!valueMatch && !context.Cancel)
        {
            // Setting the state to Invalid before each read means a failed read leaves it non-OK,
            // so a stale OK value cannot end the loop.
            flag.Value.State = ValueState.Invalid;
            drive.DataLink.TryReadObjectValue(flag, context, 3);
            if(flag.Value.State == ValueState.OK && flag.Value.DisplayValue == "0")
                break;

            context.CheckForCancelAndThrow();
            Thread.Sleep(1000);
        }
        return null;
    }

    /// <summary>
    /// Starts an FoE write of the wrapped file to fileOnDevice; the password is parsed as a uint,
    /// so non-numeric text throws FormatException. After a 5 s pause it polls transfer status every
    /// 100 ms until status is zero. It then calls loadCompleted and, if a restart is needed, waits
    /// through the reset behaviour.
    /// </summary>
    public void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context)
    {
        DriveFirmwareFile dpFile = file as DriveFirmwareFile;
        if(dpFile==null) throw new ArgumentException("Invalid firmware file reference specified.");

        uint address = _devices[drive]._address;

        //need to delay to allow the windows to flash the NVRAM before FoE commands are sent.
        if (WinECAT.FoEWriteFile(_gateway.Handle, 0, address, dpFile.FileName, fileOnDevice, uint.Parse(password)) != 0) throw new Exception("Failed to initiate FoE operation.");
            
        Thread.Sleep(5000);

        // The finally block hides the progress display only if it was hidden at the start, so a
        // display that was already open stays open.
        bool isProgressOpen = CancelableOperation.Progress.IsVisible;
        try
        {
            CancelableOperation.Progress.Percentage = 0;
            CancelableOperation.Progress.IsVisible = true;
            CancelableOperation.Progress.IsIndeterminate = false;
            CancelableOperation.Progress.LogMessage(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrSendingToDevice_0_, address));
            bool regularFile = true;
            while (regularFile)
            {
                uint status = 0;
                uint error = 0;
                uint bytesTransferred = 0;
                uint templateType = 0;

                // status, error, bytesTransferred and templateType come back by ref. A zero status
                // means the transfer has finished, and the loop ends after this pass.
                if (WinECAT.FoEFileTransferStatus(_gateway.Handle, 0, address, ref status, ref error, ref bytesTransferred, ref templateType) != 0) throw new Exception("Failed to obtain FoE progres.");
                context.CheckForCancelAndThrow();

                regularFile = (status != 0);
                // A non-zero templateType counts as failure. The device error text is fetched into
                // a 250-character buffer and logged if that call succeeds; the exception includes
                // the text when it is non-empty and otherwise only the error code.
                if (templateType != 0)
                {
                    StringBuilder errorMessage = new StringBuilder(250);
                    int size = 250;
                    if (WinECAT.FoEFileErrorMessage(_gateway.Handle, 0, address, errorMessage, ref size) == 0)
                        Logger.LogMessage(LogMessageType.Information, errorMessage.ToString());

                    string message = errorMessage.ToString();
                    if (!string.IsNullOrEmpty(message)) throw new Exception(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrFoEFailedWithError_0_1_, error, message));
                    throw new Exception(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrFoEFailedWithError_0_, error));
                }

                // Percentage receives the raw byte count exactly as the status call reports it.
                CancelableOperation.Progress.Percentage = bytesTransferred;
                Thread.Sleep(100);
            }
        }
        finally
        {
            if (!isProgressOpen) CancelableOperation.Progress.IsVisible = false;
        }
        context.CheckForCancelAndThrow();

        CancelableOperation.Progress.LogMessage(Localizable.StrStoring_);

        if (loadCompleted != null) loadCompleted();

        if (deviceNeedsRestart)
        {
            CancelableOperation.Progress.IsIndeterminate = true;
            // The handle from WaitForReset is disposed at once, before the final cancel check.
            using (resetBehaviour.WaitForReset(drive, this, context))
            {
            }
        }
        context.CheckForCancelAndThrow();
    }

    /// <summary>
    /// Reads remoteFileName from the device into localFileName over FoE, then polls transfer status
    /// every 100 ms the same way DriveSendFirmware does. Here a non-zero templateType fails with
    /// templateType itself in the message.
    /// </summary>
    public void DriveTransferFile(Drive drive, string remoteFileName, string localFileName, ICommunicationsContext oc)
    {
        CancelableOperation.Progress.LogMessage(Localizable.StrReceivingFile_);
        uint address = _devices[drive]._address;
        int status = WinECAT.FoEReadFile(_gateway.Handle, 0, address, localFileName, remoteFileName, 0);
        if (status != 0) throw new ApplicationException(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrFileTransferFailedWithError_0_, status));

        bool isProgressOpen = CancelableOperation.Progress.IsVisible;
        try
        {
            CancelableOperation.Progress.Percentage = 0;
            CancelableOperation.Progress.IsVisible = true;
            CancelableOperation.Progress.IsIndeterminate = false;
            bool regularFile = true;
            while (regularFile)
            {
                uint _status = 0;
                uint error = 0;
                uint bytesTransferred = 0;
                uint templateType = 0;
    
                if (WinECAT.FoEFileTransferStatus(_gateway.Handle, 0, address, ref _status, ref error, ref bytesTransferred, ref templateType) != 0) throw new Exception("Failed to obtain FoE progres.");
                oc.CheckForCancelAndThrow();

                regularFile = (_status != 0);
                if (templateType != 0) throw new Exception(string.Format(Jalvador.RemoteDeviceLib.Properties.Resources.StrFoEFailedWithError_0_, templateType));

                CancelableOperation.Progress.Percentage = bytesTransferred;
                Thread.Sleep(100);
            }
        }
        finally
        {
            if (!isProgressOpen) CancelableOperation.Progress.IsVisible = false;
        }
    }

    /// <summary>
    /// Registers a drive only once: a second call for the same drive keeps the first address, state
    /// and version. Update runs on every call, so a new module's connected flag matches the gateway
    /// at once.
    /// </summary>
    public void Initialize(Drive drive, uint address, ModuleState state, string fwVersion, ICommunicationsContext context)
    {
        if(!_devices.ContainsKey(drive))
        {
            _devices[drive] = new DriveData() { _drive = drive, _address = address, _state = state, _fwVersion = fwVersion};
        }
        Update();
    }
}
