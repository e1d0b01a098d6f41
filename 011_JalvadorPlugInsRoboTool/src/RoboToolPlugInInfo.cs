/*
 * Describes the robot tool plug-in to the host through PlugInInfoBase: localized name and
 * description keys, a deferred instance accessor, settings, the settings page, and
 * acknowledgements read from the resource dictionary.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.RoboTool.Properties;
using System.Windows.Documents;

namespace Jalvador.PlugIns.RoboTool
{
    internal class RoboToolPlugInInfo : PlugInInfoBase
    {
        public RoboToolPlugInInfo() : base(Localizable.ResourceManager, "FriendlyName", "DescriptionID", () => RoboToolPlugIn.Instance, Settings.Default, typeof(PageSettingsRobotTool))
        {
        }

        public override IEnumerable<Block> Acknowledgements => base.GetAcknowledgementsFromResources(RoboToolResourceDictionary.Instance);
    }
}
