/*
 * Discovers the devices behind an MS-bus coupler and exposes the coupler's firmware, FPGA and
 * serial-number information. The constructor holds a reference on the root module and registers
 * the MS-bus interconnection on the device. Initialize reads the device count, each device's type
 * and each device's packed version word over CANopen. It builds one MSBusDeviceOnCoupler child per
 * present device, threading a single IOOffsets record through all of them. Properties lazily
 * builds three nested property classes, each of which reads its value through the controller's
 * command queue and stops reading once a read succeeds. Dispose disposes those properties and
 * releases the root-module reference.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Jalvador.PlugIns.JalraZo
{
    using BaseLib;
    using CommunicationsLibrary;
    using DrivesLib.Models;
    using DrivesLib.Views.FirmwareUpgrade;
    using Properties;
    using SharedLibrary;

    /// <summary>
    /// One instance exists per coupler device, and each child device it creates keeps a reference
    /// back to it for the slot, address and position.
    /// </summary>
    internal class MSBusCouplerDeviceExtension : IIntelligentDeviceExtension, IDisposable, IIntelligentIODevice
    {
        /// <summary>
        /// Stays null until Properties is first read; Dispose checks for null to skip cleaning up
        /// properties that were never built.
        /// </summary>
        private List<IIntelligentDeviceProperty> _properties;

        public MSBusCouplerDeviceExtension(IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDevice, IControllerModuleControl module,
                                            IController controller, Module rootModule)
        {
            RootModule = rootModule ?? throw new ArgumentException("rootModule");
            // This AddRef is paired with the Release in Dispose, so every constructed instance
            // must be disposed to drop its hold on the root module.
            RootModule.AddRef();

            Descriptor = descriptor ?? throw new ArgumentNullException("descriptor");
            Device = intelligentDevice ?? throw new ArgumentNullException("intelligentDevice");
            Module = module ?? throw new ArgumentNullException("module");
            Controller = controller ?? throw new ArgumentNullException("controller");

            Device.AddInterconnectionInfo(MSBusModuleControl.iiMSBus);
        }

        public Module RootModule { get; }

        public IIntelligentDeviceExtensionDescriptor Descriptor { get; }
        public IIntelligentDevice Device { get; }
        public IControllerModuleControl Module { get; }
        public IController Controller { get; }

        /// <summary>
        /// No capability is reported, whatever string is passed.
        /// </summary>
        public bool CheckCapability(string capability) { return false; }

        // Default, we won't have any page.
        public IEnumerable<IBaseDeviceConfigPage> ConfigPages { get { return null; } }
        public IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                // The list is created once, and later reads return the same instance.
                if (_properties == null)
                {
                    _properties = new List<IIntelligentDeviceProperty>();
                    // Only a Drive root module gets the three device-info properties; any other
                    // module yields an empty list, which is still cached.
                    if (RootModule is Drive drive)
                    {
                        var address = Device.Address;
                        var slot = Module.Module.Slot;

                        // The Component_Advanced passed here is the one the descriptor's component
                        // factory adds for Drive modules; when it is absent, the firmware property
                        // has no editor.
                        _properties.Add(new FirmwareVersionProperty(Controller, slot, address, RootModule.GetComponent<Component_Advanced>()));
                        _properties.Add(new FPGAVersionProperty(Controller, slot, address));
                        _properties.Add(new SerialNumberProperty(Controller, slot, address));
                    }
                }
                return _properties;
            }
        }

        /// <summary>
        /// Runs two independent steps. A Drive root module is initialised with a combined address,
        /// and the devices behind the coupler are discovered if the device has no children yet. A
        /// failed count or type read leaves Children untouched, so a later call tries discovery
        /// again.
        /// </summary>
        public void Initialize(ICommunicationsContext context)
        {
            if (RootModule is Drive drive)
            {
                var address = Device.Address;
                // When the parent is not a module control, or has no module, slot 0 goes into the
                // address.
                var filter = Device.Parent as IControllerModuleControl;

                var deviceAddress = new EtherCATDeviceAddress(filter?.Module?.Slot ?? 0, address, -1);

                drive.CtrlInitialize(context, deviceAddress.combinedAddress);
            }

            object val;
            // The Children == null guard stops a second Initialize from rebuilding the child list
            // once it is set; the device count is read as one byte from sub-index 0.
            if( Device.Children == null && CO.ExecuteCANOpenRead( Controller.CommandQueue, Module.Module.Slot, Device.Address, 
                                             0xF050 /* Device Count */, 0,
                                             CO.DataType.UNSIGNED8, out val, context) )
            {
                var nDevOnCoupler = Convert.ToUInt32(val);
                // One offsets record is passed by ref through every child constructor, so each
                // device's IO slice starts where the previous device of the same category ended.
                var ioOffsets = new MSBusDeviceOnCoupler.IOOffsets();

                // With a count of zero, no further reads happen and Children stays null.
                if (nDevOnCoupler > 0)
                {
                    uint[] indeces = new uint[nDevOnCoupler];
                    uint[] subindeces = new uint[nDevOnCoupler];
                    CO.DataType[] types = new CO.DataType[nDevOnCoupler];

                    // Read the Types of the devices device (1..n)
                    for (uint i = 0; i < nDevOnCoupler; i++)
                    {
                        indeces[i] = 0xF050 /* Device Count */;
                        subindeces[i] = i + 1; //sub-index starts at 1
                        types[i] = CO.DataType.UNSIGNED32;
                    }
                    // All types come back from one multi-read, with one value per sub-index in
                    // order, so result[0] belongs to device 1.
                    if (CO.ExecuteCANOpenReadMultiple(Controller.CommandQueue, Module.Module.Slot, Device.Address,
                                                      indeces, subindeces, types, out object[] result, context))
                    {
                        var devices = new List<MSBusDeviceBase>((Int32)nDevOnCoupler);

                        // pos counts created devices, not result entries, because it only advances
                        // inside the initializer below; a zero type or a failed version read does
                        // not use up a position.
                        Int32 pos = 0;
                        foreach (uint r in result)
                        {
                            // A type of zero is skipped. Otherwise the version is read from
                            // sub-index 1 of an index that steps by 0x10 per position: position 0
                            // reads 0x9001 and position 2 reads 0x9021.
                            if (r > 0 && CO.ExecuteCANOpenRead(Controller.CommandQueue, Module.Module.Slot, Device.Address, 
                                                              0x9001u + (UInt32)pos * 0x10, 1, CO.DataType.UNSIGNED32, out object version,
                                                              context))
                            {
                                uint v = (uint)version;

                                // Splits the packed version word. For example, v = 0x05073000
                                // gives hwVersion 3, fpgaVersion 7 and fwVersion 5; the bits below
                                // 12 are not used.
                                var hwVersion = (v >> 12) & 0xF;
                                var fpgaVersion = (v >> 16) & 0xFF;
                                var fwVersion = (v >> 24) & 0xFF;

                                var device = new MSBusDeviceOnCoupler(this, 
                                                                      new CommunicationsLibrary.MS_BUS.DeviceInfo_t
                                                                        {
                                                                            position = (uint)pos++,
                                                                            hwVersion = hwVersion,
                                                                            fpgaVersion = fpgaVersion,
                                                                            fwVersion = fwVersion,
                                                                            type = (CommunicationsLibrary.MS_BUS.ModuleType_e)r
                                                                        },
                                                                        ref ioOffsets);

                                // Called only after the constructor has taken this device's IO
                                // offset and advanced the shared record.
                                device.InitDataAndImages();

                                devices.Add(device);
                            }
                        }

                        // Children is set even when every entry was skipped, giving an empty list
                        // rather than null, which also stops any later discovery.
                        Device.Children = devices;
                    }
                }
            }
        }

        public void FromXml(XElement xeContent)
        {
        }

        public bool ToXml(XElement xeContent)
        {
            //No configuration pages so nothing to save
            return false;
        }

        public IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines)
        {
            // The coupler itself claims no lines; each device's slice is taken by
            // MSBusDeviceOnCoupler.OwnedIOLines.
            return null;
        }

        /// <summary>
        /// After Clear the cached list is empty but not null, so a later Properties read returns no
        /// entries instead of rebuilding them; Release balances the constructor's AddRef.
        /// </summary>
        public void Dispose()
        {
            if (_properties != null)
            {
                foreach (var p in _properties)
                {
                    p.Dispose();
                }
                _properties.Clear();
            }
            if (RootModule != null) RootModule.Release();
        }

        public IEnumerable<IModuleListViewModel> CreateListViewModels()
        {
            // Always returns a single list view model bound to this extension.
            return new[] { new MSBusDevicesOnCouplerListViewModel(this) };
        }

        /// <summary>
        /// Reads the major entry (0x1010/3, 32-bit) and the minor entry (0x3210/3, 16-bit) in one
        /// multi-read, the same pair the descriptor registers, and formats them with the shared
        /// converter.
        /// </summary>
        private class FirmwareVersionProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty, IDisposable
        {
            private IController _controller;
            private int _slot;
            private UInt32 _address;
            private string _value = string.Empty;
            private IIntelligentDevicePropertyEditor _editor;
            private Component_Advanced _advancedModule;
            /// <summary>
            /// Set only after a successful read; until then, every Update goes to the device again.
            /// </summary>
            private Boolean _updatedOnce;

            /// <summary>
            /// This array runs in parallel with subindeces and types: element i of each describes
            /// one multi-read entry. The converter needs them in this order, a uint followed by a
            /// ushort.
            /// </summary>
            private uint[] indeces = { 0x1010,  // Device major version
                                       0x3210}; // Device minor version

            private uint[] subindeces = { 3, 3}; // Device version have 3 sub indexes
            private CO.DataType[] types = { CO.DataType.UNSIGNED32, CO.DataType.UNSIGNED16 };

            public FirmwareVersionProperty(IController controller, Int32 slot, UInt32 address, Component_Advanced advancedModule)
            {
                _controller     = controller;
                _slot           = slot;
                _address        = address;
                _advancedModule = advancedModule;
            }

            public string DisplayName { get { return JalraZo.Properties.Localizable.StrFirmwareVersion; } }
            public string ID { get { return "SoftwareVersion"; } }
            public string GroupName { get { return "DeviceInfo"; } }
            public object Value
            {
                get { return _value; }
                set
                {
                    // Stored as text, with null becoming empty; a change notification is raised
                    // only when the text actually changes.
                    string newValue = value != null ? value.ToString() : string.Empty;
                    if (_value != newValue)
                    {
                        _value = newValue;
                        NotifyPropertyChanged("Value");
                    }
                }
            }

            public bool SupportsInPlaceEdit { get { return false; } }
            public bool HasValue { get { return true; } }
            public bool IsVisible { get { return true; } }
            public bool Showable { get { return true; } }
            public IIntelligentDevicePropertyEditor Editor
            {
                get
                {
                    // The editor is built once, and only when the root module supplied
                    // Component_Advanced; its action runs the upgrade wizard with a DSP firmware
                    // upgrade created by that component.
                    if (_editor == null && _advancedModule != null) 
                    {
                        _editor = new DrivesLib.Models.EtherCAT.DevicePropertyEditor(
                            DrivesLib.Properties.Localizable.StrLoadFirmware_,
                            DrivesLib.Properties.Localizable.StrUpdateDeviceFirmware_,
                            null,
                            (w, fe) =>  Wizard.Run(fe, _advancedModule.CreateFirmwareUpgrade_DSP(null), w)
                        );
                    }
                    return _editor;
                }
            }
            public bool AutoUpdate { get { return false; } }

            public void AddRef() { }
            public void Dispose() { }

            public void Update(ICommunicationsContext context)
            {
                // After one success, Update returns without any device traffic, so the shown text
                // stays fixed for the life of this property instance.
                if (_updatedOnce) return;

                object[] val = null;
                if ( !CO.ExecuteCANOpenReadMultiple(_controller.CommandQueue, _slot, _address, 
                                                    indeces, subindeces, types, out val, context) )
                {
                    // On a failed read, the not-available text is shown and _updatedOnce stays
                    // false, so the next Update retries.
                    Value = SharedLibrary.Properties.Localizable.StrNA;
                    return;
                }

                // The converter keeps the major value and only the low byte of the minor entry, so
                // 2 and 0x0307 give "2.7".
                Value = Singleton<Views.JalvadorMSECFirmwareVersionConverter>.Instance.Convert(val, typeof(string), null, null);
                _updatedOnce = true;
            }
        }

        /// <summary>
        /// The FPGA version is the high byte of the same 16-bit entry whose low byte is the
        /// firmware minor version.
        /// </summary>
        private class FPGAVersionProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty, IDisposable
        {
            private IController _controller;
            private Int32 _slot;
            private UInt32 _address;
            private string _value = string.Empty;
            private Boolean _updatedOnce;

            private uint[] indeces = { }; // Nothing to read here, we just need Minor version which is stored in a different Index/SubIndex 

            private uint[] subindeces = { 3, 3}; // Device version have 3 sub indexes
            private CO.DataType[] types = { CO.DataType.UNSIGNED32, CO.DataType.UNSIGNED16 };

            public FPGAVersionProperty(IController controller, Int32 slot, UInt32 address)
            {
                _controller = controller;
                _slot = slot;
                _address = address;
            }

            public string DisplayName { get { return JalraZo.Properties.Localizable.StrFPGAVersion; } }
            public string ID { get { return "FpgaVersion"; } }
            public string GroupName { get { return "DeviceInfo"; } } 
            public object Value
            {
                get { return _value; }
                set
                {
                    string newValue = value != null ? value.ToString() : string.Empty;
                    if (_value != newValue)
                    {
                        _value = newValue;
                        NotifyPropertyChanged("Value");
                    }
                }
            }

            public bool SupportsInPlaceEdit { get { return false; } }
            public bool HasValue { get { return true; } }
            public bool IsVisible { get { return true; } }
            public bool Showable { get { return true; } }
            public IIntelligentDevicePropertyEditor Editor { get { return null; } }
            public bool AutoUpdate { get { return false; } }

            public void AddRef() { }
            public void Dispose() { }

            public void Update(ICommunicationsContext context)
            {
                if (_updatedOnce) return;

                object val = null;
                UInt32 fpgaVersion = 0;
                // Reads the entry as UNSIGNED16 and parses its text. For example, 0x0307 is 775,
                // and (775 & 0xFF00) >> 8 = 3, which is shown as "3".
                if ( CO.ExecuteCANOpenRead(_controller.CommandQueue, _slot, _address, 0x3210 /* MSEC firmware version - minor */, 
                                             0x3 , CO.DataType.UNSIGNED16, out val, context) )
                {
                    var str = val != null ? val.ToString() : null;
                    if (str == null) str = string.Empty;
                    // A null value or text that does not parse falls through to the not-available
                    // text without setting _updatedOnce.
                    if (UInt32.TryParse(str, out fpgaVersion))
                    {
                        fpgaVersion = (fpgaVersion & 0xFF00) >> 8;

                        Value = fpgaVersion.ToString();
                        _updatedOnce = true;
                        return;
                    }
                }

                Value = SharedLibrary.Properties.Localizable.StrNA;
            }
        }

        /// <summary>
        /// Shows the 32-bit value read from 0x1010 sub-index 4 as its ToString text.
        /// </summary>
        private class SerialNumberProperty : NotifyPropertyChangedBase, IIntelligentDeviceProperty, IDisposable
        {
            private IController _controller;
            private Int32 _slot;
            private UInt32 _address;
            private string _value = string.Empty;
            private Boolean _updatedOnce;

            public SerialNumberProperty(IController controller, Int32 slot, UInt32 address)
            {
                _controller = controller;
                _slot = slot;
                _address = address;
            }

            public string DisplayName { get { return JalraZo.Properties.Localizable.StrSerialNumber; } }
            public string ID { get { return "SerialNo"; } }
            public string GroupName { get { return "DeviceInfo"; } }

            public object Value
            {
                get { return _value; }
                set
                {
                    string newValue = value != null ? value.ToString() : string.Empty;
                    if (_value != newValue)
                    {
                        _value = newValue;
                        NotifyPropertyChanged("Value");
                    }
                }
            }

            public bool SupportsInPlaceEdit { get { return false; } }
            public bool HasValue { get { return true; } }
            public bool IsVisible { get { return true; } }
            public bool Showable { get { return true; } }
            public IIntelligentDevicePropertyEditor Editor { get { return null; } }
            public bool AutoUpdate { get { return false; } }

            public void AddRef() { }
            public void Dispose() { }

            public void Update(ICommunicationsContext context)
            {
                if (_updatedOnce) return;

                object val = null;
                // A failed read and a null value both show the not-available text; only a
                // successful read stops further reads.
                if ( !CO.ExecuteCANOpenRead(_controller.CommandQueue, _slot, _address, 0x1010, 0x4, CO.DataType.UNSIGNED32, 
                                            out val, context) ||
                     val == null )
                {
                    Value = SharedLibrary.Properties.Localizable.StrNA;
                    return;
                }

                Value = val.ToString();
                _updatedOnce = true;
            }
        }
    }
}
