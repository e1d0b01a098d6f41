/*
 * Holds the editable settings for a Modbus RTU gateway and converts them to and from a
 * colon-separated string of vendor ID, product ID, device path, unit and framing mode. Load reads
 * the gateway's stored Configuration through FromString, and Apply hands ToString's output to the
 * gateway's Open, so both methods must agree on token order. Templates is built lazily from the
 * registered plugin factories that accept this gateway, and Template picks one of them, preferring
 * vendor 734 with product 4098. Vid, Pid and HasConfiguration derive from the chosen template and
 * the path, so changing either also raises their notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.RemoteDeviceLib.Models.ModbusRTU;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    /// <summary>
    /// Wraps one plugin factory so a list can show its name, icon and IDs; every property reads
    /// straight through to the factory given at construction.
    /// </summary>
    public class ModbusRTUGatewayConfigurationTemplate : INameAndIconInfoProvider, INotifyPropertyChanged, IDisposable
    {
        private RemoteDevicePluginFactory _factory;
        public ModbusRTUGatewayConfigurationTemplate(RemoteDevicePluginFactory factory)
        {
            _factory = factory;
        }
        public string DisplayName => _factory.DisplayName;
        public System.Windows.ResourceKey Icon => _factory.Icon;
        public uint VendorID => _factory.VendorID;
        public uint ProductID => _factory.ProductID;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void Dispose()
        {
        }
    }
    public class ModbusRTUGatewayConfiguration : NotifyPropertyChangedBase, IGatewayConfiguration
    {
        /// <summary>
        /// Vid of the selected template
        /// </summary>
        public uint Vid => _template == null ? (uint)0 : _template.VendorID;
        /// <summary>
        /// Pid of the selected template
        /// </summary>
        public uint Pid => _template == null ? (uint)0 : _template.ProductID;
        private IRemoteDeviceGateway _gateway = null;
        public ModbusRTUGatewayConfiguration(IRemoteDeviceGateway gateway)
        {
            _gateway = gateway;
        }
        /// <summary>
        /// Default "auto"; FromString restores it before parsing, and HasConfiguration only
        /// requires it to be non-empty.
        /// </summary>
        private string _devicePath = "auto"; // this is a COM port number prefixed with "COM"
        public string DevicePath
        {
            get => _devicePath;
            set
            {
                if (_devicePath != value)
                {
                    _devicePath = value;
                    NotifyPropertyChanged(nameof(DevicePath));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        /// <summary>
        /// Modbus unit address, default 1, written as the fourth token; byte.Parse makes values
        /// above 255 throw OverflowException.
        /// </summary>
        private byte _unit = 0x01;
        public byte Unit
        {
            get { return _unit; }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    NotifyPropertyChanged(nameof(Unit));
                }
            }
        }
        /// <summary>
        /// True means ASCII framing and false means RTU; ToString writes the fifth token as "ASCII"
        /// or "RTU".
        /// </summary>
        private bool _ascii = true;
        public bool ASCII
        {
            get { return _ascii; }
            set
            {
                if (_ascii != value)
                {
                    _ascii = value;
                    NotifyPropertyChanged(nameof(ASCII));
                }
            }
        }
        private List<ModbusRTUGatewayConfigurationTemplate> _templates = null;
        public IEnumerable<ModbusRTUGatewayConfigurationTemplate> Templates
        {
            get
            {
                if (_templates == null)
                {
                    _templates = new List<ModbusRTUGatewayConfigurationTemplate>();
                    foreach (var factory in RemoteDevicePluginFactoryRegistry.EnumFactories())
                    {
                        // Each factory is asked about its own vendor and product IDs together with
                        // this gateway, so only factories that accept this gateway become choices.
                        if (factory.CanCreatePlugin(factory.VendorID, factory.ProductID, _gateway))
                        {
                            _templates.Add(new ModbusRTUGatewayConfigurationTemplate(factory));
                        }
                    }
                    // Building the list also selects the default through the Template setter,
                    // which raises the Template, Vid, Pid and HasConfiguration notifications; if
                    // no factory matches, Template keeps its current value.
                    ModbusRTUGatewayConfigurationTemplate template = _templates.FirstOrDefault(
                        t => t.VendorID == 734 && t.ProductID == 4098);
                    if (template != null)
                    {
                        Template = template;
                    }
                }
                return _templates;
            }
        }
        private ModbusRTUGatewayConfigurationTemplate _template = null;
        public ModbusRTUGatewayConfigurationTemplate Template
        {
            get
            {
                // With nothing selected, reading Template builds Templates if needed and falls
                // back to the 734/4098 entry; Vid and Pid read the field directly, so they report
                // 0 until Template or Templates is read.
                if (_template == null)
                {
                    _template = Templates.FirstOrDefault(
                        t => t.VendorID == 734 && t.ProductID == 4098);
                    NotifyPropertyChanged(nameof(Vid));
                    NotifyPropertyChanged(nameof(Pid));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
                return _template;
            }
            set
            {
                if (_template != value)
                {
                    _template = value;
                    NotifyPropertyChanged(nameof(Template));
                    NotifyPropertyChanged(nameof(Vid));
                    NotifyPropertyChanged(nameof(Pid));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        public bool HasConfiguration => Vid != 0 && Pid != 0 && !string.IsNullOrEmpty(_devicePath);
        public void Load(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is ModbusRTUDeviceGateway g))
            {
                throw new ArgumentException("Expected Modbus RTU gateway.");
            }
            FromString(g.Configuration);
        }
        public void Apply(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is ModbusRTUDeviceGateway g))
            {
                throw new ArgumentException("Expected Modbus RTU gateway.");
            }
            g.Open(ToString(), true, context);
        }
        /// <summary>
        /// Parses "vid:pid:path[:unit[:ASCII|RTU]]". Every setting is reset first, so a null, empty
        /// or short string (fewer than three tokens) leaves the defaults with no template, and
        /// omitted optional tokens keep their defaults; tokens cannot themselves contain ':'.
        /// </summary>
        public void FromString(string config)
        {
            uint vid = 734;
            uint pid = 4098;
            // Clearing the template first means a lookup that finds nothing leaves Template empty
            // instead of keeping the previous choice.
            Template = null;
            DevicePath = "auto";
            Unit = 0x01;
            ASCII = true;
            if (!string.IsNullOrEmpty(config))
            {
                string[] tokens = config.Split(':');
                if (tokens.Length >= 3)
                {
                    vid = uint.Parse(tokens[0]);
                    pid = uint.Parse(tokens[1]);
                    // A vendor/product pair with no registered template leaves Template null, so
                    // ToString writes "0:0:..." until the getter is next read.
                    Template = Templates.FirstOrDefault(t => t.VendorID == vid && t.ProductID == pid);
                    DevicePath = tokens[2];
                    if (tokens.Length > 3)
                    {
                        Unit = byte.Parse(tokens[3]);
                    }
                    if (tokens.Length > 4)
                    {
                        // The mode word is matched case-insensitively; any other word leaves ASCII
                        // at its reset value of true.
                        if (string.Compare(tokens[4], "ASCII", true) == 0)
                            ASCII = true;
                        else if (string.Compare(tokens[4], "RTU", true) == 0)
                            ASCII = false;
                    }
                }
            }
        }
        /// <summary>
        /// Trace: FromString("734:4098:COM3") followed by ToString gives "734:4098:COM3:1:ASCII",
        /// because unit and mode keep their defaults.
        /// </summary>
        public override string ToString()
        {
            return $"{Vid}:{Pid}:{DevicePath}:{Unit}:{(ASCII ? "ASCII" : "RTU")}";
        }
    }
}
