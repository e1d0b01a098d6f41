/*
 * Turns a container's unified API access value into the matching binding-mode icon for display;
 * the conversion is one-way.
 */
using System;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration
{
  public class ContainerUnifiedAPIImageConverter : Singleton<ContainerUnifiedAPIImageConverter>, IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null maps to custom. Otherwise the value's text is parsed as an enum name or number, and a
      // failed parse sets the variable to the enum's default value rather than keeping custom.
      ContainerUnifiedApiAccess containerUnifiedApiAccess = ContainerUnifiedApiAccess.custom;

      if (value != null)
        Enum.TryParse(value.ToString(), out containerUnifiedApiAccess);

      switch (containerUnifiedApiAccess)
      {
        case ContainerUnifiedApiAccess.custom:
          return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.BindingModeVarious);
        case ContainerUnifiedApiAccess.read_write_all:
          return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.BindingModeReadWrite);
        case ContainerUnifiedApiAccess.read_all:
          return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.BindingModeReadOnly);
        case ContainerUnifiedApiAccess.write_all:
          return ImageHelper.LoadCurrentImageFromResources(SharedLibrary.Themes.IconSet.BindingModeWriteOnly);
        // none shows no icon, and so does any value that no case matches.
        case ContainerUnifiedApiAccess.none:
          return null;
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Edits never flow back; Binding.DoNothing leaves the source untouched.
      return Binding.DoNothing;
    }
  }
}
