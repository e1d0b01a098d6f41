using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace  Jalvador.PlugIns.RecipeSupport
{
    /// <summary>
    /// Class TicksToDateTimeStringConverter.
    /// Implements the <see cref="System.Windows.Data.IValueConverter" />
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class TicksToDateTimeStringConverter : IValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static readonly TicksToDateTimeStringConverter Instance = new TicksToDateTimeStringConverter();

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through, so an empty binding shows nothing.
            if (value == null)
            {
                return null;
            }

            if (value is string textValue)
            {
                // Accepts ticks as a string or a boxed long. For example "0" becomes 0001-01-01
                // 00:00:00.
                if (long.TryParse(textValue, out var ticks) && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                {
                    return new DateTime(ticks);
                }
            }
            else
            {
                // Only a boxed long is accepted; an int or other numeric type falls through to
                // UnsetValue.
                if (value is long && (long)value >= DateTime.MinValue.Ticks && (long)value <= DateTime.MaxValue.Ticks)
                {
                    var ticks = (long)value;
                    return new DateTime(ticks);
                }
            }

            // Non-numeric text, ticks outside the DateTime range or an unsupported type give
            // UnsetValue, so the binding uses its fallback.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null" />, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
    }
}
