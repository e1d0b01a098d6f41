/*
 * Static helpers for scanning script-like text: finding trailing comments outside double quotes,
 * recognising page:control references, trimming quotes, and returning word tokens and function
 * names as Span positions. Analyzer is an abstract checker that walks an expression left to right.
 * It enforces operator/operand alternation and tracks one value type through VCheck.SetType, so
 * numbers and quoted strings cannot be mixed. It recurses into brackets and function arguments,
 * and it leaves keyword lookup and UI reference checks to derived classes. It stops at the first
 * problem and returns a VCheck holding that position and Error code.
 */
using System;
using System.Collections.Generic;
using Jalvador.TGDLib;
using Jalvador.BaseLib;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	public static class Parser
    {
		/// <summary>
		/// Returns the index of the first comment starter outside double quotes, or -1. With
		/// eatSpaces it backs up over the whitespace before it: in "x = 1  ' note" the starter is
		/// at 7 and the result is 5.
		/// </summary>
		public static int FindCommentSuffix(string s, int start, bool eatSpaces = true, char commentStarter = '\'')
		{
			if (string.IsNullOrWhiteSpace(s))
				return -1;

			if (start < 0 || start >= s.Length)
				return -1;

			if (s.IndexOf(commentStarter, start)<0)
				return -1;

			int n = s.Length;
			for (int i = start; i < n; i++)
			{
				char ch = s[i];
				if (ch == commentStarter)
				{
					if (eatSpaces)
					{
						// The loop stops one character before the whitespace run (or before
						// start), and ++i moves forward to its first character.
						while (--i >= start && char.IsWhiteSpace(s[i]))
							;
						++i;
					}
					return i;
				}
				else if (ch == '"')
				{
					// The inner loop stops on the closing quote, and the for loop's i++ steps past
					// it; an unclosed quote runs to the end and yields -1.
					while (++i < n && s[i] != '"')
						;
				}
			}
			return -1;
		}

		public static bool IsPageAndCtrlRef(string s, int start = 0, int len = -1)
		{
			if (string.IsNullOrEmpty(s))
				return false;

			if (start < 0 || start >= s.Length || len == 0)
				return false;

			// A negative len, or one past the end, means the rest of the string.
			len = len < 0 || len > s.Length - start ? s.Length - start : len;
			return s_pageAndControl.Match(s, start, len).Success;
		}

		// Static config members ------------------------------------------------
		private static System.Text.RegularExpressions.Regex s_pageAndControl = new System.Text.RegularExpressions.Regex(@"\G(\w*)?:\w*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string TrimQuotes(string str)
        {
            if (str == null || str.Length < 2)
                return str;
            int f = 0;
            int t = str.Length;
            Utilities.TrimQuotes(str, ref f, ref t);
            // The original instance is returned when nothing was trimmed.
            return f == 0 && t == str.Length ? str : str.Substring(f, t);
        }

        /// <summary>
        /// Counts the double quotes before pos; an odd count means pos is inside a string, e.g. in
        /// `a "b" c` position 3 gives true. pos may equal the length.
        /// </summary>
        public static bool IsInQuotes(string lineText, int pos)
        {
            if (lineText == null)
                return false;

            if (pos < 0 || pos > lineText.Length)
                return false;

            bool inQuotes = false;
            for (int i = 0; i < pos; ++i )
            {
                if (lineText[i] == '"')
                    inQuotes = !inQuotes;
            } //for
            return inQuotes;
        } //IsInQuotes

		// Parse a possible function name and return start and length of the word.
		public static Span GetFunctionName(string text, int start, int end, out int parsed)
		{
			int length = end < 0 ? text.Length : end;
			if (length > text.Length)
				length = text.Length;
			Span res = Span.Empty;
			parsed = 0;
			if (string.IsNullOrEmpty(text))
				return res;

			int pos = start + Utilities.CountSpaces(text, start, length - start);
			if (pos >= length)
				return res;

			res._pos = pos;
			res._length = Utilities.CountWordChars(text, pos, length - pos);
			pos += res._length;

			if (res._length > 0)
			{
				// some non-space characters found
				int realPos = Utilities.CountSpaces(text, pos, length - pos);
				pos += realPos;
			}

			// check whether what we have is a function call
			if (pos < length && text[pos] == '(')
			{
				parsed = pos - start;
				return res;
			}

			return res;
		}

		// Parse substring for a possible next word.
		public static Span GetNextToken(string text, int start, int end)
		{
			int length = end < 0 ? text.Length : end;
			if (length > text.Length)
				length = text.Length;
			Span res = Span.Empty;

			if (string.IsNullOrEmpty(text))
				return res;

			int realStart = start + Utilities.CountSpaces(text, start, length - start);
			if (realStart >= length)
				return res;

			res._pos = realStart;
			res._length = Utilities.CountWordChars(text, realStart, length - realStart);

			return res;
		}

		//===============================================================
		// Check whether ch is [A-Za-z]
		internal static bool IsKeywordLetter(char ch)
		{
			return ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z';
		}

		//=================================================== KW definition ==========================
		public class KW
		{
			public enum Arg { None, Left, Right, List, Unknown };
			/// <summary>
			/// ValueType feeds VCheck.SetType, and Bracket '(' makes AnalyzeExpr require and check
			/// an argument list after the name.
			/// </summary>
			public KW(string name, Arg args, EType valueType, char bracket, int minArgCount, string[] argTypes = null)
			{
				Name		= name;
				Args		= args;
				ValueType	= valueType;
				Bracket		= bracket;	// 0 or '('
				MinArgCount	= minArgCount;
				ArgTypes	= argTypes;
			}
			public string Name { get; private set; }
			public Arg Args { get; private set; }
			public string[] ArgTypes;
			public char Bracket { get; private set; }
			public int MinArgCount { get; private set; }
			public EType ValueType { get; private set; }
		} //KW

		//=================================================== Validation types =========================
		public struct VCheck
		{
			/// <summary>
			/// The starting state: no type, no error, errorPos -1.
			/// </summary>
			public static readonly VCheck Empty = new VCheck { type = EType.None, errorPos = -1, error = Error.NoError };
			public enum Error
			{
				NoError
				, OperandExpected
				, TypeMismatch
				, InvalidNumberValue
				, CharacterNotExpected
				, InvalidUIReference
				, QuotesNotClosed
				, BracketNotClosed
				, NumberOrHexNumberExpected
				, UnknownKeywordOrFunction
				, OpeningBracketExpected
				, EmptyArgument
				, ExtraClosingBracket
			};

			public EType type;
			public int errorPos;
			public Error error;

			public void Set(EType t)
			{
				type = t;
				errorPos = -1;
				error = Error.NoError;
			}

			public void SetError(int pos, Error errCode)
			{
				type = EType.None;
				errorPos = pos;
				error = errCode;
			}

			/// <summary>
			/// Once the type is Numeric or QuotedString, only the same type, Unknown or None is
			/// accepted, and the type stays unchanged. From None or Unknown, the new type is taken.
			/// Example: Unknown then Numeric gives Numeric; Numeric then QuotedString returns
			/// false, which callers report as TypeMismatch.
			/// </summary>
			internal bool SetType(EType valueType)
			{
				if (type == valueType)
					return true;

				if (type == EType.Numeric || type == EType.QuotedString)
					return valueType == EType.Unknown || valueType == EType.None;

				type = valueType;
				return true;
			}
		} //VCheck

		public enum EType { None, Unknown, Numeric, QuotedString }

		// base class for analyzing validatiionn code for all place state/user state validation, {...} string, etc.
		// Base class for string analysis
		// Note: The derived class should implement:
		//			DetectKeyword to handle the introduased keyword.
		//			ValidateUIRef to handle the UI reference validation
		public abstract class Analyzer
		{
			protected Analyzer() { }

			/// <summary>
			/// isOperandExp is true right after an operator, i.e. while an operand is still owed. A
			/// negative length means up to the end of s.
			/// </summary>
			public Parser.VCheck AnalyzeExpr(string s, int start, int length, Parser.KW context)
			{
				Parser.VCheck res = Parser.VCheck.Empty;

				int totalLen = length < 0 ? s.Length : length;
				int realLength = start + totalLen;
				if (realLength > s.Length)
					realLength = s.Length;
				int pos = start;
				bool isOperandExp = false;

				while ((pos += Utilities.CountSpaces(s, pos, realLength - pos)) < realLength)
				{
					char ch = s[pos];

					if (ch == '-' || ch == '+' || ch == '*' || ch == '/')
					{
						// Only a second operator in a row is rejected, and a '-' is allowed there:
						// "3 * -2" passes, "3 * *2" fails.
						if (isOperandExp && ch != '-')
						{
							res.SetError(pos, Parser.VCheck.Error.OperandExpected);
							return res;
						}
						++pos;
						isOperandExp = true;
						continue;
					}

					if (char.IsDigit(ch))
					{
						// Every part of _rxNum is optional, so the match starts at pos and takes
						// digits, fraction and exponent, e.g. "1.5e3".
						var n = _rxNum.Match(s, pos);
						if (!n.Success)
						{
							res.SetError(pos, Parser.VCheck.Error.InvalidNumberValue);
							return res;
						}
						if (!res.SetType(Parser.EType.Numeric))
						{
							res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
							return res;
						}
						pos += n.Length;
						isOperandExp = false;
						continue;
					}

					if (ch == '.')
					{
						// check the next character, maybe it is a number
						if (Utilities.CountNonSpaces(s, pos, 2) == 2)
						{
							var n = _rxNum.Match(s, pos);
							if (n.Success)
							{
								if (!res.SetType(Parser.EType.Numeric))
								{
									res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
									return res;
								}
								pos += n.Length;
								isOperandExp = false;
								continue;
							}
						}
						// A dot that does not begin a number as checked above is reported as
						// CharacterNotExpected.
						res.SetError(pos, Parser.VCheck.Error.CharacterNotExpected);
						return res;
					}

					// The apostrophe ends analysis like a comment; it is an error only while an
					// operand is owed, as in "3 + 'x".
					if (ch == '\'')
					{
						// Apostrophes denote comments and are allowed as terminal characters only!
						if (isOperandExp)
						{
							res.SetError(pos, Parser.VCheck.Error.OperandExpected);
							return res;
						}
						break;
					}

					if (ch == '{' || ch == '%')
					{
						// should be a user state/status
						RefSpan refInfo = new RefSpan();
						// A '{' or '%' must start a UI reference; the derived class then validates
						// it. Its type is Unknown, so it combines with numbers or strings.
						if (Utilities.DetectUIReferenceAt(s, pos, realLength - pos, true, ref refInfo) == Utilities.UIRefKind.None)
						{
							res.SetError(pos, Parser.VCheck.Error.InvalidUIReference);
							return res;
						}

						// On failure ValidateUIRef is expected to have written the error into res,
						// which is returned as it is.
						if (!ValidateUIRef(s, ref refInfo, ref res))
							return res;
						pos += refInfo.Length;

						if (!res.SetType(Parser.EType.Unknown))
						{
							res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
							return res;
						}

						isOperandExp = false;
						continue;
					}

					if (ch == '"')
					{
						if (!res.SetType(Parser.EType.QuotedString))
						{
							res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
							return res;
						}

						Span q = Utilities.NextQuotedString(s, pos, realLength - pos);
						if (q.IsEmpty)
						{
							res.SetError(pos, Parser.VCheck.Error.QuotesNotClosed);
							return res;
						}

						// Check user references inside string
						RefSpan rs = new RefSpan();
						// Every UI reference embedded inside the quoted literal is validated as
						// well.
						for (pos = q._pos + 1; Utilities.NextReference(s, pos, q.End - pos - 1, ref rs); pos += rs.Length)
						{
							if (!ValidateUIRef(s, ref rs, ref res))
								return res;
						}
						pos = q.End;
						isOperandExp = false;
						continue;
					}

					if (ch == '(')
					{
						// '(' starts something like a new expression!
						int bracket = Utilities.MatchBracket(s, pos, realLength - pos, true);
						if (bracket < 0)
						{
							res.SetError(pos, Parser.VCheck.Error.BracketNotClosed);
							return res;
						}
						pos += 1;
						// The bracket contents are checked recursively; an inner error is returned
						// with its own position, and the inner type is merged into the outer one.
						Parser.VCheck inner = AnalyzeExpr(s, pos, bracket - pos, null);
						if (inner.error != Parser.VCheck.Error.NoError)
							return inner;
						if (!res.SetType(inner.type))
						{
							res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
							return res;
						}
						pos = bracket + 1;
						isOperandExp = false;
						continue;
					}

					// check $nn, hex numbers
					if (ch == '$' || ch == '#')
					{
						pos += 1;
						var hexNum = _rxHexNum.Match(s, pos, realLength - pos);
						bool ok = hexNum.Success;
						if (ok && pos + hexNum.Length < realLength)
							ok = !char.IsLetter(s[pos + hexNum.Length]);
						if (!ok)
						{
							res.SetError(pos, Parser.VCheck.Error.NumberOrHexNumberExpected);
							return res;
						}
						pos += hexNum.Length;
						isOperandExp = false;
						continue;
					}

					// must be a keyword or a function call
					Span el = Parser.GetNextToken(s, pos, realLength);
					if (el._length > 0)
					{
						Parser.KW kw = DetectKeyword(s, ref el);

						if (kw == null)
						{
							res.SetError(pos, Parser.VCheck.Error.UnknownKeywordOrFunction);
							return res;
						}
						if (!res.SetType(kw.ValueType))
						{
							res.SetError(pos, Parser.VCheck.Error.TypeMismatch);
							return res;
						}

						pos = el.End;
						pos += Utilities.CountSpaces(s, pos, realLength - pos);
						isOperandExp = false;
						// A function keyword needs '(' after optional spaces. Each comma-separated
						// argument is analysed recursively without context. An empty argument is
						// reported at the '(' position.
						if (kw.Bracket == '(')
						{
							if (pos >= realLength || s[pos] != '(')
							{
								res.SetError(pos, Parser.VCheck.Error.OpeningBracketExpected);
								return res;
							}
							// it is a function call. Check the arguments
							int closing = Utilities.MatchBracket(s, pos, realLength - pos, true);
							if (closing < 0)
							{
								res.SetError(pos, Parser.VCheck.Error.BracketNotClosed);
								return res;
							}
							int argPos = pos + 1;
							RefSpan arg = new RefSpan();

							while (Utilities.NextArg(s, argPos, closing - argPos, ',', ref arg))
							{
								if (arg.IsEmpty)
								{
									res.SetError(pos, Parser.VCheck.Error.EmptyArgument);
									return res;
								}
								// analyze this argument. Skip comment to be valid
								Parser.VCheck argRes = AnalyzeExpr(s, arg.InnerStart, arg.InnerLength, null);
								if (argRes.error != Parser.VCheck.Error.NoError)
									return argRes;
								argPos = arg.End;
								// This skips the comma separator so the next argument starts after
								// it.
								if (arg.End < realLength && s[arg.End] == ',')
									++argPos;
							}
							pos = closing + 1;
							isOperandExp = false;
						}
					}
					else
					{
						if (ch == ')')
						{
							res.SetError(pos, Parser.VCheck.Error.ExtraClosingBracket);
							return res;
						}
						res.SetError(pos, Parser.VCheck.Error.CharacterNotExpected);
						return res;
					}
				}
				// The expression may not end with an operator, e.g. "3 +" fails with
				// OperandExpected at the end position.
				if (isOperandExp)
					res.SetError(pos, Parser.VCheck.Error.OperandExpected);
				return res;
			}

			protected abstract bool OnTokenFound(string s, Span token, Span name, Span arglist);
			protected abstract Parser.KW DetectKeyword(string s, ref Span token);
			// Validate user references.
			protected abstract bool ValidateUIRef(string s, ref RefSpan rs, ref Parser.VCheck result);

			/// <summary>
			/// _rxHexNum is anchored, so with a start and length it matches only hex digits right
			/// at the given position.
			/// </summary>
			Regex _rxNum = new Regex(@"[+-]?\d*(\.\d*)?([Ee][+-]?\d+)?", RegexOptions.Compiled);
			Regex _rxHexNum = new Regex(@"^[\daAbBcCdDeEfF]+", RegexOptions.Compiled);
		} //Analyzer
	}
}
