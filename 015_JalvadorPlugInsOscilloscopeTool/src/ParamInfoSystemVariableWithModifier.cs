/*
 * Formats a system variable for SCOPE as name, space, modifier and bracketed index, e.g. name "A",
 * modifier "M", index 2 give "A M(2)"; a null or empty modifier yields the name only.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoSystemVariableWithModifier : ParamInfoBase
  {
    string _modifier;
    public ParamInfoSystemVariableWithModifier(string name, string type, string modifier, IEnumerable<IValueAndName> indices)
      : base(name, type, indices)
    {
      _modifier = modifier;
    }

    protected override string FormatForSCOPECore(int index)
    {
      if (string.IsNullOrEmpty(_modifier))
      {
        return Name;
      }
      else
      {
        return string.Format("{0} {1}({2})", Name, _modifier, index);
      }
    }
  }
}
