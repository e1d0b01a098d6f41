/*
 * Adds a type, dimensions and string length, all editable as strings, plus the list of supported
 * type names.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Global
{
	public interface IGlobalItemWithTypeAndDimensions : IGlobalItem
	{
		string Dimensions { get; set; }
		string Type { get; set; }
		string StringLength { get; set; }

		IEnumerable<string> SupportedTypes { get; }
	}
}
