/*
 * Finds the monitor whose info number and index match in the module's monitor component, returning
 * null when none does; the alias selects the model's Monitor type.
 */
using System.Linq;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    using Monitor = Jalvador.DrivesLib.Models.Monitor;

    internal static class UIBuilderMonitorHelper
    {
        internal static Monitor GetMonitor(uint id, uint idx, Module module)
        {
            var monitorComponent = module.GetComponent<Component_Monitor>();

            return monitorComponent.MonitorsValues.FirstOrDefault(item => { return item.Info.number == id && item.Info.index == idx; });
        }
    }
}
