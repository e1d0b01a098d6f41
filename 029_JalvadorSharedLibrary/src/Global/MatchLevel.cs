/*
 * Grades how well text matches, across four values from None (zero) to Full.
 */
namespace Jalvador.SharedLibrary.Global
{
	public enum MatchLevel
	{
		None,
		PartialBegin,
		PartialInside,
		Full
	}
}
