/*
 * WPF value converter that renders a time in seconds with a unit chosen by magnitude: 2.5 gives
 * "2.5s", 0.5 gives "500ms", and values below 0.001, zero included, are multiplied by a million
 * with a μs suffix. The sign is kept, since only the absolute value picks the unit. Non-double
 * input yields UnsetValue, and ConvertBack returns Binding.DoNothing, so bindings using it only
 * display values.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class TimePerDivisionConverter : IValueConverter
  {
    #region IValueConverter Members

    static TimePerDivisionConverter _instance = new TimePerDivisionConverter();
    public static TimePerDivisionConverter Instance { get { return _instance; } }

    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (!(value is double))
      {
        return DependencyProperty.UnsetValue;
      }

      double v = (double)value;
      double av = Math.Abs(v);

      if (av >= 1) //Seconds
      {
        return string.Format("{0}s", v);
      }
      else if (av >= 0.001) //Milli
      {
        return string.Format("{0}ms", v * 1000);
      }
      else //Micro!
      {
        return string.Format("{0}μs", v * 1000000);
      }
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }

    #endregion
  }
}
