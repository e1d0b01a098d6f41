/*
 * Formats an analogue output channel for SCOPE under the fixed name AOUT: index 2 gives "AOUT2";
 * when higher indices are allowed, indices of 4 and up use brackets, so 5 gives "AOUT(5)".
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoAnalogueOutputChannel : ParamInfoBase
  {
    readonly bool _canUseHigherIndices;
    public ParamInfoAnalogueOutputChannel(bool canUseHigherIndices, IEnumerable<IValueAndName> indices)
      : base("AOUT", Localizable.StrChannel, indices)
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
        return string.Format("AOUT({0})", index);
      }
    }
  }
}
