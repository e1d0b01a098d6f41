using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Inverts a Boolean both ways, so the second of two radio buttons can be bound to the same
    /// Boolean setting as the first (IOConfigControl's "By Hardware" against DisplayAsList).
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-Boolean values give UnsetValue, so the binding falls back to its default.
            return (value is bool) ? (object)!(bool)value : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool) ? (object)!(bool)value : DependencyProperty.UnsetValue;
        }
    }
}
