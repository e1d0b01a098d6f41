/*
 * Supplies the drive-dialog properties for a non-drive module of the combo drive over EtherCAT;
 * RalvaToExtension_EtherCATDescriptor creates it when the module is not a Drive. The Properties
 * getter builds the list once and keeps it in _properties. Dispose disposes every entry and drops
 * the list, so a later read builds a new one. Unlike the drive extension, it stores nothing: ToXml
 * writes nothing and reports false, and FromXml ignores its input.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Configuration;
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
    /// Window Props for a motor in the module DX
    /// </summary>
    class RalvaToMotorExtension_EtherCAT : DeviceExtension_EtherCAT
    {
        /// <summary>
        /// Indicate that the error mask is override
        /// </summary>
        private const ulong DX4_ERRORMASK_OVERRIDE = 0x40000000;

        /// <summary>
        /// The properties to shown
        /// </summary>
        private List<IIntelligentDeviceProperty> _properties;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="module">the module with the drive</param>
        /// <param name="descriptor">the combo drive plugin</param>
        /// <param name="intelligentDevice">the ethercat drive</param>
        /// <param name="controller">indirect about the ethercat drive</param>
        /// <param name="moduleControl">indirect about the ethercat drive</param>
        public RalvaToMotorExtension_EtherCAT(Module module, IIntelligentDeviceExtensionDescriptor descriptor,
            IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl) :
            base(module,
                descriptor,
                intelligentDevice,
                ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr),
                ViewFactory.Instance,
                controller,
                moduleControl)
        {
        }

        /// <summary>
        /// The properties to show
        /// </summary>
        public override IEnumerable<IIntelligentDeviceProperty> Properties
        {
            // Later reads return the same cached list, so the property objects are created once
            // and are shared by every caller until Dispose runs.
            get
            {
                if (_properties != null)
                    return _properties;
                _properties = new List<IIntelligentDeviceProperty>();

                // Both flags are passed as false, so the factory is asked for motor properties
                // with FPGA and firmware-dependent features off, whatever the drive supports.
                var driveDxPropFactory = new RalvaToPlugIn.DXPropertiesFactory(false, false);

                driveDxPropFactory.CreateDX4MotorEcatProperties(_properties, _module, _dispatcher);

                // A module without an alarms component gets no ErrorInfo entry; GetComponent
                // returning null is the only case that skips it.
                var alarm = _module.GetComponent<Component_Alarms>();

                if (alarm != null)
                {
                    _properties.Add(new DeviceExtensionProperty(
                        "ErrorInfo",
                        Localizable.StrErrorInfo,
                        "DeviceState",
                        new RemoteDriveErrorInfo_EtherCAT(_deviceRef, _module.Drive.State,
                            alarm, null),
                        false,
                        false));
                }

                // The module's ID is shown under DeviceInfo as a plain value, not as a view model.
                _properties.Add(new DeviceExtensionProperty(
                    "ModularName",
                    @"Modular Name",
                    "DeviceInfo",
                    _module.ModuleID,
                    false,
                    false));

                // The parameter editor exports with BasicProgramExportDrive and localizes
                // basic-setup text from both the combo-drive and the DX basic-setup resource
                // managers.
                _properties.Add(new DeviceExtensionProperty(
                    "ParameterEditorFactory",
                    @"Parameter Editor Factory",
                    "Parameter editing",
                    new DeviceParameterEditorFactory(
                        _deviceRef, _module,
                        ViewFactory.Instance,
                        new BasicProgramExportDrive(),
                        new BasicSetupConfigurationLocalizer(new[]
                        {
                            ComboDrive.Properties.BasicSetup.ResourceManager,
                            DrivesLib.Properties.DXBasicSetup.ResourceManager
                        })),
                    false,
                    false));

                return _properties;
            }
        }

        /// <summary>
        /// Dispsoes the extension and the properties.
        /// </summary>
        public override void Dispose()
        {
            // The base extension is disposed first, and then each cached property is disposed.
            base.Dispose();

            if (_properties != null)
            {
                foreach (IIntelligentDeviceProperty p in _properties)
                {
                    p.Dispose();
                }
                // Clearing the list and setting it to null makes a later Properties read build
                // new, undisposed objects instead of returning disposed ones.
                _properties.Clear();
                _properties = null;
            }
        }

        /// <summary>
        /// This extension saves nothing, so a false result reports that no data was written.
        /// </summary>
        public override bool ToXml(XElement xeContent)
        {
            return false;
        }

        /// <summary>
        /// Loading is a no-op: the XML content is ignored.
        /// </summary>
        public override void FromXml(XElement xeContent)
        {
        }
    }
}
