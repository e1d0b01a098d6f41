using System.Collections.Generic;
using System.Text;

namespace Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor
{
    /// <summary>
    /// The lines the binary editor shows: 16 bytes a line, as the offset, the bytes in hex and the
    /// bytes as text ('.' for those that are no printable ASCII), e.g.
    /// "00000010  41 42 00 ...  AB.".
    /// </summary>
    public static class HexDump
    {
        public const int BytesPerLine = 16;

        public static IEnumerable<string> Lines(byte[] data)
        {
            for (int offset = 0; offset < data.Length; offset += BytesPerLine)
            {
                var hex = new StringBuilder();
                var text = new StringBuilder();
                for (int i = 0; i < BytesPerLine; i++)
                {
                    if (offset + i < data.Length)
                    {
                        byte b = data[offset + i];
                        hex.AppendFormat("{0:X2} ", b);
                        text.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
                    }
                    else
                    {
                        hex.Append("   ");
                    }
                }
                yield return string.Format("{0:X8}  {1} {2}", offset, hex, text);
            }
        }
    }
}
