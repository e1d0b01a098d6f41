using System;
using System.Collections.Generic;
using System.Windows.Data;

using static Jalvador.CommunicationsLibrary.CO;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models.EtherCAT
{
    /// <summary>
    /// Descriptor for the slice modules.
    /// 
    /// Implements IIntelligentDeviceExtensionDescriptor which is used by PC7xx_EtherCATGateway
    /// to create devices.
    /// 
    /// This class is similar to DriveDescriptor in non-EtherCAT Applications.
    /// </summary>
    class VeldeRoExtension_EtherCATDescriptor : DriveExtension_EtherCATDescriptor
    {
        #region constants

        /// <summary>
        /// Amount of time (in milliseconds) to wait after SDO write
        /// until SyncManager shows as being Ready. Then it is safe to reconnect. 
        /// </summary>
        private const Int32 SLICES_RESTART_TIMEOUT_MS = 5000;

        #endregion constants

        #region constructor

        /// <summary>
        /// Creates a new basic DriveExtensionDescriptor
        /// 
        /// This class is to manage the P37x module
        /// 
        /// All IIntelliegentDeviceExtensionDescriptor implementations have access to the available Drive Data and and a drive loader.
        /// </summary>
        /// <param name="driveData">available drive data</param>
        /// <param name="vendorID">Vendor ID of the production</param>
        /// <param name="productID">Product ID of the production</param>
        /// <param name="productName">Name of the Product</param>
        /// <param name="driveLoader">the drive loader associated with the descriptor</param>
        /// <param name="firmwareVersionInfoFields">Currently unused</param>
        /// <param name="firmwareVersionConverter">Currently unused</param>
        public VeldeRoExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, UInt32 vendorID, UInt32 productID, string productName, DriveLoader driveLoader, 
            IEnumerable<Tuple<UInt32, UInt32, DataType>> firmwareVersionInfoFields = null, IMultiValueConverter firmwareVersionConverter = null)
            : base(driveData, vendorID, productID, productName, driveLoader, SLICES_RESTART_TIMEOUT_MS, DriveSettings.Default.PollMonitorTimeoutMS, null, null, null)
        {
        }

        #endregion constructor

        #region IIntelligentDeviceExtensionDescriptor Implementation

        /// <summary>
        /// Creates the component factory for the device extension.
        /// </summary>
        /// <param name="controller">Currently unused</param>
        /// <returns>An instance of VeldeRoComponentsFactory</returns>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            // Same default factory for every controller; subclasses override this to supply
            // product-specific components.
            return new VeldeRoComponentsFactory();
        }

        /// <summary>
        /// Implementation of creating the device extension.
        /// </summary>
        /// <param name="module">The module the extension is for</param>
        /// <param name="intelligentDevice">The IIntelligentDevice this extension will control</param>
        /// <param name="controller">A intelligent device can use the controller for its implementation, but is ensured that by the time the device extension is created on the intelligent device it will be fully connected to the controller.</param>
        /// <param name="moduleControl">controller module control to use when creating device</param>
        /// <returns>An instance of VeldeRoDeviceExtension_EtherCAT or VeldeRoMotorExtension_EtherCAT</returns>
        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
        {
            // Drives get the slice device extension; any other Module is handled as a motor
            // extension.
            if (module is Drive)
            {
                return new VeldeRoDeviceExtension_EtherCAT(
                    module as Drive, this, intelligentDevice, controller, moduleControl);
            }
            else
            {
                return new VeldeRoMotorExtension_EtherCAT(
                    module, this, intelligentDevice, controller, moduleControl);
            }
        }

        #endregion IIntelligentDeviceExtensionDescriptor Implementation
    }
}
