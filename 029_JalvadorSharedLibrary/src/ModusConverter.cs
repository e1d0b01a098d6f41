/*
 * Gives either the integer quotient or a non-negative-shifted remainder of a bound integer divided
 * by the converter parameter; the choice is fixed per instance at construction. Modus and
 * Remainder are shared instances of each kind. Both operands are parsed from their ToString text,
 * and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  public class ModusConverter : IValueConverter
  {
    /// <summary>
    /// Readonly, so only the constructor decides which operation an instance performs.
    /// </summary>
    public readonly bool CalculateRemainder = true;

    private static IValueConverter _modus = new ModusConverter(false);
    private static IValueConverter _remainder = new ModusConverter();

    public static IValueConverter Modus
    {
      get
      {
        return _modus;
      }
    }

    public static IValueConverter Remainder
    {
      get
      {
        return _remainder;
      }
    }

    public ModusConverter(bool calculateRemainder = true)
    {
      CalculateRemainder = calculateRemainder;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      int x = 0;

      // A null value or parameter gives no text to parse, so it returns DoNothing like text that
      // is no number.
      if (!int.TryParse(value?.ToString(), out x))
      {
        return System.Windows.Data.Binding.DoNothing;
      }

      int param = 0;

      if (!int.TryParse(parameter?.ToString(), out param))
      {
        return System.Windows.Data.Binding.DoNothing;
      }

      int? retVal = 0;

      // Adding param before % moves values from -param upward into 0..param-1. For example, with
      // param 5, x = -3 gives 2 % 5 = 2 and x = 7 gives 12 % 5 = 2. A parameter of 0 throws
      // DivideByZeroException in either branch.
      if (CalculateRemainder)
        retVal = ((x + param) % param);
      else
        retVal = x / param;

      return retVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return System.Windows.Data.Binding.DoNothing;
    }
  }
}
