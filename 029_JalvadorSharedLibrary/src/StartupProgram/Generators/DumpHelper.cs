/*
 * Shared helpers for writing controller program lines and reading them back. The writing side
 * formats comment lines, range markers and numeric values in invariant culture, and replaces NaN
 * with 0 while flagging it. The reading side scans lines with a caller's regex, groups the indices
 * into ranges and collects values. It also asks the user to confirm before NaNs are written, and
 * tests whether a line produces code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using static Jalvador.BaseLib.Extensions;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Pelrorix.Windows.Controls;

namespace Jalvador.SharedLibrary.StartupProgram.Generators
{
    public class DumpHelper
    {
        #region shared
        public static readonly string StartupProgramName = "STARTUP";
        public delegate void StoreLineHandler(string line);

        /// <summary>
        /// Writes one marker comment for a block: start 10 with count 3 gives ' [10-12], and count
        /// 1 gives ' [10]. A count of zero or less throws.
        /// </summary>
        public static void DumpRangeComment(int start, int count, StoreLineHandler handler)
        {
            if (count <= 0)
            {
                throw new ArgumentException(Localizable.StrCountShouldBeGreaterThanZero);
            }
            if (count > 1)
            {
                handler(String.Format("' [{0}-{1}]", start, (start + count - 1)));
            }
            else
            {
                handler(String.Format("' [{0}]", start));
            }
        }

        public static string GenerateCommentLine(string comment)
        {
            return String.Format("'{0}", comment);
        }

        /// <summary>
        /// Convert a double to a string the controller can read
        /// </summary>
        /// <param name="value">value to convert to a string</param>
        /// <returns>string representation of value in a format the controller can accept</returns>
        protected static string DoubleToStringForController(double value)
        {
            // The "g" format in invariant culture always uses a period as the decimal separator
            // and switches to exponent notation for very large or very small magnitudes, so 1.5
            // gives 1.5 and 1e20 gives 1E+20.
            return value.ToString("g", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detect NaN and provide a replacable number for the controller
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="isValid">is the value a valid number on entry, will be updated on exit</param>
        /// <returns>string version of the double ("0" if it's invalid)</returns>
        public static string DoubleToStringForController(double value, out bool isValid)
        {
            // isValid is set to whether value is not NaN, and NaN is written as 0.
            return DoubleToStringForController((isValid = !double.IsNaN(value)) ? value : 0);
        }

        public static string GenerateLineFromValue(double value, string formatString)
        {
            // NaN still yields a line with 0 in place, wrapped in the localized NaN text; with the
            // format VR(5)={0}, the inner line is VR(5)=0.
            if (double.IsNaN(value))
            {
                return String.Format(Localizable.StrNaNValueWithComment,
                    String.Format(formatString, DoubleToStringForController(0)));
            }
            return String.Format(formatString, DoubleToStringForController(value));
        }
        #endregion shared
        internal static bool BuildRangeList(IEnumerable<string> lines, Regex regex, int regexIndexGroup,
            int regexValueGroup, List<IntRange> dataIndices, List<double> values)
        {
            // Both outputs are cleared first, so results reflect only these lines. values may be
            // null when only the ranges are needed.
            dataIndices.Clear();
            if (values != null)
            {
                values.Clear();
            }
            IntRange range = null;
            foreach (string line in lines)
            {
                Match m = regex.Match(line);
                if (m.Success)
                {
                    int i;
                    if (int.TryParse(m.Groups[regexIndexGroup].Value, out i))
                    {
                        // An index opens a new range when there is no current range or when the
                        // current range's Add refuses it; otherwise the index joins the current
                        // range.
                        if (range == null || !range.Add(i))
                        {
                            range = new IntRange(i, 1);
                            dataIndices.Add(range);
                        }
                    }
                    if (regexValueGroup > 0)
                    {
                        int liveValueCount = m.Groups[regexValueGroup].Captures.Count;
                        // A line carrying n values covers n indices, so the range grows by n minus
                        // 1 on top of the index already added. TABLE(10,1,2,3) matches index 10
                        // with three values, covering 10 through 12.
                        range.Count += (liveValueCount - 1);
                        if (values != null)
                        {
                            foreach (Capture value in m.Groups[regexValueGroup].Captures)
                            {
                                // Values are parsed in invariant culture to match how they are
                                // written, and text that isn't a number throws FormatException.
                                double dV = double.Parse(value.Value, CultureInfo.InvariantCulture);
                                values.Add(dV);
                            }
                        }
                    }
                }
                else
                {
                    // Any non-matching line, such as a comment, ends the current run, so the next
                    // index starts a new range.
                    range = null;
                }
            }
            return true;
        }

        public static bool WarnAboutMissingValues(Window parent)
        {
            // Returns true when the warning dialog comes back as Cancel.
            return MPMessageBox.Show(MPMessageBox.Outlook.Warning, parent, Localizable.TitleMissingValuesOnTheController, Localizable.StrNaNsOnControllerWillBeReplacedByZeroes, null,
                string.Format(Localizable.StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep,
                    StartupProgramName), TaskDialogIcon.Warning, TaskDialogButton.Cancel,
                TaskDialogResult.Cancel, true) == TaskDialogResult.Cancel;
        }
        public static bool LineNotCommentOrEmpty(int line, IList<string> lines)
        {
            // A null list or an out-of-range index counts as a line that generates no code.
            if (lines == null || line >= lines.Count || line < 0)
            {
                return false;
            }
            return Parser_BAS.BasWillGenerateCode(lines[line]);
        }
    }
}
