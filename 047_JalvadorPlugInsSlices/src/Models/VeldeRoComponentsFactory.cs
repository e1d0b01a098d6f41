using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Slices.Models
{
    /// <summary>
    /// Default factory for slice modules. A Drive gets info, parameters, monitors, alarms and
    /// advanced components; any other Module gets a status-only info screen plus the
    /// descriptor-driven components. Order of TryAddModule calls is the order components are added
    /// to the list.
    /// </summary>
    public class VeldeRoComponentsFactory : IComponentFactory
    {
        #region IComponentFactory Implementation

        /// <summary>
        /// Populates components with all the slice module components.
        /// </summary>
        /// <param name="module">Module to create components for</param>
        /// <param name="state">Module state to check which components can be created based on state</param>
        /// <param name="components">Where the components will be added</param>
        /// <param name="ioTimeout">IO Timeout value</param>
        /// <param name="pollMonitorsTimeoutMs">Monitors Timeout value</param>
        /// <param name="asyncHelper"></param>
        public virtual void CreateComponentsFor(
            Module module, ModuleState state, IList<DriveComponent> components, 
            Int32 ioTimeout, Int32 pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper)
        {
            // A failed cast leaves drive null, which selects the non-Drive branch instead of
            // throwing.
            Drive drive = module as Drive;
            if (drive != null)
            {
                // create/add info component
                TryAddModule<DriveComponent, Drive>(components, drive, state, (d, s) => CreateInfoComponent(d, s, asyncHelper));

                // create/add model setting component
                if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
                {
                    // Null resource manager here, unlike the thermocouple factory, which passes
                    // its own parameter strings.
                    TryAddModule<Component_Parameters, Drive>(components, drive, state, (d, s) =>
                        new Component_Parameters(d, state, new ParameterResources(false, null), true, asyncHelper));
                }

                // if we have any monitors which require display on the ui, add the component to the list
                if (module.ModuleData.MonitorDescritors != null && module.ModuleData.MonitorDescritors.Any(d => d.showable))
                {
                    // Monitors are added only when at least one descriptor is marked showable; a
                    // non-empty list of hidden monitors adds nothing.
                    TryAddModule<Component_Monitor, Drive>(components, drive, state, (d, s) =>
                        new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(), null, asyncHelper));
                }

                // if we have any alarms which require display on the ui, add the component to the list
                if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
                {
                    // Alarms need only a non-empty descriptor list; there is no per-alarm showable
                    // filter as there is for monitors.
                    TryAddModule<Component_Alarms, Drive>(components, drive, state, (d, s) =>
                        new Component_Alarms(d, state, new AlarmResources(true), pollMonitorsTimeoutMs, asyncHelper));
                }
                
                // Advanced is added for every Drive without any descriptor check, and is the only
                // component here that uses ioTimeout.
                TryAddModule<Component_Advanced, Drive>(components, drive, state, (d, s) => new Component_Advanced(d, s, ioTimeout));
            }
            else
            {
                // create/add info component
                TryAddModule<Component_Info, Module>(components, module, state, (d, s) => 
                    new Component_Info(d, asyncHelper, new[] { new InfoField(module, RalvaToInfoConstants.Status) }));

                // Non-Drive modules never get an advanced component.
                if (module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any())
                {
                    TryAddModule<Component_Parameters, Module>(components, module, state, (d, s) =>
                        new Component_Parameters(d, state, new ParameterResources(false, null), true, asyncHelper));
                }

                // if we have any monitors which require display on the ui, add the component to the list
                if (module.ModuleData.MonitorDescritors != null && module.ModuleData.MonitorDescritors.Any(d => d.showable))
                {
                    TryAddModule<Component_Monitor, Module>(components, module, state, (d, s) =>
                        new Component_Monitor(d, pollMonitorsTimeoutMs, new MonitorResources(), null, asyncHelper));
                }

                // if we have any alarms which require display on the ui, add the component to the list
                if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
                {
                    TryAddModule<Component_Alarms, Module>(components, module, state, (d, s) =>
                        new Component_Alarms(d, state, new AlarmResources(true), pollMonitorsTimeoutMs, asyncHelper));
                }
            }
        }

        #endregion IComponentFactory Implementation


        /// <summary>
        /// Helper function for adding a component to a list of components
        /// in a safe way, ie with Try catch logging
        /// </summary>
        /// <typeparam name="T">The type of component</typeparam>
        /// <param name="result">The list to add to</param>
        /// <param name="drive">The drive to create the component for</param>
        /// <param name="state">The state of the drive</param>
        /// <param name="creator">The function to create the component instance</param>
        protected static void TryAddModule<T, TModule>(
            IList<DriveComponent> result, TModule drive, ModuleState state, Func<TModule, ModuleState, T> creator)
                where T : DriveComponent where TModule : Module
        {
            // Each failure is logged and swallowed, so one broken component never stops the rest
            // from being created; the caller just gets a shorter list.
            DriveComponent component = null;
            try
            {
                // Add runs only after creator returns, so a throwing creator never leaves a null
                // entry in the list.
                component = creator(drive, state);
                result.Add(component);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the Drive info screen from whichever fields can be made. Each field is tried on
        /// its own so one failing field does not hide the others.
        /// </summary>
        protected DriveComponent CreateInfoComponent(Drive d, ModuleState state, AsyncActionHelper asyncHelper)
        {
            List<IInfoField> fields = new List<IInfoField>();

            try
            {
                fields.Add(new InfoField(d, RalvaToInfoConstants.Nickname));
            }
            catch (Exception) { }

            try
            {
                fields.Add(new InfoField(d, RalvaToInfoConstants.Version));
            }
            catch (Exception) { }

            try
            {
                fields.Add(new InfoField(d, RalvaToInfoConstants.UUID));
            }
            catch (Exception) { }

            try
            {
                fields.Add(new InfoField(d, RalvaToInfoConstants.Model));
            }
            catch (Exception) { }

            // Throws when all four fields failed; when called through TryAddModule this is logged
            // and the info component is simply left out.
            if (fields.Any())
            {
                return new Component_Info(d, asyncHelper, fields.ToArray());
            }
            else
            {
                throw new ApplicationException("Missing info configuration");
            }
        }
    }
}
