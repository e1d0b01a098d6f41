using System;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Maps raw values (on device) into values visible to the user and vise versa.
	/// </summary>
	public interface IParameterValueFormatter
	{
		/// <summary>
		/// Formats <see cref="IValue.RawValue"/> to <see cref="IValue.DisplayValue"/>
		/// </summary>
		/// <param name="driveValue"></param>
		/// <returns></returns>
		string FormatValue(string driveValue);

		/// <summary>
		/// <see cref="IParameterValueFormatter.FormatValue"/>.
		/// </summary>
		/// <param name="displayValue"></param>
		/// <returns></returns>
		string ParseValue(String displayValue);

		/// <summary>
		/// Largest number of characters the formatted value may have; input fields can use it as a
		/// length limit.
		/// </summary>
		int MaximumSymbols { get;  }
	}
}
