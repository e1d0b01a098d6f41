using Jalvador.BaseLib;
using System;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Matches the input parameter with the second static parameter, and returning the first static value if they are equal
    /// and the second static value if not. For example, if the binding input is "1", the expression input parameter is "1"
    /// then the 1st static output parameter is returned (by default "True"), if not, the 2nd static is returned (by default "False").
    /// </summary>
    [ValueConversion(typeof(string), typeof(object))]
    public class StaticStringMatch
        : IValueConverter
    {
        /// <summary>
        /// Defaults make the converter yield boxed true on a match and false otherwise.
        /// </summary>
        public StaticStringMatch()
        {
            ResultIfMatch = BoxedBool.True;
            ResultIfNoMatch = BoxedBool.False;
        }

        public object ResultIfMatch { get; set; }

        public object ResultIfNoMatch { get; set; }

        public bool IgnoreCase { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter is never a match, even if both are null.
            if (value == null || parameter == null)
                return ResultIfNoMatch;
            else
            {
                // Compared as text under the binding culture, so "1" matches the integer 1 and
                // case folding follows that culture when IgnoreCase is set.
                if (string.Compare(value.ToString(), parameter.ToString(), IgnoreCase, culture) == 0 )
                    return ResultIfMatch;
                else
                    return ResultIfNoMatch;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way: a flag cannot tell which string it came from.
            return Binding.DoNothing;
        }

        #endregion

        // Shared converters

        public static IValueConverter ToTrueIgnoreCase = new StaticStringMatch { IgnoreCase = true };
        public static IValueConverter ToTrue = new StaticStringMatch { IgnoreCase = false };
        /// <summary>
        /// The ToFalse variants swap the outcomes, yielding false on a match.
        /// </summary>
        public static IValueConverter ToFalseIgnoreCase = new StaticStringMatch { IgnoreCase = true, ResultIfMatch = BoxedBool.False, ResultIfNoMatch = BoxedBool.True };
        public static IValueConverter ToFalse = new StaticStringMatch { IgnoreCase = false, ResultIfMatch = BoxedBool.False, ResultIfNoMatch = BoxedBool.True };
    }
}
