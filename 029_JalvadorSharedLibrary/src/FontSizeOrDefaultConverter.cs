/*
 * Converts between a font size held as a double (or null) and its text, using a localized default
 * when no size is set.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class FontSizeOrDefaultConverter : Singleton<FontSizeOrDefaultConverter>, IValueConverter
  {
    public static double DefaultFixedPitchFontSize
    {
      get
      {
        double result;
        // The parse uses the current culture; when the resource text is not a number, 12 is
        // returned instead.
        if (!double.TryParse(Properties.Localizable.DefaultFixedPitchFontSize, out result))
          return 12;
        return result;
      }
    }

    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Returns the raw resource text rather than the parsed DefaultFixedPitchFontSize, so it is
      // not checked as a number here.
      if (value == null)
        return Properties.Localizable.DefaultFixedPitchFontSize;

      if (value is double)
        return value.ToString();

      return DependencyProperty.UnsetValue;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return null;

      if (value is double)
        return (double)value;

      // Text is parsed in the current culture. Unparseable text, or any value that is neither
      // null, double nor string, gives UnsetValue.
      string value_string = value as string;
      if (value_string != null)
      {
        double retVal;
        if (double.TryParse(value_string, out retVal))
          return retVal;

        return DependencyProperty.UnsetValue;
      }

      return DependencyProperty.UnsetValue;
    }
  }
}
