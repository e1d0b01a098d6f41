using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{

  /// <summary>
  /// A Converter used to convert the display order value 
  /// to either AlwaysOnTop or Default display strings. 
  /// </summary>
  public class DisplayOrderToTextConverter : IValueConverter
  {
    /// <summary>
    /// Converts a display order value of zero or less to its default display string or a positive value to its always on top display string.
    /// </summary>
    /// <param name="value">The display order value.</param>
    /// <param name="targetType">The target string.</param>
    /// <param name="parameter">The optional binding parameter.</param>
    /// <param name="culture">The optional culture.</param>
    /// <returns>The string</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return Binding.DoNothing;

      // The value is parsed from its string form, so an int 3 and a string "3" behave the same.
      // Text that is not an integer, such as "2.5", or text out of Int32 range leaves the target
      // unchanged.
      string text = value.ToString();

      int order = 0;

      if (string.IsNullOrEmpty(text) || !int.TryParse(text, out order))
        return Binding.DoNothing;

      // Zero and negatives map to Default, e.g. -1 and 0 give Default and 1 gives AlwaysOnTop.
      if (order <= 0)
      {
        return StringTable.StrDefault;
      }

      return StringTable.StrAlwaysOnTop;
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    /// <param name="value">The display string value.</param>
    /// <param name="targetType">The target type.</param>
    /// <param name="parameter">The optional parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>DoNothing binding.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // One-way only; the target never writes a value back.
      return Binding.DoNothing;
    }

  }
}
