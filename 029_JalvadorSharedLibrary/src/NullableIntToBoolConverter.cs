using System;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Bind to an int? first to get a generic treatment of 0 or greater, less than zero
    /// </summary>
    /// <remarks>
    /// Just does the conversion of null, 0, 1. Does not attempt to cover the Value is inverted.
    /// </remarks>
    public class NullableIntToBoolConverter : Singleton<NullableIntToBoolConverter>, IValueConverter
    {
        /// <summary>
        /// Integer value that is considered True
        /// </summary>
        public int TrueValue { get; set; } = 1;
        /// <summary>
        /// Integer value that is considered False
        /// </summary>
        public int FalseValue { get; set; } = 0;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Null passes straight through, so a null int? maps to a null bool?.
                return value;
            }

            // A boxed int? arrives as int, so only plain int is actually seen here. The target
            // type must be a bool or a bool?.
            var sourceType = value.GetType();
            if (((sourceType != typeof(int)) && (sourceType != typeof(int?))) ||
                ((targetType != typeof(bool)) && (targetType != typeof(bool?))))
            {
                return DependencyProperty.UnsetValue;
            }
            var val = (int)value;
            // Only the two configured values map. With the defaults, 2 or -1 leave the target
            // unset.
            if (val == FalseValue)
            {
                return BoxedBool.False;
            }
            else if (val == TrueValue)
            {
                return BoxedBool.True;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }

            var sourceType = value.GetType();
            if (((sourceType != typeof(bool)) && (sourceType != typeof(bool?))) ||
                ((targetType != typeof(int)) && (targetType != typeof(int?))))
            {
                return DependencyProperty.UnsetValue;
            }

            // Writes the configured integers back. For example, false gives FalseValue, 0 by
            // default.
            return ((bool)value) ? this.TrueValue : this.FalseValue;
        }
    }
}
