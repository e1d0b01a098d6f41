/*
 * Turns a container's unified API access value into a localized label naming that access mode; the
 * conversion is one-way.
 */
using System;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration
{
  public class ContainerUnifiedApiAccessConverter : Singleton<ContainerUnifiedApiAccessConverter>, IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Parses the same way as the icon converter: null becomes custom, and a failed parse leaves
      // the enum's default value.
      ContainerUnifiedApiAccess containerUnifiedApiAccess = ContainerUnifiedApiAccess.custom;

      if (value != null)
        Enum.TryParse(value.ToString(), out containerUnifiedApiAccess);

      switch (containerUnifiedApiAccess)
      {
        case ContainerUnifiedApiAccess.custom:
          return SharedLibrary.Properties.Localizable.StrVarious;
        case ContainerUnifiedApiAccess.read_write_all:
          return SharedLibrary.Properties.Localizable.StrReadAndWriteAll;
        case ContainerUnifiedApiAccess.write_all:
          return SharedLibrary.Properties.Localizable.StrWriteOnlyAll;
        case ContainerUnifiedApiAccess.read_all:
          return SharedLibrary.Properties.Localizable.StrReadOnlyAll;
        // Unlike the icon converter, none has a label of its own.
        case ContainerUnifiedApiAccess.none:
          return SharedLibrary.Properties.Localizable.StrNoneAll;
      }

      // A value that no case matches shows as an empty string.
      return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Ignores the input and leaves the source unchanged.
      return Binding.DoNothing;
    }
  }
}
