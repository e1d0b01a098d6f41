using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Helpers of the HMI runtime: scanning expression text by start/length spans, colours,
    /// windows and files.
    /// </summary>
    public static class Utilities
    {
        #region Expression text

        static int SpanEnd(string str, int start, int length)
        {
            return (length < 0 || start + length > str.Length) ? str.Length : start + length;
        }

        /// <summary>
        /// Narrows the span by the white space at both ends.
        /// </summary>
        public static void TrimSpaces(string str, ref int start, ref int length)
        {
            if (String.IsNullOrEmpty(str))
                return;
            int end = SpanEnd(str, start, length);
            while (start < end && Char.IsWhiteSpace(str[start]))
                start++;
            while (end > start && Char.IsWhiteSpace(str[end - 1]))
                end--;
            length = end - start;
        }

        /// <summary>
        /// Narrows the span by the given character at both ends.
        /// </summary>
        public static void TrimChar(string str, ref int start, ref int length, char c)
        {
            if (String.IsNullOrEmpty(str))
                return;
            int end = SpanEnd(str, start, length);
            while (start < end && str[start] == c)
                start++;
            while (end > start && str[end - 1] == c)
                end--;
            length = end - start;
        }

        /// <summary>
        /// Narrows the span by white space and the brackets or quotes around a reference name,
        /// e.g. " ['Name'] " becomes "Name".
        /// </summary>
        public static void TrimRefBorders(string str, ref int start, ref int length)
        {
            TrimSpaces(str, ref start, ref length);
            if (length >= 2 && str[start] == '[' && str[start + length - 1] == ']')
            {
                start++;
                length -= 2;
                TrimSpaces(str, ref start, ref length);
            }
            if (length >= 2 && (str[start] == '\'' || str[start] == '"') && str[start + length - 1] == str[start])
            {
                start++;
                length -= 2;
            }
        }

        /// <summary>Number of white space characters from start.</summary>
        public static int CountSpaces(string str, int start, int length)
        {
            int end = SpanEnd(str, start, length);
            int i = start;
            while (i < end && Char.IsWhiteSpace(str[i]))
                i++;
            return i - start;
        }

        /// <summary>Number of non-white-space characters from start.</summary>
        public static int CountNonSpaces(string str, int start, int length)
        {
            int end = SpanEnd(str, start, length);
            int i = start;
            while (i < end && !Char.IsWhiteSpace(str[i]))
                i++;
            return i - start;
        }

        /// <summary>Number of decimal digits from start.</summary>
        public static int CountDigits(string str, int start, int length)
        {
            int end = SpanEnd(str, start, length);
            int i = start;
            while (i < end && Char.IsDigit(str[i]))
                i++;
            return i - start;
        }

        /// <summary>Letters, digits and '_' make up words.</summary>
        public static bool IsWordChar(char c)
        {
            return Char.IsLetterOrDigit(c) || c == '_';
        }

        public static bool IsHexPrefix(char c)
        {
            return c == '$';
        }

        /// <summary>
        /// Length of the word (keyword or name) at start.
        /// </summary>
        public static int GetKeywordLength(string str, int start, int length)
        {
            int end = SpanEnd(str, start, length);
            int i = start;
            while (i < end && IsWordChar(str[i]))
                i++;
            return i - start;
        }

        /// <summary>
        /// True when the text at start is the word: the characters match and no word character
        /// follows them.
        /// </summary>
        public static bool MatchWord(string str, int start, string word, StringComparison comparison)
        {
            if (str == null || start < 0 || start + word.Length > str.Length)
                return false;
            if (String.Compare(str, start, word, 0, word.Length, comparison) != 0)
                return false;
            int next = start + word.Length;
            return next >= str.Length || !IsWordChar(str[next]) || !IsWordChar(word[word.Length - 1]);
        }

        /// <summary>
        /// Position of the first occurrence of sub in the span, ignoring case and quoted text,
        /// or -1.
        /// </summary>
        public static int MatchSubString(string str, string sub, int start, int length)
        {
            int end = SpanEnd(str, start, length);
            for (int i = start; i + sub.Length <= end; i++)
            {
                if (str[i] == '"')
                {
                    int close = str.IndexOf('"', i + 1, end - i - 1);
                    if (close < 0)
                        return -1;
                    i = close;
                    continue;
                }
                if (String.Compare(str, i, sub, 0, sub.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// From an opening '(' (or from just after it) the position of the matching ')', or -1.
        /// With skipQuoted, brackets inside "..." do not count.
        /// </summary>
        public static int MatchBracket(string str, int start, int length, bool skipQuoted)
        {
            int end = SpanEnd(str, start, length);
            int level = (start < end && str[start] == '(') ? 0 : 1;
            for (int i = start; i < end; i++)
            {
                char c = str[i];
                if (skipQuoted && c == '"')
                {
                    int close = str.IndexOf('"', i + 1, end - i - 1);
                    if (close < 0)
                        return -1;
                    i = close;
                }
                else if (c == '(')
                {
                    level++;
                }
                else if (c == ')')
                {
                    if (--level == 0)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the first comma of the span that is outside any nested brackets (and,
        /// with skipQuoted, outside quotes), or -1.
        /// </summary>
        public static int MatchCommaInBracket(string str, int start, int length, bool skipQuoted)
        {
            int end = SpanEnd(str, start, length);
            int level = 0;
            for (int i = start; i < end; i++)
            {
                char c = str[i];
                if (skipQuoted && c == '"')
                {
                    int close = str.IndexOf('"', i + 1, end - i - 1);
                    if (close < 0)
                        return -1;
                    i = close;
                }
                else if (c == '(' || c == '[')
                {
                    level++;
                }
                else if (c == ')' || c == ']')
                {
                    level--;
                }
                else if (c == ',' && level == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits the span at every separator; the result holds a start and a length per part.
        /// expectedParts only sizes the result.
        /// </summary>
        public static int[] Split(string str, int start, int length, char separator, int expectedParts)
        {
            int end = SpanEnd(str, start, length);
            List<int> parts = new List<int>(Math.Max(expectedParts, 1) * 2);
            int partStart = start;
            for (int i = start; i <= end; i++)
            {
                if (i == end || str[i] == separator)
                {
                    parts.Add(partStart);
                    parts.Add(i - partStart);
                    partStart = i + 1;
                }
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Reads the item from start up to the separator (or the end); returns where the next item
        /// starts, or -1 when nothing is left. With trim the item loses its outer white space.
        /// </summary>
        public static int NextSubString(string str, int start, int end, char separator, bool trim, out string item)
        {
            item = null;
            if (str == null)
                return -1;
            if (end < 0 || end > str.Length)
                end = str.Length;
            if (start < 0 || start >= end)
                return -1;
            int sep = str.IndexOf(separator, start, end - start);
            int itemEnd = sep < 0 ? end : sep;
            item = str.Substring(start, itemEnd - start);
            if (trim)
                item = item.Trim();
            return sep < 0 ? end : sep + 1;
        }

        /// <summary>
        /// Number of elements of a separated list; an empty text has none.
        /// </summary>
        public static int GetElementCount(string content, string separator)
        {
            if (String.IsNullOrEmpty(content))
                return 0;
            if (String.IsNullOrEmpty(separator))
                return 1;
            return content.Split(new string[] { separator }, StringSplitOptions.None).Length;
        }

        /// <summary>
        /// The element at the zero-based index of a separated list, or null when there is none.
        /// </summary>
        public static string GetElement(string content, string separator, int index)
        {
            if (content == null || index < 0)
                return null;
            string[] items = String.IsNullOrEmpty(separator) ? new string[] { content } : content.Split(new string[] { separator }, StringSplitOptions.None);
            return index < items.Length ? items[index] : null;
        }

        /// <summary>
        /// Converts a value to the type of the given type code (used to bring two operands to
        /// the wider of their types).
        /// </summary>
        public static object ChangeType(object value, TypeCode typeCode)
        {
            if (value == null)
                return null;
            if (typeCode == TypeCode.String)
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, typeCode, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static int CountOfType<T>(IEnumerable items)
        {
            int count = 0;
            if (items != null)
            {
                foreach (object o in items)
                {
                    if (o is T)
                        count++;
                }
            }
            return count;
        }

        #endregion

        #region Colours

        /// <summary>Brightness from 0 (black) to 1 (white).</summary>
        public static float GetBrightness(Color c)
        {
            return c.GetBrightness();
        }

        public static Color GetDarkerColor(float factor, Color c)
        {
            return Color.FromArgb(c.A, (int)(c.R * factor), (int)(c.G * factor), (int)(c.B * factor));
        }

        /// <summary>Moves each channel towards white by the factor.</summary>
        public static Color GetLighterColor(float factor, Color c)
        {
            return Color.FromArgb(c.A,
                (int)(c.R + (255 - c.R) * factor),
                (int)(c.G + (255 - c.G) * factor),
                (int)(c.B + (255 - c.B) * factor));
        }

        /// <summary>
        /// ratio of c1 and the rest of c2.
        /// </summary>
        public static Color BlendColors(Color c1, Color c2, float ratio)
        {
            float r = Math.Max(0f, Math.Min(1f, ratio));
            return Color.FromArgb(
                (int)(c1.A * r + c2.A * (1 - r)),
                (int)(c1.R * r + c2.R * (1 - r)),
                (int)(c1.G * r + c2.G * (1 - r)),
                (int)(c1.B * r + c2.B * (1 - r)));
        }

        /// <summary>
        /// A colour that stands out from c: darker by darkFactor on a light colour, lighter by
        /// lightFactor on a dark one.
        /// </summary>
        public static Color GetDestinguishableColor(float darkFactor, float lightFactor, Color c)
        {
            return c.GetBrightness() > 0.5f ? GetDarkerColor(darkFactor, c) : GetLighterColor(lightFactor, c);
        }

        /// <summary>
        /// A shade of c moved by deviation away from the given brightness (of the text drawn on
        /// it), so that the text stays readable.
        /// </summary>
        public static Color GetBColorBetween(Color c, float brightness, float deviation)
        {
            return brightness > 0.5f ? GetDarkerColor(1f - deviation, c) : GetLighterColor(deviation, c);
        }

        #endregion

        #region Windows

        public static bool IsWindowVisible(Control c)
        {
            return c != null && c.IsHandleCreated && c.Visible && IsWindowVisible(c.Handle);
        }

        public static bool IsWindowVisible(IntPtr hwnd)
        {
            Control c = Control.FromHandle(hwnd);
            if (c != null)
            {
                for (; c != null; c = c.Parent)
                {
                    if (!c.Visible)
                        return false;
                }
                return true;
            }
            return hwnd != IntPtr.Zero;
        }

        public static void SetWindowVisible(Control c, bool visible)
        {
            if (c != null)
                c.Visible = visible;
        }

        public static T GetParent<T>(this Control c) where T : Control
        {
            for (Control p = c != null ? c.Parent : null; p != null; p = p.Parent)
            {
                T t = p as T;
                if (t != null)
                    return t;
            }
            return null;
        }

        /// <summary>The control and all controls inside it.</summary>
        public static IEnumerable<Control> GetControlList(Control root)
        {
            if (root == null)
                yield break;
            yield return root;
            foreach (Control child in root.Controls)
            {
                foreach (Control c in GetControlList(child))
                    yield return c;
            }
        }

        public static void CenterForm(Form form)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(area.Left + (area.Width - form.Width) / 2, area.Top + (area.Height - form.Height) / 2);
        }

        /// <summary>
        /// Copies text to the clipboard; a busy clipboard is not an error.
        /// </summary>
        public static void ClipboardSafeCopyText(string text)
        {
            try
            {
                Clipboard.SetDataObject(text ?? string.Empty, true);
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("Clipboard copy failed: " + e.Message);
            }
        }

        #endregion

        #region Files and other

        /// <summary>
        /// The 16-bit CRC of a file's contents, as the controller computes it; false when the
        /// file cannot be read.
        /// </summary>
        public static bool CalculateFileCrc(string fileName, out UInt16 crc)
        {
            crc = 0;
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    crc = Jalvador.CommunicationsLibrary.CRC16.Compute(fs);
                }
                return true;
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("Cannot calculate CRC of {0}: {1}", fileName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// A development build has a revision number of zero.
        /// </summary>
        public static bool IsDevelopmentBuild(Version version)
        {
            return version != null && version.Revision == 0;
        }

        /// <summary>
        /// Creates an object of T in another application domain and returns its proxy.
        /// </summary>
        public static T CreateInstanceCrossDomain<T>(AppDomain domain)
        {
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        #endregion
    }
}
