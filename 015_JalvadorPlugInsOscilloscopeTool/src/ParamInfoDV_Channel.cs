/*
 * Formats a channel for SCOPE as its name with the index in parentheses for every index, so name
 * "X" with index 3 gives "X(3)".
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoDV_Channel : ParamInfoBase
  {
    public ParamInfoDV_Channel(string name, IEnumerable<IValueAndName> indices)
      : base(name, Localizable.StrChannel, indices)
    {

    }

    protected override string FormatForSCOPECore(int index)
    {
      return string.Format("{0}({1})", Name, index);
    }
  }
}
