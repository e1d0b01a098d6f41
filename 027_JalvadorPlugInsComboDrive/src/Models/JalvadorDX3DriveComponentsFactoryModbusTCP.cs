/*
 * Builds a reduced set of UI components for a DX3 module by appending them to a caller-supplied
 * list. A Drive gets info, advanced and state components, and any other module gets motor info
 * plus, if it has parameter descriptors, a setup component. Both kinds then get a parameters
 * component when descriptors exist. No scope, jog, alarm, monitor, tuning, encoder or cable break
 * component is built here. Every construction goes through TryAddModule, so one failing
 * constructor is logged and skipped while the rest are still added.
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

    public class JalvadorDX3DriveComponentsFactoryModbusTCP : IComponentFactory
    {
        /// <summary>
        /// The file name of the basic setup configuration file for an Secondary DX3 drive.
        /// </summary>
        private const string BasicSetupConfigurationFilePathName =
            "Jalvador.PlugIns.ComboDrive.XMLData.DriveData.Combo.JalvadorDX3BasicSetup.xml";

        /// <summary>
        /// Invokes creator and appends what it returns. Any exception from construction or from Add
        /// is logged with its message and swallowed, leaving that component out of the list.
        /// </summary>
        private static void TryAddModule<T, TModule>(IList<DriveComponent> result, TModule drive, ModuleState state,
                                                     Func<TModule, ModuleState, T> creator)
            where T : DriveComponent
            where TModule : Module
        {
            DriveComponent driveComponent = null;
            try
            {
                driveComponent = creator(drive, state);
                result.Add(driveComponent);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        #region IComponentFactory Members

        /// <summary>
        /// ioTimeout reaches only the advanced component and pollMonitorsTimeoutMs reaches only the
        /// state component, and both of these are drive-only.
        /// </summary>
        public void CreateComponentsFor(Module module, ModuleState state,
            IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // drive is null for every module that is not a Drive, and the later drive checks rely
            // on that to pick the component set.
            Drive drive = module as Drive;
            if (drive != null)
            {
                // This lookup is outside TryAddModule, so a failure here reaches the caller. A
                // DriveInfo descriptor typed str gives a plain InfoField, and a missing one gives
                // a RalvaToInfoStringField that pairs DriveInfo with FirmwareBranch.
                var stringDriveInfoDescriptor =
                    drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)RalvaToInfoConstants.DriveInfo);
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
                // Mirrors the drive case. MotorInfo typed str gives a plain InfoField, otherwise
                // MotorInfo is paired with MaxMotorPower.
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
                    // The layout comes from the named resource in this class's assembly and is
                    // localized through the BasicSetup and DXBasicSetup resource managers. If
                    // loading throws, only the setup component is dropped.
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
                // Advanced and State are created only for drives.
                TryAddModule(components, drive, state, (d, s) =>
                      new Component_Advanced(drive, state, ioTimeout));
            }

            // Construct the State component.
            if (drive != null)
            {
                TryAddModule(components, drive, state, (d, s) =>
                       new RalvaToComponent_State(drive, state, pollMonitorsTimeoutMs));
            }

            // Construct Parameter component.
            if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
            {
                // Added last, for drives and other modules alike, whenever parameter descriptors
                // exist, with texts from DX3Parameters.
                TryAddModule(components, module, state, (d, s) =>
                       new Component_Parameters(module, state, new ParameterResources(false, new ResourceManager[] { DX3Parameters.ResourceManager }), true, asyncHelper));
            }
        }

        #endregion
    }
}
