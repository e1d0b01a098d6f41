/*
 * A parameter with no indices whose SCOPE text is its name alone; both formatting overrides ignore
 * any index they receive.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoSystemVariable : ParamInfoBase
  {
    public ParamInfoSystemVariable(string name)
      : base(name, Localizable.StrSystem, null) { }

    public override string FormatForSCOPE(int? index)
    {
      return Name;
    }

    protected override string FormatForSCOPECore(int index)
    {
      return Name;
    }
  }
}
