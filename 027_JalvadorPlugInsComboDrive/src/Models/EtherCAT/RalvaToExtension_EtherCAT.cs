using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.ComboDrive.Models.Configuration;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.PlugIns.ComboDrive.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models.EtherCAT
{
    /// <summary>
    /// Extension for the combo drive (old style)
    /// </summary>
    class RalvaToExtension_EtherCAT : DeviceExtension_EtherCAT
    {
        /// <summary>
        /// Indicates if the corresponding drive is able to use FPGA-specific features
        /// </summary>
        private readonly bool _supportsFpga;

        /// <summary>
        /// Indicates if the corresponding drive is able to use Firmware-specific features
        /// </summary>
        private readonly bool _supportsFirmware;

        /// <summary>
        /// The properties of the dialog
        /// </summary>
        private List<IIntelligentDeviceProperty> _properties;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="drive">The drive within the extended device</param>
        /// <param name="descriptor">The descriptor to be used.</param>
        /// <param name="intelligentDrive">The drive this extension should extend.</param>
        /// <param name="controller">The Mint controller the drive belongs to</param>
        /// <param name="moduleControl">The module control the drive belongs to</param>
        /// <param name="supportsFpga">Indicates if the drive supports FPGA features</param>
        /// <param name="supportsFirmware">Indicates if the drive supports firmware-dependent features</param>
        public RalvaToExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, 
            IIntelligentDevice intelligentDrive, IController controller,
            IControllerModuleControl moduleControl, bool supportsFpga, bool supportsFirmware) :
            base(drive as Module,
                descriptor,
                intelligentDrive,
                ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr),
                ViewFactory.Instance,
                controller,
                moduleControl)
        {
            _supportsFpga = supportsFpga;
            _supportsFirmware = supportsFirmware;
        }

        /// <summary>
        /// The properties of the drive dialog
        /// </summary>
        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get
            {
                // The property list is built once and cached until Dispose clears it.
                if (_properties != null)
                    return _properties;

                _properties = new List<IIntelligentDeviceProperty>();

                // The factory fills the list in place with the drive's EtherCAT properties
                // according to the FPGA and firmware flags. The profile generator entry is
                // appended after them.
                new RalvaToPlugIn.DXPropertiesFactory(_supportsFpga, _supportsFirmware).CreateDX4DriveEcatProperties(_properties, _module, _dispatcher, EnumSameDevices);

                _properties.Add(new DeviceExtensionProperty(
                    "ProfileGenerator",
                    Localizable.StrProfileGenerator,
                    "ProfileInfo",
                    new DeviceProfileGenerator_EtherCAT(_deviceRef, _module.Drive, "SERVO", true, true),
                    false,
                    false));

                return _properties;
            }
        }

        /// <summary>
        /// Disposes the extension and the properties.
        /// </summary>
        public override void Dispose()
        {
            // Base disposal runs first, then each cached property is disposed and the cache is
            // dropped, so a later Properties call would rebuild it.
            base.Dispose();

            if (_properties != null)
            {
                foreach (IIntelligentDeviceProperty p in _properties)
                {
                    p.Dispose();
                }
                _properties.Clear();
                _properties = null;
            }
        }
        /// <summary>
        /// save the data about the drive
        /// </summary>
        /// <param name="xeContent">the writer</param>
        /// <returns>Indicates success to write</returns>
        public override bool ToXml(XElement xeContent)
        {
            // Only the combo-drive tuning part is written, through RalvaToXmlWriter.
            return new RalvaToXmlWriter().Serialize(_module.Drive, xeContent);
        }

        /// <summary>
        /// Load the data from a file
        /// </summary>
        /// <param name="xeContent">the reader</param>
        public override void FromXml(XElement xeContent)
        {
            // Reading is limited to the combo-drive tuning data, through RalvaToXmlReader.
            new RalvaToXmlReader().Deserialize(_module.Drive, xeContent);
        }
    }
}
