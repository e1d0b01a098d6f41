/*
 * Maps a digital input to SCOPE text: inputs 0 to 15 read the packed word INPUTS0, 16 to 31 read
 * INPUTS1, and 32 upwards read IN(n) singly.
 */
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ParamInfoDigitalInput : ParamInfoBase
  {
    public ParamInfoDigitalInput(IEnumerable<IValueAndName> indices)
      : base("IN", Localizable.StrChannel, indices) { }

    protected override string FormatForSCOPECore(int index)
    {
      if (index < 32)
      {
        if (index < 16)
        {
          return "INPUTS0";
        }
        else
        {
          return "INPUTS1";
        }
      }
      else
      {
        return string.Format("IN({0})", index);
      }
    }

    public override void ProcessValues(double?[] data, int offset, int count, int? index)
    {
      if (index.HasValue && 32 > index.Value)
      {
        // For packed words, index & 0xf picks the bit: input 19 uses bit 3, mask 8, so a sample of
        // 12 becomes 1 and 4 becomes 0; null samples stay null.
        var multiple = (1 << (index.Value & 0xf));
        for (int i = offset, to = offset + count; i < to; i++)
        {
          if (data[i].HasValue)
          {
            var val = (int)data[i].Value;
            data[i] = (val & multiple) == multiple ? 1 : 0;
          }
        }
      }
    }
  }
}
