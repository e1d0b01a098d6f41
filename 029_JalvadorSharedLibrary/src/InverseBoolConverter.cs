using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Inverts a Boolean both ways, so the second of two radio buttons can be bound to the same
    /// Boolean setting as the first (IOConfigControl's "By Hardware" against DisplayAsList).
    /// Other values leave the target or the source as it is.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        private static object Invert(object value) => value is bool b ? (object)!b : Binding.DoNothing;
    }
}
