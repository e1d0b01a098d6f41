/*
 * Supplies range-based text helpers and the types that reference parsing passes around. The
 * helpers trim, count a leading run of one character class, and check quoting and identifiers. The
 * types are the UIRefDetected callback, ReferenceParsedData as a pre-ordered list of spans with
 * depths, PropPath with its three optional spans, and UIRefKind. Most helpers take a start index
 * and a length in which a negative value means up to the string end. The trimming helpers narrow
 * that range through ref parameters instead of building new strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Utility class for parsing script and editing UI references and paths
    /// </summary>
    public static partial class Utilities
    {
        #region Spaces And Quotes Handling

        /// <summary>
        /// Narrows startIndex and length to exclude whitespace at both ends. For "  ab " with start
        /// 0 and length -1, length first becomes 5. The leading pass then moves start to 2 with
        /// length 3, and the trailing pass cuts the length to 2.
        /// </summary>
        public static void TrimSpaces(this string str, ref int startIndex, ref int length)
        {
            // A negative length, or one running past the string end, is replaced by the length
            // from startIndex to the string end.
            if (length < 0 || startIndex + length > str.Length)
            {
                length = str.Length - startIndex;
            }
            int i = startIndex + length;
            if (!String.IsNullOrEmpty(str))
            {
                while (startIndex < i)
                {
                    if (Char.IsWhiteSpace(str[startIndex]))
                    {
                        startIndex++;
                        length--;
                    }
                    else
                    {
                        break;
                    }
                }
                while (i > startIndex)
                {
                    if (Char.IsWhiteSpace(str[i - 1]))
                    {
                        i--;
                        length--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Does the same narrowing as TrimSpaces, but strips every repeat of c at both ends instead
        /// of whitespace: for "--a-" with '-', the range becomes start 2, length 1.
        /// </summary>
        public static void TrimChar(string str, ref int startIndex, ref int length, char c)
        {
            if (length < 0 || startIndex + length > str.Length)
            {
                length = str.Length - startIndex;
            }
            int i = startIndex + length;
            if (!String.IsNullOrEmpty(str))
            {
                while (startIndex < i)
                {
                    if (str[startIndex] == c)
                    {
                        startIndex++;
                        length--;

                    }
                    else
                    {
                        break;
                    }
                }
                while (i > startIndex)
                {
                    if (str[i - 1] == c)
                    {
                        i--;
                        length--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Removes one enclosing pair of double quotes from the range when both ends are '"'. A
        /// range that is invalid, shorter than two characters or not quoted is left untouched. Two
        /// quote characters alone become an empty range at index 1.
        /// </summary>
        public static void TrimQuotes(this string str, ref int startIndex, ref int length)
        {
            if (str == null || length < 2 || startIndex < 0
                || length < 0 || startIndex + length > str.Length)
            {
                return;
            }
            if (str[startIndex] == '"' && str[startIndex + length - 1] == '"')
            {
                startIndex++;
                length -= 2;
            }
        }

        /// <summary>
        /// Counts the non-whitespace characters at the start of the range, stopping at the first
        /// whitespace. A negative length runs to the string end, and null or empty input gives 0.
        /// The counters below follow the same pattern for their own character class.
        /// </summary>
        public static int CountNonSpaces(
            string str, int startIndex = 0, int length = -1)
        {
            int count = 0;
            int end = length >= 0 ? startIndex + length : str.Length;
            if (!String.IsNullOrEmpty(str))
            {
                while (startIndex < end)
                {
                    if (!Char.IsWhiteSpace(str[startIndex]))
                    {
                        startIndex++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// DetectScriptFunction uses this to skip whitespace before a function name, and NextArg
        /// uses it for an argument's leading margin.
        /// </summary>
        public static int CountSpaces(
            string str, int startIndex = 0, int length = -1)
        {
            int count = 0;
            int end = length >= 0 ? startIndex + length : str.Length;
            if (!String.IsNullOrEmpty(str))
            {
                while (startIndex < end)
                {
                    if (Char.IsWhiteSpace(str[startIndex]))
                    {
                        startIndex++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Char.IsDigit accepts any Unicode decimal digit, not only '0' to '9' as IsDigit below
        /// does.
        /// </summary>
        public static int CountDigits(
            string str, int startIndex = 0, int length = -1)
        {
            int count = 0;
            int end = length >= 0 ? startIndex + length : str.Length;
            if (!String.IsNullOrEmpty(str))
            {
                while (startIndex < end)
                {
                    if (Char.IsDigit(str[startIndex]))
                    {
                        startIndex++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Counts how often c repeats at the start of the range: for "%%a" and '%' the result is 2.
        /// </summary>
        public static int CountConsequtive(
            string str, char c, int start = 0, int length = -1)
        {
            int count = 0;
            int end = length >= 0 ? start + length : str.Length;
            if (!String.IsNullOrEmpty(str))
            {
                while (start < end)
                {
                    if (str[start] == c)
                    {
                        start++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Only ASCII letters, digits and underscores count, so "X1:3" from index 0 gives 2;
        /// ToNewBindingFormat uses this to measure the axis name.
        /// </summary>
        public static int CountWordChars(
            string str, int start = 0, int length = -1)
        {
            int count = 0;
            int end = length >= 0 ? start + length : str.Length;
            if (!String.IsNullOrEmpty(str))
            {
                while (start < end)
                {
                    char ch = str[start];
                    if ((ch >= 'A' && ch <= 'Z')
                        || (ch >= 'a' && ch <= 'z')
                        || (ch >= '0' && ch <= '9') || ch == '_')
                    {
                        start++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return count;
        }

        public static bool HasWhiteSpaces(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            for (int i = 0, ie = str.Length; i < ie; i++)
            {
                if (Char.IsWhiteSpace(str[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the range is one double-quoted string whose inner quotes all come in doubled
        /// pairs, as EscapeSpecialChars writes them: "a""b" passes and "a"b" fails. A length past
        /// the string end is clamped, and a range shorter than two characters gives false.
        /// </summary>
        public static bool IsQuotedStr(string s, int start = 0, int len = -1)
        {
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }
            int end = (len < 0 || len > s.Length - start) ? s.Length : start + len;
            if (start < 0 || end <= start)
            {
                return false;
            }
            if (end - start >= 2 && s[start] == '"' && s[end - 1] == '"')
            {
                end--;
                // lastIsQuote marks an inner quote waiting for its partner, and the next character
                // must be that partner. A quote still waiting at the end is unpaired, so false is
                // returned.
                var lastIsQuote = false;
                for (int i = start + 1; i < end; i++)
                {
                    if (lastIsQuote)
                    {
                        if (s[i] != '"')
                        {
                            return false;
                        }
                        lastIsQuote = false;
                    }
                    else
                    {
                        if (s[i] == '"')
                        {
                            lastIsQuote = true;
                        }
                    }
                }
                return !lastIsQuote;
            }
            return false;
        }

        /// <summary>
        /// True when every character in the range is a Unicode letter, digit or underscore; unlike
        /// CanBeRefPart, a leading digit is accepted. A zero length or a start outside the string
        /// gives false, and a length past the end is clamped.
        /// </summary>
        public static bool IsIdentifier(string s, int start = 0, int len = -1)
        {
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }
            if (start < 0 || start >= s.Length || len == 0)
            {
                return false;
            }
            int end = (len < 0 || len > s.Length - start) ? s.Length : start + len;
            for (int i = start; i < end; i++)
            {
                char ch = s[i];
                if (ch != '_' && !Char.IsLetterOrDigit(ch))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only ASCII letters count; accented and other Unicode letters give false.
        /// </summary>
        public static bool IsWordLetter(char ch)
        {
            return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
        }

        public static bool IsDigit(char ch)
        {
            return (ch >= '0' && ch <= '9');
        }

        #endregion

        #region UI Reference And Path Parsing
        #region *** References Detecting ***

        #region *** Location ***
        /// <summary>
        /// Implements handler to receive detected references
        /// </summary>
        /// <param name="depth">reference tree depth, 0 is root of tree</param>
        /// <param name="border">reference openning/closing char length: 0 or 1</param>
        public delegate void UIRefDetected(string str, int start, int end, int depth, int border);
        /// <summary>
        /// Holds spans found by DetectReferences, sorted by start so that each parent precedes the
        /// spans nested in it, with depth giving the nesting level. NextLeaf and Root0 rely on this
        /// pre-order.
        /// </summary>
        public class ReferenceParsedData : List<RefSpan>
        {
            public ReferenceParsedData() : base() { }
            public ReferenceParsedData(int capacity) : base(capacity) { }
            /// <summary>
            /// Enumerates only tree leaves and
            /// whole refs which are not parsed 
            /// </summary>
            public int NextLeaf(int start)
            {
                // Returns the first index after start whose following entry is not deeper, that
                // is, a span with nothing nested in it; the last entry always qualifies. Depths
                // [0, 1, 1, 0] give leaves 1, 2 and 3, and a negative start begins the search at
                // index 0.
                if (start < 0)
                {
                    start = -1;
                }
                if (Count == 0 || start >= Count)
                    return -1;
                for (int i = start + 1; i < Count; ++i)
                {
                    var depth = this[i].depth;
                    if ((i + 1 < Count ? this[i + 1].depth : int.MinValue) <= depth)
                    {
                        return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Find root node (depth == 0) for node at specified index in the list
            /// </summary>
            public int Root0(int inner)
            {
                // Walks back from inner to the nearest depth-0 entry, which in pre-order is the
                // top-level reference that contains it.
                if (Count > 0)
                {
                    for (int i = inner; i >= 0; i--)
                    {
                        if (this[i].depth == 0)
                            return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Top references count
            /// </summary>
            public int Count0
            {
                get
                {
                    // Passing a predicate selects the LINQ Count extension rather than the list's
                    // Count property.
                    return this.Count(x => x.depth == 0);
                }
            }
        }
        #endregion

        #region *** Property Path ***
        /// <summary>
        /// Encapsulates parts of reference to control's PROPERTY|TAG|VARIABLE.
        /// Path is specified as concatenation of strings separated with ':' and '.'.
        /// All items are optional, so path can be specified as:
        /// [Page:][Control.][Property|Tag|Variable]
        /// </summary>
        public struct PropPath
        {
            /// <summary>
            /// Each span holds absolute positions in the parsed string. A position of -1, as set by
            /// Reset, means the part is absent. A part that is present with length 0, like the page
            /// in ":Btn", is an empty name.
            /// </summary>
            public Span page;
            public Span control;
            public Span property;
            public void Reset()
            {
                page._pos = control._pos = property._pos = -1;
                page._length = control._length = property._length = 0;
            }
            /// <summary>
            /// The Split methods return an empty string for an absent or empty part, so callers
            /// need no position check first.
            /// </summary>
            public string SplitPage(string s)
            {
                if (page._length <= 0) return string.Empty;
                return page.Substring(s);
            }
            public string SplitControl(string s)
            {
                if (control._length <= 0) return string.Empty;
                return control.Substring(s);
            }
            public string SplitProperty(string s)
            {
                if (property._length <= 0) return string.Empty;
                return property.Substring(s);
            }
            /// <summary>
            /// Returns the text from the page start, or from the control start when there is no
            /// page, through the later of the two ends: "P1:Btn" for "P1:Btn.Text". With
            /// removeEmptyPagePrefix, the leading ':' of an empty page is dropped, so ":Btn.Text"
            /// gives "Btn" instead of ":Btn".
            /// </summary>
            public string SplitPageAndControl(string s, bool removeEmptyPagePrefix = false)
            {
                int e = Math.Max(page.End, control.End);
                if (e >= 0)
                {
                    int pos = page._pos;
                    if (pos < 0)
                        pos = control._pos;
                    if (pos >= 0)
                    {
                        if (removeEmptyPagePrefix && pos < e - 1 && s[pos] == ':' && s[pos + 1] != '.')
                        {
                            // skip ':' at empty page name like ':ControlName.PropertyName'
                            pos++;
                        }
                        return s.Substring(pos, e - pos);
                    }
                }
                return string.Empty;
            }
        }
        #endregion

        #region *** UIRefKind ***
        /// <summary>
        /// IdentifyUIReferenceKind returns None when a syntax check fails and Complex for a body
        /// holding a '{'. Otherwise it returns Page, Control, Property or Global according to the
        /// separators found. DetectUIReferenceAt also returns Complex when nested spans are found.
        /// </summary>
        public enum UIRefKind
        {
            None,
            Page,
            Control,
            Property,
            Global,
            Complex,
            PageAndControl      // this build's own value (a control named with its page)
        }
        #endregion
        #endregion // References Detecting

        #region *** Paths Parsing ***
        #endregion // Paths Parsing
        #endregion // UI Reference And Path Parsing

        #region Collection
        #endregion // Collections

        #region Quoted String Handling
        #endregion // Quoted String Handling
    }
}
