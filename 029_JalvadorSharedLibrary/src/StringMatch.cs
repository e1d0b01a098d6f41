/*
 * Multi-binding converter that compares the string forms of its first two values and returns one
 * of two configurable results. The default constructor sets those results to true and false, and
 * the presets add case-insensitive and Visibility variants.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    [ValueConversion(typeof(String), typeof(Object))]
    public class StringMatch : IMultiValueConverter
    {
        public static StringMatch Instance = new StringMatch();
        public static StringMatch InstanceIgnoreCase = new StringMatch() { IgnoreCase = true };
        public static StringMatch VisibleCollapsedIgnoreCase = new StringMatch()
        {
            ResultIfMatch = Visibility.Visible,
            ResultIfNoMatch = Visibility.Collapsed,
            IgnoreCase = true,
        };

        public StringMatch()
        {
            ResultIfMatch = BoxedBool.True;
            ResultIfNoMatch = BoxedBool.False;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing bindings count as no match rather than UnsetValue.
            if ((values == null) || (values.Length < 2))
            {
                return ResultIfNoMatch;
            }
            // Each value goes through ToString, so the number 5 and the string "5" match; null
            // stays null.
            string a = values[0] != null ? values[0].ToString() : null;
            string b = values[1] != null ? values[1].ToString() : null;
            // string.Compare treats two nulls as equal and null as less than any string, so null
            // against "" is no match; it uses the current culture, not the culture argument.
            if (string.Compare(a, b, IgnoreCase) == 0)
            {
                return ResultIfMatch;
            }
            else
            {
                return ResultIfNoMatch;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Object returned if the two supplied strings match
        /// </summary>
        public object ResultIfMatch { get; set; }

        /// <summary>
        /// Object returned if the two string do not match
        /// </summary>
        public object ResultIfNoMatch { get; set; }

        /// <summary>
        /// True if the strings are allowed to not match case
        /// </summary>
        public bool IgnoreCase { get; set; }
    }
}
