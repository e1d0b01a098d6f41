namespace Jalvador.MathLib.Expressions
{
	//
	// Summary:
	//     Represents a parser for double values.
	public class DoubleParser : IValueParser
	{
		//
		// Summary:
		//     Tries to parse a string into a double IValue.
		//
		// Parameters:
		//   value:
		//     The string to be parsed.
		//
		//   result:
		//     When this method returns, contains the parsed result if parsing is successful.
		//     Otherwise, it contains NoValue.
		//
		// Returns:
		//     True if parsing is successful; otherwise, false.
		public bool TryParse(string value, out IValue result)
		{
			// Set first so any failed parse, including a null string, leaves NoValue.
			result = NoValue.Instance;

			// Invariant culture fixes '.' as the decimal separator. Float allows a sign and an
			// exponent but no grouping, so "1.5e3" gives 1500 and "1,000" fails.
			if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double val))
			{
				result = new NumberValue()
				{
					Value = val,
					HasValidValue = true,
				};

				return true;
			}
			return false;
		}
	}
}
