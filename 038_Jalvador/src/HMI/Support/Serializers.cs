/*
 * Converts colors, fonts, sizes, paddings and cell locations to invariant-culture strings and
 * parses such strings back. The parsers share one number reader, TryParseInt32, which skips
 * leading whitespace and takes a '#' or '$' prefix as hex. The unsigned, short, bool and color
 * parsers are built on it, and TryParseInt64 repeats its logic for 64-bit values. Malformed text
 * is reported by a false return with a zero or default result. The font parser falls back to
 * Tahoma 8.25 Regular for any part the text leaves out.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    public class Serializers
    {
        /// <summary>
        /// Separates face, size and style in font text; it matches the colons written by
        /// SerializeFont, so that output parses back.
        /// </summary>
        private const char FONT_SPEC_SEPARATOR = ':';

        #region Serializers

        /// <summary>
        /// Writes all four ARGB bytes as eight hex digits, e.g. Color.Red becomes #FFFF0000;
        /// because eight digits are written, TryParseColor keeps the alpha instead of forcing it
        /// opaque.
        /// </summary>
        public static string SerializeColor(Color c)
        {
            return "#" + c.ToArgb().ToString("X8");
        }

        public static string SerializeFont(Font font)
        {
            // Produces e.g. Tahoma:8.25:1 for bold Tahoma 8.25; the invariant culture keeps the
            // decimal point a '.', which the invariant float.Parse in TryParseFont expects, and
            // ParseFontStyle accepts the numeric style back.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", font.Name, font.Size, (int)font.Style);
        }

        public static string SerializeSize(Size size)
        {
            // Gives e.g. 640 x 480, which TryParseSize reads back since 'x' is one of its
            // separators.
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", size.Width, size.Height);
        }

        public static string SerializeSize(Size size, char delimiter)
        {
            // Round-trips through TryParseSize only when delimiter is 'x', 'X', ',' or '-'.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", size.Width, delimiter, size.Height);
        }

        public static string SerializePadding(Padding value, char delimiter)
        {
            // Order is Left, Top, Right, Bottom; index 4 puts the delimiter between each pair,
            // e.g. 1,2,3,4 with ','.
            return string.Format(CultureInfo.InvariantCulture, "{0}{4}{1}{4}{2}{4}{3}", value.Left, value.Top, value.Right, value.Bottom, delimiter);
        }

        public static string SerializeCellLocation(CellLocation value, char delimiter)
        {
            // Order is Row, Column, RowSpan, ColumnSpan, joined by delimiter.
            return string.Format(CultureInfo.InvariantCulture, "{0}{4}{1}{4}{2}{4}{3}", value.Row, value.Column, value.RowSpan, value.ColumnSpan, delimiter);
        }
        #endregion

        #region Deserializers -- can throw an exception, if data is not correct

        // NOTE: negative length: use length of value string
        public static bool TryParseInt32(string value, int start, int length, out int result)
        {
            // Parses value[start..start+length) as an int, skipping leading whitespace; value must
            // be non-null because its length is read before the try block. Zero length fails at
            // once.
            if (length == 0)
            {
                result = 0;
                return false;
            }

            if (length < 0)
                length = value.Length - start;

            int firstCharIndex = start;
            // Clamps the end to the string, so start 2 and length 50 on a 5-char string read only
            // indexes 2 to 4.
            int lastCharIndex = Math.Min(start + length, value.Length);

            // jump after all leading spaces
            while (firstCharIndex < lastCharIndex && Char.IsWhiteSpace(value[firstCharIndex]))
                firstCharIndex++;

            // Blank text, or a start at or past the end, fails with result 0.
            if (firstCharIndex >= lastCharIndex)
            {
                result = 0;
                return false;
            }

            try
            {
                // support plc format numbers $5F2A3C1E or #5F2A3C1E for hex
                if (value[firstCharIndex] == '#' || value[firstCharIndex] == '$')
                {
                    firstCharIndex++;	// we want to know only about the first value char
                    // With AllowHexSpecifier only hex digits may follow the prefix, and eight
                    // digits fill the int's bits, so $7F gives 127 and #FFFFFFFF gives -1; a
                    // trailing space or a sign makes Parse throw.
                    result = int.Parse(value.Substring(firstCharIndex, lastCharIndex - firstCharIndex), NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    char c = value[firstCharIndex];
                    // A decimal number must start with a digit or sign, so text like abc fails
                    // here without an exception.
                    if (Char.IsNumber(c) || c == '-' || c == '+')
                    {
                        // Uses the current culture's default integer style, so trailing whitespace
                        // is allowed and values beyond the int range throw into the catch below.
                        result = int.Parse(value.Substring(firstCharIndex, lastCharIndex - firstCharIndex));
                    }
                    else
                    {
                        result = 0;
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                // Overflow and malformed digits end here as a plain false with result 0.
                result = 0;
                return false;
            }
        }

        public static bool TryParseInt64(string value, out long result)
        {
            // Mirrors TryParseInt32 over the whole string, and null or empty text returns false
            // here.
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return false;
            }

            int firstCharIndex = 0;
            int lastCharIndex = value.Length;

            // jump after all leading spaces
            while (firstCharIndex < lastCharIndex && Char.IsWhiteSpace(value[firstCharIndex]))
                firstCharIndex++;

            if (firstCharIndex >= lastCharIndex)
            {
                result = 0;
                return false;
            }

            try
            {
                // support plc format numbers $5F2A3C1E or #5F2A3C1E for hex
                if (value[firstCharIndex] == '#' || value[firstCharIndex] == '$')
                {
                    firstCharIndex++;	// we want to know only about the first value char
                    // Up to sixteen hex digits fill the long's bits, e.g. #FFFFFFFFFFFFFFFF gives
                    // -1.
                    result = long.Parse(value.Substring(firstCharIndex), NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    char c = value[firstCharIndex];
                    if (Char.IsNumber(c) || c == '-' || c == '+')
                    {
                        // Parses the original string; long.Parse also accepts the leading
                        // whitespace skipped above.
                        result = long.Parse(value);
                    }
                    else
                    {
                        result = 0;
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseUInt32(string value, out uint result)
        {
            int iResult;
            if (TryParseInt32(value, 0, -1, out iResult))
            {
                // Reinterprets the bits, so -1 and #FFFFFFFF both give 4294967295, while the
                // decimal text 4294967295 overflows int and fails in TryParseInt32.
                result = unchecked((uint)iResult);
                return true;
            }
            else
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseUInt64(string value, out ulong result)
        {
            long iResult;
            if (TryParseInt64(value, out iResult))
            {
                // Same bit reinterpretation, so -1 gives ulong.MaxValue.
                result = unchecked((ulong)iResult);
                return true;
            }
            else
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseShort(string value, out short result)
        {
            int iResult;
            if (TryParseInt32(value, 0, -1, out iResult))
            {
                // Outside a checked context the cast keeps the low 16 bits, e.g. 65535 becomes -1
                // and 70000 becomes 4464.
                result = (short)iResult;
                return true;
            }
            else
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseUShort(string value, out ushort result)
        {
            int iResult;
            if (TryParseInt32(value, 0, -1, out iResult))
            {
                // Without a checked context the cast keeps the low 16 bits, so -1 becomes 65535.
                result = (ushort)iResult;
                return true;
            }
            else
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseBool(string value, out bool result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = false;
                return false;
            }

            // True and False match in any letter case; other text falls back to an integer where
            // any nonzero value is true, e.g. 0 is false, 5 or #1 is true, and yes fails.
            if (string.Compare(value, bool.TrueString, StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = true;
                return true;
            }
            else if (string.Compare(value, bool.FalseString, StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = false;
                return true;
            }
            else
            {
                int iResult;
                if (TryParseInt32(value, 0, -1, out iResult))
                {
                    result = (iResult != 0);
                    return true;
                }
            }

            result = false;
            return false;
        }

        public static bool TryParseColor(string value, out Color c)
        {
            int numValue = 0;
            // Color text uses the int number format, typically hex such as #FF0000; unparsable
            // text yields Color.Black and false.
            if (!TryParseInt32(value, 0, -1, out numValue))
            {
                c = Color.Black;
                return false;
            }

            // check if should force alpha
            int valueStart = Utilities.CountSpaces(value, 0, value.Length);
            // A hex value of at most six digits carries no alpha byte, so 0xFF is ORed in: #FF0000
            // becomes opaque red 0xFFFF0000, while #80FF0000 keeps its 0x80 alpha. Decimal text is
            // never forced, so 255 gives alpha 0.
            if (Utilities.IsHexPrefix(value[valueStart]) && Utilities.CountNonSpaces(value, valueStart + 1, value.Length - valueStart - 1) < 7)
                numValue |= unchecked((int)0xFF000000);	// force alpha to maximum unless it's already defined

            c = Color.FromArgb(numValue);
            return true;
        }

        public static bool TryParseSize(string value, ref Size size)
        {
            // Splitting also on '-' means a negative dimension such as -5 x 3 yields three parts
            // and is rejected; any count other than two fails.
            string[] parts = value.Split('x', ',', 'X', '-');
            if (parts.Length != 2)
                return false;

            try
            {
                int width = int.Parse(parts[0].Trim());
                int height = int.Parse(parts[1].Trim());
                // Size is written only after both numbers parse, so on any failure the caller's
                // Size stays unchanged.
                size.Width = width;
                size.Height = height;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryParseCellLocation(string s, ref CellLocation result)
        {
            try
            {
                result = CellLocation.FromString(s);
                return true;
            }
            catch
            {
                // Any exception from CellLocation.FromString ends here; result is reset with
                // setEmpty, so the caller's prior value is cleared.
                result.setEmpty();
                return false;
            }
        }

        #region Font parsing
        public static bool TryParseFont(string value, out Font f)
        {
            if (string.IsNullOrEmpty(value))
            {
                f = null;
                return false;
            }

            string faceName;
            float fontSize;
            FontStyle style;

            if (!TryParseFont(value, FONT_SPEC_SEPARATOR, out faceName, out fontSize, out style))
            {
                f = null;
                return false;
            }
            // Obtains the Font through FontCache.GetFont instead of constructing one here.
            f = Jalvador.HMI.Support.FontCache.GetFont(faceName, fontSize, style, false);

            return true;
        }

        public static bool TryParseFont(string value, char separator, out string faceName, out float size, out FontStyle style)
        {
            if (string.IsNullOrEmpty(value))
            {
                size = 0f;
                faceName = null;
                style = FontStyle.Regular;
                return false;
            }

            // Defaults for parts the text leaves out, e.g. Arial alone gives Arial 8.25 Regular.
            string newFontFaceName = "Tahoma";
            float newFontSize = 8.25f;
            FontStyle newFontStyle = FontStyle.Regular;

            // Only the whole text is trimmed, so spaces next to a separator stay in the face name.
            string[] parts = value.Trim().Split(separator);
            if (parts.Length > 0)
            {
                try
                {
                    // parts[0] - face
                    // parts[1] - size
                    // parts[2] - style
                    newFontFaceName = parts[0];

                    if (parts.Length > 1)
                    {
                        try
                        {
                            // A second part that is not a number is taken as a style, so
                            // Arial:Bold gives Arial 8.25 Bold; a third part would then override
                            // that style.
                            newFontSize = float.Parse(parts[1], CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            newFontStyle = ParseFontStyle(parts[1]);
                        }
                    }

                    if (parts.Length > 2)
                         newFontStyle = ParseFontStyle(parts[2]);
                }
                catch (Exception ex)
                {
                    // A style ParseFontStyle rejects, e.g. Arial:10:XYZ, lands here, and the whole
                    // parse fails with a null face and zero size.
                    Console.WriteLine(ex.Message);
                    size = 0f;
                    faceName = null;
                    style = FontStyle.Regular;
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Invalid font format {0}", value);
                size = 0f;
                faceName = null;
                style = FontStyle.Regular;
                return false;
            }

            faceName = newFontFaceName;
            size = newFontSize;
            style = newFontStyle;
            return true;
        }

        /// <summary>
        /// Tries four forms in order: an enum name or numeric text, '|'-joined names, a plain
        /// integer, then letter codes; the first that succeeds wins.
        /// </summary>
        private static FontStyle ParseFontStyle(string value)
        {
            //
            // allow to specify the style using its numeric value or
            // a string like "RIB" or by using enumerated values
            // separated with "|", i.e.
            //      Italic | Bold
            //
            FontStyle newStyle;

            // value can specify the enumerated style (e.g."Italic | Bold")
            // or numeric value
            try { return (FontStyle)Enum.Parse(typeof(FontStyle), value, true); }
            catch {}

            // Joins names such as Italic | Bold by OR; a name that fails stops the loop and keeps
            // the styles read so far, so Bold|Foo gives Bold. A '|' at index 0 skips this branch.
            if (value.IndexOf('|') > 0)
            {
                newStyle = FontStyle.Regular;
                try
                {
                    string[] parts = value.Split('|');
                    for (int i = 0; i < parts.Length; i++)
                        newStyle |= (FontStyle)Enum.Parse(typeof(FontStyle), parts[i], true);
                }
                catch
                {
                }
                return newStyle;
            }

            // or try to parse the style as a number
            try { return (FontStyle)int.Parse(value); }
            catch {}

            // or just parse it as "RIBU"
            newStyle = FontStyle.Regular;
            // Letters are case-insensitive, so bi gives Bold | Italic; any other character,
            // including a space, throws, which TryParseFont turns into a failed parse.
            foreach (char c in value)
            {
                switch (Char.ToUpper(c, CultureInfo.InvariantCulture))
                {
                case 'R':
                    break;
                case 'I':
                    newStyle |= FontStyle.Italic;
                    break;
                case 'B':
                    newStyle |= FontStyle.Bold;
                    break;
                case 'U':
                    newStyle |= FontStyle.Underline;
                    break;
                case 'S':
                    newStyle |= FontStyle.Strikeout;
                    break;
                default:
                    throw new ArgumentException("Value cannot be parsed to FontStyle: " + value);
                }
            }

            // An empty part reaches here with no letters and gives Regular, e.g. the style of
            // Arial:10: .
            return newStyle;
        }
        #endregion
        #endregion
    }
}
