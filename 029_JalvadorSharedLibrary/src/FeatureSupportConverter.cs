/*
 * Binding converter that treats the bound value's text as a feature name and returns MapTrueTo or
 * MapFalseTo depending on whether the controller supports that feature. The static instances cover
 * the bool, inverted bool and two Visibility mappings. Unlike the FWFeatureSupport markup
 * extension, it checks again each time the binding updates. It cannot convert back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class FeatureSupportConverter : IValueConverter
  {
    public static FeatureSupportConverter TrueFalse = new FeatureSupportConverter();
    public static FeatureSupportConverter FalseTrue = new FeatureSupportConverter{MapTrueTo = BoxedBool.False, MapFalseTo = BoxedBool.True};
    public static FeatureSupportConverter VisibleHidden = new FeatureSupportConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden };
    public static FeatureSupportConverter VisibleCollapsed = new FeatureSupportConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed };

    public object MapTrueTo { get; set; } = BoxedBool.True;
    public object MapFalseTo { get; set; } = BoxedBool.False;

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null value returns MapFalseTo without asking the controller.
      if (value == null || !MPSingletons.Controller.SupportsFeature(value.ToString()))
        return MapFalseTo;

      return MapTrueTo;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }

    #endregion
  }
}
