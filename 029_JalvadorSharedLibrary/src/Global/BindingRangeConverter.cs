/*
 * WPF multi-value converter, used as a singleton, that formats exactly two bound values as a
 * bracketed pair; any other number of values, or null, gives an empty string. Each value is parsed
 * from its text and becomes 0 if it does not parse, so 1000 and 1000 give [1000-1000], where the
 * second number is the count and not an end index. Converting back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Converts a binding range start index and count to a "[start-count]" string.
    /// </summary>
    public class BindingRangeConverter : Singleton<BindingRangeConverter>, IMultiValueConverter
    {
        #region Methods.--------------------------------------------------------.
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return string.Empty;
            }

            int.TryParse(values[0].ToString(), out var startIndex);
            int.TryParse(values[1].ToString(), out var count);

            return $"[{startIndex}-{count}]";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion Methods.-----------------------------------------------------.
    }
}
