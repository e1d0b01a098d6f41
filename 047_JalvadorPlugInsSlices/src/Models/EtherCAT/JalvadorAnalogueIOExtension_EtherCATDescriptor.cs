using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Resources;
using System.Windows;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Parameters;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.PlugIns.Slices.Models;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.PlugIns.Slices.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

using static Jalvador.DrivesLib.Models.EtherCAT.DeviceExtension_EtherCAT;

namespace Jalvador.PlugIns.Slices.Models.EtherCAT
{
    /// <summary>
    /// Descriptor for the analogue I/O slice modules.
    /// 
    /// Implements IIntelligentDeviceExtensionDescriptor which is used by PC7xx_EtherCATGateway
    /// to create devices.
    /// 
    /// This class is similar to DriveDescriptor in non-EtherCAT Applications.
    /// </summary>
    class JalvadorAnalogueIOExtension_EtherCATDescriptor : VeldeRoExtension_EtherCATDescriptor
    {
        #region constants

        /// <summary>
        /// Product IDs for the analogue input and output slice modules.
        /// </summary>
        public const UInt32 AIN_PID = 0x17B;
        public const UInt32 AOUT_PID = 0x17A;

        #endregion

        #region constructor

        /// <summary>
        /// Creates a new JalvadorAnalogueIOExtension_EtherCATDescriptor.
        /// </summary>
        /// <param name="driveData">The available DriveData</param>
        public JalvadorAnalogueIOExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, UInt32 vendorID, UInt32 productID, string productName, DriveLoader driveLoader)
            : base(driveData, vendorID, productID, productName, driveLoader)
        {
        }

        #endregion constructor

        #region IIntelligentDeviceExtensionDescriptor Implementation

        /// <summary>
        /// Implementation of creating the device extension.
        /// </summary>
        /// <param name="module">The module the extension is for</param>
        /// <param name="intelligentDevice">The IIntelligentDevice this extension will control</param>
        /// <param name="controller">The controller the device will be created under</param>
        /// <param name="moduleControl">controller module control to use when creating device</param>
        /// <returns>An instance of JalvadorAnalogueIODeviceExtension_EtherCAT</returns>
        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
        {
            // The as-cast passes null when module is not a Drive, unlike the base descriptor,
            // which falls back to a motor extension.
            return new JalvadorAnalogueIODeviceExtension_EtherCAT(
                module as Drive, this, intelligentDevice, controller, moduleControl);
        }

        /// <summary>
        /// Creates the component factory for the device. This implementation uses the base class, but 
        /// implementing it this way allows inheriting class to use their own factories for components
        /// while keeping inheritance.
        /// </summary>
        /// <param name="controller">used to create the factory</param>
        /// <returns></returns>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            // ProductID is passed in, so one factory type can build components for both input and
            // output modules.
            return new JalvadorAnalogueIOComponentsFactory(ProductID);
        }

        #endregion IIntelligentDeviceExtensionDescriptor Implementation
    }
}
