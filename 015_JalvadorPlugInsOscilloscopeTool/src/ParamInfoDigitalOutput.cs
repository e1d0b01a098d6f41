/*
 * Formats a digital output for SCOPE as READ_OP with the index in parentheses, e.g. index 7 gives
 * "READ_OP(7)", while the parameter name stays OUT.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoDigitalOutput : ParamInfoBase
  {
    public ParamInfoDigitalOutput(IEnumerable<IValueAndName> indices)
      : base("OUT", Localizable.StrChannel, indices) { }

    protected override string FormatForSCOPECore(int index)
    {
      return string.Format("READ_OP({0})", index);
    }
  }
}
