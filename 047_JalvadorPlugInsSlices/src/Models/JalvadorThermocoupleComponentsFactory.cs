using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xaml;

using Jalvador.DrivesLib.Models;
using Module = Jalvador.DrivesLib.Models.Module;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models
{
    /// <summary>
    /// Factory that creates the components for a thermocouple slice module.
    /// 
    /// Putting this code into its own class like this, although an overkill for the
    /// given scenario, allows other DLL files can inherit and extend the componments.
    /// </summary>
    public class JalvadorThermocoupleComponentsFactory : VeldeRoComponentsFactory
    {
        #region constants

        /// <summary>
        /// Path and Name to basic setup config file
        /// </summary>
        private const string BasicSetupConfigurationFilePathName = "Jalvador.PlugIns.Slices.XMLData.DriveData.Slices.JalvadorP367BasicSetup.xml";

        #endregion constants

        #region IComponentFactory Implementation

        /// <summary>
        /// Populates components with all the thermocouple components.
        /// </summary>
        /// <param name="module">Module to create components for</param>
        /// <param name="state">Module state to check which components can be created based on state</param>
        /// <param name="components">Where the components will be added</param>
        /// <param name="ioTimeout">IO Timeout value</param>
        /// <param name="pollMonitorsTimeoutMs">Monitors Timeout value</param>
        /// <param name="asyncHelper"></param>
        public override void CreateComponentsFor(
            Module module, ModuleState state, IList<DriveComponent> components, 
            Int32 ioTimeout, Int32 pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // Only a Drive gets the info, state and calibration components; a plain Module skips
            // straight to the descriptor-driven components below.
            Drive drive = module as Drive;
            if (drive != null)
            {
                // create/add info component
                TryAddModule<DriveComponent, Drive>(components, drive, state, (d, s) => CreateInfoComponent(d, s, asyncHelper));

                // create/add state component
                TryAddModule<ThermocoupleComponent_State, Drive>(components, drive, state, (d, s) => new ThermocoupleComponent_State(d, s, pollMonitorsTimeoutMs));

                // create/add calibration component
                TryAddModule<ThermocoupleComponent_Calibration, Drive>(components, drive, state, (d, s) => new ThermocoupleComponent_Calibration(d, s, ioTimeout));
            }

            // Parameters are added whenever the module has any parameter descriptor, whether or
            // not it is a Drive, and use the thermocouple resource strings.
            if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
            {
                // create/add model setting component
                TryAddModule<Component_Parameters, Module>(components, module, state, (d, s) =>
                    new Component_Parameters(d, state, new ParameterResources(false, ThermocoupleParameters.ResourceManager), true, asyncHelper));
            }

            // if we have any monitors which require display on the ui, add the component to the list
            if (module.ModuleData.MonitorDescritors != null && module.ModuleData.MonitorDescritors.Any(d => d.showable))
            {
                // The monitor component shares the P367 error code resources with the error log,
                // so error codes read the same in both views.
                TryAddModule<Component_Monitor, Module>(components, module, state, (d, s) => 
                    new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(ThermocoupleMonitors.ResourceManager), new ResourceManager[] { P367ErrorCodes.ResourceManager }, asyncHelper));
            }
            
            // if we have any settings which require display on the ui, add the component to the list
            if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
            {
                // The setup component is gated on parameter descriptors, the same check as the
                // parameters component, so both appear or neither does.
                TryAddModule<Component_Setup, Module>(components, module, state, (d, s) =>
                {
                    // The embedded basic setup XML is loaded from this type's own assembly each
                    // time the creator runs; if loading fails, TryAddModule logs it and only the
                    // setup component is left out.
                    var configuation = UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(GetType().Assembly, BasicSetupConfigurationFilePathName, new BasicSetupConfigurationLocalizer(P367BasicSetup.ResourceManager));
                    return new Component_Setup(d, configuation, new BasicProgramExportThermocouple());
                });
            }
            // create/add error log component
            TryAddModule<ThermocoupleComponent_ErrorLog, Module>(components, module, state, (d, s) => 
                new ThermocoupleComponent_ErrorLog(d, state, new AlarmResources(false, new ResourceManager[] { P367ErrorCodes.ResourceManager }), pollMonitorsTimeoutMs, asyncHelper));
        }

        #endregion IComponentFactory Implementation
    }
}
