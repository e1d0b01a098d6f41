using Jalvador.SharedLibrary;
using System.Windows;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Pairs a module's device, if any, with its startup and current configuration and the linked
    /// EtherCAT device; all fields are set only at construction.
    /// </summary>
    public class EtherCatConfiguration
    {
        // ----- Data -----
        // -----
        IIntelligentDevice _device;
        /// <summary>
        /// The startup configuration is set by every constructor; the current one is null whenever
        /// the device is not in hardware.
        /// </summary>
        ConfigurationBulk _startupConfiguration;
        ConfigurationBulk _currentConfiguration;
        IIntelligentDevice _etherCATdevice;


        // ----- Constructor -----
        // -----
        /// <summary>
        /// Constructor for device already existing in hardware
        /// </summary>
        /// <param name="device"></param>
        /// <param name="startupConfiguration"></param>
        /// <param name="currentConfiguration"></param>
        /// <param name="etherCATdevice"></param>
        public EtherCatConfiguration(IIntelligentDevice device, ConfigurationBulk startupConfiguration, ConfigurationBulk currentConfiguration, IIntelligentDevice etherCATdevice)
        {
            _device = device;
            _etherCATdevice = etherCATdevice;
            _startupConfiguration = startupConfiguration;
            _currentConfiguration = currentConfiguration;
        }

        /// <summary>
        /// Constructor for device NOT existing in hardware
        /// </summary>
        /// <param name="device"></param>
        /// <param name="startupConfiguration"></param>
        /// <param name="etherCATdevice"></param>
        public EtherCatConfiguration(IIntelligentDevice device, ConfigurationBulk startupConfiguration, IIntelligentDevice etherCATdevice) 
            :this(device, startupConfiguration, null, etherCATdevice)
        {

        }

        /// <summary>
        /// Constructor for ConfigurationBulk OFFLINE 
        /// </summary>
        /// <param name="configuration"></param>
        public EtherCatConfiguration(ConfigurationBulk configuration)
        {
            // Only the startup data is set here, so Device, CurrentConfiguration and the linked
            // device stay null; IsDevicePresent is then false and EtherCATDeviceName shows the
            // not-available text.
            _startupConfiguration = configuration;
        }


        // ----- Properties -----
        // -----
        // Return image resource for module or null if device not present
        public ResourceKey DeviceIconKey 
        { 
            get { return _device?.SmallImageKey; }
        }

        /// <summary>
        /// Device presence is judged only by whether a device object was supplied, not by the
        /// configurations.
        /// </summary>
        public bool IsDevicePresent
        {
            get { return _device != null; }
        }

        public string EtherCATDeviceName 
        {
            // A missing linked device yields the localized not-available string rather than null,
            // so bindings always get displayable text.
            get { return _etherCATdevice == null ? Localizable.StrNA : _etherCATdevice.ProductName; }
        }

        public ConfigurationBulk StartupConfiguration
        {
            get { return _startupConfiguration; }
        }

        public ConfigurationBulk CurrentConfiguration
        {
            get { return _currentConfiguration; }
        }

        public IIntelligentDevice Device
        {
            get { return _device; }
        }
    }
}
