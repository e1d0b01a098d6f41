/*
 * Splits a whole script into top-level terms. At each position it tries the registry's parsers in
 * order, keeps the first term returned, and continues from where that parser left the position.
 * Exceptions thrown by parsers propagate to the caller.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    public static class ScriptParser
    {
        public static Script ParseText(string text, TermParserRegistry registry)
        {
            int position = 0;
            int maxLength = text.Length;
            List<Term> terms = new List<Term>();
            while (position < maxLength)
            {
                bool parsed = false;
                foreach (ITermParser parser in registry.Parsers)
                {
                    Term term = parser.ParseText(text, text.Length, registry.Parsers, ref position);
                    if (term != null)
                    {
                        terms.Add(term);
                        parsed = true;
                        break;
                    }
                }
                // When no parser accepts the text, parsing stops and the rest is dropped. This is
                // also how trailing whitespace ends the loop, since each of the four parsers
                // returns null once only whitespace is left.
                if (!parsed)
                {
                    break;
                }
            }
            return new Script(text, terms);
        }
    }
}
