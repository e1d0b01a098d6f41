using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Text;
using ICSharpCode.AvalonEdit.Document;
using System.Reflection;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Interfaces;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// 
    /// </summary>
    public class Parser_BAS
    {
        #region with own parsers pool
        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class ParserObjectsPool<T> where T : new()
        {
            #region COnstructor
            /// <summary>
            /// 
            /// </summary>
            /// <param name="initialCapacity"></param>
            public ParserObjectsPool(int initialCapacity)
            {
                // Fills the free list with initialCapacity newly constructed objects, so the first
                // requests reuse them instead of allocating; the new() constraint on T is what
                // allows this.
                _pool = new List<T>(initialCapacity);
                for (int i = 0; i < initialCapacity; i++)
                {
                    _pool.Add(new T());
                }

                // Holds a reference to each object while it is lent out; Request adds to it and
                // Free removes from it.
                _requested = new List<T>(initialCapacity);
            }
            #endregion // Constructor

            #region Public methods
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public T Request()
            {

                // Request never fails: it takes a free object when there is one, otherwise the
                // pool grows by constructing a new one. Either way the object is recorded as lent
                // before it is returned.
                if (_pool.Count > 0)
                {

                    // The free list is used as a queue: objects are lent from the front, and Free
                    // appends returned ones at the back.
                    T parser = _pool.First();
                    _requested.Add(parser);
                    _pool.RemoveAt(0);
                    return parser;
                }
                else
                {
                    T parser = new T();
                    _requested.Add(parser);
                    return parser;
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="used"></param>
            public void Free(T used)
            {
                // Free moves the object from the lent list back to the free list. Callers are
                // expected to return each requested object exactly once; a second Free of the same
                // object would put it in the free list twice, and two later requests would then
                // share it.
                _requested.Remove(used);
                _pool.Add(used);
            }
            #endregion // Public methods

            #region Private data
            /// <summary>
            /// 
            /// </summary>
            private List<T> _pool;
            /// <summary>
            /// 
            /// </summary>
            private List<T> _requested;
            #endregion // Private data
        }
        #endregion // with own parsers pool

        /// <summary>
        /// 
        /// </summary>
        private static ParserObjectsPool<VariableDefinitionParser> _variableParsersPool = new ParserObjectsPool<VariableDefinitionParser>(5);
        /// <summary>
        /// 
        /// </summary>
        private static ParserObjectsPool<ProgramConstantDefinitionParser> _programConstantParsersPool = new ParserObjectsPool<ProgramConstantDefinitionParser>(5);
        /// <summary>
        /// 
        /// </summary>
        private static ParserObjectsPool<FunctionDefinitionParser> _functionParsersPool = new ParserObjectsPool<FunctionDefinitionParser>(5);
        /// <summary>
        /// 
        /// </summary>
        private static ParserObjectsPool<GlobalVariableDefinitionParser> _globalParsersPool = new ParserObjectsPool<GlobalVariableDefinitionParser>(5);

        /// <summary>
        /// 
        /// </summary>
        public const string RegexEncoderCountsPerRevolution = @"\s*(?:{0}(?<ecpr_base>\d+)\s*\^\s*(?<ecpr_pow>\d+)\s*{1})|(?<ecpr_num>\d+)\s*";

        /// <summary>
        /// 
        /// </summary>
        private const string Function_Def_Word = "FUNCTION";

        #region Public Types
        /// <summary>
        /// 
        /// </summary>
        /// <param name="word"></param>
        /// <param name="isSystem"></param>
        /// <param name="pos"></param>
        /// <param name="paramScopeStart"></param>
        /// <param name="paramScopeEnd"></param>
        /// <param name="tokenEnd">
        /// 
        /// </param>
        /// <returns></returns>
        public delegate bool EnumTokenDelegate(string word, bool isSystem, int pos, int paramScopeStart, int paramScopeEnd, int tokenEnd);

        /// <summary>
        /// 
        /// </summary>
        [Flags]
        public enum Part
        {
            /// <summary>
            /// These are flag values, so callers can combine both kinds in the mask given to
            /// EnumParts and EnumPartsBackwards. Variable selects words that start with a
            /// lower-case or non-ASCII letter.
            /// </summary>
            Variable = 1,
            /// <summary>
            /// When set in the mask, the trimmed text inside VR( ... ) is reported as a part of
            /// this kind, at the position of its first non-space character.
            /// </summary>
            VR = 2,
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="part"></param>
        /// <param name="type"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public delegate bool PartFoundDelegate(string part, Part type, int pos);

        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexKeyword = new Regex(@"(|:)\s*([a-zA-Z]\w*|[\(\)])", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexKeywordReverse = new Regex(@"(|:)\s*([a-zA-Z]\w*|[\(\)])", RegexOptions.Compiled | RegexOptions.RightToLeft | RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>    
        public static readonly Regex RegexQuotedString = new Regex("\"[^\"]*\"", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexFunctionDefinition = new Regex(@"\s*FUNCTION\s+(?<function_definition>[A-Z][A-Z\d_,\s\(\)]*)\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexFunctionEnd = new Regex(@"^\s*ENDFUNC\s*?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>  
        public static readonly Regex RegexGlobalVariableDefinition = new Regex(@"\s*(GLOBAL|CONSTANT)\s+(?<global_definition>""[^""]*""\s*,\s*_?[\w0-9.$+\-*\/]*)\s*:?\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexVariableDIMDefinition = new Regex(@"(\s*(?<var_decl_type>DIM|STATIC)\s+)(?<var_definitions>[\w][\w\d_\(\),\s]*)\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexDefConstDefinition = new Regex(@"(\s*(DEFCONST)\s+_?\s*)(?<def_const>[\w][\w\d_\(\),\s]*)?\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexFunctionArgument = new Regex(@"(?<var_name>[\w][\w\d_]*)\s+AS\s+(?<var_type>[A-Z][A-Z]+)\s*(?<array_dim>\([\d,\s]+\))?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// This pattern is shared by the forward and the right-to-left operator regexes. Within the
        /// operator group, two-character operators come before their one-character prefixes, so
        /// &lt;= is not read as &lt; followed by =. The word operators MOD, OR, AND, XOR and NOT
        /// match only when no letter or underscore touches them on either side; because the regexes
        /// use IgnoreCase, lower-case spellings match too.
        /// </summary>
        private static readonly string strRegexOperatorOrSeparator = @"(?<scientific_notation>\b\d+e[\+|-]\d+\b)" +    // i.e. 1e-3 // must be checked before binary minus
                                                                     @"|" +
                                                                     @"(?<operator>:=|\<\<|\>\>|\<\>|\<=|\>=|\+|-|\*|/|=|\^|\<|\>|(?<![a-z_])(?:MOD|OR|AND|XOR|NOT)(?![a-z_]))" +
                                                                     @"|" +
                                                                     @"(?<separator>,|;|:)" +
                                                                     @"|" +
                                                                     @"(?<open_bracket>\[|\(|\{)" +
                                                                     @"|" +
                                                                     @"(?<close_bracket>\]|\)|\})";
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexOperatorOrSeparator = new Regex(strRegexOperatorOrSeparator, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexOperatorOrSeparatorReverse = new Regex(strRegexOperatorOrSeparator, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.RightToLeft);

        /// <summary>
        /// 
        /// </summary>
        private static readonly Regex RegexArithmeticalOperator = new Regex(@"(?<scientific_notation>\b\d+e[\+|-]\d+\b)" +    // i.e. 1e-3 // must be checked before binary minus
                                                                            @"|" +
                                                                            @"(?<operator>\+|-|\*|/|\^|\<\<|\>\>|(?<![a-z])(?:MOD)(?![a-z]))",
                                                                            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// 
        /// </summary>
        private static Regex _regexEncoderCountsPerRevolution = new Regex("^(?:" + string.Format(RegexEncoderCountsPerRevolution, string.Empty, string.Empty) + ")$",
                                                                          RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
       
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexComparisonOperator = new Regex(@"(?<operator>\<\>|\<=|\>=|\<|\>)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// 
        /// </summary>        
        public static readonly Regex RegexLogicalOperator = new Regex(@"(?<operator>(?:OR|AND|XOR|NOT)(?![\w]))", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// 
        /// </summary>
        public static readonly Regex RegexNotAsciiChars = new Regex(@"[^\x00-\x7F]+", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        #region Splitting Long Code Lines members
        /// <summary>
        ///
        /// </summary>
        private static Regex _regexINCLUDE = new Regex("INCLUDE\\s*\\\"(.*?)\\\"", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        #endregion
        #endregion Public Types

        #region Static data members
        /// <summary>
        /// 
        /// </summary>
        private static string[] ItemsDefinitionStatements = {"DIM",
                                                             "STATIC",
                                                             "FUNCTION",
                                                             "CONSTANT",
                                                             "GLOBAL",
                                                             "DEFCONST"};
        #endregion // Static data members

        #region Static Public methods
        /// <summary>
        /// Reformats a whole text so that each line fits a byte budget in the given encoding. If
        /// the text is longer than the limit computed for it, SplitLine first cuts it at existing
        /// underscore continuations. Each piece then goes through SplitLongLine, and the pieces are
        /// joined with CRLF. lineCount is the sum of the line counts reported for the pieces.
        /// </summary>
        public static string SplitLongLines(string text, int maxBytesPerLine, Encoding encoding, out int lineCount)
        {
            // By default the whole text is a single piece. That piece is used when the text
            // already fits, and also when computing the split throws.
            IEnumerable<string> origLines = new string[] { text };

            try
            {
                char[] chars = text.ToCharArray();
                // The limit is computed over the whole text. Only when the text is longer than
                // that does SplitLine run, so short texts go straight to SplitLongLine as one
                // piece.
                var maxCharsPerLine = IndentationStrategy_BAS_base.GetMaxCharsPerLine(chars, 0, chars.Length, maxBytesPerLine,
                                                                                      encoding);
                if (text.Length > maxCharsPerLine)
                {
                    origLines = SplitLine(text);
                }
            }
            catch (Exception ex)
            {
                // A failure while splitting at existing continuations is logged and swallowed, and
                // the unsplit text is wrapped below. Exceptions thrown later by SplitLongLine are
                // not caught here and reach the caller.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
            StringBuilder textSb = new StringBuilder();
            lineCount = 0;
            foreach (string line in origLines)
            {
                // The separator goes only between pieces, so no CRLF is added after the last one.
                if (textSb.Length > 0)
                {
                    textSb.Append("\r\n");
                }
                int lines;
                // One piece can become several lines, both because of line feeds it already
                // contains and because of breaks inserted here; lines reports the total.
                string code = SplitLongLine(line, maxBytesPerLine, encoding, out lines);
                lineCount += lines;
                textSb.Append(code);
            }

            return textSb.ToString();
        }

        /// <summary>
        /// Splits text after every underscore that begins a word and lies outside comments and
        /// strings; the underscore stays at the end of its piece. backsearchPos moves forward so
        /// each candidate is examined once, and after a split the remainder becomes currentLine
        /// with scanning restarted at 0. Example: "A = 1 + _\r\n  2" gives "A = 1 + _" and "  2";
        /// the CRLF after the underscore is dropped.
        /// </summary>
        public static List<string> SplitLine(string line)
        {
            List<string> splittedLines = new List<string>();
            string currentLine = line;
            int reversePos = -1;

            int backsearchPos = 0; // start from

            // first try to search single underscores: ...then try to reverse search for whole word (may be via backsearchPos)... if it could not be detected, then it's a literal or the string continues from _ ...
            while (!string.IsNullOrEmpty(currentLine) && backsearchPos < currentLine.Length &&
                   (reversePos = currentLine.IndexOf('_', backsearchPos)) > -1)
            {
                // is it single underscore in comment?
                int endCheckPos;
                // An underscore after a ' (checked from the start of the remaining text) or inside
                // a string on its own line is not a split point, so scanning resumes one character
                // after it.
                if (IsInComment(currentLine, 0, reversePos) || IsInQuotedString(currentLine, reversePos, out endCheckPos))
                {
                    backsearchPos = reversePos + 1;
                    // An underscore that was skipped as the last character leaves nothing more to
                    // scan.
                    if (backsearchPos >= currentLine.Length) break;
                    continue;
                }

                int wordStart, wordLength;
                // GetWordAtPos treats '_' as a word character, so in MY_VAR the word starts at M,
                // not at the underscore, and the whole word is skipped. Only an underscore that
                // starts its word is a split point.
                if (GetWordAtPos(currentLine, reversePos, out wordStart, out wordLength))
                {
                    if (wordStart == reversePos)
                    {
                        // get the rest of the sting from next pos
                        int start = reversePos + 1;
                        int end = start;
                        // Looks past the underscore, skipping whitespace. A line feed, or any
                        // other code, leaves the cut right after the underscore. A ' instead keeps
                        // the comment on the same piece, up to the end of the comment's line.
                        for (int pos = start; pos < currentLine.Length; pos++)
                        {
                            char ch = currentLine[pos];
                            if (ch == '\n')
                                break; // break it, to continue processing in outer cycle
                            if (char.IsWhiteSpace(ch))
                                continue;
                            // if the continious text is a comment, let's keep the comment sign and make the comment large again
                            if (ch == '\'')
                            {
                                // For a trailing comment the piece runs to the next LF (or to the
                                // end of the text), and the remainder starts after that LF, so the
                                // comment stays with the line it was written on.
                                int commentEnd = currentLine.IndexOf('\n', pos);
                                if (commentEnd < 0)
                                {
                                    end = currentLine.Length;
                                    start = end;
                                }
                                else
                                {
                                    end = commentEnd;
                                    start = commentEnd + 1;
                                    // A CR before the LF is left out of the piece, so pieces carry
                                    // no line-break characters.
                                    if (commentEnd > 0 && currentLine[commentEnd - 1] == '\r')
                                    {
                                        end--;
                                    }
                                }
                                break;
                            }
                            break;
                        }
                        // ... and split regularly before _
                        splittedLines.Add(currentLine.Substring(0, end));
                        // ... then cut the current line
                        if (start < currentLine.Length)
                        {
                            // The text after the cut becomes the new text to scan, starting from
                            // its beginning.
                            currentLine = currentLine.Substring(start);
                            backsearchPos = 0;
                            // try to remove the line carriage and the rest till the line end
                            int i = currentLine.IndexOf("\n");
                            if (i >= 0)
                            {
                                bool removeThatTrash = true;
                                string strTrashAfterLineCarriage = currentLine.Substring(0, i);
                                for (int j = 0; j < strTrashAfterLineCarriage.Length; j++)
                                {
                                    if (!char.IsWhiteSpace(strTrashAfterLineCarriage[j]))
                                    {
                                        removeThatTrash = false;
                                        break;
                                    }
                                }
                                // If nothing but whitespace (typically the CR) precedes the first
                                // LF of the remainder, that line break belongs to the continuation
                                // and is dropped together with it. Otherwise the remainder is kept
                                // as it is.
                                if (removeThatTrash || i == 0)
                                {
                                    currentLine = currentLine.Substring(i + 1);
                                }
                            }
                        }
                        else
                        {
                            // The underscore, or the comment after it, reached the end of the
                            // text, so nothing remains.
                            currentLine = string.Empty;
                        }
                    }
                    else
                    {
                        // The underscore is inside a longer word, so scanning resumes after that
                        // word.
                        backsearchPos = wordStart + wordLength;
                    }
                }
                else
                {
                    // No word was found at the underscore, for example when its run of word
                    // characters begins with a digit, so scanning moves on by one character.
                    backsearchPos = reversePos + 1;
                }
            }

            // Whatever follows the last split (or the whole text, when there was no split) becomes
            // the final piece.
            if (currentLine.Length > 0)
            {
                splittedLines.Add(currentLine);
            }

            // This guarantees at least one element: an empty input comes back as a list holding
            // that input.
            if (!splittedLines.Any())
            {
                splittedLines.Add(line);
            }

            return splittedLines;
        }

        /// <summary>
        /// DESCRIPTION: This is the text length where, if it exceeded, need to make line be split
        /// </summary>
        /// <param name="line"></param>
        /// <param name="lineCount"></param>
        /// <returns></returns>
        private static string SplitLongLine(string line, int maxBytesPerLine, Encoding encoding, out int lineCount)
        {
            // Wraps each LF-separated line whose text is longer than the limit from
            // GetMaxCharsPerLine. Code gets " _" plus CRLF, a quoted string is closed and reopened
            // as "+_ CRLF ", and a comment goes on over a new line starting with '. The builder is
            // created at the first line that needs a cut; if no line does, the input string itself
            // is returned.
            char[] chars = line.ToCharArray();

            // Starts at one for the first line; each LF found and each inserted break adds one
            // more.
            lineCount = 1;

            // Stays null until a cut is needed, so text that fits is never copied. When the
            // builder is created it is seeded with everything before the first cut in one step.
            StringBuilder textSb = null;


            int textPosition = 0;
            int totalLength = line.Length;
            while (textPosition < totalLength)
            {
                int lineTextOffset = 0; // If we stopped on Line Feeds at the end, we need to add LineFeeds to the next chunk
                // Each pass of the outer loop handles one physical line, from textPosition to the
                // next LF or to the end of the text.
                int lineEnd = line.IndexOf('\n', textPosition);
                if (lineEnd < 0)
                {
                    lineEnd = totalLength;
                }
                else
                {
                    // The LF counts as one more line and is reserved to be copied together with
                    // this line's text.
                    lineCount++;
                    lineTextOffset++;
                }

                int maxAllowedStringEnd = lineEnd;
                // Trailing CRs are not measured as text but are counted in lineTextOffset, so they
                // are copied back unchanged with the line.
                while (maxAllowedStringEnd > 1 && line[maxAllowedStringEnd - 1] == '\r')
                {
                    maxAllowedStringEnd--;
                    lineTextOffset++;
                }

                // textLen is the visible length of the line, without its CR and LF characters.
                int textLen = maxAllowedStringEnd - textPosition;
                // The limit is recomputed for every line, because it is derived from that line's
                // own characters and the encoding.
                var currMaxCharsPerLine = IndentationStrategy_BAS_base.GetMaxCharsPerLine(chars, textPosition, textLen,
                                                                                          maxBytesPerLine, encoding);

                // A line that fits is copied, together with its line break, only when the builder
                // already exists; fitting lines before the first cut are already inside the
                // builder's seed.
                if (textLen <= currMaxCharsPerLine)
                {
                    if (textSb != null)
                    {
                        textSb.Append(line, textPosition, textLen + lineTextOffset);
                    }
                    textPosition = lineEnd + 1;
                    continue;
                }

                // Checked once per line, from the line start up to the last character that would
                // fit. A comment is wrapped by starting a new ' line instead of inserting
                // underscores.
                bool isInCommentCtx = IsInComment(line, textPosition, textPosition + currMaxCharsPerLine - 1);

                bool isInQuotesCtx = false;
                // nTotalToAppend is what remains of this line; each pass of the do-loop emits one
                // chunk of nToAppend characters.
                int nTotalToAppend = textLen;
                int nToAppend;
                // First split at the place in string next after the max line size, else - try to find the good place, else just split
                do
                {
                    nToAppend = nTotalToAppend;
                    bool appendSpaceBeforeUnderscore = false;
                    bool commentIsStarted = false;

                    // Only a remainder longer than the limit needs a cut point; otherwise the
                    // whole remainder is emitted as the line's last chunk.
                    if (nToAppend > currMaxCharsPerLine)
                    {
                        int quoteStartPos = 0;
                        // This is the index of the last character that would still fit on the
                        // current output line.
                        int splitPostDiscovered = textPosition + currMaxCharsPerLine - 1;

                        // Quote state is found by scanning from the start of the physical line
                        // that contains the candidate position.
                        isInQuotesCtx = !isInCommentCtx && IsInQuotedString(line, splitPostDiscovered, out quoteStartPos);

                        if (isInQuotesCtx)
                        {
                            // Example with a limit of 80. If the string opened more than 20
                            // characters before the candidate, it is cut blindly 4 characters
                            // short of the limit and the chunk is closed with "+_. If the string
                            // opened later, the cut goes just before its opening quote, so the
                            // whole string moves to the next line and an ordinary underscore is
                            // used.
                            if (quoteStartPos < (splitPostDiscovered - (currMaxCharsPerLine / 4)))
                            {
                                // Use blind break
                                nToAppend = currMaxCharsPerLine - 4;
                            }
                            else
                            {
                                nToAppend = quoteStartPos - textPosition;
                                isInQuotesCtx = false;
                            }
                        }
                        else
                        {
                            if (IsWordChar(line[splitPostDiscovered - 1]))
                            {
                                // in case there's is some other wordchar, at the end of the line - try to step back
                                splitPostDiscovered--;
                            }

                            int wordStart, wordLength;
                            // Tries a number, then a word, then a bit reference at the candidate
                            // position; the first one that matches is a token that must not be
                            // cut. If it starts beyond index 1 and is shorter than the limit, the
                            // chunk ends just before it. Otherwise a hard cut is made one
                            // character short of the limit, or two inside a comment.
                            if (GetNumberAtPos(line, splitPostDiscovered, out wordStart, out wordLength) ||
                                GetWordAtPos(line, splitPostDiscovered, out wordStart, out wordLength) ||
                                GetBitReferenceAtPos(line, splitPostDiscovered, out wordStart, out wordLength)) // this should be last
                            {
                                if (wordStart > 1 && wordLength < currMaxCharsPerLine)
                                {
                                    // Example with a limit of 10: in "AAAA = BBBBBBBB + 1" the
                                    // candidate lands inside BBBBBBBB, so the chunk is "AAAA = "
                                    // and the next line starts with the whole word.
                                    nToAppend = wordStart - textPosition;
                                }
                                else nToAppend = currMaxCharsPerLine - (isInCommentCtx ? 2 : 1);
                            }
                            else nToAppend = currMaxCharsPerLine - (isInCommentCtx ? 2 : 1);

                            // SplitIndexFinder refines the cut. It keeps an opening bracket
                            // together with the word in front of it, avoids ending the chunk on a
                            // word character, and reports whether a space or a comment sign is
                            // needed.
                            SplitIndexFinder(line, currMaxCharsPerLine, textPosition, isInCommentCtx, ref nToAppend, ref appendSpaceBeforeUnderscore, ref commentIsStarted);
                        }


                    }

                    // A cut that runs past the end of the text, or that has zero length, could not
                    // advance, so it is turned into an exception. SplitLongLines does not catch
                    // this exception.
                    if (line.Length < textPosition + nToAppend || string.IsNullOrEmpty(line.Substring(textPosition, nToAppend)))
                    {
                        // infinity loop detected, break with exception.
                        throw new ApplicationException(Properties.Localizable.StrSplitLinesFailed);
                    }


                    if (textSb == null)
                    {
                        // At the first cut the builder is seeded with everything from the start of
                        // the text up to the cut, which includes every earlier line unchanged. Its
                        // capacity allows 4 extra characters per expected break; for example, 200
                        // characters with a limit of 80 reserve 212.
                        textSb = new StringBuilder(line, 0, textPosition + nToAppend, line.Length + (((line.Length / currMaxCharsPerLine) + 1) * 4));
                    }
                    else
                    {
                        // The last chunk of a line also carries the line's CR and LF characters.
                        textSb.Append(line, textPosition, nToAppend + ((nToAppend == nTotalToAppend) ? lineTextOffset : 0));
                    }

                    // Cut the rest and decrease counters
                    nTotalToAppend -= nToAppend;
                    // A chunk of length zero while text remains would repeat forever, so it throws
                    // instead.
                    if (nTotalToAppend != 0 && nToAppend == 0)
                    {
                        throw new ApplicationException(Properties.Localizable.StrSplitLinesFailed);
                    }

                    if (nTotalToAppend > 0)
                    {
                        if (!isInCommentCtx)
                        {
                            // If we are in the comment, just add LineFeed. Else, we need to split into several lines
                            if (isInQuotesCtx)
                            {
                                // The chunk ends with a closing quote, + and _, and the next line
                                // begins with a new opening quote. The string literal is thus
                                // split into two literals joined by +.
                                textSb.Append("\"+_");
                                textSb.Append("\r\n");
                                textSb.Append('\"');
                            }
                            else
                            {
                                // add a space before '_' only if we have a word
                                if (appendSpaceBeforeUnderscore)
                                {
                                    textSb.Append(' ');
                                }

                                textSb.Append('_');

                                textSb.Append("\r\n");
                            }

                        }
                        else
                        {
                            // A comment simply continues on a new line. Unless the chunk already
                            // stopped in front of a ' sign, a new ' is added so the remaining text
                            // is still a comment.
                            textSb.Append("\r\n");
                            if (!commentIsStarted)
                                textSb.Append('\''); // Add comment sign ' at the beginning of the comment to keep the comment valid
                        }
                        // Each inserted break adds one output line.
                        lineCount++;
                    }

                    textPosition += nToAppend;

                    // Get the splitting postion with updated indices
                    if (nTotalToAppend > 0)
                    {
                        // The limit for the rest of the line is recomputed from the new position,
                        // because it depends on the characters that remain.
                        currMaxCharsPerLine = IndentationStrategy_BAS_base.GetMaxCharsPerLine(chars, textPosition, nTotalToAppend, maxBytesPerLine, encoding);
                    }
                }
                while (nTotalToAppend > 0);

                // The LF is skipped; the next physical line starts after it.
                textPosition = lineEnd + 1;
            }

            // No line needed a cut, so the input is returned unchanged.
            if (textSb == null)
            {
                return line;
            }
            return textSb.ToString();
        }


        private static void SplitIndexFinder(string line, int maxCharsPerLine, int start, bool isComment, ref int toAppend, ref bool appendSpaceBeforeUnderscore, ref bool commentIsStarted)
        {
            // Adjusts toAppend, a cut length measured from start. A cut that is zero or negative
            // falls back to a hard cut one short of the limit (two in a comment). Example: for a
            // chunk ending in "x = Amps(", the ( is found, the cut moves back to the word Amps,
            // and the recursive call leaves "x = ", so "Amps(" begins the next line.
            if (toAppend <= 0)
            {
                toAppend = maxCharsPerLine - (isComment ? 2 : 1);
                return;
            }

            var startFound = false;
            // Looks back over at most five characters before the cut, skipping spaces, for an
            // opening ( or [. The loop stops early when fewer than two characters would remain in
            // the chunk.
            for (int i = 0; i < 5 && toAppend - i > 1; i++)
            {
                var currentChar = line[start + toAppend - i - 1];
                if (!startFound)
                {
                    // The first non-space character before the cut must be a bracket; any other
                    // character ends the search without changes.
                    if (currentChar == '(' || currentChar == '[')
                    {
                        startFound = true;
                    }
                    else if (currentChar != ' ')
                    {
                        break;
                    }
                }
                else
                {
                    // check context
                    switch (currentChar)
                    {
                        // Further opening brackets before the first one also move to the next
                        // line.
                        case '(':
                            // don't continue previus word
                            continue;
                        case '[':
                            // don't continue previus word
                            continue;
                    }
                    // Once the bracket was found, the cut moves in front of the bracket run, i.e.
                    // right after the character that precedes it.
                    toAppend = toAppend - i;
                    break;
                }
            }
            // The character that now ends the chunk decides whether the cut must move further
            // back.
            var ch = line[start + toAppend - 1];
            if (IsWordChar(ch))
            {
                // ugly Case: Amps(26)_\r\n
                if (startFound)
                {
                    var wordStart = 0;
                    var wordLenght = 0;
                    // add is in brakets expresion
                    var cursorPosition = start + toAppend - 1;
                    GetWordAtPos(line, cursorPosition, out wordStart, out wordLenght);
                    // When a bracket was involved, the cut moves to the start of the word in front
                    // of the bracket, and the method runs again from there so that a bracket
                    // before that word is handled the same way.
                    toAppend = wordStart - start;
                    SplitIndexFinder(line, maxCharsPerLine, start, isComment, ref toAppend, ref appendSpaceBeforeUnderscore, ref commentIsStarted);
                }
                else
                {
                    // Without a bracket, the cut moves back one character, so that character
                    // starts the next line, and a space is requested before the underscore.
                    toAppend = toAppend - 1;
                    appendSpaceBeforeUnderscore = true;
                    // SPECIFICATION: default underscore behavior - append space before underscore mark    
                }
            }
            else if (isComment && ch == '\'')
            {
                // In a comment the ' is moved to the next line, and commentIsStarted tells the
                // caller not to add another one.
                toAppend = toAppend - 1;
                commentIsStarted = true;
            }
        }

        /// <summary>
        /// Checks if the given <paramref name="text"/> is a line splitted by the symbol _.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>True, if the given text is a splitted line, false otherwise.</returns>
        public static bool IsLineSplitted(string text)
        {
            // Blank or null text is never a continued line.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // Only the text before the last CRLF is examined; Remove drops that CRLF and
            // everything after it.
            var checkText = text;
            // remove trailing line feed sumbols
            var endLine = checkText.LastIndexOf("\r\n");
            if (endLine >= 0)
            {
                checkText = checkText.Remove(endLine);
            }
            if (!string.IsNullOrWhiteSpace(checkText))
            {
                // Without a comment, the last character of the text is checked. With a trailing
                // comment, the last non-space character before its ' is checked instead, so "A = 1
                // + _ 'note" still counts as continued.
                var startPos = checkText.Length - 1;
                // go back on spaces, if we have in comments. Otherwise line continues in comments. And is not a split in code.
                if (IsInCommentOrQuotedString(checkText, 0, checkText.Length - 1, out int commentStart, out int poutStart) == InQuoteOrComment.InComment)
                {
                    startPos = poutStart - 1;
                    // back on spaces
                    for (; startPos >= 0 && char.IsWhiteSpace(checkText[startPos]); startPos--)
                    {                        
                    }
                }
                // check for _ in multiline code, whitespace are not allowed.
                if (startPos >= 0 && checkText[startPos] == '_')
                {
                    //previous char should not be a part of wordchar.
                    if (startPos > 0 && char.IsLetterOrDigit(checkText[startPos - 1]))
                    {
                        // An underscore right after a letter or digit ends a name, such as MY_,
                        // and is not a continuation. Any other character before it, a space or an
                        // operator for example, is accepted.
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public static string[] GetSplitLineText(ILineIterator iterator)
        {
            List<string> splittedLines = new List<string>(2);
            // Collects one logical command, starting at the iterator's current line. Each line
            // loses its CR and LF and, when IsLineSplitted finds a continuation mark, the mark as
            // well. The first line is always kept, whether or not it carries a mark.
            bool isSplittedLine = IsLineSplitted(iterator.Text);
            // remove the suffix _
            splittedLines.Add(isSplittedLine ? RemoveUnderscoreFromSplitLine(iterator.Text.TrimEnd('\r', '\n')) : iterator.Text.TrimEnd('\r', '\n'));

            // move through the document forwards and gather the lines that belong to the command.
            while (isSplittedLine && iterator.MoveNext() && !string.IsNullOrEmpty(iterator.Text))
            {
                // Each further line is added, and its own mark decides whether gathering goes on.
                // An empty line or the end of the iteration stops it, and the iterator is left on
                // the last line consumed.
                isSplittedLine = IsLineSplitted(iterator.Text);
                splittedLines.Add(isSplittedLine ? RemoveUnderscoreFromSplitLine(iterator.Text.TrimEnd('\r', '\n')) : iterator.Text.TrimEnd('\r', '\n'));
            }

            if (splittedLines.Count > 0) return splittedLines.ToArray();
            return null;
        }

        public static string RemoveUnderscoreFromSplitLine(string text)
        {
            // this method should be called only if the text is a splitted shunk of source
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Scanning goes backwards from the end of the text, or from just before a trailing
                // ' comment, over whitespace. The first other character must be an underscore not
                // preceded by a letter or digit; otherwise the text is returned unchanged.
                // Example: "A = 1 + _ 'c" becomes "A = 1 +  'c", so the text after the underscore
                // is kept.
                var startPos = text.Length - 1;
                if (IsInCommentOrQuotedString(text, 0, text.Length - 1, out int commentStart, out int poutStart) == InQuoteOrComment.InComment)
                {
                    startPos = poutStart - 1;
                }
                while (startPos >= 0)
                {
                    var ch = text[startPos];

                    if (char.IsWhiteSpace(ch))
                    {
                        startPos--;
                        continue;
                    }
                    if (ch == '_')
                    {
                        if (startPos > 0)
                        {
                            if (char.IsLetterOrDigit(text[startPos - 1]))
                            {
                                break;
                            }
                            var newText = text.Substring(0, startPos);
                            if (startPos < (text.Length - 1))
                            {
                                newText += text.Substring(startPos+1);
                            }
                            return newText;
                        }
                        // An underscore at index 0 is removed by returning the rest of the text.
                        return text.Substring(1);
                    }
                    break;
                };
            }
            return text;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int SkipToEndOfLine(string text, int pos, int endPos)
        {
            // Returns the index just after the next LF following pos; the character at pos itself
            // is not examined. With no LF up to endPos, the result is endPos + 2, which is why
            // callers subtract one. Example: "ab\ncd" with pos 0 and endPos 4 gives 3.
            for (; ++pos < (endPos + 1) && text[pos] != '\n'; ) { }
            return ++pos;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int SkipQuotedString(string text, int pos, int endPos)
        {
            // Same scan for a double quote: it returns one past the closing quote after pos, or
            // endPos + 2 when there is none. Callers subtract one to land on the closing quote.
            for (; ++pos < (endPos + 1) && text[pos] != '"'; ) { }
            return ++pos;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="startOffset"></param>
        /// <returns></returns>
        public static string EatToken(string line, ref int startOffset)
        {
            // Overload for callers that do not need the next token's start; the value -1 switches
            // that lookahead off.
            int nextWordStart = -1;
            return EatToken(line, ref startOffset, ref nextWordStart);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="startOffset"></param>
        /// <param name="nextWordStart"></param>
        /// <returns></returns>
        public static string EatToken(string line, ref int startOffset, ref int nextWordStart)
        {
            // Skips whitespace and leaves startOffset on the token's first character, not after
            // it, so callers add the token length themselves. A ' yields the rest of the line, a
            // double quote yields the quoted string with its quotes, and any other special symbol
            // is a one-character token. Otherwise the run up to whitespace, a special symbol or
            // ':' is returned.
            for (; startOffset < line.Length && char.IsWhiteSpace(line[startOffset]); ++startOffset) { }
            if (startOffset < line.Length && IsSpecialSymbol(line[startOffset]))
            {
                string word = string.Empty;
                if (line[startOffset] == '\'')
                {
                    // A comment token runs up to and including the next LF, or to the end of the
                    // text. Example: in "x 'note\ny" at offset 2 the token is 'note followed by
                    // the line feed.
                    int toComment = Math.Min(line.Length - 1, SkipToEndOfLine(line, startOffset, line.Length - 1) - 1);
                    word = line.Substring(startOffset, toComment - startOffset + 1);

                    // When lookahead is enabled, nextWordStart is set to the end of this token,
                    // and the two-argument call then moves it over whitespace to the start of the
                    // following token.
                    if (nextWordStart >= 0)
                    {
                        nextWordStart = toComment + 1;
                        EatToken(line, ref nextWordStart);

                    }
                }
                else if (line[startOffset] == '\"')
                {
                    // A string token ends on its closing quote. When the string is never closed,
                    // it runs to the end of the text.
                    int toQuote = Math.Min(line.Length - 1, SkipQuotedString(line, startOffset, line.Length - 1) - 1);
                    word = line.Substring(startOffset, toQuote - startOffset + 1);
                    if (nextWordStart >= 0)
                    {
                        nextWordStart = toQuote + 1;
                        EatToken(line, ref nextWordStart);

                    }
                }
                else
                {
                    word = line[startOffset].ToString();

                    if (nextWordStart >= 0)
                    {
                        nextWordStart = startOffset + 1;
                        EatToken(line, ref nextWordStart);

                    }
                }
                return word;
            }
            else
            {
                int wordLength = 0;
                // A plain token stops at whitespace, at a special symbol or at ':'. Since ':' is
                // not a special symbol, a colon at startOffset gives an empty token, and
                // ParseMultiLineDefinition treats that as the end of the line.
                for (; (startOffset) + wordLength < line.Length && !char.IsWhiteSpace(line[(startOffset) + wordLength]) && !IsSpecialSymbol(line[(startOffset) + wordLength]) && line[(startOffset) + wordLength] != ':'; ++wordLength) { }

                if (nextWordStart >= 0)
                {
                    nextWordStart = startOffset + wordLength;
                    EatToken(line, ref nextWordStart);

                }

                if (wordLength == 0)
                    return string.Empty;
                return line.Substring(startOffset, wordLength);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="definitionHandler"></param>
        /// <returns></returns>
        public static bool IsVariableDefinition(string[] lines, VariableDefinitionHandler variableHandler)
        {
            if (lines[0].Length < 5)
            {
                return false;
            }

            Match match = RegexVariableDIMDefinition.Match(lines[0]);
            // The check runs from the start of the line to the match, so a DIM or STATIC inside a
            // comment or a string earlier on the line is ignored.
            if (match.Success && IsInCommentOrQuotedString(lines[0], match.Groups[0].Index) == InQuoteOrComment.Outside)
            {
                // Finds a DIM or STATIC statement on the first line and runs a pooled parser over
                // all given lines. Flush calls variableHandler once per declared name. Example:
                // "DIM a, b AS INTEGER" reports a at offset 4 and b at offset 7, both with type
                // INTEGER.
                VariableDefinitionParser parser = _variableParsersPool.Request();
                // The regex ignores case but this comparison does not, so only an upper-case
                // STATIC marks the variables as static.
                parser.Initialize(match.Groups["var_decl_type"].Value == "STATIC", variableHandler);
                bool bRet = ParseMultiLineDefinition(lines, parser);
                // Free clears the parser and drops the handler before the parser goes back to the
                // pool.
                parser.Free();
                _variableParsersPool.Free(parser);
                return bRet;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="definitionHandler"></param>
        /// <returns></returns>
        public static bool IsProgramConstant(string[] lines, ProgramConstantDefinitionHandler handler)
        {
            Match match = RegexDefConstDefinition.Match(lines[0]);
            // Recognises a DEFCONST statement outside comments and strings, then parses the name
            // and value tokens from all lines with a pooled parser that reports them once through
            // handler.
            if (match.Success && IsInCommentOrQuotedString(lines[0], match.Groups[0].Index) == InQuoteOrComment.Outside)
            {
                ProgramConstantDefinitionParser parser = _programConstantParsersPool.Request();
                parser.Initialize(handler);
                bool bRet = ParseMultiLineDefinition(lines, parser);
                parser.Free();
                _programConstantParsersPool.Free(parser);
                return bRet;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="definitionHandler"></param>
        /// <returns></returns>
        public static bool IsFunctionDefinition(string[] lines, FunctionDefinitionHandler handler, VariableDefinitionHandler parametersHandler)
        {
            if (lines[0].Length < 9)
            {
                return false;
            }

            Match match = RegexFunctionDefinition.Match(lines[0]);
            // Recognises a FUNCTION header on the first line outside comments and strings. The
            // pooled parser then reports the function through handler and each typed parameter
            // through parametersHandler.
            if (match.Success && IsInCommentOrQuotedString(lines[0], match.Groups[0].Index) == InQuoteOrComment.Outside)
            {
                FunctionDefinitionParser parser = _functionParsersPool.Request();
                parser.Initialize(handler, parametersHandler);

                bool bRet = ParseMultiLineDefinition(lines, parser);

                _functionParsersPool.Free(parser);
                return bRet;
            }

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsFunctionStart(string line)
        {
            if (line.Length < 9)
            {
                return false;
            }

            Match match = RegexFunctionDefinition.Match(line);

            // Only tells whether the line starts a function definition; no parsing or callback
            // happens.
            return match.Success && IsInCommentOrQuotedString(line, match.Groups[0].Index) == InQuoteOrComment.Outside;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsFunctionEnd(string line)
        {
            if (line.Length < 7)
            {
                return false;
            }

            // The pattern is anchored with ^, so ENDFUNC must start the line, with only whitespace
            // allowed before it.
            Match match = RegexFunctionEnd.Match(line);

            return match.Success && IsInCommentOrQuotedString(line, match.Groups[0].Index) == InQuoteOrComment.Outside;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lines"></param> 
        /// <param name="handler"></param>
        /// <returns></returns>
        public static bool IsGlobalVariableDefinition(string[] lines, GlobalVariableDefinitionHandler handler, VariableDefinitionHandler parametersHandler)
        {
            // The lines are joined with nothing in between, so a definition continued over several
            // lines is matched as one string. Every reported offset is relative to the matched
            // text, and the line number passed to the handler is always 0.
            string concatenatedLines = string.Join("", lines);

            if (concatenatedLines.Length < 6)
            {
                return false;
            }

            Match match = RegexGlobalVariableDefinition.Match(concatenatedLines);
            bool bRet = true;
            bool bDefined = false;
            // Each GLOBAL or CONSTANT match outside comments and strings is parsed with its own
            // pooled parser. The result is true only if at least one such match exists and every
            // parse succeeded.
            for (; match.Success; match = match.NextMatch())
            {
                if (match.Success && IsInCommentOrQuotedString(concatenatedLines, match.Groups[0].Index) == InQuoteOrComment.Outside)
                {
                    bDefined = true;
                    GlobalVariableDefinitionParser parser = _globalParsersPool.Request();
                    parser.Initialize(handler, parametersHandler);

                    bRet &= ParseSingleLineDefinition(match.Value, parser);

                    _globalParsersPool.Free(parser);
                }
            }

            return bRet && bDefined;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="parser"></param>
        /// <returns></returns>
        private static bool ParseMultiLineDefinition(string[] lines, IMultiLineElementParser parser)
        {
            // Feeds every token after the leading keyword into the parser, line by line. offset is
            // left on the start of the previous token, so it is moved forward by that token's
            // length before each EatToken. A false from ParseWord stops reading early, but Flush
            // still decides the result, so whatever was collected so far is still reported.
            int lineIndex = 0;
            int offset = 0;
            // the first token is the definition statement itself
            string word = EatToken(lines[lineIndex], ref offset);
            while (lineIndex < lines.Length)
            {
                offset += word.Length;
                word = EatToken(lines[lineIndex], ref offset);
                if (string.IsNullOrEmpty(word))
                {
                    lineIndex++;
                    offset = 0;
                    // word is cleared, so the length added on the next pass is zero and reading
                    // starts at the beginning of the new line.
                    word = string.Empty;
                    // The active state counts these calls to know on which line of the statement
                    // each name was found.
                    parser.OnNextLine();
                }
                else if (!parser.ParseWord(word, offset))
                {
                    break;
                }
            }
            return parser.Flush();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="parser"></param>
        /// <returns></returns>
        private static bool ParseSingleLineDefinition(string line, IMultiLineElementParser parser)
        {
            // Same loop over a single string. Reaching its end stops the loop instead of moving to
            // another line, so OnNextLine is never called here.
            int offset = 0;
            // the first token is the definition statement itself
            string word = EatToken(line, ref offset);
            bool lineEndReached = false;
            while (!lineEndReached)
            {
                offset += word.Length;
                word = EatToken(line, ref offset);
                if (string.IsNullOrEmpty(word))
                {
                    lineEndReached = true;
                    word = string.Empty;
                }
                else if (!parser.ParseWord(word, offset))
                {
                    break;
                }
            }
            return parser.Flush();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int PosArithmeticalOperator(string text)
        {
            // Returns the index of the first arithmetic operator. Scientific-notation matches are
            // passed over, so the minus in 2e-3 is not reported. Example: "2e-3*x" gives 4; text
            // without an operator gives -1.
            for (Match match = RegexArithmeticalOperator.Match(text); match.Success; match = match.NextMatch())
            {
                Group operatorGroup = match.Groups["operator"];
                if (operatorGroup.Success)
                {
                    return operatorGroup.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static IEnumerable<Group> MatchArithmeticalOperators(string text)
        {
            // Same scan, collecting every operator group; each Group carries its Index and Value
            // within the text.
            List<Group> operators = new List<Group>();
            for (Match match = RegexArithmeticalOperator.Match(text); match.Success; match = match.NextMatch())
            {
                Group operatorGroup = match.Groups["operator"];
                if (operatorGroup.Success)
                {
                    operators.Add(operatorGroup);
                }
            }
            return operators;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="maxWordLength"></param>
        /// <returns></returns>
        public static Regex CreateStringOrLongWordRegex(int maxWordLength)
        {
            // Builds a regex whose longToken group matches whole words of at least maxWordLength
            // word characters; with 3, "ab abcd" matches only abcd. A new compiled Regex is built
            // on every call.
            return new Regex(@"\b(?<longToken>\w{" + maxWordLength.ToString() + @",})\b", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        #region data model parsers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="paramStartPosition"></param>
        /// <param name="paramLength"></param>
        public delegate void ParamDetectedHandler(string text, int parameterIndex, int startSpan, int spanLength, int startParam, int paramLength);

        #region Universal demarshalling from strings
        /// <summary>
        /// Adds Flush to the per-word contract. In every parser here, Flush reports the collected
        /// definition through the parser's handler and then resets the parser.
        /// </summary>
        private interface IMultiLineElementParser : IMultiLineElementState
        {
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            bool Flush();
        }

        /// <summary>
        /// 
        /// </summary>
        private interface IMultiLineElementState
        {
            /// <summary>
            ///  
            /// </summary>
            /// <param name="word"></param>
            bool ParseWord(string word, int wordOffset);

            /// <summary>
            /// 
            /// </summary>
            void OnNextLine();

            /// <summary>
            /// 
            /// </summary>
            void Reset();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private abstract class DefinitionParserBase<T> : IMultiLineElementParser where T : class
        {
            /// <summary>
            /// Binds each state object to the concrete parser through GetThis, so a state can call
            /// back into it (AddEntry, SetName, NextState and so on). The parser starts with no
            /// active state; the subclasses' Initialize methods call NextState to enter the first
            /// one.
            /// </summary>
            protected DefinitionParserBase(MultiLineElementStateBase<T>[] states)
            {
                _currentStateIndex = -1;
                _currentState = null;
                _states = states;

                foreach (MultiLineElementStateBase<T> state in states)
                {
                    state.Initialize(GetThis());
                }
            }

            #region parserModel
            protected T GetThis()
            {
                // T is the derived parser type itself, as in VariableDefinitionParser :
                // DefinitionParserBase<VariableDefinitionParser>, so this cast yields the same
                // object.
                return this as T;
            }
            /// <summary>
            /// 
            /// </summary>
            private IMultiLineElementState[] _states;
            /// <summary>
            /// 
            /// </summary>
            private IMultiLineElementState _currentState;
            /// <summary>
            /// 
            /// </summary>
            private int _currentStateIndex = -1;
            /// <summary>
            /// 
            /// </summary>
            public abstract bool Flush();
            /// <summary>
            /// 
            /// </summary>
            /// <param name="word"></param>
            public virtual bool ParseWord(string word, int wordOffset)
            {
                // Needs an active state: Initialize must already have called NextState, and moving
                // past the last state leaves none.
                return _currentState.ParseWord(word, wordOffset);
            }

            /// <summary>
            /// 
            /// </summary>
            public virtual void OnNextLine()
            {
                _currentState.OnNextLine();
            }
            /// <summary>
            /// Moves to the next state and resets it, which clears data that state held from an
            /// earlier statement. Moving past the last state leaves no active state and puts the
            /// index back to -1.
            /// </summary>
            public virtual void NextState()
            {
                _currentStateIndex++;
                if (_currentStateIndex >= _states.Length)
                {
                    _currentState = null;
                    _currentStateIndex = -1;
                }
                else
                {
                    _currentState = _states[_currentStateIndex];
                    _currentState.Reset();
                }
            }
            /// <summary>
            /// Only the active state is dropped; each state object is reset later, when NextState
            /// activates it.
            /// </summary>
            public virtual void Reset()
            {
                _currentState = null;
                _currentStateIndex = -1;
            }
            #endregion //parserModel
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private abstract class MultiLineElementStateBase<T> : IMultiLineElementState where T : class
        {
            /// <summary>
            /// Stores the parser that owns this state; the DefinitionParserBase constructor calls
            /// it once.
            /// </summary>
            public void Initialize(T owner)
            {
                _owner = owner;
            }

            public virtual void OnNextLine()
            {
                // _currentLine counts the line changes seen since NextState last activated this
                // state, and that count is recorded with each name the state collects.
                _currentLine++;
            }
            public abstract bool ParseWord(string word, int wordOffset);

            public virtual void Reset()
            {
                _currentLine = 0;
            }
            protected T _owner;
            protected int _currentLine = 0;
        }
        #endregion
        #region VarDefinition Parsers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="firstVarLine"></param>
        /// <param name="firstVarPos"></param>
        /// <param name="variableType"></param>
        /// <param name="sortedVar"></param>
        /// <param name="remainderOfFirsLine"></param>
        /// <param name="isStatic"></param>
        public delegate bool VariableDefinitionHandler(int line, int offset, string name, string type, bool isStatic);

        /// <summary>
        ///
        /// </summary>
        private class VariableDefinitionParser : DefinitionParserBase<VariableDefinitionParser>
        {
            /// <summary>
            /// Two states: names up to AS, then the type tokens.
            /// </summary>
            public VariableDefinitionParser()
                : base(new MultiLineElementStateBase<VariableDefinitionParser>[] { new VariableDefinitionState_Names(), new VariableDefinitionState_Type() })
            {
            }

            /// <summary>
            /// Clears leftovers from an earlier use, stores the handler and the static flag, and
            /// enters the names state; this must happen before any ParseWord.
            /// </summary>
            public void Initialize(bool isStatic, VariableDefinitionHandler handler)
            {
                Reset();
                _handler = handler;
                _isStatic = isStatic;
                NextState();
            }
            /// <summary>
            /// 
            /// </summary>
            public override void Reset()
            {
                // The collections are cleared rather than replaced, so a pooled parser keeps
                // reusing its buffers.
                if (_variableType != null)
                {
                    _variableType.Clear();
                }
                if (_variableEntries != null)
                {
                    _variableEntries.Clear();
                }
                base.Reset();
            }

            /// <summary>
            /// Also drops the handler, so a parser waiting in the pool holds no reference to a
            /// caller's delegate.
            /// </summary>
            public void Free()
            {
                Reset();
                _handler = null;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override bool Flush()
            {
                // Calls the handler once per collected name, each time with the same type string.
                // It returns false when there is no type or no name, or as soon as the handler
                // returns false, in which case later names are not reported. The finally block
                // resets the parser on every path.
                try
                {
                    if (_variableType == null || _variableEntries == null)
                    {
                        return false;
                    }

                    // Type tokens are joined without separators: the tokens INTEGER, (, 10 and )
                    // become INTEGER(10).
                    string strType = _variableType.ToString();
                    if (string.IsNullOrEmpty(strType))
                    {
                        return false;
                    }

                    bool bRet = false;
                    foreach (VariableInfo var in _variableEntries)
                    {
                        if (!_handler(var.line, var.offset, var.name, strType, _isStatic))
                        {
                            return false;
                        }

                        bRet = true;
                    }

                    return bRet;
                }
                finally
                {
                    Reset();
                }
            }

            /// <summary>
            /// The list is created on first use; repeated names are all kept and each is reported.
            /// </summary>
            public void AddEntry(int _line, int _offset, string _name)
            {
                if (_variableEntries == null)
                {
                    _variableEntries = new List<VariableInfo>();
                }
                _variableEntries.Add(new VariableInfo() { line = _line, name = _name, offset = _offset });
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="word"></param>
            public void AppendTypeString(string word)
            {
                if (_variableType == null)
                {
                    _variableType = new StringBuilder();
                }
                _variableType.Append(word);
            }

            /// <summary>
            /// 
            /// </summary>
            private class VariableInfo
            {
                public int line;
                public int offset;
                public string name;
            }
            /// <summary>
            /// 
            /// </summary>
            private List<VariableInfo> _variableEntries;
            /// <summary>
            /// 
            /// </summary>
            private StringBuilder _variableType;
            /// <summary>
            /// 
            /// </summary>
            private VariableDefinitionHandler _handler;
            /// <summary>
            /// 
            /// </summary>
            private bool _isStatic;
        }
        /// <summary>
        /// 
        /// </summary>
        private class VariableDefinitionState_Names : MultiLineElementStateBase<VariableDefinitionParser>
        {
            /// <summary>
            /// Commas are skipped, a token that is exactly ' stops parsing, and AS in any letter
            /// case switches to the type state. Any other token is recorded as a name, with its
            /// line and offset.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == ",")
                {
                    return true;
                }
                if (word == "'")
                {
                    return false;
                }
                if (!string.Equals(word, "AS", StringComparison.OrdinalIgnoreCase))
                {
                    _owner.AddEntry(_currentLine, wordOffset, word);
                }
                else
                {
                    _owner.NextState();
                }

                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private class VariableDefinitionState_Type : MultiLineElementStateBase<VariableDefinitionParser>
        {
            /// <summary>
            /// Every token up to one that is exactly ' is appended to the type. Returning false
            /// makes ParseMultiLineDefinition stop reading and flush.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == "'")
                {
                    return false;
                }
                _owner.AppendTypeString(word);
                return true;
            }
        }
        #endregion // VarDefinition Parsers
        #region ProgramConstant Parsers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="offset"></param>
        /// <param name="name"></param>
        /// <param name="valueExpresion"></param>
        public delegate bool ProgramConstantDefinitionHandler(int line, int offset, string name, string valueExpresion);
        /// <summary>
        /// 
        /// </summary>
        private class ProgramConstantDefinitionParser : DefinitionParserBase<ProgramConstantDefinitionParser>
        {
            /// <summary>
            /// Two states: the first token is the constant name, and all later tokens form the
            /// value.
            /// </summary>
            public ProgramConstantDefinitionParser()
                : base(new MultiLineElementStateBase<ProgramConstantDefinitionParser>[] { new ProgramConstantDefinitionState_Name(), new ProgramConstantDefinitionState_Value() })
            {
            }

            public void Initialize(ProgramConstantDefinitionHandler handler)
            {
                Reset();
                _handler = handler;
                NextState();
            }
            /// <summary>
            /// 
            /// </summary>
            public override void Reset()
            {
                _constName = null;
                _constValue = null;
                base.Reset();
            }

            public void Free()
            {
                Reset();
                _handler = null;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override bool Flush()
            {
                // Reports the name and the value text once, and fails when either is missing or
                // the value is empty. The parser is reset in every case.
                try
                {
                    if (_constName == null || _constValue == null)
                    {
                        return false;
                    }

                    string strValue = _constValue.ToString();
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return false;
                    }

                    _handler(_constName.line, _constName.offset, _constName.name, strValue);

                    return true;
                }
                finally
                {
                    Reset();
                }
            }

            public void AddName(int _line, int _offset, string _name)
            {
                _constName = new VariableInfo() { line = _line, name = _name, offset = _offset };
            }

            /// <summary>
            /// Line, offset and length of the previous value token, used to decide whether the
            /// source had a gap before the next token.
            /// </summary>
            private int _lastValueLine = -1;
            private int _lastValueOffset = -1;
            private int _lastValueLength = -1;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="word"></param>
            public void AppenValueString(int line, int offcet, string word)
            {
                // Rebuilds the value text, putting one space where the source had a gap. A space
                // goes before a token on another line, or one that starts after the previous token
                // ends; touching tokens are joined directly. Example: DEFCONST K 2 * (X+1) gives
                // the value "2 * (X+1)".
                if (_constValue == null)
                {
                    _constValue = new StringBuilder();
                }
                if (_constValue.Length > 0)
                {
                    if (_lastValueLine >= 0 && _lastValueLine != line)
                    {
                        _constValue.Append(" ");
                    }
                    else if (_lastValueOffset + _lastValueLength < offcet)
                    {
                        _constValue.Append(" ");
                    }
                }
                _lastValueLine = line;
                _lastValueOffset = offcet;
                _lastValueLength = word.Length;
                _constValue.Append(word);
            }

            /// <summary>
            /// 
            /// </summary>
            private class VariableInfo
            {
                public int line;
                public int offset;
                public string name;
            }
            /// <summary>
            /// 
            /// </summary>
            private VariableInfo _constName;
            /// <summary>
            /// 
            /// </summary>
            private StringBuilder _constValue;
            /// <summary>
            /// 
            /// </summary>
            private ProgramConstantDefinitionHandler _handler;
        }
        /// <summary>
        /// 
        /// </summary>
        private class ProgramConstantDefinitionState_Name : MultiLineElementStateBase<ProgramConstantDefinitionParser>
        {
            /// <summary>
            /// The first token after DEFCONST becomes the name whatever it is, and the value state
            /// takes over at once.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                _owner.AddName(_currentLine, wordOffset, word);
                _owner.NextState();

                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private class ProgramConstantDefinitionState_Value : MultiLineElementStateBase<ProgramConstantDefinitionParser>
        {
            /// <summary>
            /// Every later token, brackets included, is added to the value text.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                _owner.AppenValueString(_currentLine, wordOffset, word);
                return true;
            }
        }
        #endregion // ProgramConstant Parsers
        #region FunctionDefinition Parsers
        /// <summary>
        ///
        /// </summary>
        public delegate bool FunctionDefinitionHandler(int line, int offset, string name, string arguments, string returnType);
        /// <summary>
        /// 
        /// </summary>
        private class FunctionDefinitionParser : DefinitionParserBase<FunctionDefinitionParser>
        {
            /// <summary>
            /// Three states in order: the name up to '(', the argument list up to ')', then the
            /// return type.
            /// </summary>
            public FunctionDefinitionParser()
                : base(new MultiLineElementStateBase<FunctionDefinitionParser>[] { new FunctionDefinitionState_Name(), new FunctionDefinitionState_Arguments(), new FunctionDefinitionState_Type() })
            {
            }

            public void Initialize(FunctionDefinitionHandler handler, VariableDefinitionHandler parametersHandler)
            {
                Reset();
                _handler = handler;
                _parametersHandler = parametersHandler;
                NextState();
            }

            /// <summary>
            /// An empty name means "no function found" to Flush; line and offset go back to -1.
            /// </summary>
            public override void Reset()
            {
                _name = string.Empty;
                _line = -1;
                _offset = -1;

                if (_parameterEntries != null)
                {
                    _parameterEntries.Clear();
                }
                if (_parameters != null)
                {
                    _parameters.Clear();
                }
                if (_returnType != null)
                {
                    _returnType.Clear();
                }

                base.Reset();
            }
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override bool Flush()
            {
                // Calls the function handler with the name, the arguments rebuilt as "(a AS T, b
                // AS U)" (empty when there are none) and the return type. It then calls
                // parametersHandler once per parameter with isStatic false. Either handler
                // returning false ends with false; either handler may be null.
                try
                {
                    if (string.IsNullOrEmpty(_name))
                    {
                        return false;
                    }

                    string type = _returnType != null ? _returnType.ToString() : string.Empty;
                    // Example: FUNCTION F(a, b AS INTEGER) AS FLOAT gives the name F, the
                    // arguments "(a AS INTEGER, b AS INTEGER)" and the type FLOAT.
                    string args = _parameters != null && _parameters.Length > 0 ? string.Format("({0})", _parameters.ToString()) : string.Empty;
                    if (_handler != null && !_handler(_line, _offset, _name, args, type))
                    {
                        return false;
                    }

                    if (_parametersHandler != null && _parameterEntries != null && _parameterEntries.Count > 0)
                    {
                        foreach (ParameterInfo parameter in _parameterEntries)
                        {
                            if (!_parametersHandler(parameter.line, parameter.offset, parameter.name, parameter.type, false))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                finally
                {
                    Reset();
                }
            }

            /// <summary>
            /// Each non-bracket token in the name state overwrites the name, so the last token
            /// before '(' wins.
            /// </summary>
            public void SetName(string name, int line, int offset)
            {
                _name = name;
                _line = line;
                _offset = offset;
            }

            /// <summary>
            /// Every parameter is kept in two forms: "name AS type" text for the signature passed
            /// to the function handler, and a ParameterInfo with its position for
            /// parametersHandler.
            /// </summary>
            public void AddParameter(int _line, int _offset, string _name, string _type)
            {
                if (_parameters == null)
                {
                    _parameters = new StringBuilder();
                }

                if (_parameterEntries == null)
                {
                    _parameterEntries = new List<ParameterInfo>();
                }

                if (_parameters.Length > 0)
                {
                    _parameters.Append(", ");
                }

                _parameters.Append(string.Format(@"{0} AS {1}", _name, _type));
                _parameterEntries.Add(new ParameterInfo() { line = _line, name = _name, type = _type, offset = _offset });
            }
            /// <summary>
            /// FunctionDefinitionState_Arguments also uses this class to hold names until their
            /// shared type is known.
            /// </summary>
            public class ParameterInfo
            {
                public int line;
                public int offset;
                public string name;
                public string type;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="word"></param>
            public void AppendTypeString(string word)
            {
                if (_returnType == null)
                {
                    _returnType = new StringBuilder();
                }
                _returnType.Append(word);
            }
            /// <summary>
            /// 
            /// </summary>
            private int _line;
            /// <summary>
            /// 
            /// </summary>
            private int _offset;
            /// <summary>
            /// 
            /// </summary>
            private string _name;
            /// <summary>
            /// 
            /// </summary>
            private List<ParameterInfo> _parameterEntries;
            /// <summary>
            /// 
            /// </summary>
            private StringBuilder _parameters;
            /// <summary>
            /// 
            /// </summary>
            private StringBuilder _returnType;
            /// <summary>
            /// 
            /// </summary>
            private FunctionDefinitionHandler _handler;
            /// <summary>
            /// 
            /// </summary>
            private VariableDefinitionHandler _parametersHandler;
        }
        /// <summary>
        /// 
        /// </summary>
        private class FunctionDefinitionState_Name : MultiLineElementStateBase<FunctionDefinitionParser>
        {
            /// <summary>
            /// A comma, a closing bracket or a token that is exactly ' before the opening bracket
            /// stops parsing; Flush still reports any name already set. The '(' itself enters the
            /// argument state.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == "," || word == "'" || word == ")")
                {
                    return false;
                }
                if (word != "(")
                {
                    _owner.SetName(word, _currentLine, wordOffset);
                }
                else
                {
                    _owner.NextState();
                }
                return true;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        private class FunctionDefinitionState_Arguments : MultiLineElementStateBase<FunctionDefinitionParser>
        {
            /// <summary>
            /// Works in two modes. Outside a type, tokens are parameter names, collected until AS,
            /// and ')' ends the list. After AS, tokens build the type until ',' or ')', and then
            /// every name collected since the last type gets it, so "a, b AS INTEGER" types both.
            /// AS must be upper case here, unlike in DIM parsing.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == "'")
                {
                    return false;
                }

                if (_parsingParameterType)
                {
                    // A '(' after the type starts an array suffix that is copied as written up to
                    // its ')', so "x AS FLOAT(3)" records the type FLOAT(3); commas inside the
                    // suffix do not end the parameter.
                    if (_currentParameterTypeIsArray)
                    {
                        _currentType.Append(word);
                        if (word == ")")
                        {
                            _currentParameterTypeIsArray = false;
                        }
                    }
                    else
                    {
                        if (word == "(")
                        {
                            _currentParameterTypeIsArray = true;
                            _currentType.Append("(");
                        }
                        else if ((word == ",") || (word == ")"))
                        {
                            // At ',' or ')' the finished type is assigned to all names waiting in
                            // _names, in the order they appeared.
                            string strType = _currentType.ToString();
                            foreach (FunctionDefinitionParser.ParameterInfo pi in _names)
                            {
                                _owner.AddParameter(pi.line, pi.offset, pi.name, strType);
                            }
                            _names.Clear();

                            _currentType.Clear();
                            _parsingParameterType = false;

                            // The ')' that ends a type also ends the list, and the return-type
                            // state takes over.
                            if (word == ")")
                            {
                                _owner.NextState();
                            }
                        }
                        else
                        {
                            _currentType.Append(word);
                        }
                    }

                }
                else
                {
                    // A '(' or a token that is exactly ' among the names stops parsing.
                    if (word == "'" || word == "(")
                    {
                        return false;
                    }
                    // Commas between names need no action; the names simply gather in _names.
                    if (word == ",")
                    {
                    }
                    else if (word == ")")
                    {
                        _owner.NextState();
                    }
                    else if (word == "AS")
                    {
                        _parsingParameterType = true;
                        _currentType.Clear();
                    }
                    else
                    {
                        _names.Add(new FunctionDefinitionParser.ParameterInfo() { name = word, offset = wordOffset, line = _currentLine });
                    }
                }
                return true;
            }
            /// <summary>
            /// 
            /// </summary>
            public override void Reset()
            {
                // Runs each time NextState activates this state, so buffers left from an earlier
                // statement are cleared.
                _parsingParameterType = false;
                _currentParameterTypeIsArray = false;
                _currentType.Clear();
                _names.Clear();
                base.Reset();
            }

            private bool _parsingParameterType;
            private bool _currentParameterTypeIsArray;
            /// <summary>
            /// These buffers are created once per state object and reused; Reset clears them.
            /// </summary>
            private StringBuilder _currentType = new StringBuilder();
            private List<FunctionDefinitionParser.ParameterInfo> _names = new List<FunctionDefinitionParser.ParameterInfo>();
        }

        /// <summary>
        /// 
        /// </summary>
        private class FunctionDefinitionState_Type : MultiLineElementStateBase<FunctionDefinitionParser>
        {
            /// <summary>
            /// Skips the AS keyword (upper case only) and appends every other token to the return
            /// type, up to a token that is exactly '.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == "'")
                {
                    return false;
                }
                if (word != "AS")
                {
                    _owner.AppendTypeString(word);
                }

                return true;
            }
        }
        #endregion // FunctionDefinition Parsers
        #region GlobalVariableDefinition Parsers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="offset"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public delegate bool GlobalVariableDefinitionHandler(int line, int offset, string name, string value);
        /// <summary>
        /// 
        /// </summary>
        private class GlobalVariableDefinitionParser : DefinitionParserBase<GlobalVariableDefinitionParser>
        {
            /// <summary>
            /// Two states: the quoted name, then the value after the comma.
            /// </summary>
            public GlobalVariableDefinitionParser()
                : base(new MultiLineElementStateBase<GlobalVariableDefinitionParser>[] { new GlobalDefinitionState_Name(), new GlobalDefinitionState_Value() })
            {
            }

            public void Initialize(GlobalVariableDefinitionHandler handler, VariableDefinitionHandler parametersHandler)
            {
                Reset();
                _handler = handler;
                _parametersHandler = parametersHandler;
                NextState();
            }

            public override void Reset()
            {
                _name = string.Empty;
                _value = null;
                _line = -1;
                _offset = -1;
                base.Reset();
            }
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override bool Flush()
            {
                // Reports once when both name and value are non-empty, and fails otherwise or when
                // the handler returns false; the parser is reset in every case.
                try
                {
                    if (string.IsNullOrEmpty(_name))
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(_value))
                    {
                        return false;
                    }
                    if (_handler != null && !_handler(_line, _offset, _name, _value))
                    {
                        return false;
                    }

                    return true;
                }
                finally
                {
                    Reset();
                }
            }

            public void SetName(string name, int line, int offset)
            {
                _name = name;
                _line = line;
                _offset = offset;
            }

            public void SetValue(string value, int line, int offset)
            {
                // The position of the first value token replaces that of the name, so the handler
                // receives the value's line and offset, not the name's.
                if (string.IsNullOrEmpty(_value))
                {
                    _line = line;
                    _offset = offset;
                }
                // Value tokens are joined without spaces, so "1 + 2" is stored as "1+2".
                _value = _value + value;
            }
            /// <summary>
            /// 
            /// </summary>
            private int _line;
            /// <summary>
            /// 
            /// </summary>
            private int _offset;
            /// <summary>
            /// 
            /// </summary>
            private string _name;
            /// <summary>
            /// 
            /// </summary>
            private string _value;
            /// <summary>
            /// 
            /// </summary>
            private GlobalVariableDefinitionHandler _handler;
            /// <summary>
            /// 
            /// </summary>
            private VariableDefinitionHandler _parametersHandler;
        }
        /// <summary>
        /// 
        /// </summary>
        private class GlobalDefinitionState_Name : MultiLineElementStateBase<GlobalVariableDefinitionParser>
        {
            /// <summary>
            /// The comma switches to the value state. The regex used by IsGlobalVariableDefinition
            /// makes the first token a quoted string, so it has at least two characters to strip.
            /// </summary>
            public override bool ParseWord(string word, int wordOffset)
            {
                if (word == ",")
                {
                    _owner.NextState();
                }
                else
                {
                    // Removes the surrounding quotes and lower-cases the rest with the current
                    // culture, so "Speed" becomes speed.
                    string variable = word.Remove(word.Length - 1).Remove(0, 1).ToLower();
                    _owner.SetName(variable, _currentLine, wordOffset);
                }

                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private class GlobalDefinitionState_Value : MultiLineElementStateBase<GlobalVariableDefinitionParser>
        {
            public override bool ParseWord(string word, int wordOffset)
            {
                if (string.IsNullOrEmpty(word))
                {
                    return false;
                }

                // Each further token is appended to the value.
                _owner.SetValue(word, _currentLine, wordOffset);
                return true;
            }
        }
        #endregion // GlobalVariableDefinition Parsers
        #endregion test data parsers

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int MatchOpeningBracket(string text, int startPos, int endPos, bool isBracketOpen)
        {
            // Finds the ')' closing the bracket at startPos, scanning forward while i < endPos.
            // Nested pairs are counted, strings are skipped, and a ' ends the search with -1. With
            // isBracketOpen true the count starts at 1 even when startPos is not '('. Example:
            // "f(a(1),2)" from index 1 with endPos 9 gives 8.
            var countBrackets = text[startPos] == '(' || isBracketOpen != false ? 1 : 0;
            // When startPos itself is a quote, the scan begins inside a string.
            var countQuotes = text[startPos] == '"' ? 1 : 0;
            for (int i = startPos + 1; i < endPos; i++)
            {
                char ch = text[i];
                if ((countQuotes & 1) == 1)
                {
                    // Inside a string the scan jumps to the closing quote; if the string is never
                    // closed, the search fails with -1.
                    i = text.IndexOf('"', i);
                    if (i < 0)
                    {
                        break;
                    }
                    countQuotes--;
                    continue;
                }

                if (ch == '\'')
                {
                    break;
                }
                else if (ch == '\"')
                {
                    countQuotes++;
                }
                else if (ch == '(')
                {
                    countBrackets++;
                }
                else if (ch == ')')
                {
                    if (--countBrackets == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public static int MatchOpeningBracket(string text, int startPos, int endPos)
        {
            return MatchOpeningBracket(text, startPos, endPos, false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int MatchClosingBracket(string text, int startPos, int endPos)
        {
            // Mirror of MatchOpeningBracket: from a ')' at startPos it scans backwards down to
            // endPos inclusive for the matching '('. Strings are skipped, and any ' met on the way
            // gives -1. Example: "f(a(1))" from index 6 gives 1.
            var countBrackets = text[startPos] == ')' ? 1 : 0;
            var countQuotes = text[startPos] == '"' ? 1 : 0;
            for (int i = startPos - 1; i >= endPos; i--)
            {
                char ch = text[i];
                if ((countQuotes & 1) == 1)
                {
                    i = text.LastIndexOf('"', i);
                    if (i < 0)
                    {
                        break;
                    }
                    countQuotes--;
                    continue;
                }

                if (ch == '\'')
                {
                    return -1;
                }
                else if (ch == '\"')
                {
                    countQuotes++;
                }
                else if (ch == ')')
                {
                    countBrackets++;
                }
                else if (ch == '(')
                {
                    if (--countBrackets == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int MatchQuotes(string text, int startPos, int endPos)
        {
            // Returns the quote that closes the string starting at startPos, or at the first quote
            // found from startPos onward; the search stays below endPos. Example: "a \"bc\" d"
            // from 0 with endPos 8 gives 5. If either quote is missing the result is -1.
            int maxCheckLen = endPos - startPos;
            if (text[startPos] != '"')
            {
                startPos = text.IndexOf('"', startPos, maxCheckLen);
                if (startPos < 0)
                {
                    return -1;
                }
            }
            startPos++;
            return text.IndexOf('"', startPos, endPos - startPos);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="startOffset"></param>
        /// <param name="endOffset"></param>
        /// <returns></returns>
        public static int MatchQuotes(TextDocument doc, int startOffset, int endOffset)
        {
            // When startOffset is on a quote, the next quote before endOffset is returned.
            // Otherwise the first quote after startOffset is returned. -1 when none is found.
            bool startFound = doc.GetCharAt(startOffset) != '\"';
            for (int i = startFound ? startOffset + 1 : startOffset; i < endOffset; i++)
            {
                if (doc.GetCharAt(i) == '\"')
                {
                    if (startFound)
                    {
                        return i;
                    }
                    startFound = true;
                }
            }
            return -1;
        }
        #region BAS-specific text handling methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <returns></returns>
        public static bool BasWillGenerateCode(string lineText)
        {
            // True when the first non-whitespace character exists and is not '; blank lines and
            // lines holding only a comment give false.
            var lenght = lineText.Length;
            // General BASIC rule - '-operator means the anything till the end of line is a comment.
            for (int ind = 0; ind < lenght; ind++)
            {
                char c = lineText[ind];
                if (c == '\'')
                    return false;
                if (!char.IsWhiteSpace(c))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <returns></returns>
        public static int GetCommentStart(string lineText, int startPos = 0)
        {
            // Returns the first ' with an even number of quotes before it, counted from startPos,
            // so a ' inside a string is passed over; startPos must therefore lie outside any
            // string. Example: PRINT "it's" 'x gives 13. -1 when there is no comment.
            var lineLenght = lineText.Length;
            int quotesCount = 0;
            // General BASIC rule - '-operator means the anything till the end of line is a comment.
            for (int ind = startPos; ind < lineLenght; ind++)
            {
                char c = lineText[ind];
                if (c == '"')
                {
                    quotesCount++;
                }
                else if (c == '\'' && ((quotesCount & 1) == 0))
                {
                    return ind;
                }
            }
            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <returns></returns>
        public static string ParseInclude(string lineText)
        {
            // assume at least 2 spaces
            int commentStart = lineText.IndexOf('\'');
            // Only the text before the first ' is searched, so an INCLUDE after a comment sign is
            // ignored. Code parts shorter than 11 characters are not searched at all.
            if (commentStart == -1)
            {
                commentStart = lineText.Length;
            }

            if (commentStart >= 11)
            {
                // The regex is case-sensitive, so only upper-case INCLUDE matches. The file name
                // between the quotes is returned upper-cased: INCLUDE "lib.bas" gives LIB.BAS. The
                // result is null when no INCLUDE is found.
                Match m = _regexINCLUDE.Match(lineText, 0, commentStart);

                if (m.Success)
                {
                    return m.Groups[1].Value.ToUpper();
                }
            }


            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool IsLabelNameContext(string lineText, int pos)
        {
            // Steps back over the word at pos and the spaces before it, then compares the
            // preceding word with GOTO and GOSUB, ignoring case. Example: in "GOSUB sub1" with pos
            // on sub1 the result is true. pos 0 always gives false.
            if (pos > 0)
            {
                // skip the word
                for (; pos > 0 && !char.IsWhiteSpace(lineText[pos]); pos--) { }
                // skip spaces
                for (; pos > 0 && char.IsWhiteSpace(lineText[pos]); pos--) { }

                // check if it's GOTO or GOSUB
                int wordStart, wordLength;
                if ((pos > 0) && GetWordAtPos(lineText, pos, out wordStart, out wordLength))
                {
                    if ((wordLength == 4 && string.Compare(lineText, wordStart, "GOTO", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) ||
                        (wordLength == 5 && string.Compare(lineText, wordStart, "GOSUB", 0, 5, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="pos"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public static bool IsFunctionContext(string lineText, int pos, string functionName)
        {
            // Tells whether pos lies inside the argument brackets of a call to functionName within
            // the same statement. Example: in "x = ABS(a + b)" with pos on b and functionName ABS
            // the result is true.
            if (pos <= 0)
            {
                return false;
            }


            // When pos is on '(' the search starts at that bracket; otherwise it starts one
            // character to the left of pos.
            if (pos == lineText.Length || lineText[pos] != '(')
            {
                // do not match if inside of brackets at cursor position
                pos--;
            }

            // go back to the opening bracket
            for (; pos > 0;)
            {
                // first of all, handle simple outer bracket situation
                if (lineText[pos] == '(')
                {
                    pos--;
                    // skip spaces
                    for (; pos > 0 && char.IsWhiteSpace(lineText[pos]); pos--) { }

                    // Too few characters remain before the bracket to hold the name.
                    if (pos < functionName.Length - 1)
                    {
                        return false;
                    }


                    int matchLen = 0;
                    // Takes the whole identifier in front of the bracket and requires its length
                    // and spelling to match functionName exactly, so ABS does not match FABS.
                    while (pos >= 0 && IsWordChar(lineText[pos]))
                    {
                        pos--;
                        matchLen++;
                    }

                    // check the function name
                    return (matchLen == functionName.Length) &&
                           (string.Compare(lineText, pos + 1, functionName, 0, functionName.Length, StringComparison.OrdinalIgnoreCase) == 0);
                }
                else if (lineText[pos] == ')')
                {
                    // a symbol from another function? 
                    pos = MatchClosingBracket(lineText, pos, 0);
                    // A complete (...) group to the left is jumped over. MatchClosingBracket
                    // returns its '(' or -1, and the decrement here together with the one at the
                    // end of the loop moves past it.
                    if (pos >= 0)
                    {
                        pos--;
                    }
                }
                else if (lineText[pos] == ':')
                {
                    // A colon separates statements, so the search stops there.
                    return false;
                }
                pos--;
            }

            return false;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="oReferencedTypes"></param>
        public static void EnumParts(string lineText, Part mask, PartFoundDelegate onFound)
        {
            // Scans the whole text, from index 0 to its last character.
            EnumPartsSegmented(lineText, 0, lineText.Length - 1, mask, onFound);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="startAt"></param>
        /// <param name="endAt"></param>
        /// <param name="mask"></param>
        /// <param name="onFound"></param>
        public static void EnumPartsSegmented(string lineText, int startAt, int endAt, Part mask, PartFoundDelegate onFound)
        {
            // Walks lineText from startAt to endAt inclusive and reports parts through onFound,
            // stopping as soon as onFound returns false. Words starting with a lower-case or
            // non-ASCII letter are Variable parts, except labels, words directly after a digit
            // (such as the e in 1e5) and words after GOTO or GOSUB. Upper-case words are skipped,
            // apart from VR with brackets. A ' ends the scan.
            bool bLabelCandidate = false;

            for (int pos = startAt; pos <= endAt;)
            {
                char ch = lineText[pos];

                if (char.IsLower(ch) || TextParser.IsUnicodeLetterOutsideAscii(ch))
                {
                    // Keyword found
                    int charCount = 1;
                    int wordPos = pos;
                    // Extends the word over the word characters that follow; charCount ends as its
                    // length.
                    for (; ++pos < endAt + 1 && IsWordChar(lineText[pos]); ++charCount) { }

                    // A colon right after the word marks a label definition: the colon is consumed
                    // and the word is not reported.
                    if ((pos < (endAt + 1)) && (lineText[pos] == ':'))
                    {
                        pos++;
                    }
                    else if (((mask & Part.Variable) != 0) && !bLabelCandidate && !IsLabelNameContext(lineText, wordPos) &&
                             !onFound(lineText.Substring(wordPos, charCount), Part.Variable, wordPos))
                    {
                        return; // Stop parsing
                    }
                }
                else if (ch == '\'')
                {
                    // Comment - skip the rest of the string
                    return;
                }
                else if (ch == '\"')
                {
                    // String - don't look inside do { "string" } while
                    do
                    {
                        if (++pos >= endAt + 1)
                        {
                            break;
                        }
                    } while (lineText[pos] != '\"');
                }
                else if (char.IsUpper(ch))
                {
                    if (ch == 'V' && (mask & Part.VR) != 0)
                    {
                        // pos is moved past the V; if the next character is not R, the generic
                        // skip below goes on from there.
                        int nextPos = ++pos;
                        if (nextPos < endAt + 1 && lineText[pos] == 'R')
                        {
                            for (pos = nextPos; ++pos < endAt + 1 && char.IsWhiteSpace(lineText[pos]); ) { }

                            if (pos < endAt + 1 && lineText[pos] == '(')
                            {
                                // VR definition
                                int closingPos = MatchOpeningBracket(lineText, pos, endAt + 1);
                                if (closingPos > 0)
                                {
                                    for (; ++pos < closingPos && char.IsWhiteSpace(lineText[pos]); ) { }
                                    if (pos < closingPos)
                                    {
                                        int trimEnd = closingPos;
                                        for (--trimEnd; trimEnd > pos && char.IsWhiteSpace(lineText[trimEnd]); --trimEnd) { }
                                        if (!onFound(lineText.Substring(pos, trimEnd - pos + 1), Part.VR, pos))
                                        {
                                            return;
                                        }
                                    }
                                    pos = closingPos + 1;
                                    continue;
                                }
                            }
                        }
                    }

                    // ignore other upper-case words
                    do
                    {
                        // Any other upper-case word is skipped as a whole.
                        if (++pos >= endAt + 1)
                        {
                            break;
                        }
                    } while (IsWordChar(lineText[pos]));
                }
                else
                {
                    // Remembers whether the last plain character was a digit, for the word that
                    // may follow.
                    bLabelCandidate = char.IsDigit(ch);
                    pos++;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="startAt"></param>
        /// <param name="endAt"></param>
        /// <param name="onFound"></param>
        public static void EnumTokens(string text, int startAt, int endAt, EnumTokenDelegate onFound)
        {
            // Splits text from startAt to endAt into tokens with EatToken and reports identifiers
            // through onFound, with their position, the span of a following argument list and
            // where they end. Only tokens that start after whitespace or a special symbol and
            // begin with a letter or underscore are considered. Strings are skipped, and comments
            // are skipped to the end of their line.
            int i = startAt;
            bool separatorFound = true;
            while (i <= endAt)
            {
                char ch = text[i];
                if (separatorFound && (char.IsLetter(ch) || ch == '_'))
                {
                    int pos = i;
                    int tokenEnd = pos;
                    string strWord = EatToken(text, ref pos, ref tokenEnd);
                    // A token is accepted unless it is empty, a bare underscore, or followed
                    // (possibly after spaces) by ':'. VR, IN and TABLE are accepted even before a
                    // colon.
                    if (strWord != "_" && !string.IsNullOrEmpty(strWord)
                        && ((tokenEnd < 0) || tokenEnd >= endAt || text[tokenEnd] != ':')
                        || (strWord == "VR"
                            || strWord == "IN"
                            || strWord == "TABLE"))
                    {
                        // A system word has no lower-case letters and no non-ASCII letters, e.g.
                        // PRINT; myVar is not one.
                        bool strWordIsSystem = !TextParser.ContainsLowerCase(strWord) &&
                                               !TextParser.ContainsUnicodeLetterOutsideAscii(strWord);

                        if (!strWordIsSystem
                            || strWord == "VR"
                            || strWord == "IN"
                            || strWord == "TABLE"
                            || strWord == "PROC"
                            || strWord == "AXIS")
                        {
                            // we want to eat the part in brackets
                            if ((tokenEnd < 0) || (tokenEnd >= endAt) || text[tokenEnd] != '(')
                            {
                                // No bracket follows, so the bare word is reported with -1 for
                                // both argument positions.
                                if (!onFound(strWord, strWordIsSystem, pos, -1, -1, pos + strWord.Length - 1))
                                {
                                    break;
                                }
                                i = pos + strWord.Length;
                            }
                            else if (text[tokenEnd] == '(')
                            {
                                // eat the first part of the command: MAIN_POS(3, MIN_POS (1, TABLE(1000,5000))) -> MAIN_POS(3,
                                var readEnd = Math.Min(endAt + 1, text.Length);
                                // The token's scope runs to the matching ')'. A bit selector right
                                // after it extends the token end to its last digit, so in A(2).3
                                // the token ends on the 3.
                                int closeBracketPos = MatchOpeningBracket(text, tokenEnd, readEnd);
                                if (closeBracketPos > tokenEnd)
                                {
                                    // bit numbers support: An(index).x    
                                    var tokenScopeEnd = closeBracketPos; 
                                    if (IsBitNumberOperator(text, closeBracketPos + 1, out int nBitOperatorEnd))
                                    {
                                        tokenScopeEnd = nBitOperatorEnd;
                                    }
                                    
                                    if (!onFound(strWord, strWordIsSystem, pos, tokenEnd, closeBracketPos, tokenScopeEnd))
                                    {
                                        break;
                                    }
                                    // The scan continues after the closing bracket, so identifiers
                                    // inside the arguments are not visited by this loop.
                                    i = closeBracketPos + 1;
                                }
                                else
                                {
                                    // When the bracket is not closed, the scan continues from the
                                    // '(' itself.
                                    i = tokenEnd;
                                }
                            }
                            else
                            {
                                i = tokenEnd;
                            }
                        }
                        else
                        {
                            // for system vars
                            if (!onFound(strWord, strWordIsSystem, pos, -1, -1, pos + strWord.Length - 1))
                            {
                                break;
                            }
                            // Other all-upper-case words are reported with no argument span, and
                            // the scan resumes at the start of the token that follows.
                            i = tokenEnd;
                        }
                    }
                    else
                    {
                        // A rejected token is skipped by its length.
                        i = pos + strWord.Length;
                    }

                    separatorFound = true;
                    continue;
                }

                if (ch == '\'' || ch == '_')
                {
                    // A ' comment, or an underscore where no word may start, skips the rest of the
                    // line.
                    i = SkipToEndOfLine(text, i, endAt) - 1;
                    separatorFound = true;
                }
                else if (ch == '\"')
                {
                    i = SkipQuotedString(text, i, endAt) - 1;
                    separatorFound = true;
                }
                i++;
                // A word may start only after whitespace or a special symbol, so in 2PI the
                // letters after the digit are not read as a word.
                separatorFound = char.IsWhiteSpace(ch) || IsSpecialSymbol(ch);
            }
            // The closing call with a null word and -1 positions tells the callback that the scan
            // is over; it is made even when the callback stopped the scan early.
            onFound(null, false, -1, -1, -1, -1);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startFrom"></param>
        /// <returns></returns>
        public static int FindLineStart(string text, int startFrom)
        {
            // Returns the index just after the last LF before startFrom, or 0 when there is none.
            // startFrom of 0 or less gives -1. Example: "ab\ncd" with startFrom 4 gives 3.
            if (startFrom <= 0)
            {
                return -1;
            }

            for (int i = startFrom - 1; i >= 0; i--)
            {
                if (text[i] == '\n')
                {
                    return i + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startFrom"></param>
        /// <returns></returns>
        public static int FindCommandLineStart(string text, int startFrom)
        {
            // Finds where the statement containing startFrom begins, following continuation
            // underscores backwards from line to line. Empty text and startFrom 0 give -1.
            // Example: for "A = 1 + _\r\nB" with startFrom on B the result is 0.
            int commandStart = -1;
            if (string.IsNullOrEmpty(text))
            {
                return commandStart;
            }

            // startFrom is clamped to the last character of the text.
            startFrom = Math.Min(startFrom, text.Length - 1);
            int wordStartPos = startFrom;
            var lineStart = FindLineStart(text, startFrom);
            while (lineStart >= 0)
            {
                // check comments first
                InQuoteOrComment context = IsInCommentOrQuotedString(text, lineStart, wordStartPos, out int nLastQuote, out int nCommentCommentStart);
                // If the position lies in a comment, the code before the comment is used instead.
                // When the comment starts the line, or nothing but spaces precedes it, the last
                // start found so far is returned.
                if (context == InQuoteOrComment.InComment)
                {
                    if (lineStart == nCommentCommentStart) return commandStart;
                    wordStartPos = nCommentCommentStart - 1;
                    for (; wordStartPos >= lineStart; wordStartPos--)
                    {
                        if (!char.IsWhiteSpace(text[wordStartPos]))
                            break;
                    }

                    // not valid comment position
                    if (wordStartPos == lineStart)
                        return commandStart;
                }
                else // allow commented or quoted commands as command part of the code
                {
                    commandStart = lineStart;
                    if (commandStart == 0)
                    {
                        break;
                    }
                }

                // Moves to the end of the previous line, over its CR and LF characters, to look
                // for a continuation mark.
                wordStartPos = lineStart - 1;
                while (wordStartPos > 0)
                {
                    char ch = text[wordStartPos];
                    if (ch == '\n' || ch == '\r')
                    {
                        wordStartPos--;
                        continue;
                    }

                    lineStart = FindLineStart(text, wordStartPos);

                    int found = -1;
                    // Checks the last underscore on the previous line. An underscore inside a
                    // trailing comment makes the search go on before that comment. One inside a
                    // string, or one that IsLineContinueSymbol rejects, means the previous line is
                    // not continued.
                    while ((found = text.LastIndexOf("_", wordStartPos, wordStartPos - lineStart)) >= 0)
                    {
                        context = IsInCommentOrQuotedString(text, lineStart, found, out nLastQuote, out nCommentCommentStart);
                        if (context == InQuoteOrComment.InComment)
                        {
                            if (lineStart != nCommentCommentStart)
                            {
                                wordStartPos = nCommentCommentStart - 1;
                                continue;
                            }
                            else
                            {
                                found = -1;
                                break;
                            }
                        }
                        else if (context != InQuoteOrComment.Outside)
                        {
                            found = -1;
                            break;
                        }
                        else if (IsLineContinueSymbol(text, found))
                        {
                            // The continued previous line is the first line of the text, so it is
                            // the statement start.
                            if (lineStart == 0)
                            {
                                found = -1;
                                commandStart = 0;
                                break;
                            }
                            else
                            {
                                // The previous line is continued; its start is examined on the
                                // next pass of the outer loop.
                                found = lineStart;
                                break;
                            }
                        }
                        found = -1;
                        break;
                    }

                    if (found >= 0)
                    {
                        wordStartPos = found;
                    }
                    else
                        return commandStart;

                    break;
                }
                // The start of the text has been reached.
                if (wordStartPos <= 0)
                    break;
            };

            return commandStart;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool IsLineContinueSymbol(string text, int pos)
        {
            // An underscore is a continuation mark when it is not the first character and is
            // preceded by a character accepted by IsValidLineContinueSumbolPrefix. After it, only
            // whitespace may follow up to a CR, an LF, a ' or the end of the text. Example: in "A
            // = B +_\r\n" the underscore qualifies; in "MY_" it does not.
            if (string.IsNullOrWhiteSpace(text) ||
                pos <= 0 ||//  _ must not be the first sumbol of the script
                pos >= text.Length || text[pos] != '_' || // must be underscore symbol
                !IsValidLineContinueSumbolPrefix(text[pos - 1])) // should have an valid BAS operator or space before.
            {
                return false;
            }

            // symbol must be the last one, or
            if (pos == text.Length - 1) // at trhe end of the script
                return true;

            // check symbols after the _, if there no symbols - continue...
            for (int i = pos + 1; i < text.Length; i++)
            {
                char ch = text[i];
                // if rest of the line is empty - ok
                if (ch == '\r' || ch == '\n' || ch == '\'')
                    return true;

                // if exist not whitespace symbol - can't be recognized as line continue
                if (!char.IsWhiteSpace(ch))
                    break;
            }

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static bool IsValidLineContinueSumbolPrefix(char ch)
        {
            // Letters, digits and closing brackets are not among these characters, so X_ and F(1)_
            // are not continuations.
            return char.IsWhiteSpace(ch) || ch == '(' || ch == ','
                                         || ch == '+' || ch == '-' || ch == '*' || ch == '/' || ch == '=' || ch == '^'
                                         || ch == '\'' // underscore could be commented for IndentationStrategy testing.
                                         || ch == '\"' // line continuation in string
                                         || ch == '<' || ch == '>' // compare symbols in context of 'If' statements                
                ;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToSingleLine(string text)
        {
            // Removes every CR and LF, joining the lines with nothing in between; continuation
            // marks and comments are kept. Example: "A _\r\nB" becomes "A _B".
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // The output is never longer than the input, so a buffer of that size is filled and
            // then cut to charArrayPos + 1 characters.
            char[] charArray = new char[text.Length];
            int charArrayPos = -1;
            for (int pos = 0; pos < text.Length; pos++)
            {
                char ch = text[pos];
                if (ch != '\r' && ch != '\n')
                {
                    charArrayPos++;
                    charArray[charArrayPos] = ch;
                }
            }

            return new string(charArray, 0, charArrayPos + 1);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToSingleLineNoComments(string text)
        {
            // Turns the text into one line of code: CR and LF characters, ' comments and
            // continuation marks are dropped, and strings are kept as they are. Example: "A = 1 +
            // _ 'x\r\n2" becomes "A = 1 + 2". Null or blank text is returned unchanged.
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            int i = 0;
            char[] chars = new char[text.Length];
            int j = 0;
            bool commentIsOn = false;
            bool quoteIsOn = false;
            while (i < text.Length)
            {
                char ch = text[i];
                if (ch == '\'')
                {
                    // A ' inside a string is an ordinary character.
                    if (quoteIsOn)
                        goto KEEP_CHARACTER;

                    commentIsOn = true;
                    i++;
                    continue;
                }
                else if (commentIsOn)
                {
                    // Only an LF ends a comment; the CR in front of it is dropped along with the
                    // comment.
                    if (ch == '\n')
                    {
                        commentIsOn = false;
                    }
                    i++;
                    continue;
                }


                if (ch == '\"')
                {
                    if (!commentIsOn)
                    {
                        // The flag flips on every quote, so a doubled quote inside a string closes
                        // and reopens it, and both characters are kept.
                        quoteIsOn = !quoteIsOn;// inverse result
                    }
                }
                else if (ch == '_')
                {
                    // if we are inside the string or comment, keep the underscore in the result string
                    if (commentIsOn || quoteIsOn)

                        goto KEEP_CHARACTER;
                    // An underscore outside strings counts as a continuation only when whitespace
                    // comes before it and it is not the last character. An underscore attached to
                    // a word, or at the very end, is kept.
                    int newPos = i - 1;
                    bool addUnderscore = false;
                    // check
                    if (newPos > -1)
                    {
                        addUnderscore = char.IsWhiteSpace(text[newPos]);
                    }

                    // check for end of file
                    if (!addUnderscore)
                        goto KEEP_CHARACTER;

                    int newPos2 = i + 1;
                    if (newPos2 >= text.Length)
                    {
                        goto KEEP_CHARACTER;
                    }
                    // remove the underscore sign with whitespaces prefix and remove trailing com
                    addUnderscore = char.IsWhiteSpace(text[newPos2]);
                    // The continuation underscore and the rest of its line are skipped, in the
                    // same way as a comment.
                    commentIsOn = true;
                    i++;
                    continue;
                }
                else if (ch == '\r')
                {
                    // Line breaks outside comments are dropped too, so the lines are joined
                    // directly.
                    i++;
                    continue;
                }
                else if (ch == '\n')
                {
                    i++;
                    continue;
                }

                // keep the character
                KEEP_CHARACTER:
                {
                    chars[j] = ch;
                    j++;
                    i++;
                }
            }
            return new string(chars, 0, j);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool IsInDefinitionNameContext(string text, int pos)
        {
            // Tells whether pos is where a definition statement introduces a name. The statement
            // start comes from FindCommandLineStart, and the text from there up to pos is
            // examined. For FUNCTION, positions after the function name are also checked against
            // the parameter list. Example: in "FUNCTION F(a AS INTEGER, b AS FLOAT)" a position on
            // b gives true, one on FLOAT false.
            int commandStart = FindCommandLineStart(text, pos);
            if (commandStart >= 0)
            {
                int posInLine = pos - commandStart;
                string line = text.Substring(commandStart, posInLine);

                if (!string.IsNullOrWhiteSpace(line))
                {
                    int wordStart, wordLength;
                    // The keyword is the word that covers index 1 of the statement text, compared
                    // upper-cased against ItemsDefinitionStatements.
                    if (GetWordAtPos(line, 1, out wordStart, out wordLength))
                    {
                        string word = line.Substring(wordStart, wordLength).ToUpper();
                        if (ItemsDefinitionStatements.Contains(word))
                        {
                            // Whitespace and underscores are skipped to reach the first word after
                            // the keyword; only that word decides the result.
                            var pos2 = wordStart + wordLength + 1;
                            while (pos2 < posInLine)
                            {
                                char ch = line[pos2];
                                if (char.IsWhiteSpace(ch) || ch == '_')
                                {
                                    pos2++;
                                    continue;
                                }
                                var bSuccess = false;
                                if (GetWordAtPos(line, pos2, out wordStart, out wordLength))
                                {
                                    // True when pos lies inside this word or directly at its end.
                                    var bInCommandContext = wordStart <= posInLine && !(posInLine > (wordStart + wordLength));

                                    // For FUNCTION, a position past the function name may still be
                                    // a parameter name, so the rest of the physical line is
                                    // scanned by a small state machine.
                                    if (!bInCommandContext && (word == Function_Def_Word))
                                    {

                                        // now get the line that was detected
                                        int i = pos;
                                        for (; i < text.Length; i++)
                                        {
                                            char endCh = text[i];
                                            if (endCh == '\r' || endCh == '\n')
                                                break;
                                        }
                                        // The statement text from its start to the end of pos's
                                        // line is trimmed and upper-cased, so AS is found in any
                                        // letter case.
                                        var trimmedLineText = text.Substring(commandStart, i - commandStart).Trim().ToUpper();
                                        i = trimmedLineText.IndexOf('(');
                                        if (i > -1)
                                        {
                                            i++;
                                            var positionType = PositionType.None;
                                            while (i < trimmedLineText.Length)
                                            {
                                                var char2 = trimmedLineText[i];
                                                switch (positionType)
                                                {
                                                    case PositionType.None:
                                                        if (!char.IsWhiteSpace(char2))
                                                        {
                                                            positionType = PositionType.VariableName;
                                                        }
                                                        break;
                                                    case PositionType.VariableName:
                                                        // Only the VariableName state can answer true: a
                                                        // position on a parameter name.
                                                        if (i == posInLine)
                                                        {
                                                            return true;
                                                        }
                                                        if (char.IsWhiteSpace(char2))
                                                        {
                                                            // The first space after a name must be followed
                                                            // somewhere by AS; a name without AS ends with
                                                            // false.
                                                            var asPos = trimmedLineText.IndexOf("AS", i);
                                                            if (asPos > 0)
                                                            {
                                                                i = asPos + 2;
                                                                positionType = PositionType.As;
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                return false;
                                                            }
                                                        }
                                                        break;
                                                    case PositionType.As:
                                                        if (char.IsWhiteSpace(char2))
                                                        {
                                                            // After AS, whitespace must come before the type.
                                                            var beforeVarTypePos = EatWhiteSpaces(trimmedLineText, i);
                                                            if (beforeVarTypePos != -1)
                                                            {
                                                                i = beforeVarTypePos;
                                                                positionType = PositionType.VariableType;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            return false;
                                                        }
                                                        break;
                                                    case PositionType.VariableType:
                                                        // The type runs up to whitespace or a comma; if
                                                        // neither follows, the parameter list is incomplete
                                                        // and the answer is false.
                                                        var afterVarTypePos = EatNotWhiteSpaces(trimmedLineText, i, new[] { ',' });
                                                        if (afterVarTypePos == -1) return false;
                                                        afterVarTypePos = EatWhiteSpaces(trimmedLineText, afterVarTypePos);
                                                        positionType = PositionType.Separator;
                                                        i = afterVarTypePos;
                                                        continue;
                                                    case PositionType.Separator:
                                                        // Only a comma may follow a type; any other
                                                        // character ends with false.
                                                        if (char2 == ',')
                                                        {
                                                            positionType = PositionType.None;
                                                        }
                                                        else
                                                        {
                                                            return false;
                                                        }
                                                        break;
                                                    default:
                                                        return false;
                                                }

                                                // Once the scan reaches pos, the current state gives
                                                // the answer.
                                                if (i >= posInLine)
                                                {
                                                    bInCommandContext = positionType == PositionType.VariableName;
                                                    break;
                                                }

                                                i++;
                                            }
                                        } // end if this is a function definition

                                    } // end if not in command

                                    bSuccess = bInCommandContext;
                                }
                                return bSuccess;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        private enum PositionType
        {
            /// <summary>
            /// Between parameters, waiting for the next name.
            /// </summary>
            None = 0,
            /// <summary>
            /// Inside a parameter name; the only state in which the position counts as a definition
            /// name.
            /// </summary>
            VariableName = 1,
            /// <summary>
            /// Just after AS; whitespace must follow.
            /// </summary>
            As = 2,
            /// <summary>
            /// Reading the type up to whitespace or a comma.
            /// </summary>
            VariableType = 3,
            /// <summary>
            /// After the type; only a comma may follow.
            /// </summary>
            Separator = 4,
        }

        private static int EatNotWhiteSpaces(string text, int pos, char[] stopChars)
        {
            // Returns the first index at or after pos that holds whitespace or one of stopChars,
            // or -1 when the text ends first.
            for (int i = pos; i < text.Length; i++)
            {
                char ch = text[i];
                if (stopChars.Contains(ch) || char.IsWhiteSpace(ch))
                    return i;
            }

            return -1;
        }
        private static int EatWhiteSpaces(string text, int pos)
        {
            // Returns the first index at or after pos that is not whitespace, or -1 when only
            // whitespace remains.
            for (int i = pos; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lineText"></param>
        /// <param name="oReferencedTypes"></param>
        public static void EnumPartsBackwards(string lineText, Part mask, PartFoundDelegate onFound)
        {
            // Reports the same kinds of parts as EnumPartsSegmented, but from the end of the text
            // towards its start, one physical line at a time, so the part nearest the end comes
            // first. onFound returning false stops the scan.
            int pos = lineText.Length - 1;
            int lineStart = FindLineStart(lineText, pos);
            int lineEnd = lineText.Length;
            while (lineStart >= 0)
            {
                int closingQuote = -1;
                int quoteCounter = 0;
                int commentPos = -1;
                // Finds the last ' on the line by scanning from its end, counting the quotes after
                // it; the search for names then starts before that '.
                for (int i = pos; i >= lineStart; i--)
                {
                    char ch = lineText[i];
                    if (ch == '\'')
                    {
                        commentPos = i;
                        break;
                    }
                    else if (ch == '\"')
                    {
                        quoteCounter++;
                        if (closingQuote < 0)
                        {
                            closingQuote = i;
                        }
                    }
                }
                if (commentPos >= 0)
                {
                    pos = commentPos - 1;
                }

                // With no comment, an odd number of quotes means the line ends inside an open
                // string; the scan starts before that string's opening quote.
                if ((quoteCounter & 1) == 1 && closingQuote < pos)
                {
                    // strings could be multi-line
                    pos = closingQuote - 1;
                }

                for (; pos >= lineStart;)
                {
                    char ch = lineText[pos];
                    // The scan meets a word at its last character, so that character's case
                    // decides whether the word is a name candidate (myVar) or is skipped as upper
                    // case (myVAR).
                    if (char.IsLower(ch) || TextParser.IsUnicodeLetterOutsideAscii(ch))
                    {
                        // Keyword found
                        if (mask.HasFlag(Part.Variable))
                        {
                            int charCount = 1;
                            int nameStart = pos;
                            // Extends to the left to the start of the identifier, so a name is
                            // reported once, at its first character.
                            while (nameStart > 0 && nameStart >= lineStart && IsWordChar(lineText[nameStart - 1]))
                            {
                                nameStart--;
                                charCount++;
                            }

                            if ((mask & Part.Variable) != 0)
                            {
                                // A run that starts with a digit is a number, such as 1e5, not a
                                // name.
                                if (char.IsNumber(lineText[nameStart]))
                                {
                                    pos = nameStart - 1;
                                    continue;
                                }

                                int nameEnd = pos;
                                for (; ++nameEnd < lineEnd && IsWordChar(lineText[nameEnd]); ++charCount) { }

                                // A colon after the name marks a label, which is not reported.
                                if ((nameEnd < lineEnd) && (lineText[nameEnd] == ':'))
                                {
                                    pos = nameStart - 1;
                                    continue;
                                }
                                else if (!onFound(lineText.Substring(nameStart, charCount), Part.Variable, nameStart))
                                {
                                    return; // Stop parsing
                                }
                                else
                                {
                                    pos = nameStart - 1;
                                }
                            }
                            else
                            {
                                pos = nameStart - 1;
                            }
                        }
                        else
                        {
                            // Names are not requested, so the word is skipped.
                            for (; --pos >= lineStart && IsWordChar(lineText[pos]);) { }
                        }
                    }
                    else if (ch == '\"')
                    {
                        // String - skip it up to and including the opening quote
                        for (; --pos >= lineStart && lineText[pos] != '\"';) { }
                        // pos ends up one character before the opening quote.
                        pos--;
                    }
                    else if (char.IsUpper(ch))
                    {
                        // check for VR variable (single variable)
                        if (ch == 'R' && mask.HasFlag(Part.VR))
                        {
                            // VR counts only as a whole word, with no word character before the V,
                            // followed by '(' possibly after spaces; the trimmed text inside the
                            // brackets is reported.
                            if (pos > lineStart && lineText[pos - 1] == 'V')
                            {
                                if (pos - 2 < lineStart || !IsWordChar(lineText[pos - 2]))
                                {
                                    int nextPos = pos;
                                    for (; ++nextPos < lineEnd && char.IsWhiteSpace(lineText[nextPos]);) { }

                                    if (nextPos < lineEnd && lineText[nextPos] == '(')
                                    {
                                        int closingPos = MatchOpeningBracket(lineText, nextPos, lineEnd);
                                        if (closingPos > 0)
                                        {
                                            for (; ++nextPos < closingPos && char.IsWhiteSpace(lineText[nextPos]);) { }
                                            if (nextPos < closingPos)
                                            {
                                                int trimEnd = closingPos;
                                                for (--trimEnd; trimEnd > nextPos && char.IsWhiteSpace(lineText[trimEnd]); --trimEnd) { }
                                                if (!onFound(lineText.Substring(nextPos, trimEnd - nextPos + 1), Part.VR, nextPos))
                                                {
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // ignore other upper-case words
                        for (; --pos >= lineStart && IsWordChar(lineText[pos]);) { }
                    }
                    else
                    {
                        pos--;
                    }
                }
                // Moves to the previous physical line: lineEnd becomes this line's start, and
                // lineStart the start of the line before it.
                lineEnd = lineStart;
                lineStart = FindLineStart(lineText, lineStart - 1);
                if (lineStart == lineEnd)
                {
                    lineEnd = lineStart = lineStart - 1;
                }
                // The previous line is scanned from the character just before this line's start,
                // which is its LF.
                pos = lineEnd - 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="scope_start"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static bool IsInFunctionScope(string text, int pos, out int scope_start, out int scope_end)
        {
            // Finds the nearest '(' at or before pos that lies outside comments and strings, then
            // the ')' matching it. Example: "F(a, b)" with pos 3 gives true, scope_start 1 and
            // scope_end 6. In "F(a) + b" with pos on b the result is false, because the bracket
            // closes before pos.
            scope_start = -1;
            scope_end = -1;

            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // pos is clamped into the text, so a caret past the end is still handled.
            pos = Math.Min(Math.Max(0, pos), text.Length - 1);
            int testPos = pos;
            // find the most nearest ( with detectding " and '
            for (; pos >= 0; pos--)
            {
                if (text[pos] == '(')
                {
                    int in_scope_end, in_scope_start;
                    var inScopePos = IsInCommentOrQuotedString(text, 0, pos, out in_scope_end, out in_scope_start);
                    if (inScopePos == InQuoteOrComment.Outside)
                    {
                        scope_start = pos;
                        break;
                    }
                    if (inScopePos == InQuoteOrComment.InComment)
                    {
                        // Inside a comment: jump back to the ' and keep searching before it.
                        pos = in_scope_start;
                    }
                    else if (inScopePos == InQuoteOrComment.InQuotes)
                    {
                        // Inside a string: jump back to its opening quote and keep searching
                        // before it.
                        pos = text.LastIndexOf('"', pos);
                    }
                }
            }
            if (scope_start < 0)
                return false;

            pos = scope_start + 1;
            int len = text.Length - pos;
            int bracketsCount = 1;
            int prevEnd = 0;


            for (; len > 0; pos++, len = text.Length - pos)
            {
                var ch = text[pos];
                if (ch == '(' || ch == ')')
                {
                    // check context
                    int in_scope_end, in_scope_start;
                    // The context is evaluated from prevEnd, just after the last comment or string
                    // that was skipped, not from the start of the text.
                    var inCommentsOrQuotes = IsInCommentOrQuotedString(text, prevEnd, pos, out in_scope_end, out in_scope_start);
                    if (inCommentsOrQuotes == InQuoteOrComment.Outside)
                    {
                        // calculate brackets
                        if (ch == '(')
                        {
                            bracketsCount++;
                        }
                        else if (ch == ')')
                        {
                            bracketsCount--;
                        }

                        if (bracketsCount == 0)
                        {
                            scope_end = pos;
                            break;
                        }

                        // skip it
                        continue;
                    }
                    else if (inCommentsOrQuotes == InQuoteOrComment.InComment)
                    {
                        prevEnd = SkipToEndOfLine(text, in_scope_start, text.Length - pos);
                        pos = prevEnd - 1;
                    }
                    else if (inCommentsOrQuotes == InQuoteOrComment.InQuotes)
                    {
                        // Inside a string: jump to its closing quote and continue after it. An
                        // unclosed string ends the scan with no scope end.
                        pos = text.IndexOf('"', pos);
                        if (pos < 0)
                        {
                            break;
                        }
                        prevEnd = pos + 1;
                    }
                }
            }

            // Without a closing bracket the scope counts as still open, so any position after the
            // '(' is inside it.
            return scope_end < 0 || (scope_end >= 0 && testPos < scope_end);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="varPathName"></param>
        /// <param name="varName"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public static bool IsFunctionVariable(string varPathName, out string varName, out string functionName)
        {
            // Splits at the first dot, unless the part after the dot is all digits (a bit number).
            // Example: "F.x" gives functionName F and varName x; "a.b.c" gives a and b.c; "a.3"
            // returns false and leaves varName as "a.3".
            varName = varPathName;
            functionName = string.Empty;
            var nDotPos = varPathName.IndexOf('.');
            if (nDotPos > -1 && nDotPos < varPathName.Length)
            {
                var strFunctionName = varPathName.Substring(nDotPos + 1);
                if (!ContainsOnlyDigits(strFunctionName))
                {
                    varName = strFunctionName;
                    functionName = varPathName.Substring(0, nDotPos);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the given <paramref name="text"/> only contains decimal digits.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>True, if the given text only contains decimal digits, false otherwise.</returns>
        private static bool ContainsOnlyDigits(string text)
        {
            // Empty or blank text is not a digit run.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            foreach (var c in text)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks, if the given <paramref name="varPathName"/> is an variable with a bit operation.
        /// </summary>
        /// <param name="varPathName">The variable path name to check.</param>
        /// <param name="varName">The actual variable name without the bit number.</param>
        /// <param name="bitIndex">The bit. If this is -1 after calling this funktion, the <paramref name="varPathName"/> does not contain a bit operation.</param>
        /// <returns>True, if the variable path name is an bit operation. false otherwise.</returns>
        public static bool IsBitNumberOperation(string varPathName, out string varName, out int bitIndex)
        {
            varName = varPathName;
            bitIndex = -1;

            if (!string.IsNullOrWhiteSpace(varPathName))
            {
                // search for the last dot.
                // this for the case that the var name is in the end of the path: proc(0).var1.0. In this case, only the bit number should be returned as bit operator.
                // valid: axis(0).var1.0
                // not valid: axis.var1.0
                var nDotPos = varPathName.LastIndexOf('.');
                if (nDotPos > -1 && nDotPos < varPathName.Length)
                {
                    var bitNumber = varPathName.Substring(nDotPos + 1);
                    if (ContainsOnlyDigits(bitNumber))
                    {
                        varName = varPathName.Substring(0, nDotPos);
                        // Example: "axis(0).var1.3" gives varName "axis(0).var1" and bitIndex 3. A
                        // digit run too long for an int makes int.Parse throw.
                        bitIndex = int.Parse(bitNumber);
                        return true;
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="checkFrom"></param>
        /// <param name="operatorEnd"></param>
        /// <returns></returns>
        public static bool IsBitNumberOperator(string text, int checkFrom, out int operatorEnd)
        {
            // Tells whether text at checkFrom starts a bit selector: a dot, one or more digits,
            // then whitespace or the end of the text. operatorEnd receives the last digit.
            // Example: "A(1).12 + x" from index 4 gives true and operatorEnd 6. ".1x", a lone "."
            // and a selector followed directly by ')' or ',' give false.
            var idx = checkFrom;
            operatorEnd = -1;
            if (!string.IsNullOrWhiteSpace(text) && idx < text.Length)
            {
                var ch = text[idx];
                if (ch == '.')
                {
                    //check for .01
                    idx++;
                    for (; idx < text.Length; idx++)
                    {
                        ch = text[idx];
                        if (char.IsDigit(ch))
                        {
                            operatorEnd = idx;
                        }
                        else if (char.IsWhiteSpace(ch) && operatorEnd > -1)
                        {
                            break;
                        }
                        else 
                        {
                            operatorEnd = -1;
                            return false;
                        }
                    }
                    return operatorEnd > -1;
                }
            }
            return false;
        }

        #endregion
        #region conversion parser
        /// <summary>
        /// 
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="base"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        public static bool Parse_EcoderCountsPerRevolution(string expr, out Int64 exp_base, out Int64 exp_power)
        {
            // The whole expression must be either a plain integer or base^power with optional
            // spaces around the caret. The format placeholders are filled with empty strings, so
            // nothing may surround the power form. Example: "2^16" gives 2 and 16; "4096" gives
            // 4096 and 1.
            exp_base = 0;
            exp_power = 1;
                        
            Match match = _regexEncoderCountsPerRevolution.Match(expr);
            if (match.Success)
            {
                // exponential
                if (match.Groups["ecpr_pow"].Success)
                {
                    return Int64.TryParse(match.Groups["ecpr_pow"].Value, out exp_power) &&
                            Int64.TryParse(match.Groups["ecpr_base"].Value, out exp_base);
                }
                else
                {
                    // A plain number that does not fit in an Int64 fails here, and the outputs are
                    // set back to 0 and 1.
                    if (Int64.TryParse(match.Groups["ecpr_num"].Value, out exp_base))
                    {
                        exp_power = 1;
                        return true;
                    }
                }
            }
            exp_base = 0;
            exp_power = 1;
            return false;

        }
        #endregion //conversion parser

        #endregion Static Public methods

        #region general text handling methods
        /// <summary>
        /// Count leading number of spaces
        /// </summary>
        /// <param name="text">Text containing leading spaces.</param>
        /// <returns>Number of leading spaces</returns>
        public static int CountLeadingSpaces(string text, int startPos, int maxLength)
        {
            // Counts whitespace from startPos, stopping at the first other character or after as
            // many characters as the limit GetMaxCharsPerLine gives for the whole text in UTF-8.
            // That limit is lowered to the text length when the text is shorter.
            var maxCharsPerLine = IndentationStrategy_BAS_base.GetMaxCharsPerLine(text.ToCharArray(), 0, text.Length, maxLength,
                                                                                  Encoding.UTF8);
            int spacesCounter = 0;
            int pos = startPos;

            if (text.Length < maxCharsPerLine)
            {
                maxCharsPerLine = text.Length;
            }

            while (spacesCounter < maxCharsPerLine && char.IsWhiteSpace(text[pos++]))
            {
                spacesCounter++;
            }

            return spacesCounter;
        }

        /// <summary>
        /// Count leading number of spaces
        /// </summary>
        /// <param name="text">Text containing leading spaces.</param>
        /// <returns>Number of leading spaces</returns>
        public static int CountLeadingSpaces(string text, int maxLength)
        {
            // Counts from the start of the text.
            return CountLeadingSpaces(text, 0, maxLength);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="stripQuites"></param>
        /// <returns></returns>
        public static string StripText(string text, bool stripQuotes)
        {
            // Returns the code part of a line: a line that starts with a comment becomes empty,
            // and any other comment is cut off.
            if (text.Length == 0)
            {
                return string.Empty;
            }

            int commentPos = -1;
            int nLastQuotePos = -1;
            int nCommentCommentStart = -1;

            var inScope = IsInCommentOrQuotedString(text, 0, text.Length - 1, out nLastQuotePos, out nCommentCommentStart);
            if (inScope == InQuoteOrComment.InComment)
            {
                // The whole line is a comment.
                if (nCommentCommentStart == 0)
                {
                    return string.Empty;
                }

                commentPos = nCommentCommentStart;
            }

            int targetPos = commentPos >= 0 ? commentPos : text.Length;
            if (stripQuotes)
            {
                int firstQuotePos = text.IndexOf('"');
                // With stripQuotes set, each "..." string in the kept part is replaced by one
                // space. When the only quote lies in the comment, only the cut is made. Example:
                // PRINT "a" 'x gives "PRINT   ".
                if (commentPos >= 0 && firstQuotePos > commentPos)
                {
                    return text.Substring(0, targetPos);
                }

                if (firstQuotePos >= 0)
                {
                    // strip quoted string also
                    return RegexQuotedString.Replace(commentPos >= 0 ? text.Substring(0, targetPos) : text, " ");
                }
            }

            // With no comment and nothing replaced, the original text is returned.
            if (targetPos != commentPos)
            {
                return text;
            }
            return text.Substring(0, targetPos);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsWordChar(char c)
        {
            // Letters and digits of any script, plus underscore; every word scanner here relies on
            // this, so MY_VAR is one word.
            return (c == '_' || char.IsLetterOrDigit(c));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool IsInComment(string text, int startCheckPos, int pos)
        {
            int lastQuote;
            // True when a ' outside strings appears between startCheckPos and pos inclusive.
            return IsInCommentOrQuotedString(text, startCheckPos, pos, out lastQuote) == InQuoteOrComment.InComment;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="lastQuotePos"></param>
        /// <returns></returns>
        public static bool IsInQuotedString(string text, int pos, out int lastQuotePos)
        {
            // The quote state is taken only from the line that contains pos, starting at the last
            // LF before it. lastQuotePos receives the last quote seen.
            int lineStartPos = text.LastIndexOf('\n', pos);
            if (lineStartPos < 0)
            {
                lineStartPos = 0;
            }

            return (IsInCommentOrQuotedString(text, lineStartPos, pos, out lastQuotePos) == InQuoteOrComment.InQuotes);
        }
        /// <summary>
        ///      
        /// </summary>
        [Flags]
        public enum InQuoteOrComment
        {
            /// <summary>
            /// Returned by IsInCommentOrQuotedString; only one value is returned at a time, never a
            /// combination.
            /// </summary>
            Outside = 0x0,
            InQuotes = 0x1,
            InComment = 0x2,
            /// <summary>
            /// Another name for Outside; both values compare equal.
            /// </summary>
            No = Outside,
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="lastQuotePos"></param>
        /// <returns></returns>
        public static InQuoteOrComment IsInCommentOrQuotedString(string text, int startCheckPos, int pos, out int lastQuotePos)
        {
            int commentChPos;
            return IsInCommentOrQuotedString(text, startCheckPos, pos, out lastQuotePos, out commentChPos);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startCheckPos"></param>
        /// <param name="pos"></param>
        /// <param name="lastQuotePos"></param>
        /// <param name="commentStartPos"></param>
        /// <returns></returns>
        public static InQuoteOrComment IsInCommentOrQuotedString(string text, int startCheckPos, int pos, out int lastQuotePos, out int commentStartPos)
        {
            // Scans from startCheckPos to pos, tracking whether a string is open. The first '
            // outside a string returns InComment at once, with commentStartPos set. Otherwise the
            // result is InQuotes when a string is still open, else Outside. Example: for A "x" 'c
            // with pos on c the result is InComment with commentStartPos 6.
            lastQuotePos = -1;
            commentStartPos = -1;
            if (string.IsNullOrEmpty(text))
            {
                return InQuoteOrComment.Outside;
            }

            bool quoteStart = false;
            // A pos beyond the text is moved to its last character.
            if (text.Length <= pos) pos = text.Length - 1;
            for (int i = startCheckPos; i <= pos; i++)
            {
                if (quoteStart)
                {
                    // Inside a string the scan jumps to its closing quote within the remaining
                    // range. If there is none, the scan ends still inside the string.
                    i = text.IndexOf('"', i, Math.Max(pos - i, 1));
                    if (i < 0)
                    {
                        break;
                    }

                    lastQuotePos = i;
                    quoteStart = false;
                    continue;
                }

                char ch = text[i];
                if (ch == '"')
                {
                    lastQuotePos = i;
                    quoteStart = true;
                    continue;
                }

                if (ch == '\'')
                {
                    commentStartPos = i;
                    return InQuoteOrComment.InComment;
                }
            }
            if (!quoteStart)
            {
                return InQuoteOrComment.Outside;
            }

            return InQuoteOrComment.InQuotes;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static InQuoteOrComment IsInCommentOrQuotedString(string text, int pos)
        {
            // Checks from the start of the text up to pos.
            int lastQuote;
            return Parser_BAS.IsInCommentOrQuotedString(text, 0, pos, out lastQuote);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startCheckPos"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static InQuoteOrComment IsInCommentOrQuotedString(string text, int startCheckPos, int pos)
        {
            int lastQuote;
            return Parser_BAS.IsInCommentOrQuotedString(text, startCheckPos, pos, out lastQuote);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="wordStart"></param>
        /// <param name="wordLength"></param>
        /// <returns></returns>
        public static bool GetBracketOrWordAtPos(string text, int startPos, out int wordStart, out int wordLength)
        {
            // Like GetWordAtPos, but a round bracket at startPos, or just before it, is returned
            // as a one-character word. When startPos follows whitespace, the whitespace from
            // startPos on is skipped first. Example: "F(x)" with startPos 4 returns the ')' at 3.
            int length = text.Length;
            if (startPos < 0 || startPos > length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            if (startPos == 0 || char.IsWhiteSpace(text[startPos - 1]))
            {
                for (; startPos < length && char.IsWhiteSpace(text[startPos]); ++startPos) { }
            }

            if (startPos >= 0 && startPos < length && IsBracket(text[startPos]))
            {
                wordStart = startPos;
                wordLength = 1;
                return true;
            }
            else if (startPos > 0 && startPos <= length && IsBracket(text[startPos - 1]))
            {
                wordStart = startPos - 1;
                wordLength = 1;
                return true;
            }

            return GetWordAtPos(text, startPos, out wordStart, out wordLength);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static bool IsBracket(char ch)
        {
            return ch == '(' || ch == ')';
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static bool IsSpecialSymbol(char ch)
        {
            // Characters that end a plain token in EatToken and become tokens of their own; ' and
            // double quotes start comment and string tokens. ':' and '.' are not among them.
            return IsBracket(ch) || ch == ',' || ch == '+' || ch == '-' || ch == '*' || ch == '/' || ch == '=' || ch == '^' || ch == '\'' || ch == '\"' || ch == '<' || ch == '>';
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="wordStart"></param>
        /// <param name="wordLength"></param>
        /// <returns></returns>
        public static bool GetWordAtPos(string text, int startPos, out int wordStart, out int wordLength)
        {
            // Finds the run of word characters around startPos, including those just before it, so
            // a caret right after a word still finds it. A run starting with a digit is not a
            // word. startPos may equal the text length. Example: "x = abc1" with startPos 8 gives
            // start 4 and length 4; "12ab" gives false.
            if (startPos < 0 || startPos > text.Length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            int length = text.Length;
            int forwardPos = startPos;
            for (; forwardPos < length && IsWordChar(text[forwardPos]); forwardPos++) { }

            int backwardPos = startPos - 1;
            for (; backwardPos >= 0 && IsWordChar(text[backwardPos]); backwardPos--) { }
            backwardPos++;

            if (backwardPos < length && !Char.IsDigit(text[backwardPos]))
            {
                int wordLen = forwardPos - backwardPos;
                if (wordLen > 0)
                {
                    wordStart = backwardPos;
                    wordLength = wordLen;
                    return true;
                }
            }

            wordStart = -1;
            wordLength = 0;
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static bool IsHexDigit(char ch)
        {
            // ASCII hex letters plus every decimal digit char.IsDigit accepts.
            return char.IsDigit(ch) || ('a' <= ch && ch <= 'f') || ('A' <= ch && ch <= 'F');
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="referenceStart"></param>
        /// <param name="referenceLength"></param>
        /// <returns></returns>
        public static bool GetBitReferenceAtPos(string text, int startPos, out int referenceStart, out int referenceLength)
        {
            // Finds the digits of a bit selector around startPos. Scanning forward, a '.' after
            // the digits means no match; scanning backward, the digits must be preceded by '.'.
            // Only the digits are covered. Example: "A(1).12" with startPos 5 gives start 5 and
            // length 2.
            referenceStart = -1;
            referenceLength = 0;

            if (startPos < 0 || startPos > text.Length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            int length = text.Length;
            char ch;
            int forwardPos = startPos;
            if (forwardPos < length)
            {
                for (forwardPos = startPos; forwardPos < length; forwardPos++)
                {
                    ch = text[forwardPos];
                    if (!char.IsDigit(ch))
                    {
                        if (ch != '.')
                        {
                            break;
                        }
                        return false;
                    }
                }

                int back;
                for (back = startPos; back >= 0; back--)
                {
                    ch = text[back];
                    if (!char.IsDigit(ch))
                    {
                        if (ch == '.')
                        {
                            back++;
                            break;
                        }
                        return false;
                    }
                }

                referenceStart = back;
                referenceLength = forwardPos - back;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Get a number, hex, binary or exponential
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="numberStart"></param>
        /// <param name="numberLength"></param>
        /// <returns></returns>
        public static bool GetNumberAtPos(string text, int startPos, out int numberStart, out int numberLength)
        {
            // A '$' at startPos starts a hex number, and hex digits after a '$' also form one.
            // Otherwise a decimal with one dot and an exponent is read forward, then traced back
            // to its start, which must follow whitespace, an operator, '(', '%', '=', '!', '?' or
            // the text start. A sign right before it is included. Example: "a = -1.5e-3", startPos
            // 5, gives start 4, length 7.
            if (startPos < 0 || startPos > text.Length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            int length = text.Length;
            char ch;
            int backward;
            int forwardPos = startPos;
            if (forwardPos < length)
            {
                ch = text[forwardPos++];
                // A '$' needs at least one hex digit after it; a sign right before the '$' is
                // included.
                if (ch == '$')
                {
                    for (; forwardPos < length && IsHexDigit(text[forwardPos]); ++forwardPos) { }

                    if ((forwardPos - startPos) > 1)
                    {
                        numberStart = startPos;
                        if (numberStart > 0)
                        {
                            ch = text[numberStart - 1];
                            if (ch == '-' || ch == '+')
                            {
                                numberStart--;
                            }
                        }
                        numberLength = forwardPos - numberStart;
                        return true;
                    }
                }
                else
                {
                    // Hex digits around startPos count as a hex number only when a '$' precedes
                    // the run; otherwise the decimal rules below apply.
                    if (IsHexDigit(ch))
                    {
                        for (; forwardPos < length && IsHexDigit(text[forwardPos]); ++forwardPos) { }

                        backward = startPos - 1;
                        for (; backward >= 0 && IsHexDigit(text[backward]); backward--) { }

                        int len = forwardPos - backward;
                        if (len > 1)
                        {
                            if (backward >= 0 && text[backward] == '$')
                            {
                                if (backward > 0)
                                {
                                    ch = text[backward - 1];
                                    if (ch == '-' || ch == '+')
                                    {
                                        backward--;
                                        len++;
                                    }
                                }

                                numberStart = backward;
                                numberLength = len;
                                return true;
                            }
                        }
                    }

                    bool isInvalid = false;
                    int eDotPos = -1;
                    int eConst = -1;
                    for (forwardPos = startPos; forwardPos < length; ++forwardPos)
                    {
                        ch = text[forwardPos];
                        if (!char.IsDigit(ch))
                        {
                            if (ch == '.')
                            {
                                // A second dot, a dot after the exponent, or a dot with no digit
                                // before it makes the text invalid.
                                if (eDotPos > 0 || eConst > 0 || forwardPos <= 0 || !char.IsDigit(text[forwardPos - 1]))
                                {
                                    isInvalid = true;
                                    break;
                                }

                                eDotPos = forwardPos;
                                continue;
                            }

                            // The exponent marker needs a digit before it (or a digit and a dot)
                            // and, after it, either a digit or a sign followed by a digit.
                            if (ch == 'e' || ch == 'E')
                            {
                                if (eConst > 0 || forwardPos >= length - 1)
                                {
                                    isInvalid = true;
                                    break;
                                }

                                bool prefixNumberExists = false;
                                if (eDotPos > 0 || (forwardPos > 0 && char.IsDigit(text[forwardPos - 1])))
                                {
                                    prefixNumberExists = true;
                                }
                                if (forwardPos > 1 && text[forwardPos - 1] == '.' && char.IsDigit(text[forwardPos - 2]))
                                {
                                    prefixNumberExists = true;
                                    eDotPos = forwardPos - 1;
                                }

                                if (!prefixNumberExists)
                                {
                                    isInvalid = true;
                                    break;
                                }

                                char ch1 = text[forwardPos + 1];
                                if (char.IsDigit(ch1))
                                {
                                    eConst = forwardPos++;
                                    continue;
                                }

                                if (forwardPos < length - 2)
                                {
                                    if ((ch1 == '-' || ch1 == '+') && char.IsDigit(text[forwardPos + 2]))
                                    {
                                        eConst = forwardPos;
                                        forwardPos += 2;
                                        continue;
                                    }
                                }

                                if (eConst <= 0)
                                {
                                    isInvalid = true;
                                    break;
                                }

                                continue;
                            }

                            // A sign goes on only after an exponent marker or as the very first
                            // character; otherwise it ends the number.
                            if (ch == '-' || ch == '+')
                            {
                                if (forwardPos >= length - 1 || !char.IsDigit(text[forwardPos + 1]))
                                {
                                    break;
                                }

                                if (eConst == forwardPos - 1)
                                {
                                    forwardPos++;
                                    continue;
                                }

                                if (eConst < 0 && forwardPos >= 2)
                                {
                                    var eChar = text[forwardPos - 1];
                                    if (eChar == 'e' || eChar == 'E')
                                    {
                                        var digitChar = text[forwardPos - 2];
                                        if (char.IsDigit(digitChar))
                                        {
                                            eConst = forwardPos - 1;
                                            forwardPos++;
                                            continue;
                                        }

                                        if (digitChar == '.' && forwardPos > 2 && char.IsDigit(text[forwardPos - 3]))
                                        {
                                            eConst = forwardPos - 1;
                                            eDotPos = forwardPos - 2;
                                            forwardPos++;
                                            continue;
                                        }
                                    }
                                }

                                if (forwardPos == startPos)
                                {
                                    forwardPos++;
                                    continue;
                                }
                            }

                            break;
                        }
                    }

                    if (isInvalid)
                    {
                        numberStart = -1;
                        numberLength = 0;
                        return false;
                    }

                    // When the dot or the exponent marker lies at or before startPos, the backward
                    // scan starts before the digit in front of it.
                    if (eDotPos > 0 && (eDotPos - 1 < startPos))
                    {
                        backward = eDotPos - 2;
                    }
                    else if (eConst > 0 && (eConst - 1 < startPos))
                    {
                        backward = eConst - 2;
                    }
                    else
                    {
                        backward = startPos;
                    }

                    // The backward scan accepts digits, one dot with a digit before it, and one
                    // exponent. It must end on whitespace, an operator, '(', '%', '=', '!', '?' or
                    // the start of the text; a letter makes it invalid, so the 1 in x1 is not a
                    // number.
                    for (; backward >= 0; backward--)
                    {
                        ch = text[backward];
                        if (!char.IsDigit(ch))
                        {
                            if (ch == '.')
                            {
                                if (eDotPos >= 0 || backward <= 0 || !char.IsDigit(text[backward - 1]))
                                {
                                    isInvalid = true;
                                    break;
                                }
                                else
                                {
                                    // the digit before the dot is skipped as well
                                    eDotPos = backward;
                                    backward--;
                                    continue;
                                }
                            }

                            if (ch == 'e' || ch == 'E')
                            {
                                if (eDotPos >= 0 || eConst >= 0)
                                {
                                    isInvalid = true;
                                    break;
                                }

                                if (backward > 0)
                                {
                                    ch = text[backward - 1];
                                    if (char.IsDigit(ch))
                                    {
                                        eConst = backward;
                                        backward--;
                                        continue;
                                    }

                                    if (ch == '.' && backward > 1 && char.IsDigit(text[backward - 2]))
                                    {
                                        eConst = backward;
                                        eDotPos = backward - 1;
                                        backward -= 2;
                                        continue;
                                    }
                                }
                            }

                            if ((eDotPos < 0 && eConst < 0))
                            {
                                if ((ch == '-' || ch == '+'))
                                {
                                    if (backward > 1)
                                    {
                                        ch = text[backward - 1];
                                        if ((ch == 'e' || ch == 'E'))
                                        {
                                            ch = text[backward - 2];
                                            if (char.IsDigit(ch))
                                            {
                                                eConst = backward - 1;
                                                backward -= 2;
                                                continue;
                                            }

                                            if (ch == '.' && backward > 2 && char.IsDigit(text[backward - 3]))
                                            {
                                                backward -= 3;
                                                eConst = backward - 1;
                                                eDotPos = backward - 2;
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }

                            if (char.IsWhiteSpace(ch) || ch == '-' || ch == '+' || ch == '*' || ch == '/' || ch == '(' || ch == '%' || ch == '=' || ch == '!' || ch == '?')
                            {
                                break;
                            }

                            isInvalid = true;
                            break;
                        }
                    }

                    if (isInvalid)
                    {
                        numberStart = -1;
                        numberLength = 0;
                        return false;
                    }

                    // Correction of the number position
                    ch = backward < 0 ? '\0' : text[backward];
                    // The backward scan stopped on the character before the number; step onto the
                    // number unless that character is a sign, which is kept.
                    if (backward < 0 || !(ch == '-' || ch == '+'))
                    {
                        backward++;

                        if (backward < text.Length)
                        {
                            ch = text[backward];
                        }
                    }

                    int charsCount = forwardPos - backward;
                    // The number must begin with a sign or a digit, so a lone dot is rejected.
                    if (charsCount > 0 && (ch == '-' || ch == '+' || char.IsDigit(ch)))
                    {
                        numberStart = backward;
                        numberLength = charsCount;
                        return true;
                    }

                }
            }

            numberStart = -1;
            numberLength = 0;
            return false;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="startPos"></param>
        /// <param name="wordStart"></param>
        /// <param name="wordLength"></param>
        /// <returns></returns>
        public static bool GetWordAtPos(TextDocument doc, int pos, out int wordStart, out int wordLength)
        {
            // Document version of GetWordAtPos. Here a run that starts with a digit is accepted,
            // so 12ab counts as a word.
            int length = doc.TextLength;
            if (pos < 0 || pos > length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            int forwardPos = pos;
            for (; forwardPos < length && IsWordChar(doc.GetCharAt(forwardPos)); forwardPos++) { }

            int backwardPos = pos - 1;
            for (; backwardPos >= 0 && IsWordChar(doc.GetCharAt(backwardPos)); backwardPos--) { }

            int wordLen = forwardPos - backwardPos - 1;
            if (wordLen > 0)
            {
                wordStart = backwardPos + 1;
                wordLength = wordLen;
                return true;
            }

            wordStart = -1;
            wordLength = 0;
            return false;
        }
        #region General demarshalling to strings
        /// <summary>
        /// 
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static bool GetExpressionInBrackets(string text, int startPos, char openBracket, char closeBracket, bool trimSpaces, out int exprStart, out int exprLength)
        {
            // Walks left to the nearest openBracket, skipping strings and failing when it crosses
            // a ' comment. MatchOpeningBracket then finds the ')'. The content is returned,
            // trimmed if asked. Example: "F( a, b )" with startPos 4 and trimSpaces gives
            // exprStart 3 and exprLength 4, i.e. "a, b".
            if (startPos < 0 || startPos > text.Length)
            {
                throw new ArgumentException(Properties.Localizable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");
            }

            // A caret at the very end counts as being on the last character.
            if (startPos == text.Length)
            {
                if (--startPos < 0)
                {
                    exprStart = -1;
                    exprLength = 0;
                    return false;
                }
            }

            int openBracketPos = startPos;
            // back to bracket or *beginning of line
            while (openBracketPos >= 0 && text[openBracketPos] != openBracket)
            {
                // A ' reached while walking left means startPos is in a comment, unless startPos
                // itself is on that '.
                if (text[openBracketPos] == '\'')
                {
                    if (openBracketPos != startPos)
                    {
                        // in comment
                        exprStart = -1;
                        exprLength = 0;
                        return false;
                    }
                    else
                    {
                        // positioned at closed comment
                        openBracketPos--;
                    }
                }
                else if (text[openBracketPos] == '\"')
                {
                    // skip string
                    openBracketPos--;
                    // A string is skipped back to its opening quote.
                    for (; openBracketPos > 0 && text[openBracketPos] != '\"'; openBracketPos--) ;
                }
                else
                {
                    openBracketPos--;
                }
            }

            if (openBracketPos < 0)
            {
                // unclosed bracket, cursor in inside "" or outside ()
                exprStart = -1;
                exprLength = 0;
                return false;
            }

            int closeBracketPos = MatchOpeningBracket(text, openBracketPos, text.Length);
            if (closeBracketPos < 0)
            {
                // unclosed bracket, cursor in inside "" or outside ()
                if (closeBracket != '\0')
                {
                    // we assert, that we may detect only brackets
                    exprStart = -1;
                    exprLength = 0;
                    return false;
                }
                else
                {
                    // set to the end of the expression
                    closeBracketPos = text.IndexOf('\'', startPos);
                    if (closeBracketPos < 0)
                    {
                        closeBracketPos = text.Length;
                    }
                }
            }

            if (trimSpaces && (openBracketPos < closeBracketPos))
            {
                // Trailing spaces are removed first, then leading ones; all-space content gives
                // length 0.
                for (; closeBracketPos > openBracketPos && char.IsWhiteSpace(text[closeBracketPos - 1]); --closeBracketPos) { }

                for (; closeBracketPos > openBracketPos + 1 && char.IsWhiteSpace(text[openBracketPos + 1]); ++openBracketPos) { }

                if (openBracketPos >= closeBracketPos)
                {
                    // probably a function, which doesn't accept arguments
                    exprStart = openBracketPos;
                    exprLength = 0;
                    return true;
                }
            }

            exprStart = openBracketPos + 1;
            exprLength = closeBracketPos - openBracketPos - 1;
            return true;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int CountParameters(string text, char paramSeparator, int startPos, int length, out int closedBracketPos, ParamDetectedHandler paramHandler)
        {
            int paramCount = 0;
            closedBracketPos = -1;
            int separatorSpaceCount = 0;
            int length2 = startPos + length;
            int i = startPos;
            // Leading whitespace is skipped. If the first other character is '(', counting starts
            // after it; otherwise the first span also covers the skipped whitespace.
            for (; i < length2; ++i)
            {
                char ch = text[i];

                if (!char.IsWhiteSpace(ch))
                {
                    if (ch == '(')
                    {
                        separatorSpaceCount = 0;
                        i++;
                        break;
                    }

                    break;
                }

                separatorSpaceCount++;
            }

            bool byWhiteSpace = char.IsWhiteSpace(paramSeparator);

            int paramStart = i - separatorSpaceCount;
            int paramContextStart = -1;
            int quotesCount = 0;
            int openBracketCount = 0;
            // Splits arguments on paramSeparator at bracket depth 0, skipping strings, ' comments
            // and continuation underscores, and calls paramHandler with each argument's span and
            // its trimmed part. Example: (1, F(2,3), "a,b") gives 3, with closedBracketPos 17 and
            // the arguments 1, F(2,3) and "a,b".
            for (; i < length2; ++i)
            {
                if ((quotesCount & 1) == 1)
                {
                    // skip context
                    i = text.IndexOf('"', i);
                    if (i < 0)
                    {
                        i = length2;
                        break;
                    }

                    quotesCount--;
                    continue;
                }

                char ch = text[i];
                if (ch == ')')
                {
                    // check if we have brackets inside command arguments

                    if (--openBracketCount >= 0)
                    {
                        continue;
                    }

                    closedBracketPos = i;
                    if (paramContextStart >= 0)
                    {
                        // command (?arg1? , ?arg2? , ?arg3?)
                        if (paramHandler != null)
                        {
                            paramHandler(text, paramCount, paramStart, i - paramStart, paramContextStart, i - paramContextStart - separatorSpaceCount);
                        }
                        paramCount++;
                        paramContextStart = paramStart = -1;
                    }
                    break;
                }

                // Whitespace that is not the separator is counted so that it can be trimmed from
                // the parameter length.
                if (char.IsWhiteSpace(ch) && ch != paramSeparator)
                {
                    separatorSpaceCount++;
                    continue;
                }
                else if (ch == '\"')
                {
                    if (paramContextStart < 0)
                    {
                        // A string opens the argument's trimmed part when it is the first text of
                        // the argument.
                        paramContextStart = i;
                        separatorSpaceCount = 0;
                    }
                    quotesCount++;
                    continue;
                }
                else if (ch == '(')
                {
                    openBracketCount++;
                }
                else if (openBracketCount <= 0)
                {
                    if (ch == '\'')
                    {
                        // skip comment handling
                        int toComment = SkipToEndOfLine(text, i, text.Length - 1);
                        if (toComment < text.Length)
                        {
                            i = toComment - 1;
                            continue;
                        }
                        else
                        {
                            i = text.Length;
                            break;
                        }
                    }
                    else if (ch == '_' && (i == 0 || !char.IsLetterOrDigit(text[i - 1])))
                    {
                        // command (1,\r\n 2, 3) - skip line-feed
                        // all other situations, when underscore is not a termination symbol of the command, are errors and handled after parsing
                        int toComment = SkipToEndOfLine(text, i, text.Length - 1);
                        if (toComment < text.Length)
                        {
                            i = toComment - 1;
                            continue;
                        }
                        else
                        {
                            i = text.Length;
                            break;
                        }
                    }
                    else if (ch == paramSeparator)
                    {
                        if (paramContextStart < 0)
                        {
                            // Two separators in a row give an empty argument that starts and ends
                            // at the separator, with paramLength 0.
                            paramContextStart = i;
                            separatorSpaceCount = 0;
                        }

                        // 3, 3
                        if (paramHandler != null)
                        {
                            paramHandler(text, paramCount, paramStart, i - paramStart, paramContextStart, i - paramContextStart - separatorSpaceCount);
                        }
                        paramCount++;
                        paramContextStart = -1;
                        // The span of the next argument starts just after the separator.
                        paramStart = i + 1;
                        separatorSpaceCount = 0;
                    }
                    else
                    {
                        // Error handling!
                        // returns command: <invalid_space 1,\r\n  2> as <command(<invalid_space 1> <invalid_space 2>)>, but real string can't be fixed with indentation system. OK!?
                        if (separatorSpaceCount > 0 && byWhiteSpace)
                        {
                            //command ( ?arg1? ? ?arg2? ?arg3? ) -> command (arg1 arg2 arg3)
                            // ...and other errors
                            //command ( arg1 -> command(arg1)
                            if (paramContextStart >= 0)
                            {
                                // current argument member is already parsed
                                if (paramHandler != null)
                                {
                                    paramHandler(text, paramCount, paramStart, i - paramStart, paramContextStart, i - paramContextStart);
                                }
                                paramCount++;
                            }
                            // no argument member is found yes.
                            separatorSpaceCount = 0;
                            paramContextStart = paramStart = i;
                        }

                        separatorSpaceCount = 0;
                        if (paramContextStart < 0)
                            paramContextStart = i;


                        if (ch == ':')
                        {
                            // keyword related stuff, stop here
                            int pos = i + 1;
                            // A ':' not followed by '=' ends the scan; ':=' does not.
                            if (pos >= text.Length || text[pos] != '=')
                                break;
                        }
                    }
                }
            }

            // Text left after the last separator, or an argument list with no closing bracket,
            // forms the final argument.
            if (paramStart >= 0)
            {
                if (paramHandler != null)
                {
                    if (paramCount > 0 && paramContextStart < 0)
                    {
                        paramContextStart = i;
                        separatorSpaceCount = 0;
                    }
                    paramHandler(text, paramCount, paramStart, i - paramStart, paramContextStart, i - paramContextStart - separatorSpaceCount);
                }
                paramCount++;
            }
            // separatorSpaceCount and the closedBracketPos are INVALID for COMMAND () case!
            return paramCount;
        }

        /// <summary>
        /// Collects each argument's trimmed span and finds the argument under the caret. That is
        /// the last argument whose span, including leading spaces, contains caretPos with both ends
        /// included; a caret on a separator therefore belongs to the argument before it.
        /// caretOverParameter is -1 when no argument contains the caret.
        /// </summary>
        public static void CountParameters(string text, char paramSeparator, int startPos, int length, int caretPos,
                                          out int closedBracketPos, out int caretOverParameter, List<Span> spans)
        {
            if (spans != null) spans.Clear();
            var overPos = -1;
            CountParameters(text, paramSeparator, startPos, length, out closedBracketPos,
                            (t, parameterIndex, startSpan, spanLength, startParam, paramLength) =>
                            {
                                // An argument with no non-space text is reported with startParam
                                // -1 and gets no span.
                                if (startParam >= 0 && spans != null)
                                {
                                    spans.Add(new Span { _pos = startParam, _length = paramLength });
                                }

                                if ((caretPos == startSpan) || (caretPos >= startSpan && caretPos <= startSpan + spanLength))
                                {
                                    overPos = parameterIndex;
                                }
                            });
            caretOverParameter = overPos;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="paramSeparator"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <param name="spans"></param>
        public static void ExtractParameters(string text, char paramSeparator, int startPos, int endPos, List<Span> spans)
        {
            // Splits text from startPos to endPos on paramSeparator into spans of trimmed argument
            // text. Bracket groups, strings and comments each count as one unit. spans must not be
            // null once an argument is found. Example: "X a, \"b,c\"" from 2 to 9 gives spans for
            // a and "b,c".
            if (spans != null)
                spans.Clear();
            int pos = startPos;            
            int paramStart = -1;
            int paramEnd = -1;
            while (pos <= endPos)
            {
                if (text[pos] == '(')
                {
                    // skip bracket arguments
                    int closingBracketPos = Parser_BAS.MatchOpeningBracket(text, pos, endPos);
                    // The whole bracket group joins the current argument; if it is not closed
                    // before endPos, the argument runs to endPos.
                    if (closingBracketPos > 0)
                    {
                        if (paramStart < 0)
                        {
                            paramStart = pos;
                        }
                        paramEnd = closingBracketPos;
                        pos = closingBracketPos + 1;
                    }
                    else
                    {
                        if (paramStart < 0)
                        {
                            paramStart = pos;
                        }
                        paramEnd = endPos;
                        pos = endPos + 1;
                        break;
                    }
                }
                else if (text[pos] == paramSeparator)
                {
                    // 3, 3
                    if (paramStart > 0)
                    {
                        // internal - length
                        spans.Add(new Span { _pos = paramStart, _length = paramEnd - paramStart + 1 });
                        paramStart = -1;
                        paramEnd = -1;
                    }
                    pos++;
                }
                else if (text[pos] == '\"')
                {
                    if (paramStart < 0)
                    {
                        paramStart = pos;
                    }

                    // A string is one unit, so separators inside it do not split the argument.
                    pos = SkipQuotedString(text, pos, endPos) - 1;
                    paramEnd = pos;
                    pos++;
                }
                else if (text[pos] == '\'')
                {
                    if (paramStart < 0)
                    {
                        paramStart = pos;
                    }

                    // A comment runs to the end of its line and becomes part of the argument.
                    pos = SkipToEndOfLine(text, pos, endPos) - 1;
                    paramEnd = pos;
                    pos++;
                }
                else
                {
                    // Only non-space characters move the argument's end, so spans are trimmed on
                    // both sides.
                    if (!char.IsWhiteSpace(text[pos]))
                    {
                        if (paramStart < 0)
                        {
                            paramStart = paramEnd = pos;
                        }
                        else
                        {
                            paramEnd = pos;
                        }
                    }
                    pos++;
                }
            }

            if (paramStart > 0)
            {
                spans.Add(new Span { _pos = paramStart, _length = paramEnd - paramStart + 1 });
                paramStart = -1;
                paramEnd = -1;
            }
        }
        #endregion // General demarshalling to strings
        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public static int CountOpenedBrackets(string text, int startPos, int endPos)
        {
            // Returns the number of '(' minus the number of ')' from startPos up to, but not
            // including, endPos. Every bracket is counted, including those in strings or comments,
            // and the result is negative when more close than open. Example: "F(a, G(b" gives 2.
            startPos = Math.Max(0, startPos);
            endPos = Math.Min(endPos, text.Length);
            int result = 0;
            for (int i = startPos; i < endPos; i++)
            {
                if (text[i] == '(')
                {
                    result++;
                }
                else if (text[i] == ')')
                {
                    result--;
                }
            }
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool IsInBrackets(string text, int startPos, int pos)
        {
            // The character at pos is included. Any imbalance, including a surplus of ')', counts
            // as being inside brackets.
            int checkPos = Math.Min(pos + 1, text.Length);
            return CountOpenedBrackets(text, startPos, checkPos) != 0;
        }
        #endregion general text handling methods
    }
}
