/*
 * Maps whether a bound value equals the converter parameter to MapMatchTo or MapNoMatchTo, using
 * the same value.Equals comparison as ValueCompareConverter but with no conversion back. A null
 * value matches a null parameter and gives UnsetValue for any other parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class ValueToObjectConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// These are shared instances; changing their properties affects every binding that uses
        /// them.
        /// </summary>
        public static readonly ValueToObjectConverter Equal = new ValueToObjectConverter() { MapMatchTo = BaseLib.BoxedBool.True, MapNoMatchTo = BaseLib.BoxedBool.False };
        public static readonly ValueToObjectConverter NotEqual = new ValueToObjectConverter() { MapMatchTo = BaseLib.BoxedBool.False, MapNoMatchTo = BaseLib.BoxedBool.True };

        public object MapMatchTo
        {
            get;
            set;
        }

        public object MapNoMatchTo
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                if (parameter == null)
                {
                    return GetResult(true);
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            return GetResult(value.Equals(parameter));
        }

        private object GetResult(bool boolResult)
        {
            if (!boolResult)
            {
                return MapNoMatchTo;
            }

            return MapMatchTo;
        }

        /// <summary>
        /// One-way: DoNothing leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
