/*
 * XAML markup extension that yields MapTrueTo when the controller reports support for FeatureName,
 * and MapFalseTo otherwise, including when FeatureName is unset. ProvideValue runs when the XAML
 * is loaded, so the result does not follow later changes.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
  [MarkupExtensionReturnType(typeof(object))]
  public class FWFeatureSupport : MarkupExtension
  {
    public string FeatureName { get; set; }
    public object MapTrueTo { get; set; } = BoxedBool.True;
    public object MapFalseTo { get; set; } = BoxedBool.False;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (FeatureName == null || !MPSingletons.Controller.SupportsFeature(FeatureName))
        return MapFalseTo;

      return MapTrueTo;
    }
  }
}
