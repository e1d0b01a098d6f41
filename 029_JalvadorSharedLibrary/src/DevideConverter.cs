/*
 * A WPF converter that divides the bound number by the converter parameter, and multiplies when
 * converting back. Value 300 with parameter "2" gives 150, and 150 converts back to 300. With no
 * parameter the divisor is 1.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class DevideConverter : Singleton<DevideConverter>, IValueConverter
  {
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      double val;
      // Primitive numeric types are converted directly; decimal is not a primitive type and falls
      // through to UnsetValue.
      if (value.GetType().IsPrimitive)
        val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
      else if (value is string)
      {
        // Parsing uses the invariant culture with NumberStyles.Any, so "1,000.5" reads as 1000.5,
        // and a comma is never a decimal separator.
        if (!double.TryParse(value as string, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
          return DependencyProperty.UnsetValue;
      }
      else
        return DependencyProperty.UnsetValue;

      double div = 1;
      if (parameter != null)
      {
        if (parameter.GetType().IsPrimitive)
          div = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        else if (parameter is string)
        {
          if (!double.TryParse(parameter as string, NumberStyles.Any, CultureInfo.InvariantCulture, out div))
            return DependencyProperty.UnsetValue;
        }
        else
          return DependencyProperty.UnsetValue;
      }

      // This is double arithmetic, so a zero divisor gives infinity or NaN rather than an
      // exception.
      return val / div;
    }
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      double val;
      if (value.GetType().IsPrimitive)
        val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
      else if (value is string)
      {
        if (!double.TryParse(value as string, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
          return DependencyProperty.UnsetValue;
      }
      else
        return DependencyProperty.UnsetValue;

      double div = 1;
      if (parameter != null)
      {
        if (parameter.GetType().IsPrimitive)
          div = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        else if (parameter is string)
        {
          if (!double.TryParse(parameter as string, NumberStyles.Any, CultureInfo.InvariantCulture, out div))
            return DependencyProperty.UnsetValue;
        }
        else
          return DependencyProperty.UnsetValue;
      }

      // Mirrors Convert, reversing the division by multiplying with the same parameter.
      return val * div;
    }
  }
}
