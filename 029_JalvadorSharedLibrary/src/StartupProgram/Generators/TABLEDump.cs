/*
 * Reads and writes the TABLE lines of a controller program. The constructor fills this list with
 * index ranges, and optionally values, from lines like TABLE(10,1,2,3), where one line sets
 * consecutive entries starting at its index. DumpTableValues writes a block of values back as a
 * range comment followed by TABLE lines. Each line is limited both in value count and in
 * characters, and a note is written before any line whose values included NaN.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static Jalvador.BaseLib.Extensions;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.StartupProgram.Generators
{
    public class TABLEDump : List<IntRange>
    {
        public const string BeginTag = "TABLE DATA";
        /// <summary>
        /// Dump settings.
        /// </summary>
        public static class Options
        {
            /// <summary>
            /// Values per TABLE line: the 36 the TABLE panel writes when the controller gives no limit.
            /// </summary>
            public const int LineNumber = 36;
        }
        /// <summary>
        /// parse an existing table file dump (ordered lines identical to what we generate below)
        /// </summary>
        /// <param name="lines">IEnumerable of strings to parse with Regexs</param>
        /// <param name="values">optional list of doubles to collect values</param>
        public TABLEDump(IEnumerable<string> lines, List<double> values)
        {
            if (lines != null)
            {
                // Group 1 is the start index, and group 3 captures each value once per repetition;
                // BuildRangeList counts those captures to size the range.
                DumpHelper.BuildRangeList(lines, new Regex(@"\s*TABLE\(\s*(\d+)(\s*,\s*([+-]?[\d\.]+((e[+-]\d+)?)?))+\s*\)\s*"), 1, 3, this, values);
            }
        }
        public static void DumpTableValues(DumpHelper.StoreLineHandler storeHandler, int valueIndex, double[] values, int arrayIndex, int count, int maxCharsPerLine, int maxTableValuesPerLine)
        {
            DumpHelper.DumpRangeComment(valueIndex, count, storeHandler);
            if (count == 1)
            {
                // A single value goes through GenerateLineFromValue, so a NaN gets the localized
                // NaN wrapper instead of the separate note.
                storeHandler(DumpHelper.GenerateLineFromValue(values[arrayIndex], string.Format("TABLE({0},{{0}})",valueIndex)));
            }
            else
            {
                StringBuilder s = new StringBuilder(256);
                int i = valueIndex;
                int iArray = arrayIndex;
                int cleft = count;
                while (cleft > 0)
                {
                    // Each line takes at most maxTableValuesPerLine values. With valueIndex 100,
                    // count 50 and a limit of 36, lines start TABLE(100 and TABLE(136, provided
                    // the character limit allows all the values.
                    int thisCount = cleft >= maxTableValuesPerLine ? maxTableValuesPerLine : cleft;
                    s.Length = 0;
                    s.Append(string.Format("TABLE({0}", i));
                    int line = 0;
                    bool hadNAN = false;
                    bool hadErrorCondition = false;
                    for (; line < thisCount; ++line)
                    {
                        // The out value is true for a valid number, so a NaN sets hadNAN.
                        string valueStr = DumpHelper.DoubleToStringForController(values[iArray], out hadErrorCondition);
                        hadNAN |= !hadErrorCondition;
                        int len = valueStr.Length;
                        // The line stops early when the comma, the value and the closing bracket
                        // together would pass maxCharsPerLine, and the remaining values move to
                        // the next line.
                        if (s.Length + len + 1 + 1 > maxCharsPerLine)
                        {
                            break;
                        }
                        s.Append(',');
                        s.Append(valueStr);
                        ++iArray;
                    }
                    s.Append(')');
                    if (hadNAN)
                    {
                        storeHandler(Localizable.StrNaNValuesWereReplaced);
                    }
                    storeHandler(s.ToString());
                    // The index and the remaining count advance by the number of values actually
                    // written, not by thisCount.
                    i += line;
                    cleft -= line;
                }
            }
        }
    }    
}
