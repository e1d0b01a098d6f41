using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Shows a value through the composite format string given as the converter parameter, e.g.
    /// "{0} mm"; without a parameter the value's own text is shown. One way only.
    /// </summary>
    public class StringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            if (string.IsNullOrEmpty(format))
                return value?.ToString();

            return string.Format(culture, format, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
