/*
 * A WPF converter between bool and Visibility in both directions. Configurable targets default to
 * Visible for true and Collapsed for false, and static instances cover the common pairings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class BoolToVisibilityConverterTwoWay : IValueConverter
  {
    public static BoolToVisibilityConverterTwoWay
      VisibleCollapsed = new BoolToVisibilityConverterTwoWay { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed },
      VisibleHidden = new BoolToVisibilityConverterTwoWay { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden },
      CollapsedVisible = new BoolToVisibilityConverterTwoWay { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible },
      HiddenVisible = new BoolToVisibilityConverterTwoWay { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible };

    public Visibility MapTrueTo { get; set; }
    public Visibility MapFalseTo { get; set; }

    public BoolToVisibilityConverterTwoWay()
    {
      MapTrueTo = Visibility.Visible;
      MapFalseTo = Visibility.Collapsed;
    }

    #region IValueConverter Members

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Anything that is not a bool, including null, gives UnsetValue.
      if (!(value is bool))
        return DependencyProperty.UnsetValue;
      return (bool)value ? MapTrueTo : MapFalseTo;
    }

    public virtual object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (!(value is Visibility))
        return DependencyProperty.UnsetValue;
      // Only MapTrueTo maps back to true; every other Visibility gives false. With
      // VisibleCollapsed, Hidden converts back to false.
      return ((Visibility)value) == MapTrueTo ? BoxedBool.True : (object) BoxedBool.False;
    }

    #endregion
  }
}
