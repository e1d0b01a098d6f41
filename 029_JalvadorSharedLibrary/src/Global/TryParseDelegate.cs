/*
 * The try-parse shape: returns whether parsing succeeded and hands the parsed value out.
 */
namespace Jalvador.SharedLibrary.Global
{
	public delegate bool TryParseDelegate<T>(string value, out T parsedValue);
}
