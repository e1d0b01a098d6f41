/*
 * Wraps two delegates as a WPF value converter so a binding can run arbitrary code in each
 * direction. Both delegates default to pass-through, and the binding's converter parameter reaches
 * each one as its second argument.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// XAML content placed inside the element is assigned to Forward.
    /// </summary>
    [ContentProperty("Forward")]
    public class FunctionConverter : IValueConverter
    {
        public Func<object, object, object> Forward { get; set; }

        public Func<object, object, object> Reverse { get; set; }

        public FunctionConverter()
        {
            Forward = (value, param) => value;
            Reverse = (value, param) => value;
        }

        object IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null delegate yields UnsetValue, which WPF treats as no value rather than as an
            // error.
            if (Forward == null)
                return System.Windows.DependencyProperty.UnsetValue;
            return Forward(value, parameter);
        }

        object IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Reverse == null)
                return System.Windows.DependencyProperty.UnsetValue;
            return Reverse(value, parameter);
        }
    }
}
