/*
 * Formats a table entry for SCOPE with square brackets, e.g. index 100 gives "TABLE[100]", and
 * passes the block type label to the base.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoTABLE : ParamInfoBase
  {
    public ParamInfoTABLE(IEnumerable<IValueAndName> indices)
      : base("TABLE", Localizable.StrBlock, indices)
    {

    }

    protected override string FormatForSCOPECore(int index)
    {
      return string.Format("TABLE[{0}]", index);
    }
  }
}
