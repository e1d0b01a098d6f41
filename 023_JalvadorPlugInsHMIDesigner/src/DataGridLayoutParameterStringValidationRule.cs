/*
 * Splits, validates and rebuilds grid layout strings of the form "rows;columns", where each half
 * is a comma-separated list. Validate splits the bound string and checks every entry through
 * GridParamValidationRule.ValidateValue. BuildDataGridStringFromParameters puts the two arrays
 * back into the same form.
 */
using System.Globalization;
using System.Text;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class DataGridLayoutParameterStringValidationRule : ValidationRule
    {
        public static readonly DataGridLayoutParameterStringValidationRule Instance = new DataGridLayoutParameterStringValidationRule();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string[] rowHeight, colWidth;
            SplitGridLayoutParameters(value as string, out rowHeight, out colWidth);

            string error;
            // Both halves must report -1. Because of the short-circuit, a failing row half skips
            // the column check, so error carries the row message. A null or empty string gives two
            // null arrays and therefore passes.
            if (ValidateGridLayoutParameters(rowHeight, out error) < 0 && ValidateGridLayoutParameters(colWidth, out error) < 0)
                return ValidationResult.ValidResult;

            return new ValidationResult(false, error);
        }

        /// <summary>
        /// Returns the index of the first rejected entry along with its message. Returns -1 with a
        /// null error when every entry passes or the array is null.
        /// </summary>
        public static int ValidateGridLayoutParameters(string[] parms, out string error)
        {
            if (parms == null)
            {
                error = null;
                return -1;
            }

            for (int i = 0; i < parms.Length; i++)
            {
                error = GridParamValidationRule.ValidateValue(parms[i]);
                if (error != null)
                    return i;
            }

            error = null;
            return -1;
        }

        /// <summary>
        /// Example: "a,b;c,d" gives rows ["a","b"] and columns ["c","d"]. "a;b;c" gives rows ["a"]
        /// and columns ["b"], because text from a second ';' onward is dropped. Without any ';',
        /// colWidth stays null.
        /// </summary>
        public static void SplitGridLayoutParameters(string gridParameters, out string[] rowHeight, out string[] colWidth)
        {
            rowHeight = null;
            colWidth = null;
            if (string.IsNullOrEmpty(gridParameters))
                return;

            int end = gridParameters.Length;
            int separator = gridParameters.IndexOf(';');
            if (separator < 0)
            {
                separator = gridParameters.Length;
            }
            else
            {
                int secondSeparator = gridParameters.IndexOf(';', separator + 1);
                if (secondSeparator > 0)
                    end = secondSeparator;
            }

            rowHeight = gridParameters.Substring(0, separator).Split(',');
            // A trailing ';' such as "1;" still enters this branch and yields colWidth [""] rather
            // than null.
            if (separator < gridParameters.Length)
            {
                colWidth = gridParameters.Substring(separator + 1, end - separator - 1).Split(',');
            }
        }

        /// <summary>
        /// Both arrays are enumerated directly, so neither may be null. The capacity reserves one
        /// extra character per entry for its separator.
        /// </summary>
        public static string BuildDataGridStringFromParameters(string[] rowHeight, string[] colWidth)
        {
            int capacity = 0;
            foreach (string row in rowHeight)
                capacity += row.Length + 1;
            foreach (string col in colWidth)
                capacity += col.Length + 1;

            var builder = new StringBuilder(capacity);
            foreach (string row in rowHeight)
            {
                builder.Append(row);
                builder.Append(',');
            }
            // Removes the last comma. With no rows the builder is empty and nothing is removed.
            if (builder.Length > 0)
                builder.Length--;

            builder.Append(';');
            foreach (string col in colWidth)
            {
                builder.Append(col);
                builder.Append(',');
            }
            // With an empty colWidth this removes the ';' itself, so rows ["1","2"] and no columns
            // give "1,2".
            if (builder.Length > 0)
                builder.Length--;

            return builder.ToString();
        }
    }
}
