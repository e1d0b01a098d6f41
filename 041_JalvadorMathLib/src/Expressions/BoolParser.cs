namespace Jalvador.MathLib.Expressions
{
    //
	// Summary:
	//     Represents a parser for boolean values.
	public class BoolParser : IValueParser
	{
		//
		// Summary:
		//     Tries to parse a string into a boolean IValue.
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
			// Set first so a failed parse leaves NoValue.
			result = NoValue.Instance;

			// Accepts true or false in any case, with surrounding spaces; "1", "0" and "yes" fail.
			if (bool.TryParse(value, out bool val))
			{
				result = new BoolValue()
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
