/*
 * Describes the oscilloscope plug-in to the host: localized name and description resource keys, a
 * factory returning OscilloscopeTool.Instance, the default Settings and the PageSettingsScope
 * type.
 */
using System.Collections.Generic;
using System.Resources;
using System.Windows.Documents;
using Jalvador.Lib3D;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  internal class OscilloscopePlugInInfo : PlugInInfoBase
  {
    public OscilloscopePlugInInfo()
      : base(Localizable.ResourceManager, "PlugInFriendlyName", "PlugInDescription", () => { return OscilloscopeTool.Instance; }, Settings.Default, typeof(PageSettingsScope)) { }

    /// <summary>
    /// Returns null, so no acknowledgement blocks are supplied.
    /// </summary>
    public override IEnumerable<Block> Acknowledgements
    {
      get { return null; }
    }
  }
}
