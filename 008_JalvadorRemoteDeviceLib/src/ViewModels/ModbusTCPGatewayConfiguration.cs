/*
 * Holds the editable settings for a Modbus TCP gateway and converts them to and from a
 * "vid:pid:ip:port:unit" string. Load feeds the gateway's stored Configuration to FromString and
 * Apply passes ToString's result to the gateway's Open, so parsing and formatting must agree on
 * token order. Templates lazily collects the registered plugin factories that accept this gateway,
 * and Template selects one, preferring vendor 734 with product 4096. Vid and Pid come from the
 * selected template and feed HasConfiguration together with the address and port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.RemoteDeviceLib.Models.ModbusTCP;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    /// <summary>
    /// Exposes one plugin factory's name, icon and IDs for display in a template list; each value
    /// is read from the factory on every access.
    /// </summary>
    public class ModbusTCPGatewayConfigurationTemplate :
        INameAndIconInfoProvider, INotifyPropertyChanged, IDisposable
    {
        private RemoteDevicePluginFactory _factory;
        public ModbusTCPGatewayConfigurationTemplate(RemoteDevicePluginFactory factory)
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
    public class ModbusTCPGatewayConfiguration : NotifyPropertyChangedBase, IGatewayConfiguration
    {
        /// <summary>
        /// Vid of the selected template
        /// </summary>
        public uint Vid => _template == null ? (uint)0 : _template.VendorID;

        /// <summary>
        /// Pid of the selected template
        /// </summary>
        public uint Pid => _template == null ? (uint)0 : _template.ProductID;

        /// <summary>
        /// Unit identifier written as the fifth token; default 0, and byte.Parse rejects values
        /// above 255 with OverflowException.
        /// </summary>
        private byte _unit = 0;
        public byte Unit
        {
            get { return _unit; }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    NotifyPropertyChanged(nameof(Unit));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        private IRemoteDeviceGateway _gateway = null;
        public ModbusTCPGatewayConfiguration(IRemoteDeviceGateway gateway)
        {
            _gateway = gateway;
        }
        /// <summary>
        /// Default address restored by FromString when the string is empty or short; because the
        /// configuration string is split on ':', the address must contain no colons.
        /// </summary>
        private string _ip = "169.254.3.233";
        public string Ip
        {
            get => _ip;
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    NotifyPropertyChanged(nameof(Ip));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        /// <summary>
        /// Default 502, the standard Modbus TCP port; HasConfiguration treats 0 as unset.
        /// </summary>
        private int _port = 502;
        public int Port
        {
            get => _port;
            set
            {
                if (_port != value)
                {
                    _port = value;
                    NotifyPropertyChanged(nameof(Port));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        private List<ModbusTCPGatewayConfigurationTemplate> _templates = null;
        public IEnumerable<ModbusTCPGatewayConfigurationTemplate> Templates
        {
            get
            {
                if (_templates == null)
                {
                    _templates = new List<ModbusTCPGatewayConfigurationTemplate>();
                    // Built once on first read; a factory appears only if it accepts its own
                    // vendor and product IDs for this gateway.
                    foreach (var factory in RemoteDevicePluginFactoryRegistry.EnumFactories())
                    {
                        if (factory.CanCreatePlugin(factory.VendorID, factory.ProductID, _gateway))
                        {
                            _templates.Add(new ModbusTCPGatewayConfigurationTemplate(factory));
                        }
                    }
                    // Choosing the default here goes through the Template setter, so listeners get
                    // Template, Vid, Pid and HasConfiguration notifications as soon as the list
                    // exists.
                    ModbusTCPGatewayConfigurationTemplate template = _templates.FirstOrDefault(
                        t => t.VendorID == 734 && t.ProductID == 4096);
                    if (template != null)
                    {
                        Template = template;
                    }
                }
                return _templates;
            }
        }
        private ModbusTCPGatewayConfigurationTemplate _template = null;
        public ModbusTCPGatewayConfigurationTemplate Template
        {
            get
            {
                // Reading Template with nothing chosen builds Templates if needed and falls back
                // to the 734/4096 entry, which is still null if no factory offered it.
                if (_template == null)
                {
                    _template = Templates.FirstOrDefault(
                        t => t.VendorID == 734 && t.ProductID == 4096);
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
        /// <summary>
        /// Needs a selected template with non-zero IDs, a non-empty address and a non-zero port;
        /// Unit plays no part.
        /// </summary>
        public bool HasConfiguration => Vid != 0 && Pid != 0 && !string.IsNullOrEmpty(Ip) && Port != 0;

        public void Load(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is ModbusTCPDeviceGateway g))
            {
                throw new ArgumentException("Expected Modbus TCP gateway.");
            }
            FromString(g.Configuration);
        }
        public void Apply(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is ModbusTCPDeviceGateway g))
            {
                throw new ArgumentException("Expected Modbus TCP gateway.");
            }
            g.Open(ToString(), true, context);
        }
        /// <summary>
        /// Parses "vid:pid:ip[:port[:unit]]". Everything is reset first, so null, empty or fewer
        /// than three tokens leave the defaults with no template, and missing optional tokens keep
        /// their defaults.
        /// </summary>
        public void FromString(string config)
        {
            uint vid = 734;
            uint pid = 4097;
            Template = null;
            Ip = "169.254.3.233";
            Port = 502;
            Unit = 0;
            if (!string.IsNullOrEmpty(config))
            {
                string[] tokens = config.Split(':');
                if (tokens.Length >= 3)
                {
                    // Non-numeric IDs, port or unit make the Parse calls throw FormatException
                    // after the resets have already been applied.
                    vid = uint.Parse(tokens[0]);
                    pid = uint.Parse(tokens[1]);
                    // An unmatched vendor/product pair leaves Template null, so ToString writes 0
                    // for both IDs.
                    Template = Templates.FirstOrDefault(t => t.VendorID == vid && t.ProductID == pid);
                    Ip = tokens[2];
                    if (tokens.Length > 3)
                    {
                        Port = int.Parse(tokens[3]);
                    }
                    if (tokens.Length > 4)
                    {
                        Unit = byte.Parse(tokens[4]);
                    }
                }
            }
        }
        public override string ToString()
        {
            return $"{Vid}:{Pid}:{Ip}:{Port}:{Unit}";
        }
    }
}
