/*
 * Builds the UI components for an RTD slice module in a fixed order. For drives it adds the info,
 * thermocouple state and advanced components, then read-only parameters, monitors, basic setup and
 * finally the error log. Each component is created through a lambda handed to the inherited
 * TryAddModule. The monitor component is added only when at least one monitor descriptor is
 * showable. The error log is added for every module, so its constructor runs even when the module
 * has no alarm descriptors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models
{
    public class JalvadorRTDComponentsFactory : VeldeRoComponentsFactory
    {
        const string BasicSetupConfigurationFilePathName = "Jalvador.PlugIns.Slices.XMLData.DriveData.Slices.JalvadorP368BasicSetup.xml";

        public override void CreateComponentsFor(Module module, ModuleState state, IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            Drive drive = module as Drive;
            if (drive != null)
            {
                TryAddModule(components, drive, state,
                    (d, s) => CreateInfoComponent(d, s, asyncHelper)
                );

                // The state component polls with the monitor timeout, not the I/O timeout.
                TryAddModule(components, drive, state,
                    (d, s) => new ThermocoupleComponent_State(d, s, pollMonitorsTimeoutMs));

                TryAddModule(components, drive, state,
                    (d, s) => new Component_Advanced(d, s, ioTimeout));
            }

            if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
            {
                TryAddModule(components, module, state,
                    ((d, s) => new Component_Parameters(d, state, new ParameterResources(false, RTDParameters.ResourceManager), readOnly: true, asyncHelper)));
            }

            if (module.ModuleData.MonitorDescritors != null)
            {
                // True when no monitor descriptor is showable, which includes an empty list; in
                // that case no monitor component is created. Monitor error codes are resolved from
                // the P368 error code resources.
                bool creatNoDataErrorLog = !module.ModuleData.MonitorDescritors.Any(d => d.showable);

                if (!creatNoDataErrorLog)
                {
                    TryAddModule(components, module, state,
                        (d, s) => new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(RTDMonitors.ResourceManager), new ResourceManager[] { P368ErrorCodes.ResourceManager }, asyncHelper));
                }

            }

            if ((module.ModuleData.ParameterDescriptors != null) && module.ModuleData.ParameterDescriptors.Any())
            {
                // Here the setup configuration is localised through the P368 basic setup resources
                // and exported with the RTD basic program exporter.
                TryAddModule(components, module, state, (d, s) => new Component_Setup(d,
                         UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(this.GetType().Assembly, BasicSetupConfigurationFilePathName, new BasicSetupConfigurationLocalizer(P368BasicSetup.ResourceManager))
                     , new BasicProgramExportRTD()));
            }

            // Added without any check; its constructor throws ApplicationException when the alarm
            // descriptors are null or empty.
            TryAddModule(components, module, state, (d, s) => new ThermocoupleComponent_ErrorLog(d, state, new AlarmResources(false, P368ErrorCodes.ResourceManager), pollMonitorsTimeoutMs, asyncHelper));
        }
    }
}
