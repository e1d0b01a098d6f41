using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Functions to read a generic IEnumerable from an input string
    /// </summary>
    public static class StringToEnumerableReader
    {
        /// <summary>
        /// Reads a collection of elements separated with the specified separator into a IList using the specified reader function
        /// </summary>
        /// <typeparam name="T">Type of the element</typeparam>
        /// <param name="formattedString">Input string</param>
        /// <param name="separator">Separator</param>
        /// <param name="reader">Function to convert a string slice into the type</param>
        /// <returns>Converted list or null if empty.</returns>
        public static List<T> TryRead<T>(this string formattedString, char separator, Func<string, T> reader)
        {
            // Null or empty input returns null rather than an empty list.
            if (string.IsNullOrEmpty(formattedString))
            {
                return null;
            }

            string[] slices = formattedString.Split(separator);

            List<T> list = new List<T>();
            foreach (var slice in slices)
            {
                // Each trimmed slice is parsed on its own; a slice the reader throws on is
                // dropped, so "1, x, 3" gives 1 and 3.
                try
                {
                    var t = reader(slice.Trim());
                    list.Add(t);
                }
                catch (Exception)
                {
                    // Ignore this element
                }
            }
            // If every slice failed, the result is null, the same as for empty input.
            if (!list.Any())
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Reads a collection of integers (ints) separated with the specified separator.
        /// </summary>
        /// <param name="formattedString">Input string</param>
        /// <param name="separator">Separator</param>
        /// <returns>List of read integer values</returns>
        public static List<int> TryReadIntegers(this string formattedString, char separator = ',')
        {
            // Surrounding spaces are allowed because slices are trimmed before int.Parse.
            return TryRead(formattedString, separator, s => int.Parse(s));
        }
    }
}
