/*
 * Carries out drive control operations for drives reached through a Modbus gateway, and keeps each
 * drive's address and module state as registered by Initialize. Whenever the gateway raises an
 * IsInitialized change, every registered drive's connection flag is refreshed and its
 * restart-needed state is read again. A reset sends the reset command, suspends all of the
 * gateway's data links, waits through the supplied reset behaviour and closes the drive's link. It
 * returns a handle that resumes the links. Memory reads look up register addresses in the drive's
 * info descriptors and hand the read to the gateway link. Bootstrap, firmware load, firmware send
 * and file transfer throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.SharedLibrary;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Command = Jalvador.DrivesLib.Models.Command;

namespace Jalvador.RemoteDeviceLib.Models.Modbus
{
    internal class ModbusGatewayControl : IDriveControl
    {
        /// <summary>
        /// Per-drive record, kept from the first Initialize call for that drive.
        /// </summary>
        private class DriveData
        {
            public Drive _drive;
            public ModuleState _state;
            public String _fwVersion;
            public uint _address;
        }

        private ModbusDeviceGateway _gateway;
        private Dictionary<Drive, DriveData> _devices = new Dictionary<Drive, DriveData>();

        public ModbusGatewayControl(ModbusDeviceGateway gateway)
        {
            _gateway = gateway;
            // The subscription lets the control follow the gateway opening and closing.
            _gateway.PropertyChanged += OnGatewayPropertyChanged;
        }

        private void OnGatewayPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInitialized")
            {
                Update();
            }
        }

        private void Update()
        {
            foreach (var dd in _devices.Values)
            {
                if (dd._state != null)
                {
                    // Null during initialization counts as disconnected, so modules are marked
                    // connected only when the gateway is fully open.
                    dd._state.UpdateIsConnected(_gateway.IsInitialized == true);
                }

                var comp_state = dd._drive.GetComponent<Component_State>();

                if (comp_state != null)
                {
                    // Starts a separate cancelable operation for each drive that has a state
                    // component.
                    CancelableOperation.ExecuteInThread(oc => comp_state.UpdateNeedsRestart(oc), new SimpleCommunicationsContext(), 500);
                }
            }
        }

        public uint Address(Drive drive)
        {
            // Throws KeyNotFoundException for a drive that never went through Initialize or has
            // been released.
            return _devices[drive]._address;
        }

        public bool SupportsReset(Drive drive)
        {
            try
            {
                // Tests support by building the reset command without running it; if the
                // constructor throws, the drive is reported as not supporting reset.
                new Command(drive, RalvaToFunctionConstants.Reset);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public void Release(Drive drive)
        {
            if (_devices.ContainsKey(drive))
            {
                _devices.Remove(drive);
            }
        }

        /// <summary>
        /// Returns the Modbus register index that the info object is mapped to, not its value.
        /// Throws NotSupportedException when the module has no such descriptor or its data link
        /// cannot address it.
        /// </summary>
        static ushort GetRegisterAddress(Module module, RalvaToInfoConstants register)
        {
            var desc = module.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (int)register);

            if (desc == null)
            {
                throw new NotSupportedException(String.Format(Localizable.StrNoScopeConfigurationForModule_0_, module.ModuleID));
            }

            var dv = new DriveValue(desc, new DriveValue_Base(desc), null);

            if (!module.DataLink.IsObjectSupported(dv))
            {
                throw new NotSupportedException(String.Format(Localizable.StrNoScopeConfigurationForModule_0_, module.ModuleID));
            }

            // Parse throws if the link's 'index' entry is not a number from 0 to 65535.
            return UInt16.Parse(module.DataLink.GetObjectAddressInfo(dv)["index"]);
        }

        public Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context)
        {
            var link = _gateway.GetLink(drive);

            if (link == null)
            {
                throw new ArgumentException("Invalid device specified.");
            }

            var base_reg = GetRegisterAddress(drive, RalvaToInfoConstants.DataMemoryModbusRegisterBase);
            var reg_count = GetRegisterAddress(drive, RalvaToInfoConstants.DataMemoryModbusRegisterCount);

            // Modbus registers are two bytes wide, so the byte limit is halved into a register
            // count; for example, max_size 256 allows 128 registers.
            return link.BeginRead(address, size, base_reg, reg_count, (ushort)(max_size / 2), context);
        }

        public IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText)
        {
            throw new NotSupportedException();
        }

        public IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        public void DriveReconnect(Drive drive, ICommunicationsContext oc)
        {
            // Reconnecting any one drive restarts the whole gateway, which closes every device on
            // it.
            _gateway.Restart();
        }

        public IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, String processDisplayName, ICommunicationsContext context)
        {
            //  Make sure the drive is not powered.
            if (drive == null)
            {
                throw new InvalidOperationException();
            }

            if (drive.State.IsSON)
            {
                throw new InvalidOperationException(Localizable.StrServoIsON);
            }

            CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrResettingDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));

            // The reset command is sent first, while the data links are still active; only after
            // that are they suspended.
            Command resetCommand = new Command(drive, RalvaToFunctionConstants.Reset);
            resetCommand.Execute(resetCommand.DefaultValue, context);

            IDisposable restore_suspender = _gateway.SuspendDataLinks();

            try
            {
                // Indexing _devices throws for an unregistered drive; because this is inside the
                // try, the links are still resumed.
                UInt32 device_address = _devices[drive]._address;

                _devices[drive]._state.UpdateIsConnected(false);

                ModbusGatewayDataLink gateway_link = _gateway.GetLink(drive);

                // Waiting is left to the supplied behaviour, which receives this control along
                // with the drive.
                resetBehaviour.WaitForReset(drive, this, context);

                // Now tear down the existing modbus connection so that a new connection and hearbeat are established when
                //  the data link is reused later.
                gateway_link.Close(context);
            }
            catch
            {
                // On any failure the links are resumed before the exception is rethrown. On
                // success the caller owns the returned handle and must dispose it to resume them.
                restore_suspender.Dispose();
                throw;
            }

            return restore_suspender;
        }

        public IDisposable DriveResetWaitOnOff(Drive drive, ICommunicationsContext context)
        {
            // Fixed 5 s pause between seeing the device drop off and polling for it to come back.
            int deviceResetDelay = 5000;

            if (drive == null)
            {
                throw new InvalidOperationException();
            }

            ModbusGatewayDataLink gateway_link = _gateway.GetLink(drive);

            bool clientError = true;

            // The first loop polls every 10 ms while the host is reported accessible. It ends once
            // the host is not accessible, or after a non-cancel exception has been logged.
            while (clientError)
            {
                context.CheckForCancelAndThrow();

                try
                {
                    clientError = gateway_link.IsHostAccessible(context);
                }
                catch (Exception exp)
                {
                    // Cancellation is raised as OperationCanceledException rather than logged.
                    if (exp.IsCancel())
                    {
                        throw new OperationCanceledException();
                    }

                    Logger.LogMessage(LogMessageType.Error, exp.Message, exp);
                    clientError = false;
                }

                Thread.Sleep(10);
            }

            CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));

            if (deviceResetDelay > 0)
            {
                System.Threading.Thread.Sleep(deviceResetDelay);
            }

            context.CheckForCancelAndThrow();

            clientError = false;
            // The second loop polls once a second until the host is accessible again; non-cancel
            // errors are logged and polling goes on.
            while (!clientError)
            {
                context.CheckForCancelAndThrow();

                try
                {
                    clientError = gateway_link.IsHostAccessible(context);
                }
                catch (Exception exp)
                {
                    if (exp.IsCancel())
                    {
                        throw new OperationCanceledException();
                    }

                    Logger.LogMessage(LogMessageType.Error, exp.Message, exp);
                    clientError = false;
                }

                System.Threading.Thread.Sleep(1000);
            }

            System.Threading.Thread.Sleep(1000);

            // Returns no handle, so the caller has nothing to dispose.
            return null;
        }

        public IDisposable DriveResetReadFlag(Drive drive, DriveValue flag, ICommunicationsContext context)
        {
            if (drive == null)
            {
                throw new InvalidOperationException();
            }

            int deviceResetDelay = 5000;

            CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrWaitingForDevice_0_1_, drive.ProductName, drive.DataLink.ConnectionInfo));

            if (deviceResetDelay > 0)
            {
                System.Threading.Thread.Sleep(deviceResetDelay);
            }

            context.CheckForCancelAndThrow();

            bool clientError = false;
            // The loop exits through the break below or on cancellation; clientError stays false
            // the whole time.
            while (!clientError && !context.Cancel)
            {
                // Setting the value to Pending before each read means only a value this read marks
                // Valid can end the wait.
                flag.Value.State = ValueState.Pending;
                drive.DataLink.TryReadObjectValue(flag, context, 3);

                if (flag.Value.State == ValueState.Valid && flag.Value.DisplayValue == "0")
                {
                    //  Reset completed
                    break;
                }

                context.CheckForCancelAndThrow();

                System.Threading.Thread.Sleep(1000);
            }
            return null;
        }

        public void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, String fileOnDevice, String password, System.Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        public void DriveTransferFile(Drive drive, String remoteFileName, String localFileName, ICommunicationsContext oc)
        {
            throw new NotSupportedException();
        }

        public void Initialize(Drive drive, uint address, ModuleState state, String fwVersion, ICommunicationsContext context)
        {
            // Only the first Initialize for a drive is recorded, and later calls with another
            // address or state are ignored. Update still runs every time.
            if (!_devices.ContainsKey(drive))
            {
                _devices[drive] = new DriveData()
                {
                    _drive = drive,
                    _address = address,
                    _state = state,
                    _fwVersion = fwVersion
                };
            }

            Update();
        }
    }
}
