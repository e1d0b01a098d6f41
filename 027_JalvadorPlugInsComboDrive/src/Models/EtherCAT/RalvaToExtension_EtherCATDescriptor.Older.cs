namespace Jalvador.PlugIns.ComboDrive.Models.EtherCAT
{
    using System.Collections.Generic;

    using BaseLib;
    using static CommunicationsLibrary.CO;
    using DrivesLib;
    using DrivesLib.Models;
    using DrivesLib.Models.EtherCAT;
    using Jalvador.PlugIns.ComboDrive.Views.Converters;
    using SharedLibrary;
    using SharedLibrary.XSD;

    /// <summary>
    /// An extension to the drive base class for the combo drives
    /// </summary>
    public class RalvaToExtension_EtherCATDescriptor : DriveExtension_EtherCATDescriptor
    {
        /// <summary>
        /// The timeout for the drive to restart
        /// </summary>
        private const int DX4_RESTART_TIMEOUT_MS = 5000;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalvaToExtension_EtherCATDescriptor" /> class
        /// </summary>
        /// <param name="driveData">The drive Data</param>
        /// <param name="vendorID">The drive vendor ID</param>
        /// <param name="productID">The drive product ID</param>
        /// <param name="productName">The drive product Name</param>
        /// <param name="driveLoader">The drive Loader</param>
        public RalvaToExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, uint vendorID, uint productID, string productName, DriveLoader driveLoader)
            : base(driveData, vendorID, productID, productName, driveLoader, DX4_RESTART_TIMEOUT_MS, firmwareVersionInfoFields: new[] { System.Tuple.Create(0x2005u, 0x0u, DataType.UNSIGNED16) }, firmwareVersionConverter: Singleton<FirmwareVersionConverter>.Instance)
        {
        }

        /// <summary>
        /// Creates the ComboDrive Components Factory
        /// </summary>
        /// <param name="controller">The controller that owns this drive</param>
        /// <returns>An IComponentFactory</returns>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            // The family's own components factory is wrapped in an aggregate together with this
            // descriptor and the owning controller, so each controller gets its own factory
            // instance; the two middle arguments are left null.
            return new ComponentFactoryExternalAggregate(new RalvaToComponentsFactory(), this, null, null, controller);
        }

        /// <summary>
        /// Creates a device extension for either the drive or motor
        /// </summary>
        /// <param name="module">The module</param>
        /// <param name="intelligentDevice">The intelligent device</param>
        /// <param name="controller">The controller</param>
        /// <param name="moduleControl">The Module Control</param>
        /// <returns>The intelligent device extension for the device</returns>
        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
        {
            // Only a module that is a Drive gets the drive extension; every other module,
            // including a null one (for which the type test is false), falls through to the motor
            // extension.
            if (module is Drive)
            {
                // The type test above guarantees the cast yields a non-null Drive here.
                return new RalvaToExtension_EtherCAT(module as Drive, this, intelligentDevice, controller, moduleControl, true, true); // firmware and FPGA updates offered
            }
            else
            {
                // The module is passed uncast as Module, so the motor extension receives whatever
                // non-drive module type was found.
                return new RalvaToMotorExtension_EtherCAT(module, this, intelligentDevice, controller, moduleControl);
            }
        }
    }
}
