/*
 * Builds the UI components for a DX3 module by appending them to a caller-supplied list in a fixed
 * order. CreateComponentsFor first checks whether the module is a Drive. Drives get info, advanced
 * and state components, while other modules get motor info, setup, tuning and encoder components.
 * Cable break protection, scope, jog and PJog are attempted for every module, and alarms, monitors
 * and parameters depend on which descriptor lists the module data carries. Each component is built
 * through TryAddModule, so a constructor that throws is logged and left out without stopping the
 * rest.
 */
namespace Jalvador.PlugIns.ComboDrive.Models
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using Jalvador.BaseLib;
    using Jalvador.DrivesLib.Models;
    using Jalvador.DrivesLib.Models.BasicSetup;
    using Jalvador.DrivesLib.Models.Parameters.Export;
    using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
    using Jalvador.DrivesLib.Properties;
    using Jalvador.DrivesLib.Views.BasicSetup;
    using Jalvador.PlugIns.ComboDrive.Properties;
    using Jalvador.PlugIns.ComboDrive.Views.Converters;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.UIBuilder.Configuration;
    #endregion Namespaces

    public class JalvadorDX3DriveComponentsFactory : IComponentFactory
    {
        /// <summary>
        /// The file name of the basic setup configuration file for an Secondary DX3 drive.
        /// </summary>
        private const string BasicSetupConfigurationFilePathName =
            "Jalvador.PlugIns.ComboDrive.XMLData.DriveData.Combo.JalvadorDX3BasicSetup.xml";

        /// <summary>
        /// Runs creator with the given module and state and appends its result to result. An
        /// exception from the constructor or from Add is logged as an error and swallowed, so the
        /// list just lacks that component and later ones follow directly. The lambdas passed in
        /// mostly ignore d and s and use the captured module, drive and state, which are the same
        /// objects.
        /// </summary>
        private static void TryAddModule<T, TModule>(IList<DriveComponent> result, TModule drive, ModuleState state,
                                                     Func<TModule, ModuleState, T> creator)
            where T : DriveComponent
            where TModule : Module
        {
            DriveComponent driveComponent = null;
            try
            {
                driveComponent =  creator(drive, state);
                result.Add(driveComponent);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        #region IComponentFactory Members

        /// <summary>
        /// Only appends to components and never clears it, so calling this twice for one module
        /// adds a second set. ioTimeout goes to the advanced, jog and PJog components, and
        /// pollMonitorsTimeoutMs goes to the polling ones.
        /// </summary>
        public void CreateComponentsFor(Module module, ModuleState state,
            IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // drive stays null for any module that is not a Drive, and every later drive check
            // uses that to choose between drive-only and motor-only components.
            Drive drive = module as Drive;
            if (drive != null)
            {
                // The lookup runs outside TryAddModule, so an exception here, such as
                // FirstOrDefault on a null InfoDescriptors list, reaches the caller instead of
                // being logged.
                var stringDriveInfoDescriptor =
                    drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)RalvaToInfoConstants.DriveInfo);
                // If the DriveInfo descriptor is missing or not typed as a string, the drive info
                // is read through RalvaToInfoStringField together with FirmwareBranch instead of
                // as a plain field.
                bool useStringDriveInfo = stringDriveInfoDescriptor != null &&
                                      stringDriveInfoDescriptor.dataType == SharedLibrary.XSD.paramDataType_t.str;

                // Construct the drive info.
                TryAddModule(components, drive, state, (d, s) =>
                    new Component_Info(drive,
                                       asyncHelper,
                                new InfoField(drive, RalvaToInfoConstants.DSP_VER, FirmwareVersionConverter.Instance),
                                new InfoField(drive, RalvaToInfoConstants.Installation, FirmwareVersionConverter.Instance),
             /*DX3*/        new InfoField(drive, RalvaToInfoConstants.BOOT_FW_VER, FirmwareVersionConverter.Instance),
                                !useStringDriveInfo ? (IInfoField)new RalvaToInfoStringField(drive, RalvaToInfoConstants.DriveInfo, RalvaToInfoConstants.FirmwareBranch) : 
                                                     (IInfoField)new InfoField(drive, RalvaToInfoConstants.DriveInfo)));
            }
            else
            {
                // Same choice for the motor. A MotorInfo descriptor typed str gives a plain
                // InfoField, while a missing or differently typed one pairs MotorInfo with
                // MaxMotorPower in a RalvaToInfoStringField.
                var stringMotorInfoDescriptor = 
                    module.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)RalvaToInfoConstants.MotorInfo);
                bool useStringMotorInfo = stringMotorInfoDescriptor != null &&
                                      stringMotorInfoDescriptor.dataType == SharedLibrary.XSD.paramDataType_t.str;

                // Construct the motor info.
                TryAddModule(components, module, state, (d, s) => 
                    new Component_MotorInfo(module, 
                                            asyncHelper,
                                            !useStringMotorInfo ? (IInfoField)new RalvaToInfoStringField(module, RalvaToInfoConstants.MotorInfo, RalvaToInfoConstants.MaxMotorPower) :
                                                                 (IInfoField)new InfoField(module, RalvaToInfoConstants.MotorInfo)));

                //configuration loaded from file - bind the vm to this as a parameter source
                if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
                {
                    // Setup is built only when parameter descriptors exist. Its layout is loaded
                    // from the resource named by BasicSetupConfigurationFilePathName in this
                    // class's assembly, with texts resolved through the BasicSetup and
                    // DXBasicSetup resource managers. A load failure drops only this component.
                    TryAddModule(components, module, state, (d, s) =>
                     new Component_Setup(d, UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(
                         this.GetType().Assembly, BasicSetupConfigurationFilePathName,
                         new BasicSetupConfigurationLocalizer(new ResourceManager[] { BasicSetup.ResourceManager, DXBasicSetup.ResourceManager })),
                         new BasicProgramExportDrive()));
                }
            }

            // Construct the Advanced component.
            if (drive != null)
            {
                // Advanced and State are drive-only, so neither is added for a non-drive module.
                TryAddModule(components, drive, state, (d, s) =>
                      new Component_Advanced(drive, state, ioTimeout));
            }

            // Construct the State component.
            if (drive != null)
            {
                TryAddModule(components, drive, state, (d, s) =>
                       new RalvaToComponent_State(drive, state, pollMonitorsTimeoutMs));
            }
            // Construct the cable break protection component.
            TryAddModule(components, module, state, (d, s) =>
                       new RalvaToComponent_CableBreakProtection(module, pollMonitorsTimeoutMs));

            // Construct the Tuning component.
            if (drive == null && module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
            {
                // Tuning needs both a non-drive module and parameter descriptors, the same
                // condition that gates Setup.
                TryAddModule(components, module, state, (d, s) =>
                                          new RalvaToComponent_Tuning(module, pollMonitorsTimeoutMs));
            }

            // Construct the Scope component.
            TryAddModule(components, module, state, (d, s) =>
                        new RalvaToComponent_Scope(module, 20, pollMonitorsTimeoutMs));

            // Construct the alarms component.
            if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
            {
                // Skipped when the alarm list is null or empty. Alarm texts come from the DXAlarms
                // resources.
                TryAddModule(components, module, state, (d, s) =>
                    new Component_Alarms(module, state, new AlarmResources(true, new ResourceManager[] { DXAlarms.ResourceManager }), pollMonitorsTimeoutMs, asyncHelper));
            }

            // Construct Monitor component.
            if (module.ModuleData.MonitorDescritors != null)
            {
                // Added only if at least one monitor descriptor is marked showable, so a list
                // holding only hidden monitors yields no monitor component.
                if (module.ModuleData.MonitorDescritors.Any(d => d.showable == true))
                {
                    TryAddModule(components, module, state, (d, s) =>
                        new Component_Monitor(module, pollMonitorsTimeoutMs, new MonitorResources(new ResourceManager[] { Monitors.ResourceManager }), null, asyncHelper));
                }
            }

            // Construct Parameter component.
            if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
            {
                // Drives and other modules alike get this whenever parameter descriptors exist,
                // with texts from DX3Parameters.
                TryAddModule(components, module, state, (d, s) =>
                       new Component_Parameters(module, state, new ParameterResources(false, new ResourceManager[] { DX3Parameters.ResourceManager }), true, asyncHelper));
            }

            // Construct the encoder component.
            if (drive == null)
            {
                // The encoder is for non-drive modules only and sits after parameters, ahead of
                // the jog components that every module receives.
                TryAddModule(components, module, state, (d, s) =>
                    new RalvaToComponent_Encoder(module, state));
            }

            // Construct the jog component.
            TryAddModule(components, module, state, (d, s) =>
                    new RalvaToComponent_Jog(module, ioTimeout, 0.0D, asyncHelper));

            // Construct the PJog component.
            TryAddModule(components, module, state, (d, s) =>
                    new RalvaToComponent_PJog(module, ioTimeout));
        }

        #endregion
    }
}
