/*
 * Joins a sequence of strings or ints into one string separated by Delimiter, and optionally
 * places the result into a format string passed as the parameter. ConvertBack splits a string on
 * the same delimiter into a string array. Any other non-null value is turned into a string, with
 * the parameter appended after the delimiter. Static instances cover CRLF, space, comma-space and
 * empty delimiters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    /// Concate strings into one line using a Delimiter
    ///</summary>
    public class StringConcatConverter : Singleton<StringConcatConverter>, IValueConverter
    {
        /// <summary>
        /// Kept as a one-element array so ConvertBack can pass it straight to string.Split.
        /// Delimiter reads and writes element 0, and each instance gets its own array.
        /// </summary>
        private string[] _delimiter = new string[] { "\r\n" };

        public string Delimiter
        {
            get { return _delimiter[0]; }
            set { _delimiter[0] = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // special handling of values containing a collection of strings
            if (value is IEnumerable<string>)
            {
                // we need to know this length before we can efficiently compose the new string
                var accLength = 0;
                foreach (var item in (IEnumerable<string>)value)
                {
                    // The delimiter is counted only once something has been accumulated, matching
                    // the second loop. For {"a","","b"} with ", " this gives 1+2+0+2+1 = 6, the
                    // length of "a, , b".
                    if (accLength > 0)
                        accLength += Delimiter.Length;

                    accLength += (item != null ? item.Length : 0);
                }

                var sb = new StringBuilder(accLength);

                foreach (var item in (IEnumerable<string>)value)
                {
                    // The delimiter is added only once the builder is non-empty, so leading null
                    // or empty items leave no delimiter. {"", "a"} gives "a", and ConvertBack
                    // turns that into one element, not two.
                    if (sb.Length > 0)
                        sb.Append(Delimiter);

                    if (item != null)
                        sb.Append(item);
                }

                // Example: the parameter "Items: {0}" with {"a","b"} and Comma gives "Items: a,
                // b".
                if (parameter != null && parameter is string)
                {
                    return string.Format(parameter.ToString(), sb.ToString());
                }
                else
                    return sb.ToString();
            }
            else if (value is IEnumerable<int>)
            {
                // The int text is never empty, so after the first item each int is preceded by the
                // delimiter. {1,2,3} with Comma gives "1, 2, 3".
                var sb = new StringBuilder();
                foreach (var item in (IEnumerable<int>)value)
                {
                    if (sb.Length > 0)
                        sb.Append(Delimiter);

                    sb.Append(item.ToString());
                }

                if (parameter != null && parameter is string)
                {
                    return string.Format(parameter.ToString(), sb.ToString());
                }
                else
                    return sb.ToString();
            }
            else
            {
                // A plain string is not IEnumerable<string>, so it lands here. With Spc, the value
                // "x" and the parameter "y" give "x y".
                if (value != null)
                {
                    if (parameter != null)
                        return value.ToString() + Delimiter + parameter.ToString();
                    else
                        return value.ToString();
                }
                else
                {
                    // A null value with no parameter leaves the target unchanged.
                    if (parameter != null)
                        return parameter.ToString();
                    else
                        return Binding.DoNothing;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var any = value as string;

            if (any != null)
            {
                // StringSplitOptions.None keeps empty entries, so "a, , b" splits back into
                // {"a","","b"}.
                return any.Split(_delimiter, StringSplitOptions.None);
            }
            else
                return Binding.DoNothing;
        }

        #endregion

        // Shared converters

        public static StringConcatConverter RN = new StringConcatConverter();
        public static StringConcatConverter Spc = new StringConcatConverter { Delimiter = " " };
        public static StringConcatConverter Comma = new StringConcatConverter { Delimiter = ", " };
        public static StringConcatConverter None = new StringConcatConverter { Delimiter = string.Empty };
    }
}
