/*
 * Base class for Modbus gateways that hold a list of data links and one drive control, and that
 * handle open, close and restart around them. Subclasses parse the configuration in Open and build
 * links in CreateDataLink; links join the list through RegisterDataLink and leave it through
 * UnregisterDataLink. Close removes and disposes the devices, closes each link and resets
 * IsInitialized. Restart runs Close and then Open on a worker thread. SuspendDataLinks suspends
 * every registered link at once and returns one handle that resumes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.RemoteDeviceLib.Models.Modbus
{
    internal abstract class ModbusDeviceGateway : RemoteDeviceGateway
    {
        private ModbusGatewayControl _control;
        /// <summary>
        /// GetLink, UpdateDeviceState, Close and SuspendDataLinks all work over this list.
        /// </summary>
        private List<ModbusGatewayDataLink> _dataLinks = new List<ModbusGatewayDataLink>();
        protected Capabilities _capabilities = Capabilities.All;
        /// <summary>
        /// Subclasses set this to true only after Open has added a device, and Close sets it back
        /// to false.
        /// </summary>
        protected Boolean? _isInitialized = false;

        public abstract override IDataLink CreateDataLink(UInt32 address, ICommunicationsContext context);

        public override Boolean? IsInitialized
        {
            get
            {
                // Reports null while an Initializer is active, so a check against true or false
                // treats the gateway as neither open nor closed during Open or Close.
                return IsInitializing ? null : _isInitialized;
            }
        }

        public override IDriveControl Control
        {
            get { return _control; }
        }

        public override void Close(ICommunicationsContext oc)
        {
            using (new RemoteDeviceGateway.Initializer(this))
            {
                StopBackgroundUpdate();

                // Works on a copy because RemoveDevice changes Devices during the loop.
                foreach (IRemoteDevice dev in Devices.ToList())
                {
                    RemoveDevice(dev);
                    dev.Dispose();
                }

                try
                {
                    foreach (var link in _dataLinks)
                    {
                        link.Close(oc);
                    }
                }
                finally
                {
                    // The finally block runs even when a link throws on close, so the gateway is
                    // still reported closed and ModbusGatewayControl refreshes its drives.
                    _isInitialized = false;
                    NotifyPropertyChanged("IsInitialized");
                }
            }
        }

        public override String Configuration
        {
            get
            {
                return base.Configuration;
            }
            protected set
            {
                base.Configuration = value;
                // The subclasses build DisplayName from Configuration, so bindings are told to
                // refresh it too.
                NotifyPropertyChanged("DisplayName");
            }
        }

        public ModbusGatewayDataLink GetLink(Drive drive)
        {
            // Compares by reference and returns null when the drive's data link is not registered
            // with this gateway.
            return _dataLinks.FirstOrDefault(dl => drive.DataLink == dl);
        }

        protected override void UpdateDeviceState(IRemoteDevice device, ICommunicationsContext context)
        {
            device.UpdateDeviceState(context);

            // Links are matched by device address; a device with no matching link gets only its
            // own state update.
            ModbusGatewayDataLink link = _dataLinks.FirstOrDefault(d => d.Address == device.Address);
            if (link != null)
            {
                String error = String.Empty;
                if (!link.CheckConnection(out error))
                {
                    device.RaiseError(error, LogMessageType.Warning, false);
                }
            }
        }

        public void Restart()
        {
            // Only a fully open gateway can restart; null (initializing) is rejected just like
            // false.
            if (IsInitialized != true)
            {
                throw new Exception("Protocol not running");
            }

            if (string.IsNullOrEmpty(Configuration))
            {
                throw new Exception("Adapter not selected.");
            }

            // Open can go ahead after Close because Close leaves IsInitialized false.
            CancelableOperation.ExecuteInThread(
                delegate(SimpleCommunicationsContext oc)
                {
                    Close(oc);

                    System.Threading.Thread.Sleep(5000);

                    Open(Configuration, true, oc);
                },
                new SimpleCommunicationsContext(),
                500
            );
        }

        protected ModbusDeviceGateway(IList<IRemoteDeviceGateway> owner,
                                       String name,
                                       System.Windows.ResourceKey icon,
                                       Capabilities capabilities,
                                       RemoteDeviceGatewayFactory factory)
              : base(name,
                     icon,
                     owner,
                     factory)
        {
            _control = new ModbusGatewayControl(this);
            _capabilities = capabilities;
        }

        public void RegisterDataLink(ModbusGatewayDataLink link)
        {
            _dataLinks.Add(link);
        }

        public void UnregisterDataLink(ModbusGatewayDataLink link)
        {
            _dataLinks.Remove(link);
        }

        public IDisposable SuspendDataLinks()
        {
            // ToList calls Suspend on every link now; a lazy query would only suspend them when
            // Dispose enumerated it.
            return new Suspender(_dataLinks.Select(dl => dl.Suspend()).ToList());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        private class Suspender : IDisposable
        {
            private IEnumerable<IDisposable> _restore;

            public Suspender(IEnumerable<IDisposable> restore)
            {
                _restore = restore;
            }

            public void Dispose()
            {
                // Clearing the list turns a second Dispose into a no-op, so each link is resumed
                // once.
                if (_restore != null)
                {
                    foreach (var item in _restore)
                    {
                        item.Dispose();
                    }

                    _restore = null;
                }
            }
        }
    }
}
