/*
 * A WPF binding converter that reads a property of a bound IAxis, named by the converter
 * parameter, and shows it as text. Any missing piece yields "?". Examples are a non-IAxis value,
 * an empty parameter, an unknown property or a null property value.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class AxisPropertyToStringConverter : Singleton<AxisPropertyToStringConverter>, IValueConverter
  {
    private static Type _axisType = typeof(IAxis);
    private const string UnsetValue = "?";

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var axis = value as IAxis;
      if (axis == null) return UnsetValue;
      var propertyName = parameter != null ? parameter.ToString() : string.Empty;
      if (string.IsNullOrEmpty(propertyName)) return UnsetValue;
      // The lookup uses the IAxis interface type, so only properties declared on IAxis are found,
      // not extra members of the runtime class.
      var propertyInfo = _axisType.GetProperty(propertyName);
      if (propertyInfo == null) return UnsetValue;
      var retVal = propertyInfo.GetValue(axis);
      if (retVal == null) return UnsetValue;
      return retVal.ToString();
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
