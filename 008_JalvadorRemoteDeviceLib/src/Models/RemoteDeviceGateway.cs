/*
 * Abstract base for gateways that reach remote devices over a connection. It keeps the device list
 * and a map from each module to its intelligent properties, both guarded by one lock. It registers
 * itself in its owner's gateway list through reference counting. Subclasses implement Open, Close,
 * IsInitialized, data links and per-device polling, create devices with CreateDevice, register
 * them with AddDevice, and drive the polling loop with BeginBackgroundUpdate and
 * StopBackgroundUpdate. The last RemoveRef closes an initialized connection and removes the
 * gateway from its owner's list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.RemoteDeviceLib.Models
{
    abstract class RemoteDeviceGateway : ErrorLogImpl, IRemoteDeviceGateway
    {
        #region Variables
        /// <summary>
        /// Changed only through Interlocked. The step from 0 to 1 registers the gateway in its
        /// owner's list, and the step from 1 to 0 disposes it.
        /// </summary>
        private volatile int _refCount;
        private bool _isInitializing;

        private RemoteDeviceGatewayFactory _factory;
        /// <summary>
        /// Gateway list shared with the creator. This gateway adds itself on the first AddRef and
        /// removes itself in OnDispose.
        /// </summary>
        private IList<IRemoteDeviceGateway> _owner;

        /// <summary>
        /// Null whenever polling is stopped. BeginBackgroundUpdate uses that to avoid starting a
        /// second loop.
        /// </summary>
        private AsyncActionHelper _backgroundUpdater;
        /// <summary>
        /// Environment.TickCount at the end of the previous polling pass. It sets the next sleep.
        /// </summary>
        private int _lastUpdateTicks;

        /// <summary>
        /// Guards both _devices and _deviceProperties, so a device and its property entries are
        /// added or removed together.
        /// </summary>
        private object _deviceLock = new object();
        private ObservableCollectionEx<IRemoteDevice> _devices = new ObservableCollectionEx<IRemoteDevice>();
        /// <summary>
        /// Keys are devices or their child modules. Each property is AddRef'd when stored and
        /// disposed when its key's device is removed.
        /// </summary>
        private Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>> _deviceProperties = new Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>>();

        private string _configuration = string.Empty;

        /// <summary>
        /// Element and attribute names for ToXml. They are protected so that subclasses can read
        /// the same names back in FromXml.
        /// </summary>
        protected readonly string _keyGateway = "Gateway";
        protected readonly string _keyName = "Name";
        protected readonly string _keyDevice = "Device";
        protected readonly string _keyVendorId = "VendorID";
        protected readonly string _keyProductId = "ProductID";
        protected readonly string _keyModules = "Modules";
        protected readonly string _keyModule = "Module";
        protected readonly string _keyModuleId = "ModuleId";
        #endregion

        #region protected property
        /// <summary>
        /// A change also raises IsInitialized, so bindings re-read the nullable state that the
        /// subclasses report.
        /// </summary>
        protected bool IsInitializing
        {
            get { return _isInitializing; }
            set
            {
                if (_isInitializing != value)
                {
                    _isInitializing = value;
                    NotifyPropertyChanged("IsInitializing");
                    NotifyPropertyChanged("IsInitialized");
                }
            }
        }
        #endregion

        #region Constructor
        protected RemoteDeviceGateway(string displayName, ResourceKey icon, IList<IRemoteDeviceGateway> owner, RemoteDeviceGatewayFactory factory)
            : base(displayName)
        {
            DisplayName = displayName;
            Icon = icon;
            _owner = owner;
            _factory = factory;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Empty. Cleanup happens through RemoveRef and OnDispose instead.
        /// </summary>
        void System.IDisposable.Dispose()
        {
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Forwards to the factory's OnGatewayOpen event, with this gateway as the sender's
        /// payload.
        /// </summary>
        protected void RaiseGatewayOpen(uint vendorId, uint productId)
        {
            _factory.RaiseGatewayOpen(this, vendorId, productId);
        }

        protected abstract void UpdateDeviceState(IRemoteDevice device, ICommunicationsContext context);

        /// <summary>
        /// Creates and starts the helper only once, then queues the first pass. Each pass queues
        /// the next one, so the loop continues until StopBackgroundUpdate.
        /// </summary>
        protected void BeginBackgroundUpdate()
        {
            if (_backgroundUpdater == null)
            {
                _backgroundUpdater = new AsyncActionHelper();
                _backgroundUpdater.Start();
                _backgroundUpdater.AddAction(UpdateDeviceStateCore);
            }
        }

        /// <summary>
        /// Nulls the helper after stopping it, so a later BeginBackgroundUpdate can start a new
        /// loop.
        /// </summary>
        protected void StopBackgroundUpdate()
        {
            if (_backgroundUpdater != null)
            {
                _backgroundUpdater.Stop();
                _backgroundUpdater = null;
            }
        }

        /// <summary>
        /// Runs when the reference count reaches zero. A null IsInitialized counts as closed. Close
        /// runs through CancelableOperation.ExecuteInThread with a new SimpleCommunicationsContext,
        /// and the gateway then leaves its owner's list.
        /// </summary>
        protected virtual void OnDispose()
        {
            if (IsInitialized ?? false)
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => Close(oc), new SimpleCommunicationsContext(), 500);

            //Remove from gateway list
            _owner.Remove(this);
        }
        #endregion

        #region IRefCountedObject
        void IRefCountedObject.AddRef()
        {
            // Increment returns the new count, so only the first reference adds the gateway, and
            // further AddRefs do not add a duplicate.
            if (System.Threading.Interlocked.Increment(ref _refCount) == 1)
            {
                _owner.Add(this);
            }
        }

        void IRefCountedObject.RemoveRef()
        {
            // Reaching zero runs OnDispose. A later AddRef goes from 0 to 1 again and re-adds the
            // gateway.
            if (System.Threading.Interlocked.Decrement(ref _refCount) == 0)
            {
                OnDispose();
            }
        }
        #endregion

        #region IDriveGateway Member
        public virtual string DisplayName
        {
            get;
        }

        public virtual string Description
        {
            get;
            protected set;
        }

        public virtual ResourceKey Icon
        {
            get;
        }
        #endregion

        #region IRemoteDeviceGateway Member
        public IEnumerable<IRemoteDevice> Devices
        {
            get { return _devices; }
        }

        public virtual string Configuration
        {
            get { return _configuration; }
            // An equal value does nothing. Otherwise an open connection is closed first, by the
            // same threaded Close that OnDispose uses, and then the new value is stored and
            // announced.
            protected set
            {
                if (_configuration != value)
                {
                    if (IsInitialized ?? false)
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => Close(oc), new SimpleCommunicationsContext(), 500);
                    _configuration = value;
                    NotifyPropertyChanged("Configuration");
                }
            }
        }

        public abstract void Open(string configuration, bool open, ICommunicationsContext oc);

        public abstract void Close(ICommunicationsContext oc);

        public abstract bool? IsInitialized
        {
            get;
        }

        public abstract IDataLink CreateDataLink(uint address, ICommunicationsContext context);

        public abstract IDriveControl Control
        {
            get;
        }

        public virtual string HelpKeyword
        {
            get;
        }

        /// <summary>
        /// Returns a device without adding it to Devices. A registered plugin gets a new data link
        /// for the address plus this gateway's Control, and any other pair falls back to the
        /// generic RemoteDevice.
        /// </summary>
        protected IRemoteDevice CreateDevice(uint vendorId, uint productId, uint address, ICommunicationsContext context)
        {
            if (RemoteDevicePluginFactoryRegistry.CanCreatePlugin(vendorId, productId, this))
            {
                return RemoteDevicePluginFactoryRegistry.CreatePlugin(
                    vendorId, productId, address, this, CreateDataLink(address, context), Control, context
                    );
            }
            return new RemoteDevice(vendorId, productId, address, this, context);
        }

        /// <summary>
        /// Stores each module's property sequence, replacing any earlier entry for the same module,
        /// and AddRefs every property. Returns the same device so callers can chain.
        /// </summary>
        protected IRemoteDevice AddDevice(IRemoteDevice device, Dictionary<IRemoteDeviceModule, IEnumerable<IIntelligentDeviceProperty>> properties)
        {
            lock (_deviceLock)
            {
                _devices.Add(device);

                foreach (var module in properties.Keys)
                {
                    var s = properties[module];
                    _deviceProperties[module] = s;
                    foreach (var p in s)
                        p.AddRef();
                }
            }

            return device;
        }

        /// <summary>
        /// Works only if the device is in the list. It then disposes and drops the properties
        /// stored for the device itself and for each of its child modules.
        /// </summary>
        protected void RemoveDevice(IRemoteDevice device)
        {
            lock (_deviceLock)
            {
                if (_devices.Remove(device))
                {
                    if (_deviceProperties.ContainsKey(device))
                    {
                        foreach (var p in _deviceProperties[device])
                        {
                            p.Dispose();
                        }
                        _deviceProperties.Remove(device);
                    }

                    if (device.Children != null)
                    {
                        foreach (var m in device.Children)
                        {
                            if (_deviceProperties.ContainsKey(m))
                            {
                                foreach (var p in _deviceProperties[m])
                                {
                                    p.Dispose();
                                }
                                _deviceProperties.Remove(m);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the stored sequence itself, or an empty one when the module has no entry.
        /// </summary>
        public virtual IEnumerable<IIntelligentDeviceProperty> GetDeviceProperties(IRemoteDeviceModule device)
        {
            lock (_deviceLock)
            {
                return _deviceProperties.ContainsKey(device) ? _deviceProperties[device] : Enumerable.Empty<IIntelligentDeviceProperty>();
            }
        }

        /// <summary>
        /// One polling pass. It refreshes devices, then under the lock updates every property whose
        /// AutoUpdate is false, since those rely on this loop. Finally it sleeps and queues itself
        /// again.
        /// </summary>
        private void UpdateDeviceStateCore(ICommunicationsContext context)
        {
            UpdateDeviceState(context);

            lock (_deviceLock)
            {
                foreach (var module in _deviceProperties.Keys)
                {
                    foreach (var p in _deviceProperties[module])
                    {
                        if (!p.AutoUpdate)
                        {
                            p.Update(context);
                        }
                    }
                }
            }

            int tick = System.Environment.TickCount;
            // Worked example: if the previous pass ended 120 ticks ago, delta is 120 and the sleep
            // is 120. On the first pass _lastUpdateTicks is 0, so delta is large and the sleep is
            // capped at 500.
            int delta = System.Math.Abs(tick - _lastUpdateTicks);
            _lastUpdateTicks = tick;

            //try to update every 0.5s
            System.Threading.Thread.Sleep(System.Math.Min(500, delta));
            _backgroundUpdater.AddAction(UpdateDeviceStateCore);
        }

        /// <summary>
        /// Copies the list under the lock, then calls the per-device overload without holding it,
        /// so devices can be added or removed during those calls.
        /// </summary>
        protected virtual void UpdateDeviceState(ICommunicationsContext context)
        {
            var list = new List<IRemoteDevice>();
            lock (_deviceLock)
            {
                list = Devices.ToList();
            }

            foreach (var device in list)
            {
                UpdateDeviceState(device, context);
            }
        }

        /// <summary>
        /// False by default. Subclasses that support manual adding override this together with the
        /// AddDevice overload that takes ids.
        /// </summary>
        public virtual bool CanAddDevice
        {
            get { return false; }
        }

        public virtual bool CanRemoveDevice
        {
            get { return false; }
        }

        public virtual void AddDevice(uint vendorId, uint productId, uint address, ICommunicationsContext context)
        {
            throw new System.NotSupportedException();
        }

        public virtual void RemoveDevice(IRemoteDevice device, ICommunicationsContext context)
        {
            throw new System.NotSupportedException();
        }

        #region UnknownDeviceDiscovered
        public event System.EventHandler<UnknownDeviceDiscoveredEventArgs> UnknownDeviceDiscovered;

        /// <summary>
        /// Both ids start at 0. It returns true whenever any handler is attached, and hands back
        /// whatever ids the handlers put on the event args. A false result means there was no
        /// handler and both ids stay 0.
        /// </summary>
        protected bool RaiseUnknownDeviceDiscovered(uint address, out uint vendorId, out uint productId)
        {
            vendorId = productId =0;

            if (UnknownDeviceDiscovered != null)
            {
                var e = new UnknownDeviceDiscoveredEventArgs(this, address);
                UnknownDeviceDiscovered(this, e);
                vendorId = e.VendorId;
                productId = e.ProductId;
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        #region Initializer
        /// <summary>
        /// Used in a using block. It sets IsInitializing and restores the previous value on
        /// Dispose, so a nested block leaves the outer one still marked as initializing. Nulling
        /// the gateway makes a second Dispose do nothing.
        /// </summary>
        protected class Initializer : System.IDisposable
        {
            private bool _oldValue;
            private RemoteDeviceGateway _gateway;

            #region Constructor
            public Initializer(RemoteDeviceGateway gateway)
            {
                _gateway = gateway;
                _oldValue = _gateway.IsInitializing;
                _gateway.IsInitializing = true;
            }
            #endregion

            #region IDispose Member
            public void Dispose()
            {
                if (_gateway != null)
                {
                    _gateway.IsInitializing = _oldValue;
                    _gateway = null;
                }
            }
            #endregion
        }
        #endregion

        #region IXmlSerializable Members
        /// <summary>
        /// Does nothing by default. Subclasses read their own saved state.
        /// </summary>
        public virtual void FromXml(XElement element)
        {
        }

        /// <summary>
        /// Produces a Gateway element named by elementName, with one Device child per device
        /// carrying Name, VendorID and ProductID. The device's components are serialized directly
        /// under it, and child modules go under Modules as Module elements whose ModuleId is the
        /// module's display name. Devices is copied with ToList but without taking the lock.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            var eg = new XElement(_keyGateway, new XAttribute(_keyName, elementName));


            foreach (IRemoteDevice device in Devices.ToList())
            {
                var ed = new XElement(_keyDevice,
                    new XAttribute(_keyName, device.DisplayName),
                    new XAttribute(_keyVendorId, device.VendorId),
                    new XAttribute(_keyProductId, device.ProductId)
                    );
                eg.Add(ed);

                if (device.Components != null && device.Components.Any())
                {
                    foreach (var component in device.Components)
                    {
                        ed.Add((component as IXmlSerializable).ToXml(component.DisplayName));
                    }
                }
                if (device.Children != null && device.Children.Any())
                {
                    var elm = new XElement(_keyModules);
                    ed.Add(elm);

                    foreach (IRemoteDeviceModule module in device.Children)
                    {
                        var em = new XElement(_keyModule,
                            new XAttribute(_keyModuleId, module.DisplayName)
                            );
                        elm.Add(em);

                        foreach (IRemoteDeviceComponent component in module.Components)
                        {
                            em.Add((component as IXmlSerializable).ToXml(component.DisplayName));
                        }
                    }
                }
            }
            return eg;

        }
        #endregion
    }
}
