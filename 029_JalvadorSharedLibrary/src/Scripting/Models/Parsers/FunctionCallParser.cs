/*
 * Recognises name(args) calls to handlers kept in a case-insensitive registry and builds a
 * FunctionCall term. It first isolates the name, which ends at the first whitespace or opening
 * bracket. For text that isn't a call it returns null so the next parser can try, but a valid name
 * before a bracket that isn't registered throws instead. Each comma-separated argument is parsed
 * by trying the full parser list within that argument's span, so arguments can themselves be
 * calls, assignments or literals.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    class FunctionCallParser : TermParser
    {
        /// <summary>
        /// Keys are upper-cased, so registering "sum" and then "Sum" gives one entry, with the
        /// later handler replacing the earlier one.
        /// </summary>
        private Dictionary<string, FunctionCallHandler> _functionsRegistry = new Dictionary<string, FunctionCallHandler>();

        public void Register(string functionName, FunctionCallHandler func)
        {
            _functionsRegistry[functionName.ToUpperInvariant()] = func;
        }
        public void Unregister(string functionName)
        {
            // Removing a name that isn't registered does nothing.
            _functionsRegistry.Remove(functionName.ToUpperInvariant());
        }

        public override Term ParseText(string text, int endPos, IEnumerable<ITermParser> parsers, ref int offset)
        {
            int tokenStart = Start(text, offset, endPos);
            if (tokenStart >= endPos)
            {
                return null;
            }
            // read only the function name first
            int i = tokenStart;
            string funcName = string.Empty;
            // If the scan reaches endPos without meeting whitespace or a bracket, funcName stays
            // empty and the text is left to other parsers, as with a bare word like x.
            for (; i < endPos; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    funcName = text.Substring(tokenStart, i - tokenStart);
                    i = Start(text, i, endPos);
                    // Only a bracket may follow whitespace after the name, otherwise the text is
                    // not a call. When whitespace runs to the end of the text, i equals endPos and
                    // the text is not a call either.
                    if (i >= endPos || text[i] != '(')
                    {
                        return null;
                    }
                }
                else if (text[i] == '(')
                {
                    // A bracket right at tokenStart gives an empty name, so the scan continues
                    // past it.
                    funcName = text.Substring(tokenStart, i - tokenStart);
                }
                if (!string.IsNullOrEmpty(funcName))
                {
                    // Names the checker rejects are not calls, and neither are IF and WHILE in any
                    // letter case; all of these are left to other parsers.
                    if (!ProjectItemNameChecker.IsNameOK(funcName, true))
                    {
                        return null;
                    }
                    if (string.Compare(funcName, "IF", true) == 0 ||
                        string.Compare(funcName, "WHILE", true) == 0)
                    {
                        return null;
                    }
                    // From here, i indexes the opening bracket, whether the bracket followed the
                    // name directly or came after whitespace.
                    break;
                }
            }
            if (string.IsNullOrEmpty(funcName))
            {
                return null;
            }
            // An unregistered name before a bracket aborts the whole parse with an exception
            // instead of returning null.
            if (!_functionsRegistry.ContainsKey(funcName.ToUpperInvariant()))
            {
                throw new ArgumentException(string.Format(Localizable.StrUnknownFunction_0_At_1_, funcName.ToUpperInvariant(), tokenStart));
            }
            // The closing bracket is searched for starting from the opening one, and a negative
            // result throws.
            int closeBracket = MatchCloseBracket(text, i, endPos);
            if (closeBracket < 0)
            {
                throw new ArgumentException("Expected closing bracket before end of text");
            }
            List<Span> argSpans = new List<Span>();
            // Argument spans are split on commas between the brackets, leaving out the brackets
            // themselves.
            Parser_BAS.ExtractParameters(text, ',', i + 1, closeBracket - 1, argSpans);
            List<Term> arguments = new List<Term>();
            foreach (Span argSpan in argSpans)
            {
                int pos = argSpan._pos;
                Term argTerm = null;
                foreach (ITermParser parser in parsers)
                {
                    // Each argument is parsed only up to the end of its own span, and the first
                    // parser to return a term wins. An argument that no parser accepts throws.
                    Term arg = parser.ParseText(text, argSpan._pos + argSpan._length, parsers, ref pos);
                    if (arg != null)
                    {
                        argTerm = arg;
                        arguments.Add(arg);
                        break;
                    }
                }
                if (argTerm == null)
                {
                    throw new ArgumentException(string.Format(Localizable.StrUnknownArgument_0_At_1_, argSpan.Substring(text), argSpan._pos));
                }
            }
            // The term covers the name through the closing bracket. For "Sum(1, 2)" at offset 0
            // the bracket is at 8, so the length is 9 and parsing resumes at 9.
            FunctionCall termParser = new FunctionCall(_functionsRegistry[funcName.ToUpperInvariant()],
                arguments, tokenStart, closeBracket - tokenStart + 1, text.Substring(tokenStart, closeBracket - tokenStart + 1));
            offset = closeBracket + 1;
            return termParser;
        }
    }
}
