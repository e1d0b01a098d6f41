using System.Collections.Generic;
using System.Text.RegularExpressions;
using static Jalvador.BaseLib.Extensions;

namespace Jalvador.SharedLibrary.StartupProgram.Generators
{
    /// <summary>
    /// Holds the index ranges found by parsing VR(n)=value lines in a dump.
    /// </summary>
    public class VRDump : List<IntRange>
    {
        public const string BeginTag = "Variables";
        /// <summary>
        /// parse an existing variable file dump (probably sca-type file with a .PRG extension)
        /// </summary>
        /// <param name="lines">IEnumerable of strings to parse with Regexs</param>
        /// <param name="values">optional list of doubles to collect values</param>
        public VRDump(IEnumerable<string> lines, List<double> values)
        {
            if (lines != null)
            {
                // Group 2 captures the text after the equals sign, and a value that is not numeric
                // makes double.Parse throw.
                DumpHelper.BuildRangeList(lines, new Regex(@"\s*VR\(\s*(\d+)\s*\)=(.*)"), 1, 2, this, values);
            }
        }

        
        /// <summary>
        /// Writes one VR(index)=value line, with a NaN written as zero and the replacement marked
        /// by a comment.
        /// </summary>
        public static void DumpVariable(DumpHelper.StoreLineHandler handler, int variableIndex, double value)
        {
            handler(DumpHelper.GenerateLineFromValue(value, string.Format("VR({0})={{0}}", variableIndex)));
        }
    }
}
