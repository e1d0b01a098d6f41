/*
 * Adapts a drive Module to an EtherCAT intelligent device. It holds a reference on the module for
 * its lifetime, names the module after the kind of device, and builds configuration pages from the
 * module's components on first request. Pages follow an optional ordered list of component type
 * names and descend into virtual submodules, and each page answers view, icon, help and
 * advanced-flag queries for its component. Static helpers find the Drive behind a device's
 * extension, and the sibling scan uses them to list drives of the same vendor and product in
 * position order.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.Configuration;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using System.Xml.Linq;
using System.Linq;
using Jalvador.DrivesLib.Views;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public abstract class DeviceExtension_EtherCAT : IIntelligentDeviceExtension
    {
        private IIntelligentDeviceExtensionDescriptor _descriptor;
        protected readonly List<IBaseDeviceConfigPage> _configPages = new List<IBaseDeviceConfigPage>();

        private IViewFactory _viewFactory;
        private IEnumerable<string> _moduleOrder;
        protected readonly AsyncActionHelper _dispatcher;
        /// <summary>
        /// Set on the first ConfigPages read so the pages are built only once; later reads return
        /// the same list.
        /// </summary>
        bool _configPagesInitialized = false;

        public abstract IEnumerable<IIntelligentDeviceProperty> Properties { get; }

        /// <summary>
        /// Takes a reference on the module with AddRef, which Dispose balances with Release. The
        /// display name depends on the device: a null device gives the module ID, a drive gets the
        /// localized drive label, and an axis gets the axis label followed by its address in
        /// parentheses. Any other device leaves the name unchanged.
        /// </summary>
        protected DeviceExtension_EtherCAT(Module module, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDevice, IEnumerable<string> moduleOrder, IViewFactory viewFactory, IController controller, IControllerModuleControl moduleControl)
        {
            this._dispatcher = module.AsyncHelper;

            this._descriptor = descriptor;
            this._module = module;
            this._module.AddRef();
            this._controller = controller;
            this._moduleControl = moduleControl;
            this._deviceRef = intelligentDevice;
            if (this._deviceRef == null)
            {
                this._module.DisplayName = this._module.ModuleID;
            }
            else if (this._deviceRef is IIntelligentDrive)
            {
                this._module.DisplayName = Jalvador.DrivesLib.Properties.Localizable.StrDrive;
            }
            else if (this._deviceRef is IIntelligentAxis)
            {
                this._module.DisplayName = string.Format("{0} ({1})", SharedLibrary.Properties.Localizable.StrAxis, this._deviceRef.Address);
            }

            this._viewFactory = viewFactory;
            this._moduleOrder = moduleOrder;
        }

        protected Module _module;
        protected IIntelligentDevice _deviceRef;
        protected IController _controller;
        protected IControllerModuleControl _moduleControl;

        public Drive Drive { get { return _module.Drive; } }
        public Module Module { get { return _module; } }

        #region ConfigPages

        void InitConfigPages()
        {
            if (_configPagesInitialized == false)
            {
                _configPagesInitialized = true;

                InitConfigPagesCore(this._moduleOrder, _viewFactory, this.Module, null);
            }
        }

        /// <summary>
        /// Adds one page per component of root, then recurses into virtual submodules only when
        /// root itself is virtual. With moduleOrder, each name is compared case-insensitively with
        /// component runtime type names, and names that match nothing are skipped. A repeated name
        /// adds a second page for the same first-matching component. Pages at this level get the
        /// incoming parent, while submodule pages get p, the last page added here, or the incoming
        /// parent if none was added.
        /// </summary>
        void InitConfigPagesCore(IEnumerable<string> moduleOrder, IViewFactory viewFactory, Module root, IBaseDeviceConfigPage parent)
        {
            IBaseDeviceConfigPage p = parent;
            if (moduleOrder != null)
            {
                foreach (var connectionTypeAsString in moduleOrder)
                {
                    string moduleTypeName = connectionTypeAsString.ToString();
                    var module = root.Components.FirstOrDefault((m) => { return string.Compare(m.GetType().Name, moduleTypeName, true) == 0; });
                    if (module != null)
                    {
                        _configPages.Add(p=new DeviceConfigPage(module, viewFactory, this._deviceRef, parent));
                    }
                }
            }
            else
            {
                foreach (var module in root.Components)
                {
                    _configPages.Add(p = new DeviceConfigPage(module, viewFactory, this._deviceRef, parent));
                }
            }

            if (root.IsVirtual)
            {
                foreach (var module in root.Modules)
                {
                    if (module.IsVirtual)
                    {
                        InitConfigPagesCore(moduleOrder, viewFactory, module, p);
                    }
                }
            }
        }

        public IIntelligentDeviceExtensionDescriptor Descriptor
        {
            get
            {
                return this._descriptor;
            }
        }

        public IEnumerable<IBaseDeviceConfigPage> ConfigPages
        {
            get
            {
                InitConfigPages();
                return this._configPages;
            }
        }
        #endregion

        #region List view models
        /// <summary>
        /// Returns null unless a derived class overrides it, so the base class supplies no list
        /// views.
        /// </summary>
        public virtual IEnumerable<IModuleListViewModel> CreateListViewModels()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Reports no capability at all unless a derived class overrides it.
        /// </summary>
        public virtual bool CheckCapability(string capability)
        {
            return false;
        }

        /// <summary>
        /// Releases the reference taken in the constructor. Nulling the field makes a second
        /// Dispose do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (this._module != null)
            {
                this._module.Release();
                this._module = null;
            }
        }

        /// <summary>
        /// Wraps one DriveComponent as a config page. The icon comes from the view factory, or is
        /// null when no factory is given.
        /// </summary>
        protected class DeviceConfigPage : NameAndIconInfoProviderBase, IBaseDeviceConfigPage
        {
            private DriveComponent _component;
            private IViewFactory _viewFactory;
            private IBaseDevice _device;
            private IBaseDeviceConfigPage _parent;
            public DeviceConfigPage(DriveComponent component, IViewFactory viewFactory, IBaseDevice device, IBaseDeviceConfigPage parent)
                : base(component.DisplayName, viewFactory != null ? viewFactory.GetIcon(component) : null)
            {
                this._component = component;
                this._viewFactory = viewFactory;
                this._device = device;
                this._parent = parent;
            }

            public IBaseDevice Device
            {
                get
                {
                    return this._device;
                }
            }

            public IBaseDeviceConfigPage Parent
            {
                get
                {
                    return this._parent;
                }
            }

            #region IBaseDeviceConfigPage Members

            public System.Windows.UIElement CreateView(Jalvador.SharedLibrary.Modules.Views.IDevicePageHostControl host)
            {
                return this._viewFactory.CreateView(_component, host);
            }

            /// <summary>
            /// Exposes the component as T when it implements it. Otherwise desiredInterface is null
            /// and the result is false.
            /// </summary>
            public bool QueryDataInterface<T>(out T desiredInterface) where T : class
            {
                desiredInterface = this._component as T;
                return desiredInterface != null;
            }

            public string HelpKeyword { get { return this._component.HelpKeyword; } }
            /// <summary>
            /// Builds a fresh visitor on each read, and the answer depends only on the component's
            /// type.
            /// </summary>
            public bool IsAdvanced
            {
                get
                {
                    AdvancedModuleChecker visitor = new AdvancedModuleChecker(this._component);
                    return visitor.IsAdvanced;
                }
            }

            /// <summary>
            /// Marks Advanced, Tuning, Jog, PJog and Encoder components as advanced and the other
            /// nine component types as not. It relies on the component's AcceptModuleVisitor to
            /// call the matching overload.
            /// </summary>
            private class AdvancedModuleChecker : IComponentVisitor<bool>
            {
                private DriveComponent _module;
                public AdvancedModuleChecker(DriveComponent module)
                {
                    this._module = module;
                }

                public bool IsAdvanced
                {
                    get
                    {
                        return this._module.AcceptModuleVisitor(this);
                    }
                }

                #region IComponentVisitor<bool> Members

                public bool Visit(Component_Parameters module)
                {
                    return false;
                }

                public bool Visit(Component_Monitor module)
                {
                    return false;
                }

                public bool Visit(Component_Alarms module)
                {
                    return false;
                }

                public bool Visit(Component_Advanced module)
                {
                    return true;
                }

                public bool Visit(Component_Tuning module)
                {
                    return true;
                }

                public bool Visit(Component_Jog module)
                {
                    return true;
                }

                public bool Visit(Component_PJog module)
                {
                    return true;
                }

                public bool Visit(Component_Encoder module)
                {
                    return true;
                }

                public bool Visit(Component_Info module)
                {
                    return false;
                }
                public bool Visit(Component_State module)
                {
                    return false;
                }
                public bool Visit(Component_Setup module)
                {
                    return false;
                }

                public bool Visit(Component_Scope module)
                {
                    return false;
                }

                public bool Visit(Component_CableBreakProtection module)
                {
                    return false;
                }

                public bool Visit(Component_LED module)
                {
                    return false;
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Returns null with position -1 when device is null or its extension is not of this type.
        /// Otherwise it returns the extension's Drive, with the device Position cast to int.
        /// </summary>
        public static Drive FindDriveInstance(IIntelligentDevice device, out int position)
        {
            position = -1;
            var me = device?.DeviceExtension as DeviceExtension_EtherCAT;
            if (me == null)
                return null;

            position = (int)me._deviceRef.Position;

            return me.Drive;
        }
        /// <summary>
        /// Scans the siblings under the device's parent for devices with the same vendor and
        /// product IDs, this one included. It returns their drives sorted by ascending position;
        /// for example, siblings at positions 4 and 1 give the drive at 1 first. Because the
        /// dictionary is keyed by Drive, a repeated drive keeps the last position seen. With no
        /// parent the result is an empty list, not null.
        /// </summary>
        protected IEnumerable<Drive> EnumSameDevices()
        {
            Dictionary<Drive, int> allDevices = null;
            var slave = ((IModuleControl)this._deviceRef)?.Parent;
            if (slave != null)
            {
                allDevices = new Dictionary<Drive, int>();
                foreach (var v in slave.Children.OfType<IIntelligentDevice>())
                {
                    if (v.VendorID == this._deviceRef.VendorID && v.ProductID == this._deviceRef.ProductID)
                    {
                        int pos = -1;
                        var drive = FindDriveInstance(v, out pos);
                        if(drive != null)
                        {
                            allDevices[drive] = pos;
                        }
                    }
                }
            }
            List<Drive> l = new List<Drive>();
            if (allDevices != null)
            {
                l.AddRange(allDevices.Keys);
                l.Sort((a, b) => { return allDevices[a].CompareTo(allDevices[b]); });
            }
            return l;
        }
        /// <summary>
        /// Acts only when the module is a Drive. The address combines the slot of the parent
        /// controller module (0 when that chain is missing) with the device Address and -1, and its
        /// combinedAddress goes to CtrlInitialize.
        /// </summary>
        public virtual void Initialize(ICommunicationsContext context)
        {
            if (this._module is Drive driveInstance)
            {
                uint slaveDevicePosition = _deviceRef.Address;
                int? moduleID = (((IModuleControl)_deviceRef).Parent as IControllerModuleControl)?.Module?.Slot;
                var ecatAddress = new EtherCATDeviceAddress(moduleID ?? 0, slaveDevicePosition, -1);

                driveInstance.CtrlInitialize(context, ecatAddress.combinedAddress);
            }
        }
        #region Xml
        /// <summary>
        /// Serializes the module's Drive into xeContent and returns the writer's success flag.
        /// </summary>
        public virtual bool ToXml(XElement xeContent)
        {
            var writer = new XmlWriter();
            return writer.Serialize(this._module.Drive, xeContent);
        }

        /// <summary>
        /// Loads settings from xeContent into the existing Drive rather than creating a new one.
        /// </summary>
        public virtual void FromXml(XElement xeContent)
        {
            var reader = new XmlReader();
            reader.Deserialize(this._module.Drive, xeContent);
        }

        /// <summary>
        /// Splits a semicolon-separated setting, so 'Parameters;Monitor' gives two names. Null or
        /// empty input gives an empty sequence, not null; as moduleOrder that yields no pages,
        /// while null yields a page for every component. Empty segments from ';;' remain as names
        /// that match no component type.
        /// </summary>
        public static IEnumerable<string> ConfigPagesFromString(string setting)
        {
            if (!String.IsNullOrEmpty(setting))
            {
                return setting.Split(';');
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }
        #endregion
    }
}
