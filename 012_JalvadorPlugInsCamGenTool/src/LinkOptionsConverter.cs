using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
  /// <summary>
  /// Converter used to check if a flag is set in the instance of LinkOptionsValues
  /// </summary>
  public class LinkOptionsConverter : IValueConverter
  {
    /// <summary>
    /// A simple conversion function that checks if a bit for a given flag (parameter) is set in a LinkOptionsValues instance
    /// </summary>
    /// <param name="value">The instance of LinkOptionsValues to check</param>
    /// <param name="parameter">The string representation of the flag to be checked</param>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The parameter is a flag name such as it appears in the enum; a null parameter gives the
      // default value, so the result is false. An unknown name makes Enum.Parse throw.
      LinkOptionsValues flagValue = parameter != null ? (LinkOptionsValues)Enum.Parse(typeof(LinkOptionsValues), parameter.ToString()) : default(LinkOptionsValues);
      
      // Any shared bit counts as a match, so a parameter naming several flags returns true when at
      // least one of them is set.
      return ((uint) ((LinkOptionsValues) value & flagValue)) != 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The binding is one-way; returning DoNothing leaves the source value unchanged.
      return System.Windows.Data.Binding.DoNothing;
    }
  }
}
