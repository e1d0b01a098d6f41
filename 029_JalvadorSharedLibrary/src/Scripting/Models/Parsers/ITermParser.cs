/*
 * Parses one term from text up to endPos, advancing offset by reference.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
	public interface ITermParser
	{
		Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset);
	}
}
