/*
 * Shared base for the script term parsers, giving each the ParseText contract plus scanning
 * helpers. A parser either returns null when the text at offset isn't its kind, or advances offset
 * by ref past the term it built.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    abstract class TermParser : ITermParser
    {
        public abstract Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset);

        /// <summary>
        /// Returns the first non-whitespace index at or after offset, or endPos when only
        /// whitespace remains.
        /// </summary>
        protected int Start(string text, int offset, int endPos)
        {
            for (; offset < endPos; ++offset)
            {
                if (!Char.IsWhiteSpace(text[offset]))
                {
                    break;
                }
            }
            return offset;
        }

        /// <summary>
        /// Returns the index just past the next newline, or endPos when there is none.
        /// </summary>
        protected int NextLine(string text, int offset, int endPos)
        {
            for (; offset < endPos; ++offset)
            {
                if (text[offset] == '\n')
                {
                    return offset + 1;
                }
            }
            return offset;
        }

        protected int MatchCloseBracket(string text, int open, int endPos)
        {
            return Parser_BAS.MatchOpeningBracket(text, open, endPos);
        }
    }
}
