/*
 * Describes an EtherCAT drive product to the drives library and acts as its factory. It passes a
 * fixed restart timeout and the configured poll timeout to the base. It wraps the plug-in's
 * component factory for each controller and builds the drive root from either a supplied delegate
 * or the default Drive class. It also picks the extension class by module type.
 */
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.AgileDrive.Models.EtherCAT
{
   public class SolnoZoExtension_EtherCATDescriptor : DriveExtension_EtherCATDescriptor
   {
      /// <summary>
      /// Passed to the base constructor as the restart timeout, in milliseconds by its name.
      /// </summary>
      const int DX5_RESTART_TIMEOUT_MS = 5000;

      IComponentFactory _factory;
      /// <summary>
      /// Optional; when null, CreateDeviceRoot falls back to a plain Drive.
      /// </summary>
      SolnoZoPlugIn.CreateDriveDelegate _driveFactory;

      public SolnoZoExtension_EtherCATDescriptor(IEnumerable<driveData_t> driveData, uint vendorID, uint productID, string productName, DriveLoader driveLoader, IComponentFactory componentFactory, SolnoZoPlugIn.CreateDriveDelegate createDrive)
         : base(driveData, vendorID, productID, productName, driveLoader, DX5_RESTART_TIMEOUT_MS, DriveSettings.Default.PollMonitorTimeoutMS)
      {
         _factory = componentFactory;
         _driveFactory = createDrive;
      }

      protected override IComponentFactory CreateComponentFactory(IController controller)
      {
         // Each call creates a new aggregate that combines the shared factory with this descriptor
         // and the given controller.
         return new ComponentFactoryExternalAggregate(_factory, this, null, null, controller);
      }

      protected override Drive CreateDeviceRoot(IDataLink dataLink, driveData_t driveData, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupported, int ioTimeouto, int pollMonitorsTimeout, string fwVersion, string productName)
      {
         // The default path uses the wait-on-off reset behaviour and all timeouts; the delegate
         // receives fewer arguments and gets neither isModuleSupported nor the timeout values.
         if (_driveFactory == null)
            return new Drive(dataLink, driveData, driveLoader, gatewayControl, state, componentFactory, isModuleSupported, ioTimeouto, pollMonitorsTimeout, fwVersion, productName, Singleton<DriveResetBehaviourWaitOnOff>.Instance);
         else
            return _driveFactory(dataLink, driveData, driveLoader, gatewayControl, state, componentFactory, fwVersion);
      }

      protected override IIntelligentDeviceExtension CreateDeviceExtension(Module module, IIntelligentDevice intelligentDevice, IController controller, IControllerModuleControl moduleControl)
      {
         // Decided by a runtime type test: a Drive instance gets the drive extension, and every
         // other Module gets the motor extension.
         if (module is Drive)
            return new SolnoZoExtension_EtherCAT(module as Drive, this, intelligentDevice, controller, moduleControl);
         else
            return new SolnoZoMotorExtension_EtherCAT(module, this, intelligentDevice, controller, moduleControl);
      }
   }
}
