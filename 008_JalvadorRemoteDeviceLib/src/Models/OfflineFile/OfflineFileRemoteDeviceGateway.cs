/*
 * Keeps remote devices in an XML file instead of on a live connection, so the gateway can be
 * edited offline. Open records the file path as Configuration and, when asked to, rebuilds devices
 * from the file through FromXml. Close writes the current devices back with ToXml, then removes
 * and disposes them. The _isOpen flag is set only by a loading Open and cleared by Close, and it
 * gates IsInitialized, CanAddDevice, AddDevice, RemoveDevice and Restart. Data links passed to
 * RegisterDataLink can be suspended as a group through SuspendDataLinks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.RemoteDeviceLib.Models.OfflineFile
{
    internal class OfflineFileRemoteDeviceGateway : RemoteDeviceGateway
    {
        /// <summary>
        /// Holds the handles returned by each link's Suspend and disposes them all on Dispose.
        /// Nulling the list afterwards makes a second Dispose do nothing.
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
                    foreach (var value in _restore)
                    {
                        value.Dispose();
                    }
                    _restore = null;
                }
            }
        }

        /// <summary>
        /// Becomes true only when Open runs with open set to true, and false again in Close.
        /// </summary>
        private bool _isOpen = false;
        private string _displayName = Jalvador.SharedLibrary.Properties.Localizable.StrOffline;
        private string _description = Jalvador.RemoteDeviceLib.Properties.Resources.StrNoSelectedFile_;
        private List<OfflineFileGatewayDataLink> _dataLinks = new List<OfflineFileGatewayDataLink>();

        /// <summary>
        /// If creating the control throws, the exception is swallowed, construction still completes
        /// and Control returns null.
        /// </summary>
        public OfflineFileRemoteDeviceGateway(IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory) : base(Resources.StrOffline, IconSet.File, owner, factory)
        {
            try
            {
                _control = new OfflineFileGatewayControl(this);
            }
            catch (Exception)
            {
            }
        }

        public override bool? IsInitialized
        {
            get
            {
                return _isOpen;
            }
        }

        public override string DisplayName
        {
            get { return _displayName; }
        }

        public override string Description
        {
            get { return _description; }
            protected set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        public void RegisterDataLink(OfflineFileGatewayDataLink link)
        {
            _dataLinks.Add(link);
        }

        public void UnregisterDataLink(OfflineFileGatewayDataLink link)
        {
            _dataLinks.Remove(link);
        }

        public IDisposable SuspendDataLinks()
        {
            // ToList calls Suspend on every registered link right away. Without it the lazy Select
            // would only suspend the links while Dispose enumerates them.
            return new Suspender(_dataLinks.Select((dl) => dl.Suspend()).ToList());
        }

        public override bool CanRemoveDevice
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Does nothing unless the file is open. The file must still exist, because the devices are
        /// saved to it before they are removed.
        /// </summary>
        public override void Close(ICommunicationsContext oc)
        {
            if (IsInitialized == true)
            {
                if (Configuration == null || !File.Exists(Configuration))
                {
                    throw new Exception("No file selected");
                }

                ToXml(DisplayName).Save(Configuration);

                // The collection is copied first because RemoveDevice changes Devices while the
                // loop runs.
                foreach (var item in Devices.ToList())
                {
                    RemoveDevice(item);
                    item.Dispose();
                }

                _isOpen = false;
                NotifyPropertyChanged(nameof(IsInitialized));
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        public override IDataLink CreateDataLink(uint address, ICommunicationsContext context)
        {
            return new OfflineFileGatewayDataLink(address, this);
        }

        /// <summary>
        /// Needs an open file. The close and reopen run on a separate thread, and Open reloads from
        /// the same Configuration path.
        /// </summary>
        public void Restart()
        {
            if (!(IsInitialized ?? false))
                throw new Exception("File not selected!");

            // Start in new thread to prevent connection logic problem
            CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
            {
                Close(oc);
                foreach (var item in Devices.ToList())
                {
                    RemoveDevice(item);
                    item.Dispose();
                }
                Open(Configuration, true, oc);
            }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Ignored while already initialized. With open set to false, only the path, display name
        /// and description are recorded, so IsInitialized stays false.
        /// </summary>
        public override void Open(string filePath, bool open, ICommunicationsContext oc)
        {
            if (!(IsInitialized ?? false))
            {
                if (filePath == null || !File.Exists(filePath))
                {
                    throw new Exception("No file selected");
                }
                // For example, a path ending in line1.xml gives the display name "Offline
                // (line1.xml)".
                _displayName = "Offline (" + Path.GetFileName(filePath) + ")";
                NotifyPropertyChanged(nameof(DisplayName));
                Configuration = filePath;
                Description = Configuration;
                if (open)
                {
                    // An empty file is not parsed, yet it still counts as open, with no devices.
                    if (new System.IO.FileInfo(filePath).Length != 0)
                    {
                        var xdoc = XElement.Load(filePath);
                        FromXml(xdoc);
                    }

                    _isOpen = true;
                }

                // Raised even when open is false, although the value has not changed.
                NotifyPropertyChanged(nameof(IsInitialized));
            }
        }

        public override Boolean CanAddDevice
        {
            get { return IsInitialized ?? false; }
        }

        public override void AddDevice(uint vendorId, uint productId, uint address, ICommunicationsContext context)
        {
            if (!(IsInitialized ?? false))
                throw new InvalidOperationException();

            // The address argument is not used. The new device gets the current device count as
            // its address, so with 3 devices present it gets address 3.
            AddDevice(CreateDevice(vendorId, productId, (uint)Devices.Count(), context), new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>());
        }

        public override void RemoveDevice(IRemoteDevice device, ICommunicationsContext context)
        {
            if (!(IsInitialized ?? false))
                throw new InvalidOperationException();

            RemoveDevice(device);
        }

        /// <summary>
        /// Left empty, so no device state is updated.
        /// </summary>
        protected override void UpdateDeviceState(IRemoteDevice device, ICommunicationsContext context)
        {
        }

        public override IDriveControl Control
        {
            get
            {
                return _control;
            }
        }

        private OfflineFileGatewayControl _control;

        /// <summary>
        /// Each device element's position in the list becomes its address, so the first element
        /// gets 0. A missing vendor or product attribute becomes 0.
        /// </summary>
        public override void FromXml(XElement element)
        {
            var elements = element.Elements(_keyDevice);
            if (elements != null && elements.Any())
            {
                for (int i = 0; i < elements.Count(); i++)
                {
                    uint vendorId = elements.ElementAt(i).GetAttributeValueOrDefault<uint>(_keyVendorId, 0);
                    uint productId = elements.ElementAt(i).GetAttributeValueOrDefault<uint>(_keyProductId, 0);

                    var node = CreateDevice(vendorId, productId, (uint)i, null);

                    AddDevice(node, new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>());

                    // Every component of the device reads its settings from the whole device
                    // element.
                    if (node.Components != null && node.Components.Any())
                    {
                        foreach (var component in node.Components)
                        {
                            component.FromXml(elements.ElementAt(i));
                        }
                    }

                    // Module entries are optional. When a device element has no modules container,
                    // the null-conditional makes modules null and this step is skipped.
                    var modules = elements.ElementAt(i).Element(_keyModules)?.Elements(_keyModule);
                    if (modules != null)
                    {
                        foreach (var module in modules)
                        {
                            string moduleId = module.GetAttributeValueOrDefault(_keyModuleId, "");

                            // A module element is matched to a child of the device whose
                            // DisplayName equals the module's id attribute. The id defaults to an
                            // empty string when the attribute is missing.
                            var cm = node.Children.FirstOrDefault(x => x.DisplayName == moduleId);
                            foreach (var component in cm.Components)
                            {
                                component.FromXml(module);
                            }
                        }
                    }
                }
            }
        }
    }
}
