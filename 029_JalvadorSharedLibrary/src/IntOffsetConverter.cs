/*
 * A WPF binding converter that shifts an int by an int converter parameter and shifts it back in
 * ConvertBack. For example, a value of 5 with parameter 3 shows as 8, and 8 comes back as 5.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Adds an int parameter to an int value
    /// and subtracts it again on the way back
    /// </summary>
    class IntOffsetConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            if(!(value is int))
            {
                // Input that is not an int, including null, makes the binding treat the value as
                // unset.
                return DependencyProperty.UnsetValue;
            }

            // Only a boxed int parameter is applied. A string parameter, which is what a XAML
            // literal gives, passes the value through unchanged.
            if(parameter is int)
            {
                return ((int)value) + ((int)parameter);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            if (!(value is int))
            {
                return DependencyProperty.UnsetValue;
            }

            if (parameter is int)
            {
                return ((int)value) - ((int)parameter);
            }

            return value;
        }

        #endregion
    }
}
