using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Common functions for formatting an IEnumerable for text output.
    /// </summary>
    public static class EnumerableToStringFormatter
    {
        /// <summary>
        /// Concatenate IEnumerable items that can be converted to strings with a custom separator.
        /// </summary>
        /// <param name="objects">IEnumerable with objects that support conversion to a string</param>
        /// <param name="separator">Separator</param>
        public static string Format(this IEnumerable objects, string separator)
        {
            // Null input yields an empty string, the same as an empty sequence.
            if (objects == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            // Separators go only between items: a, b and c with ", " give "a, b, c".
            bool first = true;
            foreach (var item in objects)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(separator);
                }
                // Items must not be null, since ToString is called on each directly.
                sb.Append(item.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Concatenate IEnumerable items separated by commas, the list form that lists such as
        /// ParameterEditor.HiddenColumns read: "a", "b" and "c" give "a,b,c".
        /// </summary>
        public static string Format(this IEnumerable objects)
        {
            return Format(objects, ",");
        }

        /// <summary>
        /// Concatenate IEnumerable items that are converted by a transformation predicate
        /// </summary>
        /// <typeparam name="T">Type of the enumerable objects</typeparam>
        /// <param name="objects">IEnumerable with objects</param>
        /// <param name="separator">Separator</param>
        /// <param name="formatter">Transformation predicate</param>
        public static string Format<T>(this IEnumerable<T> objects, string separator, Func<T, string> formatter)
        {
            if (objects == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            bool first = true;
            foreach (var item in objects)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(separator);
                }
                // The formatter receives every item as is; a null result appends nothing.
                sb.Append(formatter(item));
            }
            return sb.ToString();
        }
    }
}
