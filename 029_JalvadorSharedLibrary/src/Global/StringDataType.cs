/*
 * Defines the STRING system type, whose values are plain text capped at 255 characters. Parsing
 * accepts any text unchanged. GetValueFromConstantExpression turns a literal into its text: it
 * drops a single quote at either end, expands dollar escapes and stops once the builder sized by
 * TYPE_SIZE is full. IsMatchType and SizeFromTypeExpression share one regex that reads a length
 * from names such as STRING[80] or STRING(80), and they accept that length only from 1 up to
 * _sizeInBytes.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary.Global
{
    public class StringDataType : SystemDataType<string>
    {
        private const string TYPE_NAME = "STRING";

        private const int TYPE_SIZE = 255;

        /// <summary>
        /// The pattern is anchored only at the start and ignores case. The opening and closing
        /// marks may each be a bracket or a parenthesis, and the size group holds one to three
        /// digits, so STRING(80) yields 80.
        /// </summary>
        static readonly Regex _validateType = new Regex(@"^STRING(\[|\()(?<size>(\d{1,3}))(\]|\))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        internal StringDataType() : base(TYPE_NAME, TryParse, TYPE_SIZE, "", "", GetTypeDescription())
        {
        }

        /// <summary>
        /// Every string is accepted unchanged, so any text counts as a valid STRING value.
        /// </summary>
        static bool TryParse(string valiue, out string parsedValue)
        {
            parsedValue = valiue;
            return true;
        }

        private static string GetTypeDescription()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(TYPE_NAME).AppendLine();
            builder.Append(Properties.Localizable.StrMaxSize_).Append(TYPE_SIZE);
            return builder.ToString();
        }

        public override string Default => MinValue;

        public override string GetValueFromConstantExpression(string text)
        {
            if (string.IsNullOrWhiteSpace(text))            
                return text;            

            // The capacity doubles as the length limit: AddToResult appends only while the content
            // fits within it, so the result never grows past 255 characters.
            StringBuilder result = new StringBuilder(TYPE_SIZE);
            int i = 0;
            bool resultAdded = false;
            // The text is non-blank here, so reading text[0] on the first pass is in range; the
            // loop ends at the end of text or as soon as an append reports the builder full.
            do
            {                
                char symbol = text[i];
                // Dollar escapes: $' gives a quote, $T a tab, $R a carriage return, $L a line
                // feed, $N CR LF and $P a form feed, and $ followed by two hex digits from 00 to
                // 1F gives that control character; the letter checks are case-sensitive.
                if (symbol == '$')
                {
                    // A dollar sign in the last position has nothing to escape and is kept as is.
                    if (i + 1 < text.Length)
                    {
                        char c = text[i + 1];
                        if (c == '\'')
                        {
                            // single quote
                            resultAdded = AddToResult(result, c);
                        }
                        else if (c == 'T')
                        {
                            resultAdded = AddToResult(result, '\t');
                        }
                        else if (c == 'R')
                        {
                            resultAdded = AddToResult(result, '\r');
                        }
                        else if (c == 'L')
                        {
                            resultAdded = AddToResult(result, '\n');
                        }
                        else if (c == 'N')
                        {
                            resultAdded = AddToResult(result, "\r\n");
                        }
                        else if (c == 'P')
                        {
                            resultAdded = AddToResult(result, '\f');
                        }
                        else if (i + 2 < text.Length)
                        {
                            // Reads the two characters after the dollar sign as hex; for $0A the
                            // value is 10, which is appended as a line feed, and i then advances 1
                            // here plus 2 below, consuming all three characters.
                            string numberValue = text.Substring(i + 1, 2);
                            int val = -1;
                            try
                            {
                                val = Convert.ToInt32(numberValue, 16);
                            }
                            catch
                            {
                                // nothing to do here
                            }

                            // Only codes 00 to 1F become a character; a failed conversion leaves
                            // val at -1, and that or any larger value appends the dollar sign
                            // instead.
                            if (0 <= val && val <= 0x1F)
                            {
                                resultAdded = AddToResult(result, (char)val);

                                // skip number symbol
                                i += 1;
                            }
                            else
                            {
                                resultAdded = AddToResult(result, symbol);
                            }
                        }
                        else
                        {
                            resultAdded = AddToResult(result, symbol);
                        }
                    }
                    else
                    {
                        resultAdded = AddToResult(result, symbol);
                    }

                    i += 2;
                    continue;
                }
                else if (symbol == '\'' && (i == 0 || i + 1 == text.Length))
                {
                    // A single quote at the first or last position is a delimiter and is dropped,
                    // so 'abc' yields abc, while a quote elsewhere is copied; setting resultAdded
                    // keeps the loop running.
                    resultAdded = true;
                    i++;
                    continue;
                }

                resultAdded = AddToResult(result, symbol);
                ++i;
            }
            while (i < text.Length & resultAdded);

            return result.ToString();
        }

        /// <summary>
        /// Checks that this instance of the <see cref="ISystemDataType"/> class corresponds to the specified name of IEC type name.
        /// </summary>
        /// <param name="typeName">Type nama for check</param>
        /// <returns>True if this instance of the <see cref="ISystemDataType"/> class corresponds to the specified name of IEC type name</returns>
        public override bool IsMatchType(string typeName)
        {
            // When the regex matches, the answer rests on the size alone: STRING[80] is accepted
            // if 80 is at most _sizeInBytes, while STRING[0] returns false without reaching the
            // base check, which handles every other name.
            if (!string.IsNullOrWhiteSpace(typeName))
            {
                var m = _validateType.Match(typeName);
                if (m.Success)
                {
                    if (int.TryParse(m.Groups["size"]?.Value, out var typeParams))
                    {
                        return (0 < typeParams) && (typeParams <= _sizeInBytes);
                    }
                }
            }

            return base.IsMatchType(typeName);
        }

        /// <summary>
        /// Gets size of type from expression value
        /// </summary>
        /// <param name="expressoin">Type exprassion</param>
        /// <returns>String length from type expression if success, else default size.</returns>
        public override string SizeFromTypeExpression(string expressoin, bool defaultValue = true)
        {
            // Regex.Match throws on a null argument, so the expression must not be null. The size
            // is returned only if it lies from 1 to _sizeInBytes; otherwise the result is
            // _sizeInBytes as text, or empty when defaultValue is false.
            var m = _validateType.Match(expressoin);
            if (m.Success)
            {
                if (int.TryParse(m.Groups["size"]?.Value, out var typeParams) && (0 < typeParams) && (typeParams <= _sizeInBytes))
                {
                    return typeParams.ToString();
                }
            }

            return defaultValue ? _sizeInBytes.ToString() : string.Empty;
        }

        /// <summary>
        /// Appends only if one more character fits within the capacity, then reports whether room
        /// remains; at length 254 the append reaches 255 and false is returned, which ends the
        /// loop.
        /// </summary>
        static bool AddToResult(StringBuilder builder, char value)
        {
            if (builder.Length + 1 <= builder.Capacity)
            {
                builder.Append(value);                
            }

            return builder.Length < builder.Capacity;
        }

        /// <summary>
        /// The string is appended whole or not at all; at length 254 a two-character CR LF does not
        /// fit, so nothing is added, and true is still returned because 254 is below 255.
        /// </summary>
        static bool AddToResult(StringBuilder builder, string value)
        {
            if (builder.Length + value.Length <= builder.Capacity)
            {
                builder.Append(value);
            }

            return builder.Length < builder.Capacity;
        }
    }
}
