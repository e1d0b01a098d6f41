using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// Converts ticks (a long or a string holding a long) to a DateTime.
    /// </summary>
    public class TicksToDateTimeStringConverter : IValueConverter
    {        
        public static readonly TicksToDateTimeStringConverter Instance = new TicksToDateTimeStringConverter();

        /// <summary>
        /// A string holding ticks and a boxed long both convert. Any other type, or text that does
        /// not parse, or ticks outside the DateTime range give UnsetValue so the binding uses its
        /// fallback.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string data = value as string;

            if (data != null)
            {
                long ticks;
                if (long.TryParse(data, out ticks) && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                {
                    return new DateTime(ticks);
                }
            }
            else if (value is long && (long)value >= DateTime.MinValue.Ticks && (long)value <= DateTime.MaxValue.Ticks)
            {
                long ticks = (long)value;
                return new DateTime(ticks);
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Only one-way binding is supported; converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
