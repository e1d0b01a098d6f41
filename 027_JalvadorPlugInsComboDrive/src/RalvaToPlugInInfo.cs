/*
 * Registers this plug-in's metadata with PlugInInfoBase: name and description keys resolved
 * through the plug-in's resource manager, a factory returning the singleton plug-in, three
 * settings page types and two settings objects.
 */
using System.Collections.Generic;
using System.Windows.Documents;

using Jalvador.BaseLib;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.Scope;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.SharedLibrary;
using JalvadorLocaliz = Jalvador.PlugIns.ComboDrive.Properties.Localizable;

namespace Jalvador.PlugIns.ComboDrive
{
  public class RalvaToPlugInInfo : PlugInInfoBase
  {
    public RalvaToPlugInInfo()
      : base(JalvadorLocaliz.ResourceManager, "PlugInFriendlyName", "PlugInDescription", () => Singleton<RalvaToPlugIn>.Instance,
             /* params */typeof (PageSettings_DriveGeneral), typeof (PageSettings_DriveScope), typeof (PageSettings_DX4), DriveLib_SettingsProxy.ElbeNor_ScopeSettingsInstance, DriveSettings.Default) {}

    /// <summary>
    /// Returns null, so this plug-in supplies no acknowledgement blocks.
    /// </summary>
    public override IEnumerable<Block> Acknowledgements { get { return null; } }
  }
}
