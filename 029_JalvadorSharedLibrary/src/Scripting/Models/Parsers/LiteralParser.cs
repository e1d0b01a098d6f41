/*
 * The fallback parser: it turns the next token into a Reference, which at run time reads a
 * variable of that name or else returns the token itself.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    class LiteralParser : TermParser
    {
        public override Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset)
        {
            int tokenStart = Start(text, offset, endPos);
            if (tokenStart >= endPos)
            {
                return null;
            }
            // EatToken takes tokenStart by ref, and both the term's offset and the new offset are
            // computed from its value after the call.
            string litteral = Parser_BAS.EatToken(text, ref tokenStart);
            if (string.IsNullOrWhiteSpace(litteral))
            {
                return null;
            }
            // A token running past endPos is refused, which keeps a literal inside the argument
            // span it was asked to parse.
            if (tokenStart + litteral.Length > endPos)
            {
                return null;
            }
            Reference reference = new Reference(litteral, tokenStart, litteral.Length);
            offset = tokenStart + litteral.Length;
            return reference;
        }
    }
}
