/*
 * Recognises a comment that starts with an apostrophe and consumes it through the end of its line.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    class CommentParser : TermParser
    {
        public override Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset)
        {
            int tokenStart = Start(text, offset, endPos);
            if (tokenStart >= endPos)
            {
                return null;
            }
            if (text[tokenStart] == '\'')
            {
                // The line end is searched up to the whole text's length, not endPos. tokenEnd
                // lands just past the newline, and the stored text drops its last character, the
                // newline, but keeps the apostrophe.
                int tokenEnd = NextLine(text, tokenStart, text.Length);
                offset = tokenEnd;
                return new Comment(text.Substring(tokenStart, tokenEnd - tokenStart - 1), tokenStart, tokenEnd - tokenStart - 1);
            }
            return null;
        }
    }
}
