/*
 * Compares a bound integer with the integer in the converter parameter and gives a boxed bool,
 * inverted for instances with Invert set. ConvertBack turns a true state back into the parameter's
 * integer. Both directions parse through ToString, and null or unparseable input returns
 * Binding.DoNothing so the other side keeps its value.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
    public class IntToBoolConvertercs : Singleton<IntToBoolConvertercs>, System.Windows.Data.IValueConverter
    {
      public static IntToBoolConvertercs ToTrue = new IntToBoolConvertercs();
      public static IntToBoolConvertercs ToFalse = new IntToBoolConvertercs() { Invert = true };

      /// <summary>
      /// Affects only ConvertBack: when set, false writes 0 back instead of leaving the source
      /// unchanged.
      /// </summary>
      public bool ReturnZeroOnNonMatch { get; set; }
      public bool Invert { get; set; }

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          if (value == null || parameter == null)
          {
              return System.Windows.Data.Binding.DoNothing;
          }

          int intValue;
          if (!int.TryParse(value.ToString(), out intValue))
          {
              return System.Windows.Data.Binding.DoNothing;
          }

          int intCheckValue;
          if (!int.TryParse(parameter.ToString(), out intCheckValue))
          {
              return System.Windows.Data.Binding.DoNothing;
          }

          // XOR with Invert flips the match. Value 3 with parameter "3" gives True for ToTrue and
          // False for ToFalse.
          if ((intValue == intCheckValue) ^ Invert)
              return BoxedBool.True;

          return BoxedBool.False;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
            if (value == null || parameter == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            bool isTrue;
            if (!bool.TryParse(value.ToString(), out isTrue))
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            int paramInt;

            // With parameter "2", true writes 2 and false writes 0 in this mode.
            if (ReturnZeroOnNonMatch)
            {
                if (isTrue == true)
                {
                    if (!int.TryParse(parameter.ToString(), out paramInt))
                    {
                        return System.Windows.Data.Binding.DoNothing;
                    }

                    return paramInt;
                }
                else return 0;
            }
            else
            {
                // Without ReturnZeroOnNonMatch, false writes nothing, so the source keeps its last
                // value.
                if (isTrue != true)
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                if (!int.TryParse(parameter.ToString(), out paramInt))
                {
                    return System.Windows.Data.Binding.DoNothing;
                }

                return paramInt;
            }
        }
    }
}
