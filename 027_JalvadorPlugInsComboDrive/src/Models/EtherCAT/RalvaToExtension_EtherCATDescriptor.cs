using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.PlugIns.ComboDrive.Views.Converters;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.CO;
using Jalvador.SharedLibrary;
using static Jalvador.DrivesLib.Models.DriveLoader;

namespace Jalvador.PlugIns.ComboDrive.Models.EtherCAT
{
    /// <summary>
    /// Class describing the extension EtherCAT
    /// </summary>
    public class RalvaToExtension_EtherCATDescriptor<T> : DriveExtension_EtherCATDescriptor where T : class, IComponentFactory, new()
    {
        /// <summary>
        /// The timeout on reset
        /// </summary>
        private const int DX4_RESTART_TIMEOUT_MS = 5000;

        /// <summary>
        /// Indicates if the corresponding drive supports FPGA
        /// </summary>
        private readonly bool _supportsFpga;

        /// <summary>
        /// Indicates if the corresponding drive supports firmware-dependent features
        /// </summary>
        private readonly bool _supportsFirmware;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="driveData">the EtherCat drives found in the XSD file</param>
        /// <param name="vendorID">Drive's EtherCAT vendor id</param>
        /// <param name="productID">Drive's EtherCAT product id</param>
        /// <param name="productName">Product Name used when creating new instances of this drive module. (e.g. "DigitalDrive")</param>
        /// <param name="driveLoader">The function for loading drives</param>
        /// <param name="filter">A drive loader filter to be applied. May be null.</param>
        /// <param name="supportsFpga">Indicates if the drive supports FPGA</param>
        /// <param name="supportsFirmware">Indicates if the drive supports firmware-dependent featured</param>
        public RalvaToExtension_EtherCATDescriptor(IEnumerable<Jalvador.SharedLibrary.XSD.driveData_t> driveData, uint vendorID, uint productID, string productName,
            DriveLoader driveLoader, IDriveLoaderFilter filter, bool supportsFpga, bool supportsFirmware)
            : base(driveData, vendorID, productID, productName, driveLoader, DX4_RESTART_TIMEOUT_MS, DriveSettings.Default.PollMonitorTimeoutMS, new[]{Tuple.Create(8197u, 0u, DataType.UINT32)}, 
                Singleton<FirmwareVersionConverter>.Instance, filter)
        {
            // The flags are kept only to pass on to drive extensions. Motor extensions ignore
            // them.
            _supportsFpga = supportsFpga;
            _supportsFirmware = supportsFirmware;
        }

        /// <summary>
        /// Makes the online tuning control available for these drives: its tool factory
        /// (OnlineTuningControlToolFactory_EtherCAT) is registered, once, from the plug-in.
        /// </summary>
        public void RegisterCtlFromPlugin()
        {
            if (!OnlineTuningControlToolFactory_EtherCAT.Instance.IsRegistered)
                OnlineTuningControlToolFactory_EtherCAT.Instance.Register();
        }

        /// <summary>
        /// Constructs the creator for the drive modules
        /// </summary>
        /// <param name="controller">the controller the modules are used</param>
        /// <returns>the creator for the drive modules</returns>
        protected override IComponentFactory CreateComponentFactory(IController controller)
        {
            // A new T is created for each controller and wrapped together with this descriptor.
            return new ComponentFactoryExternalAggregate(new T(), this, null, null, controller);
        }

        /// <summary>
        /// Constructs the extension for the drive (left window in the drives dialog)
        /// </summary>
        /// <param name="module">the module which may host the drive</param>
        /// <param name="intelligentDevice">the drive</param>
        /// <param name="controller">the controller to access the drive</param>
        /// <param name="moduleControl">the module control of the controller</param>
        /// <returns></returns>
        protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
        {
            // Modules that are drives get the drive extension. Any other module, such as a motor,
            // gets the motor extension.
            if (module is Drive)
                return new RalvaToExtension_EtherCAT(module as Drive, this, intelligentDevice, controller, moduleControl, _supportsFpga, _supportsFirmware);
            else
                return new RalvaToMotorExtension_EtherCAT(module, this, intelligentDevice, controller, moduleControl);
        }
    }
}
