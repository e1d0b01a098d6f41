/*
 * A WPF binding converter that turns an enum flag test into a Visibility. It sends the bound value
 * and its mask parameter through BitwiseCheckToObjectConverter.BitwiseCheck and maps a full match
 * to MapTrueTo and otherwise to MapFalseTo. It defaults to Visible and Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  #region BitwiseCheckToVisibilityConverter

  public class BitwiseCheckToVisibilityConverter : IValueConverter
  {
    public static IValueConverter
      VisibleCollapsed = new BitwiseCheckToVisibilityConverter(),
      CollapsedVisible = new BitwiseCheckToVisibilityConverter { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible },
      VisibleHidden = new BitwiseCheckToVisibilityConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden },
      HiddenVisible = new BitwiseCheckToVisibilityConverter { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible };

    public Visibility MapTrueTo { get; set; }
    public Visibility MapFalseTo { get; set; }

    public BitwiseCheckToVisibilityConverter()
    {
      MapTrueTo = Visibility.Visible;
      MapFalseTo = Visibility.Collapsed;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return DependencyProperty.UnsetValue;
      if (parameter == null)
        return DependencyProperty.UnsetValue;
      // Unlike BitwiseCheckToObjectConverter, there is no defined-member check. A string parameter
      // naming several members, such as "A, B", is parsed as their combined mask.
      var type = value.GetType();
      if (!type.IsEnum)
        return DependencyProperty.UnsetValue;
      return BitwiseCheckToObjectConverter.BitwiseCheck(value, parameter, type, MapTrueTo, MapFalseTo);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }

  #endregion
}
