/*
 * Turns literal tokens in expressions into values. ComplexParser gets the first chance. Then ON
 * and OFF, matched case-insensitively, become booleans, PI becomes a number, a token starting with
 * a double quote stays a string, and "$" followed by hex digits becomes an integer number.
 * Anything else returns false.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;

  using Jalvador.BaseLib;
  using Jalvador.MathLib.Expressions;

  [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Module", Justification = "The name Module is actually often used in the realm of math libraries where this class is used, so that we stick to the conventions of this domain here.")]
  internal class MinoLinLiteralParser: IValueParser
  {
    public bool TryParse(string value, out IValue result)
    {
      // Handle complex numbers (aka real and imaginary part)
      if (Singleton<ComplexParser>.Instance.TryParse(value, out result))
      {
        return true;
      }

      // These keyword checks only see text that ComplexParser has already rejected.
      if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
      {
        result = new BoolValue { Value = true, HasValidValue = true };

        return true;
      }

      if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
      {
        result = new BoolValue { Value = false, HasValidValue = true };

        return true;
      }

      if (string.Equals(value, "PI", StringComparison.OrdinalIgnoreCase))
      {
        result = new NumberValue { Value = System.Math.PI, HasValidValue = true };

        return true;
      }

      if (value.StartsWith("\""))
      {
        // The quote characters stay part of the stored value.
        result = new LiteralValue { Value = value, HasValidValue = true };

        return true;
      }

      if (value.StartsWith("$"))
      {
        int x = 0;

        // For example, "$1F" gives 31. A lone "$" gives an empty string that fails to parse and
        // ends in false. HexNumber parsing reads eight digits as two's complement, so "$FFFFFFFF"
        // gives -1.
        if (int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out x))
        {
          result = new NumberValue { Value = x, HasValidValue = true };

          return true;
        }
      }

      return false;
    }
  }
}
