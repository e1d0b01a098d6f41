using System;

namespace Jalvador.SharedLibrary.Common.XAML.Converter
{
  /// <summary>
  /// Static helper converter to convert strings to a static
  /// functional object.
  /// </summary>
  public static class StaticFuncConverter
  {
    /// <summary>
    /// Converts a string to a static Func.
    /// </summary>
    public static Func<double[], double[]> ConvertFromString(string s)
    {
      Func<double[], double[]> returnFunc;

      switch (s)
      {
        // The 1D and 2D names map to the same copy function; the array length decides the size.
        case "NullConverter1D":
          returnFunc = NullConverter;
          break;

        case "NullConverter2D":
          returnFunc = NullConverter;
          break;

        // Unknown names give null, so callers must check before invoking the result.
        default:
          returnFunc = null;
          break;
      }

      return returnFunc;
    }

    /// <summary>
    /// The null converter function
    /// </summary>
    private static double[] NullConverter(double[] array)
    {
      // A fresh array is returned, so the caller can change it without touching the input.
      double[] returnArray = new double[array.Length];

      for (int i = 0; i < array.Length; ++i)
      {
        returnArray[i] = array[i];
      }

      return returnArray;
    }
  }
}
