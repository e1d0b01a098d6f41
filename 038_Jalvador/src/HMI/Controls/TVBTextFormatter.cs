using System;
using System.Globalization;

namespace Jalvador.HMI.Controls
{
	/// <summary>
	/// Simple class to check the format of strings, particularly for integers and real numbers.
	/// If the value is acceptable, the input text is returned, otherwise null is returned
	/// and the result code indicates the problem.
	/// </summary>
	public class TVBTextFormatter
	{
		public enum FormatResult
		{
			OK,
			Invalid,
			OutOfRangeLower,
			OutOfRangeUpper,
			TooManyDP
		}

		public const string UNFORMATTED_STRING = "???";

		/// <summary>
		/// Format the input string, using the specified parameters, and returning the reformatted result, or null if the input is invalid.
		/// </summary>
		/// <param name="z_Input"></param>
		/// <param name="z_Format"></param>
		/// <param name="z_NumDP"></param>
		/// <param name="z_MinVal"></param>
		/// <param name="z_MaxVal"></param>
		/// <param name="z_TruncateToDPs">if true, rounds the number to the specified number of DPs, otherwise, it simply checks
		///  for a number being <=z_NumDP digits after the decimal point and returning a TooManyDP error if it is not</param>
		/// <param name="z_Culture">if null, CurrentCulture will be used</param>
		/// <param name="Result"></param>
		/// <returns></returns>
		public static string CheckFormat(string z_Input, TVBTextFormat z_Format, int z_NumDP,
					double z_MinVal, double z_MaxVal, bool z_TruncateToDPs, CultureInfo z_Culture, out FormatResult Result)
		{
			// An empty input is reported as OK without checking the format or range.
			if (string.IsNullOrEmpty(z_Input))
			{
				Result = FormatResult.OK;
				return string.Empty; //it's up to the caller to determine whether this constitutes an error
			}
			//Input may not be empty
			switch (z_Format)
			{
				case TVBTextFormat.FORMAT_TEXT:
					Result = FormatResult.OK;
					return z_Input;
				case TVBTextFormat.FORMAT_REAL:
					//return unchanged if it parses as a valid real within range.
					return doFormat(z_Input, z_NumDP, z_MinVal, z_MaxVal, z_TruncateToDPs, z_Culture, out Result);
				case TVBTextFormat.FORMAT_INTEGER:
					return doFormat(z_Input, 0, z_MinVal, z_MaxVal, z_TruncateToDPs, z_Culture, out Result);
				default:
					Result = FormatResult.OK;
					return z_Input;
			}
		}

		private static string doFormat(string z_Input, int z_NumDP, double z_MinVal, double z_MaxVal, bool z_TruncateToDPs, CultureInfo z_Culture, out FormatResult Result)
		{
			double dbl = 0;
			Result = FormatResult.OK;
			// Clamps the place count, so -1 becomes 0 and 25 becomes 20.
			if (z_NumDP < 0)
			{
				z_NumDP = 0;
			}
			else if (z_NumDP > 20)
			{
				z_NumDP = 20;
			}

			try
			{
				if (z_Culture == null)
					z_Culture = CultureInfo.CurrentCulture;

				// Float style is needed whenever a decimal point is allowed, or when rounding will
				// cut it off anyway. Integer style rejects any decimal point, so "5.0" is Invalid
				// for an integer field.
				if ((z_NumDP > 0) || z_TruncateToDPs)
				{
					dbl = double.Parse(z_Input, NumberStyles.Float, z_Culture);
				}
				else
				{
					//	parsing as an integer won't work here, as it doesn't accept a decimal point at all
					dbl = double.Parse(z_Input, NumberStyles.Integer, z_Culture);
				}
			}
			catch (FormatException)
			{
				Result = FormatResult.Invalid;
				return null;
			}

			//We got here: it's a number
			if ((z_MinVal != 0) || (z_MaxVal != 0))
			{
				//min and max not equal to zero = range is valid
				if (dbl > z_MaxVal)
				{
					Result = FormatResult.OutOfRangeUpper;
					return null;
				}
				else if (dbl < z_MinVal)
				{
					Result = FormatResult.OutOfRangeLower;
					return null;
				}
			}

			if (!z_TruncateToDPs)
			{
				int dp = z_Input.IndexOf(z_Culture.NumberFormat.NumberDecimalSeparator);

				if (dp != -1)
				{
					//loop until we hit the end of the string or a non-digit
					for (int i = dp + 1; (i < z_Input.Length) && char.IsDigit(z_Input[i]); i++)
					{
						if (i - dp > z_NumDP)
						{
							Result = FormatResult.TooManyDP;
							return null;
						}
					}
				}
				return z_Input;
			}
			else
			{
				// Rounds to z_NumDP places, e.g. 3.14159 with 2 gives "3.14".
				return dbl.ToString("F" + z_NumDP, z_Culture);	//ToString will round the number if necessary
			}
		}
	}
}
