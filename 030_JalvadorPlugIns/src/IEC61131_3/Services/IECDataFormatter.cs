/*
 * Converts values typed for IEC 61131-3 variables into IEC constant-expression text and back, and
 * validates that text. Array values "[a,b]" are split, each element is handled alone, and the
 * parts are rejoined without spaces. Scalars are routed by type name, while the reverse direction
 * and validation go to the matching ISystemDataType. ToIECString builds string literals from the
 * StringEscapeSequenceHelper table and caps them at 255 characters. Base-prefixed integers such as
 * "16#FF" are also parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Global = Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    class IECDataFormatter
    {
        /// <summary>
        /// Splits the elements of an array value "[a,b]" at its commas; a comma inside a quoted
        /// string literal ('$' escapes the next character) does not split it.
        /// </summary>
        internal static string[] SplitArrayElements(string value)
        {
            string text = value.TrimStart('[').TrimEnd(']');
            var elements = new List<string>();
            int start = 0, i = 0, left = text.Length;
            // left counts the characters still to scan. At a quote, i and left are passed by ref
            // to InitialValueParser.SkipStringLiteral. Only the else branch advances them itself,
            // so the loop depends on that call moving past the literal.
            while (left > 0)
            {
                if (text[i] == '\'' || text[i] == '"')
                    InitialValueParser.SkipStringLiteral(text, ref i, ref left);
                else
                {
                    if (text[i] == ',')
                    {
                        elements.Add(text.Substring(start, i - start));
                        start = i + 1;
                    }
                    i++; left--;
                }
            }
            // The text after the last comma is always added: "1,2" gives {"1","2"}, "1," gives
            // {"1",""} and "[]" gives one empty element.
            elements.Add(text.Substring(start));
            return elements.ToArray();
        }

        /// <summary>
        /// Arrays are "[a,b,c]"; each element is converted on its own and the result rejoined with
        /// commas and no spaces. String elements keep their whitespace because it is part of the
        /// value. A comma inside a quoted string element does not split it.
        /// </summary>
        public string ToIECConstantExpresions(string type, string value)
        {
            return ToIECConstantExpresions(type, value, false, false);
        }

        /// <summary>
        /// Null or whitespace input is returned as is. Array elements are trimmed unless the type
        /// is the string type, whose spaces belong to the value. With a type such as INT that hits
        /// no special case, "[1, 2]" becomes "[INT#1,INT#2]".
        /// </summary>
        public string ToIECConstantExpresions(string type, string value, bool IsArray, bool isEnum)
        {
            if (String.IsNullOrWhiteSpace(value)) return value;
            else if (IsArray)
            {
                string[] split = SplitArrayElements(value);
                for (int i = 0; i < split.Length; i++)
                {
                    split[i] = ToIECBasicTypesConstantExpresions(type, type == Global.SystemDataTypes.String.Name ? split[i] : split[i].Trim(), isEnum);
                }
                return String.Format("[{0}]", String.Join(",", split));
            }
            else
            {
                return ToIECBasicTypesConstantExpresions(type, value, isEnum);
            }
        }

        /// <summary>
        /// Type names are compared exactly and the first match wins; booleans pass through
        /// unchanged. Any other type that is neither an enum nor "DINT" gets a "TYPE#" prefix,
        /// unless the value already starts with it in any case. For INT, "5" becomes "INT#5" and
        /// "int#5" stays as it is.
        /// </summary>
        private string ToIECBasicTypesConstantExpresions(string type, string value, bool isEnum)
        {
            if (String.IsNullOrWhiteSpace(value)) return value;
            if (type == Global.SystemDataTypes.TimeOfDay.Name)
                return ToTimeExpression(value);
            else if (type == Global.SystemDataTypes.String.Name)
            {
                value = value ?? string.Empty;
                return StringToIECConstantExpressoin(value);
            }
            else if (type == Global.SystemDataTypes.SinglePrecisionFloatingPoint.Name)
                return ToIECSinglePrecisionFloatingPoint(value);
            else if (type == Global.SystemDataTypes.Boolean.Name)
                return value;
            else if(!isEnum && type != "DINT")
            {
                string typePrefix = String.Format("{0}#", type);
                if (!value.StartsWith(typePrefix, StringComparison.InvariantCultureIgnoreCase))
                    return typePrefix + value;
            }
            return value;
        }

        public bool IsExpressionValid(string type, string value, bool isArray)
        {
            if(isArray)
            {
                if(string.IsNullOrWhiteSpace(value))
                {
                    return true;
                }
                string[] split = SplitArrayElements(value);
                for (int i = 0; i < split.Length; i++)
                {
                    if (!IsExpressionValid(type, type == Global.SystemDataTypes.String.Name ? split[i] : split[i].Trim()))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return IsExpressionValid(type, value);
            }
        }

        /// <summary>
        /// Blank values and type names unknown to GetTypeByName are accepted, so only a known
        /// type's own IsExpressionValid can reject a value.
        /// </summary>
        private bool IsExpressionValid(string type, string value)
        {
            if(string.IsNullOrWhiteSpace(value))
            {
                return true;
            }
            ISystemDataType systemDataType = Global.SystemDataTypes.GetTypeByName(type);
            if (systemDataType!=null)
            {
                return systemDataType.IsExpressionValid(value);
            }
            return true;
        }

        public string GetValueFromConstantExpressions(string type, string value)
        {
            return GetValueFromConstantExpressions(type, value, false);
        }

        public string GetValueFromConstantExpressions(string type, string value, bool isArray)
        {
            if(string.IsNullOrWhiteSpace(value)) return value;
            if(isArray)
            {
                string[] split = SplitArrayElements(value);
                for (int i = 0; i < split.Length; i++)
                {
                    split[i] = GetValueFromBasicTypeConstantExpressions(type, type == Global.SystemDataTypes.String.Name ? split[i] : split[i].Trim());
                }
                return String.Format("[{0}]", String.Join(",", split));
            }
            else
            {
               return GetValueFromBasicTypeConstantExpressions(type, value);
            }
        }

        private string GetValueFromBasicTypeConstantExpressions(string type, string value)
        {
            ISystemDataType systemDataType = Global.SystemDataTypes.GetTypeByName(type);
            if (systemDataType != null)
            {
                return systemDataType.GetValueFromConstantExpression(value);
            }
            return value;
        }

        /// <summary>
        /// Unlike the other converters, blank input here returns an empty string. A '.', 'E' or 'F'
        /// in either case marks the value as already a float literal, so "2.5", "1e3" and "3F" stay
        /// unchanged.
        /// </summary>
        public string ToIECSinglePrecisionFloatingPoint(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return string.Empty;
            if (((value.IndexOf(".") == -1) &&
                (value.IndexOf("E", StringComparison.InvariantCultureIgnoreCase) == -1))
                 && (value.IndexOf("F", StringComparison.InvariantCultureIgnoreCase) == -1))
                 // example is 45 -> converted to 45.0 to be standard IEC
                return value + ".0";
            else
                return value;
        }

        public string FromIECSignedInteger32bits(string value)
        {
            int resInt32;
            if(TryGetIECSignedInteger32bits(value, out resInt32))
            {
                return resInt32.ToString();
            }
            return value;
        }

        public bool IsValidIECSignedInteger32bits(string value)
        {
            int resInt32;
            if (TryGetIECSignedInteger32bits(value, out resInt32))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// value must not be null, because IndexOf is called on it directly. A '#' with a character
        /// on each side splits a decimal base from the digits; otherwise the whole text is read as
        /// base 10. So "#5" fails, "INT#5" returns false, and "2#101" gives 5. Only bases 2, 8, 10
        /// and 16 are accepted. Convert's errors from bad digits or overflow are caught and return
        /// false. Bases 2, 8 and 16 read two's-complement bits, so "16#FFFFFFFF" gives -1.
        /// </summary>
        public bool TryGetIECSignedInteger32bits(string value, out int parsedValue)
        {

            int indexOfDelimiter = value.IndexOf('#');
            string valueSegment = value;
            int fromBase = -1;
            parsedValue = 0;
            if (indexOfDelimiter > 0 && indexOfDelimiter + 1 < value.Length)
            {
                if (!Int32.TryParse(value.Substring(0, indexOfDelimiter), out fromBase))
                {
                    return false;
                }
                else
                {
                    valueSegment = value.Substring(indexOfDelimiter + 1);
                }
            }
            else
            {
                fromBase = 10;
            }
            // Convert supports 2, 8, 10 and 16 as frombase
            switch (fromBase)
            {
                case 2:
                case 8:
                case 10:
                case 16:
                    try
                    {
                        parsedValue = Convert.ToInt32(valueSegment, fromBase);
                        return true;
                    }
                    catch { }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Both lookups take the first entry that matches while enumerating the map. For "\r\n" to
        /// become a single "$N" rather than "$R" then "$L", that entry must be met before "\r".
        /// </summary>
        internal class StringEscapeSequenceHelper
        {
            static IDictionary<string, string> _escapesMap = new Dictionary<string, string>()
            {
                { "\r\n", "$N" },
                { "\r", "$R" },
                { "\n", "$L" },
                { "$", "$$" },
                { "'", "$'" },
                { "\t", "$T"},
                { "\f", "$P"}
            };

            /// <summary>
            /// True when pos starts an escape already in IEC form: a map value such as "$N" or
            /// "$$", or '$' followed by two hex digits, as in "$0A". Null text or an out-of-range
            /// pos gives false.
            /// </summary>
            internal static bool EscapeAtPos(string text, int pos)
            {
                if (text == null || pos < 0 || text.Length <= pos)
                    return false;

                if (text[pos] == '$')
                {
                    foreach (var e in _escapesMap)
                    {
                        if (String.Compare(e.Value, 0, text, pos, e.Value.Length) == 0)
                            return true;
                    }

                    if (pos + 2 < text.Length)
                        if (Uri.IsHexDigit(text[pos + 1]) && Uri.IsHexDigit(text[pos + 2]))
                            return true;
                }

                return false;
            }

            internal static bool NeedEscape(string text, int pos)
            {
                string seguence;
                int usedSymbols;
                return !EscapeAtPos(text, pos) && TryEscapeAtPos(text, pos, out seguence, out usedSymbols);
            }

            /// <summary>
            /// On success, seguence holds the escape to emit and usedSymbols holds how many input
            /// characters it replaces: 2 for "\r\n", otherwise 1. Control characters 0–31 not in
            /// the map become '$' plus two hex digits, so '\a' (7) gives "$07". Printable
            /// characters return false with usedSymbols -1.
            /// </summary>
            internal static bool TryEscapeAtPos(string text, int checkPos, out string seguence, out int usedSymbols)
            {
                seguence = String.Empty;
                usedSymbols = -1;
                if (text == null || checkPos < 0 || text.Length <= checkPos)
                    return false;

                char ch = text[checkPos];

                foreach (var item in _escapesMap)
                {
                    if (String.Compare(item.Key, 0, text, checkPos, item.Key.Length) == 0)
                    {
                        usedSymbols = item.Key.Length;
                        seguence = item.Value;
                        return true;
                    }
                }

                // Not printable chars
                if ('\0' <= ch && ch <= 31)
                {
                    seguence = String.Format("${0:X2}", (int)ch);
                    usedSymbols = 1;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text becomes the empty literal "''". Otherwise each position is
        /// escaped or copied, and the result is wrapped in single quotes: "it's" gives "'it$'s'".
        /// </summary>
        public string ToIECString(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return "''";
            }
            int i = 0;
            // 255 is the content limit. AddToResult never grows Length past Capacity, and the loop
            // ends once Length reaches it. An escape that no longer fits is dropped, but a later
            // single character can still go in. At 254 characters a "\r\n" is skipped and a
            // following "x" fills the last place.
            StringBuilder result = new StringBuilder(255);
            bool isLenLimitNotReached = true;

            do
            {
                string sec;
                int usedSymbols;
                if (StringEscapeSequenceHelper.TryEscapeAtPos(text, i, out sec, out usedSymbols))
                {
                    isLenLimitNotReached = AddToResult(result, sec);
                    i += usedSymbols;
                }
                else
                {
                    char ch = text[i];
                    isLenLimitNotReached = AddToResult(result, ch);
                    i++;
                }
                
            } while (i < text.Length & isLenLimitNotReached);

            return String.Format("'{0}'", result.ToString());
        }


        /// <summary>
        /// Quoted text whose inside holds only valid escapes is kept as is. Anything else is
        /// escaped and quoted again: "'ab'" stays, "ab" gives "'ab'" and "'a'b'" gives
        /// "'$'a$'b$''".
        /// </summary>
        public string StringToIECConstantExpressoin(string value)
        {
            if (!IsConstExpression(value))
                return ToIECString(value);

            return value;
        }

        /// <summary>
        /// Only the characters between the outer quotes are checked. After a recognized escape, i++
        /// skips one more character, so the second '$' of "$$" or the quote of "$'" is not read as
        /// bare. The last digit of "$0A" is checked alone and passes.
        /// </summary>
        static bool IsConstExpression(string value)
        {
            if (value == null || !value.StartsWith("'") || !value.EndsWith("'"))
                return false;

            for (int i = 1; i < value.Length - 1; i++)
            {
                if (StringEscapeSequenceHelper.EscapeAtPos(value, i))
                    i++;
                else if (StringEscapeSequenceHelper.NeedEscape(value, i))
                    return false;
            }

            return true;
        }

        static bool AddToResult(StringBuilder builder, string value)
        {
            if (builder.Length + value.Length <= builder.Capacity)
                builder.Append(value);

            return builder.Length < builder.Capacity;
        }

        static bool AddToResult(StringBuilder builder, char value)
        {
            if (builder.Length + 1 <= builder.Capacity)
                builder.Append(value);

            return builder.Length < builder.Capacity;
        }

        /// <summary>
        /// "TIME#" in any case becomes "T#". Substring(4) keeps the '#', so "time#5s" gives "T#5s".
        /// </summary>
        public string ToShortTimeFormat(string time)
        {
            if (String.IsNullOrWhiteSpace(time))
                return time;

            if (time.StartsWith("TIME#", StringComparison.InvariantCultureIgnoreCase))
                return "T" + time.Substring(4);

            return time;
        }

        /// <summary>
        /// "T#" is added and the value trimmed only when neither "TIME#" nor "T#" starts it in any
        /// case, so " 5s " gives "T#5s". Values that already carry a prefix come back untrimmed.
        /// </summary>
        public string ToTimeExpression(string time)
        {
            if (String.IsNullOrWhiteSpace(time))
                return time;

            if (!time.StartsWith("TIME#", StringComparison.InvariantCultureIgnoreCase) && !time.StartsWith("T#", StringComparison.InvariantCultureIgnoreCase))
                return "T#" + time.Trim();

            return time;
        }
    }
}
