using System;
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Splits a panel expression into tokens, one per call. Until Initialize is given a TGT, no
    /// local functions are known and every word comes back as Unknown.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Operator members equal the character code ('+' is 43), which lets NextToken cast the
        /// character straight to TokenType. Error members start at 100 and IsError relies on that,
        /// so new errors belong after __ErrBase.
        /// </summary>
        public enum TokenType
        {
            Unknown = 0,
            // basic computation operation made explicit
            Add = 43, //+
            Sub = 45, //-
            Mul = 42, //*
            Div = 47, // /
            Mod = 33, //!
            Not = 34, //"
            Quoted = 35, //#
            Func = 36, //$
            Num = 37, //%
            HexNum = 38, //&
            BracketExpr = 39, //'(xxxxx)'
            UiRef = 40, //(
            LocalFunction = 41, //)
            //errors
            __ErrBase = 100,
            /// <summary>
            /// This has the same value, 100, as __ErrBase.
            /// </summary>
            ErrBracketNotClosed = __ErrBase,
            ErrBracketNotOpened,
            ErrUiReference,
            ErrDecimalNumber,
            ErrHexiDecimalNumber,
        }

        public struct Token
        {
            public Segment Segment;
            public Segment Name;
            public Segment BracketArgs;
            public Segment Modifiers;
            public TokenType TokenType;

            public bool IsError => (int)TokenType >= (int)TokenType.__ErrBase;

            public void Reset()
            {
                Segment = Name = BracketArgs = Modifiers = Segment.Empty;
                TokenType = TokenType.Unknown;
            }
        }

        Dictionary<string, LocalFunction> _localFunctionsDictionary;
        Dictionary<string, TokenBase_t> _tokenTableDictionary;
        Dictionary<string, Variable> _globalVariablesDictionary;

        /// <summary>NextToken parses progressively the string and tags the next token</summary>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns>TRUE if a token has been found</returns>
        public bool NextToken(string s, int start, int end, ref Token t)
        {
            // Only Segment is cleared. TokenType, Name, BracketArgs and Modifiers keep an earlier
            // token's values on any path that does not set them.
            t.Segment = Segment.Empty;
            int position = start;
            // Returns false only for an all-blank range or at a comment mark. Error tokens still
            // return true, so callers must check IsError.
            while (position < end)
            {
                char ch = s[position];
                if (char.IsWhiteSpace(s[position]))
                {
                    ++position;
                    continue;
                }
                else if (Parser.IsKeywordLetter(ch))
                {
                    t.Segment.start = position;
                    DetectWordTag(s, position, end, ref t);
                    return true;
                }
                else
                {
                    switch (ch)
                    {
                        case '+':
                        case '-':
                        case '*':
                        case '/':
                            t.Segment.start = position;
                            t.Segment.length = 1;
                            // '-' is always an operator here, so "-5" yields Sub followed by Num.
                            // The leading sign accepted by DetectDecimalNumberTag is reached only
                            // by direct calls.
                            t.TokenType = (TokenType)ch;
                            return true;
                        default:
                            if (ch >= '0' && ch <= '9')
                            {
                                DetectDecimalNumberTag(s, position, end, ref t); //in case of error will fail detected later at some point
                                return true;
                            }
                            if (ch == '"')
                            {
                                DetectQuotedStringTag(s, position, end, ref t); //in case of error will fail detected later at some point
                                return true;
                            }
                            if (ch == '$')
                            {
                                DetectHexiDecimalNumberTag(s, position + 1, end, ref t); //digits after the '$'; in case of error will fail detected later at some point
                                return true;
                            }
                            if (ch == '(')
                            {
                                t.Segment.start = position;
                                var npos = Utilities.MatchBracket(s, position, end - position, true);
                                if (npos < 0)
                                {
                                    t.TokenType = TokenType.ErrBracketNotClosed;
                                }
                                else
                                {
                                    t.Segment.length = npos + 1 - position;
                                    t.TokenType = TokenType.BracketExpr;
                                }
                                return true;
                            }
                            if (ch == '{' || ch == '%') // {something} or %something%
                            {
                                t.Segment.start = position;
                                DetectUiRefTag(s, position, end, ref t);
                                return true;
                            }
                            if (ch == '\'') //no more tokens after a comment mark
                            {
                                return false;
                            }
                            t.Segment.start = position;
                            t.TokenType = TokenType.Unknown;
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Detects a quoted string tag</summary>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns>TRUE if the token detected is valid</returns>
        public static bool DetectQuotedStringTag(string s, int start, int end, ref Token t)
        {
            t.Segment.length = 0;
            t.Segment.start = start;
            if (start >= end || s[start] != '"')
            {
                t.Segment.start = start;
                t.TokenType = TokenType.Unknown;
                return false;
            }

            int quotes = 1; //found one already at position 'start'
            int position = start + 1;
            while (position < end)
            {
                position = s.IndexOf('"', position, end - position);
                if (position < 0) break;
                ++quotes;
                if ((quotes & 1) == 0)
                {
                    // A doubled quote inside the string stands for one quote and does not close
                    // it.
                    if (position < end - 1 && s[position + 1] == '"')
                    {
                        ++quotes;
                        position += 2;
                    }
                    else
                    {
                        // The length includes both enclosing quotes. For "a""b" at 0 the result is
                        // Quoted with length 6.
                        t.Segment.length = position - start + 1;
                        t.TokenType = TokenType.Quoted;
                        return true;
                    }
                }
            }
            //no closing quote
            t.TokenType = TokenType.Unknown;
            return false;
        }

        /// <summary>Finds the length of a word in a string</summary>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <returns>The length of the word. If the word is invalid then return 0 (zero).</returns>
        public static int GetWordSpan(string s, int start, int end)
        {
            if (start >= end)
                return 0;
            // blanksCount counts underscores so that a word made only of underscores can be
            // rejected. "_a1" gives 3, while "__" and "1a" give 0.
            int blanksCount = 0;
            char ch = s[start];
            if (!Utilities.IsWordLetter(ch))
            {
                if (ch != '_')
                    return 0;
                blanksCount = 1;
            }
            int pos;
            for (pos = start + 1; pos < end; ++pos)
            {
                ch = s[pos];
                if (!Utilities.IsWordLetter(ch) && !Utilities.IsDigit(ch))
                {
                    if (ch != '_')
                        break; //except underscores
                    ++blanksCount;
                }
            }
            int len = pos - start;
            if (len == blanksCount)
                return 0;
            return len;
        }

        /// <summary>Detects a word tag</summary>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns>TRUE if the token detected is valid</returns>
        public bool DetectWordTag(string s, int start, int end, ref Token t)
        {
            t.Segment.start = start;
            if (start < end)
            {
                int len = GetWordSpan(s, start, end);
                if (len > 0)
                {
                    // Lookups use lower case, so the dictionaries must be keyed in lower case, as
                    // Initialize does for global variables.
                    string name = s.Substring(start, len).ToLower();
                    LocalFunction lf;
                    if (_localFunctionsDictionary != null && _localFunctionsDictionary.TryGetValue(name, out lf))
                    {
                        int rpos = start + name.Length;
                        rpos += Utilities.CountSpaces(s, rpos, end - rpos);
                        // A local function name must be followed, after optional spaces, by an
                        // opening bracket.
                        if (rpos >= end || s[rpos] != '(')
                        {
                            t.Segment.length = 0;
                            t.TokenType = TokenType.ErrBracketNotOpened;
                            return false;
                        }
                        // rend is used as the absolute index of the matching ')'.
                        int rend = Utilities.MatchBracket(s, rpos, end - rpos, true);
                        if (rend < 0)
                        {
                            t.Segment.length = 0;
                            // __ErrBase has the same value as ErrBracketNotClosed.
                            t.TokenType = TokenType.__ErrBase;
                            return false;
                        }
                        // The token spans from the name through ')' inclusive, and BracketArgs
                        // excludes both brackets. For "f(x)" at 0: rpos 1 and rend 3 give Segment
                        // length 4 and BracketArgs start 2, length 1.
                        t.Segment.length = rend + 1 - start;
                        t.Name.start = start; t.Name.length = name.Length;
                        t.BracketArgs.start = rpos + 1; t.BracketArgs.length = rend - t.BracketArgs.start;
                        t.TokenType = TokenType.LocalFunction;
                        return true;
                    }
                    TokenBase_t tb = null;
                    _tokenTableDictionary?.TryGetValue(name, out tb);

                }
            }
            t.Segment.length = 0;
            t.TokenType = TokenType.Unknown;
            return false;
        }

        /// <summary>Helper method to detect whether a character is a wordseparator in the MinoLin dictionary of symbols</summary>
        /// <param name="ch">The value to inspect</param>
        /// <returns>TRUE if it's a word separator</returns>
        public static bool IsWordSeparator(char ch)
        {
            // Only whitespace, + - * / and = end a number. Brackets, commas and other marks do
            // not.
            return Char.IsWhiteSpace(ch) || ch == '-' || ch == '+' || ch == '*' || ch == '/' || ch == '=';
        }

        /// <summary>Finds the length of an integer value in a string</summary>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <returns>The length of the integer value. If the integer value is invalid then return 0 (zero).</returns>
        public static int GetIntegerNumberSpan(string s, int start, int end)
        {
            // Accepts an optional leading '-' and then digits, and the length includes the sign.
            // "-12" gives 3, while a lone "-" or a non-digit start gives 0.
            if (start >= end)
                return 0;
            char sign = '\0';
            int pos = start;
            char ch = s[pos];
            if (ch == '-')
            {
                sign = ch;
                ++pos;
            }
            for (; pos < end; ++pos)
            {
                ch = s[pos];
                if (ch < '0' || ch > '9')
                    break;
            }
            int len = pos - start;
            if (sign != '\0' && len <= 1)
                return 0;
            return len;
        }

        /// <summary>Detects a decimal number tag</summary>
        /// <example>
        /// -12.34e-56
        /// </example>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns></returns>
        public static bool DetectDecimalNumberTag(string s, int start, int end, ref Token t)
        {
            // start equal to end is allowed and reported as ErrDecimalNumber. Only a negative or
            // past-end start throws.
            if (start > end || start < 0)
                throw new ArgumentException(nameof(start));

            t.Segment.start = start;
            t.Segment.length = 0;
            if (start == end)
            {
                t.TokenType = TokenType.ErrDecimalNumber;
                return false;
            }
            bool converted = false;
            bool hasE = false;
            int nDot = 0;
            int position = start;
            int signPresent = 0;
            char ch = s[position];
            if (ch == '-')
            {
                signPresent = 1;
                ++position;
            }
            // The mantissa takes digits and at most one dot. 'e' or 'E' switches to the exponent,
            // a separator ends the number, and any other character is an error.
            while (position < end)
            {
                ch = s[position];
                if (ch >= '0' && ch <= '9')
                {
                    ++position;
                    continue;
                }
                if (ch == '.')
                {
                    if (nDot > 0)
                    {
                        t.TokenType = TokenType.ErrDecimalNumber;
                        return false;
                    }
                    nDot = 1;
                }
                else if (ch == 'e' || ch == 'E')
                {
                    hasE = true;
                    ++position;
                    break;
                }
                else if (IsWordSeparator(ch))
                {
                    converted = true;
                    break;
                }
                else
                {
                    t.TokenType = TokenType.ErrDecimalNumber;
                    return false;
                }
                ++position;
            }
            //Conversion is really done the only way it is possible, if a word separator is present.
            //
            // 123
            // .234
            // 12.234
            if (converted || position == end)
            {
                // position - start - nDot - signPresent is the digit count, so "." or "-" alone is
                // rejected. An 'e' at the very end also lands here with hasE set, so "1e" is
                // rejected. "12.5 " at 0 gives length 4, with the separator excluded.
                if (hasE || position - start - nDot - signPresent <= 0)
                {
                    t.TokenType = TokenType.ErrDecimalNumber;
                    return false;
                }
                t.Segment.length = position - start;
                t.TokenType = TokenType.Num;
                return true;
            }
            // 1234.234e
            // 1234.234e5(space)   or   1234.234e5x
            // 1234.234e+5>space>  or   1234.234e+5x
            // 1234.234e-5>space   or   1234.234e-5x
            // 1234.234e>5>space   or   1234.234e>5x
            ch = s[position];
            // The exponent takes an optional sign and needs at least one digit, ending at a
            // separator or at end. Any other character is an error. "1.5e-3 " gives length 6.
            if (ch == '-' || ch == '+')
                ++position;
            int bas = position;
            while (position < end)
            {
                ch = s[position];
                if (ch >= '0' && ch <= '9')
                {
                    ++position;
                    continue;
                }
                if (IsWordSeparator(ch))
                    break;
                t.TokenType = TokenType.ErrDecimalNumber;
                return false;
            }
            // bas < position means at least one exponent digit was read.
            if (bas < position)
            {
                t.Segment.length = position - start;
                t.TokenType = TokenType.Num;
                return true;
            }
            t.TokenType = TokenType.ErrDecimalNumber;
            return false;
        }

        /// <summary>Detects a hexidecimal number tag</summary>
        /// <example>
        /// 10AF99
        /// </example>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns></returns>
        public static bool DetectHexiDecimalNumberTag(string s, int start, int end, ref Token t)
        {
            if (start > end || start < 0)
                throw new ArgumentException(nameof(start));

            t.Segment.start = start;
            t.Segment.length = 0;
            int position = start;
            // A run of hex digits counts when a separator or the end of the range follows. A
            // non-hex character or an empty run gives ErrHexiDecimalNumber. "1aF " gives length 3.
            while (position <= end)
            {
                char ch = position < end ? s[position] : ' ';
                if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'))
                    ++position;
                else if (IsWordSeparator(ch))
                {
                    t.Segment.length = position - start;
                    if (t.Segment.length == 0) break;
                    t.TokenType = TokenType.HexNum;
                    return true;
                }
                else break;
            }
            t.Segment.length = 0;
            t.TokenType = TokenType.ErrHexiDecimalNumber;
            return false;
        }

        /// <summary>Detects the tag for an UI variable reference tag</summary>
        /// <example>%Var% or {var}</example>
        /// <param name="s">The string to parse</param>
        /// <param name="start">The start index of the search</param>
        /// <param name="end">The last (excluded) index of the search</param>
        /// <param name="t">The resulting Token which got found</param>
        /// <returns></returns>
        public static bool DetectUiRefTag(string s, int start, int end, ref Token t)
        {
            if (start > end || start < 0)
                throw new ArgumentException(nameof(start));

            t.Segment.start = start;
            if (start < end)
            {
                if (s[start] == '%' || s[start] == '{')
                {
                    // rend is taken as the exclusive end of the reference. Zero or less means no
                    // end was found.
                    int rend = Utilities.GetUIRefEnd(s, start, end, 0);
                    if (rend > 0)
                    {
                        t.TokenType = TokenType.UiRef;
                        t.Segment.length = rend - start;
                        return true;
                    }
                }
            }
            t.Segment.length = 0;
            t.TokenType = TokenType.ErrUiReference;
            return false;
        }

        /// <summary>Initializes the expression parser context with the intel provided by TGT and TokenTableModel</summary>
        /// <param name="tgt">The TGT document context - This value can be null</param>
        /// <param name="tt">The token table context - This value can be null</param>
        public void Initialize(TGT tgt, TokenTable tt)
        {
            // A null tgt leaves any earlier dictionaries in place.
            if (tgt != null)
            {
                _localFunctionsDictionary = tgt.LocalFunctionsDictionary;
                _globalVariablesDictionary = new Dictionary<string, Variable>();
                foreach (Variable v in tgt.GlobalVariables)
                {
                    // Names are lowercased to match the lookups in DetectWordTag. Names that
                    // differ only in case collapse to the last one.
                    var key = ((Member)v).Name.ToLower();
                    _globalVariablesDictionary[key] = v;
                }
            }
        }
    }
}
