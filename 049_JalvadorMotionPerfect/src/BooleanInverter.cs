using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Inverts a Boolean both ways, so a "do not display" check box can be bound to a "display"
    /// setting.
    /// </summary>
    public class BooleanInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool) ? (object)!(bool)value : Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool) ? (object)!(bool)value : Binding.DoNothing;
        }
    }
}
