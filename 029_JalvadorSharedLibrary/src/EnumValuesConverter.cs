/*
 * One-way WPF converter that turns a bound enum value, or an enum Type itself, into the array of
 * all values of that enum type; ConvertBack ignores its input.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class EnumValuesConverter : Singleton<EnumValuesConverter>, IValueConverter
    {
        #region IValueConverter Members
		
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;
            Type type = (value as Type);
            if(type == null)
                type = value.GetType();
            if (type == null)
                return Binding.DoNothing;
            // Enum.GetValues throws ArgumentException when the type is not an enum.
            return Enum.GetValues(type);
        }
		
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
