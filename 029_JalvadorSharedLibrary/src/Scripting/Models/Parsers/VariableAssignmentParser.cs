/*
 * Recognises name = value assignments and builds a ValueAssignment term. The value is parsed by
 * the full parser list, this parser included, so a = b = 1 nests one assignment inside another.
 * Because an assignment returns its value, that sets both a and b to 1.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    class VariableAssignmentParser : TermParser
    {
        public override Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset)
        {
            int tokenStart = Start(text, offset, endPos);
            if (tokenStart >= endPos)
            {
                return null;
            }
            string variableName = Parser_BAS.EatToken(text, ref tokenStart);
            if (string.IsNullOrWhiteSpace(variableName))
            {
                return null;
            }
            int closeBracket = tokenStart + variableName.Length;
            if (closeBracket > endPos)
            {
                return null;
            }
            Term variable = new Reference(variableName, tokenStart, variableName.Length);
            // Quoted tokens are treated as literals, never as variable names.
            if (variableName.StartsWith("\"") || variableName.StartsWith("'"))
            {
                return null;
            }
            int tokenEnd = Start(text, tokenStart + variableName.Length, endPos);
            // An equals sign must follow after optional whitespace. An equals sign at the text's
            // last character is refused, since no value could follow it.
            if (tokenEnd >= text.Length - 1 || text[tokenEnd] != '=')
            {
                return null;
            }
            // Parsing of the value starts just past the equals sign, and on success offset moves
            // to where the value ended.
            tokenEnd++;
            closeBracket = tokenEnd;
            Term value = null;
            foreach (ITermParser parser in parsers)
            {
                Term term = parser.ParseText(text, endPos, parsers, ref tokenEnd);
                if (term != null)
                {
                    value = term;
                    offset = tokenEnd;
                    closeBracket = offset - 1;
                    break;
                }
            }
            // Once an equals sign has been found, a value that no parser accepts throws instead of
            // returning null, and the message shows the remaining text.
            if (value == null)
            {
                throw new ArgumentException(string.Format(Localizable.StrUnknownValue_0_AssignedToVariable_1_At_2_, text.Substring(tokenEnd), variableName, tokenStart));
            }
            int length = closeBracket - tokenStart;
            return new ValueAssignment(variable, value, tokenStart, length, text.Substring(tokenStart, length), false);
        }
    }
}
