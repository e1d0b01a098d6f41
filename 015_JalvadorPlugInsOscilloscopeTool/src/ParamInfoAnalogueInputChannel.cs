/*
 * Formats an analogue input channel for SCOPE: name "N" with index 2 gives "N2"; when higher
 * indices are allowed, indices of 4 and up give "AIN(6)" style text whatever the name.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoAnalogueInputChannel : ParamInfoBase
  {
    readonly bool _canUseHigherIndices;
    public ParamInfoAnalogueInputChannel(string name, bool canUseHigherIndices, IEnumerable<IValueAndName> indices)
      : base(name, Localizable.StrChannel, indices)
    {
      _canUseHigherIndices = canUseHigherIndices;
    }

    protected override string FormatForSCOPECore(int index)
    {
      if (!_canUseHigherIndices || index < 4)
      {
        return Name + index;
      }
      else
      {
        return string.Format("AIN({0})", index);
      }
    }
  }
}
