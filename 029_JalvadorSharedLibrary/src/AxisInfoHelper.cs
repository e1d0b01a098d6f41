/*
 * Turns 64-bit axis and robot status words into readable text using resource-backed maps keyed by
 * bit index. The two status maps are built once, when the class is first used, from resource
 * entries whose keys carry the given prefixes. Each public method passes its value and one of
 * those maps to a private formatter. The long formatter writes one full description per set bit,
 * one per line. The short formatter writes a comma-separated list of labels cut from those
 * descriptions by a shared regex.
 */
using System.Resources;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public static class AxisInfoHelper
    {
        /// <summary>
        /// Looked up by bit index, 0 for the lowest bit through 63. A bit with no entry gets
        /// fallback text from the formatters.
        /// </summary>
        public static readonly Dictionary<int, string> AxisStatusDescriptions = ResourceMapExtensions.LoadIntToStringMap(Properties.AxisInfo.ResourceManager, "AXISSTATUS_");
        public static readonly Dictionary<int, string> RobotStatusDescriptions = ResourceMapExtensions.LoadIntToStringMap(Properties.AxisInfo.ResourceManager, "ROBOTSTATUS_");
        /// <summary>
        /// Captures the leading run of non-space characters, but only when it is followed by
        /// optional spaces, a number in parentheses and at least one more character. For example,
        /// "Fault (12) Drive error" yields "Fault". Because \S* may be empty, " (12) x" matches
        /// with an empty group.
        /// </summary>
        public static Regex _regStatus = new Regex(@"^(\S*)(?=\s*\(\d+\).+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static string GetAxisStatusDescription(ulong value)
        {
            return GetDescriptionFromStatusFlags(value, AxisStatusDescriptions);
        }

        public static string GetAxisStatusDescriptionShort(ulong value)
        {
            return GetShortDescriptionFromStatusFlags(value, AxisStatusDescriptions);
        }

        public static string GetRobotStatusDescription(ulong value)
        {
            return GetDescriptionFromStatusFlags(value, RobotStatusDescriptions);
        }
        /// <summary>
        /// Scans bits from lowest to highest. For example, value 5 sets bits 0 and 2, which gives
        /// two lines in that order. A bit with no map entry is written with FormatUnknownSTATUS and
        /// its zero-based bit index. A zero value returns null, not an empty string.
        /// </summary>
        private static string GetDescriptionFromStatusFlags(ulong value, Dictionary<int, string> descriptions, IList<string> errorList = null)
        {
            if (value > 0)
            {
                var sb = new StringBuilder();
                // Turns true after the first entry is written, so the line break goes only between
                // entries and never before the first or after the last.
                var firstTime = false;
                ulong mask = 0x1;
                // The mask moves with bit and reaches 0x8000000000000000 at bit 63, so every bit
                // of the ulong is tested.
                for (int bit = 0; bit < 64; ++bit, mask <<= 1)
                {
                    if ((value & mask) != 0)
                    {
                        if (firstTime)
                        {
                            sb.AppendLine();
                        }
                        firstTime = true;
                        sb.Append(descriptions.TryGetValue(bit, out var strValue)
                            ? strValue
                            : string.Format(Properties.AxisInfo.FormatUnknownSTATUS, bit));
                    }
                }
                return sb.ToString();
            }

            return null;
        }


        /// <summary>
        /// Same scan as the long form, but joined with bare commas. For example, value 6 sets bits
        /// 1 and 2; if bit 1's text is "Fault (2) x" and bit 2 has no entry, the result is
        /// "Fault,3".
        /// </summary>
        private static string GetShortDescriptionFromStatusFlags(ulong value, Dictionary<int, string> descriptions, IList<string> errorList = null)
        {
            if (value > 0)
            {
                var sb = new StringBuilder();
                var firstTime = false;
                ulong mask = 0x1;
                for (int bit = 0; bit < 64; ++bit, mask <<= 1)
                {
                    if ((value & mask) != 0)
                    {
                        if (firstTime)
                        {
                            sb.Append(",");
                        }

                        firstTime = true;

                        string strValue;
                        if (descriptions.TryGetValue(bit, out strValue))
                        {
                            var m = _regStatus.Match(strValue);
                            if (m.Success && m.Groups[1].Success)
                            {
                                strValue = m.Groups[1].Value;
                            }
                            else
                            {
                                // Falls back to the one-based bit number. This differs from the
                                // long form, which passes the zero-based index to its format
                                // string.
                                strValue = (bit + 1).ToString();
                            }
                        }
                        else
                        {
                            strValue = (bit + 1).ToString();
                        }
                        sb.Append(strValue);


                    }
                }
                return sb.ToString();
            }

            return null;
        }
    }
}
