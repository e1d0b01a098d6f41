using System.Text;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Makes raw controller traffic readable for the logs: printable characters stay, control
    /// characters and bytes above 0x7E are shown by name or as hex in angle brackets.
    /// </summary>
    internal static class ASCIIControlCharsConverter
    {
        private static readonly string[] s_ControlNames =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        public static string Convert(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(count);
            for (int i = offset; i < offset + count && i < buffer.Length; i++)
            {
                byte b = buffer[i];
                if (b < s_ControlNames.Length)
                {
                    sb.Append('<').Append(s_ControlNames[b]).Append('>');
                }
                else if (b == 0x7F)
                {
                    sb.Append("<DEL>");
                }
                else if (b > 0x7F)
                {
                    sb.AppendFormat("<{0:X2}>", b);
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }
    }
}
