using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Search;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;

using Unit = System.Int32;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Editor context for ST program text. The class is not partial, so __View, Model,
    /// _completionWindow, _lastCaretX/_lastCaretY and preprocessorCompletionEntries used below are
    /// inherited from STEditorContext. This class adds folding, the parameter template window and
    /// the hover tooltip as its own state.
    /// </summary>
    internal class EditSTProgramContext : STEditorContext
    {
        #region Fields

        /// <summary>
        /// Created in Initialize before base.Initialize runs, and exposed through the
        /// FoldingProvider override. It is null before Initialize and again after Dispose, so
        /// OnChangeUpdateFoldings depends on the indentation event being unsubscribed in Dispose
        /// first.
        /// </summary>
        private FoldingProvider _foldingProvider = null;

        /// <summary>
        /// Prefix of the cache key for highlighting definitions. SetSyntaxHighlighting appends the
        /// project's hash code, so each project stores and reuses its own definition among the
        /// project's attached objects.
        /// </summary>
        private const string _keySTEditHighlighting = "iecSTEditHighlighting";

        /// <summary>
        /// Field of 'CommandTemplateWindow'
        /// </summary>
        private CommandTemplateWindow_ST _commandTemplateWindow = null;

        /// <summary>
        /// Created lazily by InitializeSymbolTooltip and set back to null by
        /// OnEditorMouseHoverStopped, so every new hover starts with a fresh ToolTip.
        /// </summary>
        private ToolTip _labelInfoTooltip;

        /// <summary>
        /// Operator and punctuation strings that GetSubWord strips from both ends of a scanned
        /// word. AnyAtPosition tests them in array order and returns the first match, so
        /// single-character entries such as "&lt;" match before "&lt;&gt;". GetSubWord only tests
        /// for a non-zero result, so that order does not change its output.
        /// </summary>
        private static readonly string[] _separators = new string[] { "(", ")", "[", "]", "-", "+", "*", "^", "/", "<", ">", "<>", "=", ":=", "==", ">=", "<=", "&", "!", "||", "<<", ">>", "," };

        // Recognize strings inside '.' operator
        private static System.Text.RegularExpressions.Regex s_regexMember = new System.Text.RegularExpressions.Regex(@"\b(?<var_name>(\.?([^;]\r*\n*)*[\w_\d]+(\[.+\])??([^;]\r*\n*)*\.?)*)(?<dot>\.)\s*(?<member>[a-z\d_]+?)?\s*$",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.RightToLeft,
            TimeSpan.FromMilliseconds(500));

        // Recognize strings inside '=' operator
        private static System.Text.RegularExpressions.Regex s_regexEqual = new System.Text.RegularExpressions.Regex(@"\b(?<var_name>(\.?([^;]\r*\n*)*[\w_\d]+(\[.+\])??([^;]\r*\n*)*(\.?))*)\s*(?<equal>:=|<>|>=|<=|>|<|=)\s*(?<member>[a-z\d_]+?)?\s*$",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.RightToLeft,
            TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// When the first entered character is one of these, OnTextEntered closes any open
        /// completion window before it evaluates the new context. For example, typing '.' after a
        /// name drops the old list so a member list can be opened instead.
        /// </summary>
        private static readonly IEnumerable<char> ForceCloseCompletionWindowChars = new char[] { '=', '.', ' ' };

        #endregion Fields


        #region Cross Platform

        /// <summary>
        /// Returns null until Initialize has run and again after Dispose.
        /// </summary>
        public override FoldingProvider FoldingProvider
        {
            get { return _foldingProvider; }
        }


        /// <summary>
        /// Constructs the 'EditSTProgramControl'.
        /// 'Current object' is an empty program
        /// </summary>
        public EditSTProgramContext() : base()
        {

        }// EditSTProgramControl

        /// <summary>
        /// Constructs the 'EditSTProgramControl'.
        /// 'Current object' is an SFC child action
        /// </summary>
        /// <param name="sfcChildType"> Type of the SFC child. </param>
        /// <param name="sfcChildID"> Identifier for the SFC child. </param>
        /// <param name="sfcParent"> The SFC parent. </param>
        public EditSTProgramContext(IECObjectPOU_SFC.Level2Item sfcChildType, Unit sfcChildID, K5EditSFC sfcParent)
            : base(sfcChildType, sfcChildID, sfcParent)
        {

        }// EditSTProgramControl

        /// <summary>
        /// Wraps ParseCode so that no exception leaves the background parse. A failure is logged as
        /// an error, and the warning and exception lists keep whatever ParseCode had added before
        /// the throw.
        /// </summary>
        protected override void BkgroundParseCore(string text, List<ParserException> warnings, List<ParserException> exceptions)
        {
            try
            {
                ParseCode(text, warnings, exceptions);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// Scans the text one word at a time with STParser.EatWord and records comment ranges as it
        /// goes. It skips preprocessor lines, trims operators from each word, and then tests each
        /// new name in turn against blocks and functions, keywords and constants, defines and
        /// actions, variable paths and, last, enumerated constants after an operator. A name still
        /// unresolved after all of these becomes a VariableNotFoundException in exceptions. The
        /// warnings list is never written here.
        /// </summary>
        internal void ParseCode(string text, List<ParserException> warnings, List<ParserException> exceptions)
        {
            // Exit if there is nothing to parse
            if ((EditorSettings.Default.DetectNewVariable == false && !EditorSettings.Default.DefineVariablesOnStatementEnd) || string.IsNullOrWhiteSpace(text))
            {
                // Nothing is reported when both new-variable detection settings are off, or when
                // the text is empty or only whitespace.
                return;
            }

            // parseTextOffset and parseTextLength describe the part of the text still to scan. len
            // receives the start offset of the current word and len2 its length, so len + len2 is
            // the offset just past the word.
            int parseTextOffset = 0;                // the offset in parsing text (which includes the prefix and suffux)
            int parseTextLength = text.Length;
            int copyOffset = 0;
            int len = 0;
            int len2 = 0;

            // Set by EatWord. In this loop, true means the word opened a comment, which is then
            // skipped as a whole.
            bool stringInQuotes = false;
            // Each distinct word is checked only once. usedVariables holds every word seen, and
            // notFoundVariables holds those that failed, so later occurrences are reported without
            // repeating the model lookups.
            HashSet<string> usedVariables = new HashSet<string>();
            HashSet<string> notFoundVariables = new HashSet<string>();

            bool isVariableExceptionError = false;
            // Comment ranges collected while scanning. IsNamedParameter only looks backwards from
            // the current word, so it only needs the comments found so far.
            List<CodeSegment> comments = new List<CodeSegment>();

            do
            {
                // Read the next word
                string word = STParser.EatWord(text, parseTextOffset, parseTextLength, out len, out len2, out stringInQuotes, STParser.IsCommentToken);

                // An empty word means EatWord found nothing more; the else branch then zeroes the
                // remaining length to end the loop.
                if (!string.IsNullOrEmpty(word))
                {
                    // By default the scan resumes just past the word. The branches below move this
                    // further or recompute it.
                    copyOffset = len + len2;
                    if (word != ";")
                    {
                        if (stringInQuotes)
                        {
                            // jump to the end of comment
                            copyOffset = STParser.SkipComment(text, len, text.Length);
                            // Stores the comment from its start to the offset SkipComment
                            // returned. CodeSegment treats both ends as inclusive.
                            comments.Add(new CodeSegment(len, copyOffset));

                        }
                        else if (!STParser.IsInQuotes(len, text))
                        {
                            // Do not parse if the keyword is a preprocessor keyword
                            if (preprocessorCompletionEntries.Any(item => String.Compare(item.Keyword, word, true) == 0))
                            {
                                // move to the next line
                                int nextNewLine = text.IndexOf('\n', parseTextOffset);
                                // No newline after a preprocessor keyword means the rest of the
                                // text is that directive, so scanning stops.
                                if (nextNewLine == -1)
                                {
                                    break;
                                }

                                // Resumes at the start of the next line and shrinks the remaining
                                // length by the distance skipped. For example, with the offset at
                                // 10 and a newline at 25, the offset becomes 26 and the length
                                // drops by 16.
                                copyOffset = nextNewLine + 1;
                                parseTextLength -= copyOffset - parseTextOffset;
                                parseTextOffset = copyOffset;
                                if (parseTextLength <= 0)
                                {
                                    break;
                                }

                                // In a do-while loop, continue jumps straight to the length test.
                                // The shared offset update at the end of the loop is skipped,
                                // because the offsets were already moved above.
                                continue;
                            }

                            // Check if it is an existing variable
                            if (word.EndsWith(";"))
                            {
                                // Drops a trailing ';' and shortens len2 to match, so the reported
                                // span covers only the name.
                                word = word.Substring(0, word.Length - 1);
                                len2--;
                            }

                            int newOffset = -1;
                            // GetSubWord removes leading and trailing separators. newOffset counts
                            // the leading ones, so the start offset moves right by that count. For
                            // "(x+", newOffset is 1, the word becomes "x", len grows by 1 and len2
                            // becomes 1. A word made only of separators becomes empty and is
                            // rejected by the blank check below.
                            word = GetSubWord(word, out newOffset);
                            len += newOffset;
                            len2 = word.Length;
                            copyOffset = len + len2;

                            // Only words that CompilerNode.IsComplexVariableNameOK accepts are
                            // looked up; everything else is passed over without a report.
                            if (!string.IsNullOrWhiteSpace(word) && CompilerNode.IsComplexVariableNameOK(word))
                            {
                                // Check if it is an enumerated constant from an earlier detected undefined variable
                                // Each variable that was not found is detected its name separatelly (example: X, Y are reported as separate X.Y)
                                int dotIndex = word.IndexOf('.');
                                string mainRoot = string.Empty;
                                // mainRoot is the text before the first dot, and stays empty for a
                                // plain name. For "Motor.Speed" it is "Motor". The block, action
                                // and fallback lookups below use it.
                                if (dotIndex >= 0)
                                {
                                    mainRoot = word.Substring(0, dotIndex);
                                }
                                isVariableExceptionError = false;

                                // Check if the variable was used
                                if (usedVariables.Contains(word))
                                {
                                    // A repeated word reuses the first verdict. Each occurrence of
                                    // an unknown name therefore gets its own error at its own
                                    // offset without another lookup.
                                    isVariableExceptionError = notFoundVariables.Contains(word);
                                }
                                else
                                {
                                    // The word is recorded before the checks below. Whatever the
                                    // first occurrence decides, including being skipped as a named
                                    // parameter or block, also applies to every later occurrence.
                                    usedVariables.Add(word);

                                    if (!IsNamedParameter(text, len, len2, comments))  // Skip function named parameters
                                    {
                                        bool foundResult;

                                        // Skip if it is a block
                                        if (!__View.Model.Container.IsBlockOrFunction(Model as IECObjectPOU, string.IsNullOrEmpty(mainRoot) ? word : mainRoot, out foundResult, true)
                                            // Skip if it is a language keyword
                                            && !CompilerNode.IsConstantOrKeyword(word, out foundResult)
                                            // Skip if it is a define
                                            && !IsDefine(word)
                                            // Skip if it is an action
                                            && !IsAction(mainRoot, word))
                                        {

                                            // Resolves the full path within the POU's group name
                                            // when the model is a POU, otherwise within the
                                            // model's display name. A null result means the name
                                            // is unknown.
                                            isVariableExceptionError = __View.Model.Container.FindVariableByPath(word, Model is IECObjectPOU ? (Model as IECObjectPOU).Group.DisplayName : Model.DisplayName, false) == null;

                                            // Check if only partial word was found (the main part of the word)
                                            if (isVariableExceptionError && !string.IsNullOrEmpty(mainRoot))
                                            {
                                                // Falls back to the root, so a known variable
                                                // followed by an unknown member is not reported
                                                // here. For "Motor.Spedd", with Motor defined, no
                                                // error is raised.
                                                isVariableExceptionError = __View.Model.Container.FindVariableByPath(mainRoot, Model is IECObjectPOU ? (Model as IECObjectPOU).Group.DisplayName : Model.DisplayName, false) == null;
                                            }

                                            if (isVariableExceptionError)
                                            {
                                                // Check if it is enumerated constant
                                                string path = string.Empty;
                                                string operatorStr = string.Empty;
                                                int offsetOpStr = -1;
                                                // Checks the text up to the word for a preceding
                                                // assignment or comparison. path receives the type
                                                // of the variable on the operator's left, and
                                                // operatorStr and offsetOpStr receive the word and
                                                // position after the operator. These outputs are
                                                // only used to test enumerated constants.
                                                if (CheckIsAfterAssignmentOrCompare(text, len, ref path, ref operatorStr, ref offsetOpStr)
                                                   && !string.IsNullOrWhiteSpace(path))
                                                {
                                                    // Variable path
                                                    if (__View.Model.Container.IsSimpleType(path) || __View.Model.Container.IsEnum(path))
                                                    {
                                                        // The word is accepted when it matches one of that
                                                        // type's enumerated constants, ignoring case. For
                                                        // example, with "State := RUNNING" where State's
                                                        // type lists RUNNING, no error is raised.
                                                        isVariableExceptionError = !Model.Container.GetEnumeratedConstants(path).Any(item => String.Compare(item, word, true) == 0);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                } // if not used variable

                                if (isVariableExceptionError)
                                {
                                    string wordToReport = word;
                                    // Uses > 0 rather than >= 0. A word starting with a dot has an
                                    // empty root, so the whole word is reported instead.
                                    if (dotIndex > 0)
                                    {
                                        wordToReport = mainRoot; // Enables the quick fix of defining the variable
                                        len2 = wordToReport.Length; // Recalculate word length because it has changed
                                    }
                                    // The error spans len..len+len2. Its single solution calls
                                    // DefineSymbol with the reported text segment, which lets the
                                    // user declare the name from the error.
                                    exceptions.Add(new VariableNotFoundException(wordToReport, text, len, len2, null, new ParseExceptionSolution[] { new ParseExceptionSolution(Localizable.StrClickHereToDefineIt, null, DefineSymbol) }));

                                    // The full word is stored, matching the usedVariables key that
                                    // later occurrences look up.
                                    notFoundVariables.Add(word); // Flag that the variable(s) is not found
                                }
                            }
                        }
                    }
                    // Moves the scan window to copyOffset. For example, with the window at offset
                    // 40 and the word ending at 47, the offset becomes 47 and the remaining length
                    // drops by 7.
                    int delta = copyOffset - parseTextOffset;
                    parseTextOffset = copyOffset;
                    parseTextLength -= delta;
                }
                else
                {
                    // Ending the loop here covers trailing whitespace, where EatWord returns
                    // nothing.
                    parseTextLength = 0;
                }
            } while (parseTextLength > 0);
        }

        /// <summary>
        /// Callback of the solution attached to VariableNotFoundException; the view performs the
        /// actual definition for the reported segment.
        /// </summary>
        public void DefineSymbol(Jalvador.SharedLibrary.TextSegment textSegment)
        {
            __View.DefineSymbol(textSegment);
        }

        /// <summary>
        /// Extracts word from the supplied possibly non word containing text.
        /// </summary>
        /// <param name="word"> The word. </param>
        /// <param name="newOffset"> The trimmed word offset. </param>
        /// <returns> A string. </returns>
        private static string GetSubWord(string word, out int newOffset)
        {
            // Walks the word: separators before the first name character are counted into
            // newOffset, name characters are counted into wordLength, and the first separator
            // after a name character ends the walk. For ":=x)", the ':' matches ":=" and the '='
            // matches "=", so newOffset is 2, wordLength is 1 and the result is "x". Each
            // character is tested on its own, so a two-character operator adds 2 to newOffset.
            newOffset = 0;
            int wordLength = 0;
            bool finished = false;
            for (int j = 0; j < word.Length; j++)
            {
                if (AnyAtPosition(word, _separators, j) > 0)
                {
                    if (finished)
                    {
                        break;
                    }
                    newOffset++;
                }
                else
                {
                    finished = true;
                    wordLength++;
                }
            }
            // A new substring is made only when something was trimmed; an untouched word is
            // returned as is.
            if (newOffset != 0 || wordLength != word.Length)
            {
                return word.Substring(newOffset, wordLength);
            }
            return word;
        }

        /// <summary>
        /// Gets zero or length of operator if found
        /// </summary>
        /// <param name="text"> The text to process </param>
        /// <param name="strings"> The operator strings </param>
        /// <param name="startIndex"> The start search position </param>
        /// <returns> Zero or length of operator if found </returns>
        private static int AnyAtPosition(string text, IEnumerable<string> strings, int startIndex)
        {
            // Returns the length of the first string in the list found exactly at startIndex,
            // ignoring case, or 0 when none matches or the text is blank. The length check keeps
            // IndexOf's count inside the text, and because the count equals the operator length, a
            // match can only start at startIndex.
            int operatorLength = 0;
            if (!string.IsNullOrWhiteSpace(text))
            {
                foreach (var compare in strings)
                {
                    if (startIndex + compare.Length <= text.Length && text.IndexOf(compare, startIndex, compare.Length, StringComparison.InvariantCultureIgnoreCase) == startIndex)
                    {
                        operatorLength = compare.Length;
                        break;
                    }
                }
            }
            return operatorLength;
        }

        /// <summary>
        /// Two checks decide this. The first non-whitespace character after the word must be ':',
        /// and the first character before the word that is neither whitespace nor part of a
        /// collected comment must be ',' or '('. For "F(IN := x)", IN qualifies; for "a := b" after
        /// a ';', a does not.
        /// </summary>
        private static bool IsNamedParameter(string text, int wordOffset, int wordLen, List<CodeSegment> comments)
        {
            bool isNamedParam = false;

            // Check if it is named parameter
            for (int index = wordOffset + wordLen; index < text.Length; index++)
            {
                char c = text[index];
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }

                // Quick check if it is named parameter (word followed by :)
                if (c == ':')
                {
                    isNamedParam = true;
                }

                break;
            }

            if (isNamedParam)
            {
                isNamedParam = false; // check if it it named parameter in a funcyion or block call
                // The backward scan stops above index 0, so a word at the very start of the text
                // never counts as a named parameter.
                for (int index = wordOffset - 1; index > 0; index--)
                {
                    char c = text[index];

                    var foundComment = comments.FirstOrDefault(item => item.IsInSegment(index));
                    if (foundComment != null)
                    {
                        // The loop's decrement then continues at Offset - 1, just before the
                        // comment.
                        index = foundComment.Offset; // The before checked position is here (foundComment.Offset - 1)
                        continue;
                    }
                    else if (char.IsWhiteSpace(c))
                    {
                        continue;
                    }
                    else if (c == ',' || c == '(')
                    {
                        isNamedParam = true;
                    }

                    break;
                }
            }

            return isNamedParam;
        }

        /// <summary>
        /// Check that it is an action.
        /// </summary>
        /// <param name="root"> The root POU element </param>
        /// <param name="name"> The action symbol </param>
        /// <returns></returns>
        private bool IsAction(string root, string name)
        {
            // With a root, the POU is looked up as a program of that name; otherwise the edited
            // model itself is used. The name matches an action's display name or "<pou>.<action>",
            // ignoring case, among the POU's actions and then its parent POU's actions. The
            // qualified form for the parent still uses the current POU's display name. When the
            // POU lookup fails, the result is false.
            IECObjectPOU pou = null;
            if (!string.IsNullOrEmpty(root))
            { // Child object
                pou = Model.Container.FindProgram(root);
            }
            else
            {
                pou = Model as IECObjectPOU;
            }

            return pou != null
                  && ((pou.Actions.FirstOrDefault(a => string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(string.Format("{0}.{1}", pou.DisplayName, a.DisplayName), name, StringComparison.OrdinalIgnoreCase)) != null)
                      || ((pou.ParentPOU != null) && (pou.ParentPOU.Actions.FirstOrDefault(a => string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(string.Format("{0}.{1}", pou.DisplayName, a.DisplayName), name, StringComparison.OrdinalIgnoreCase)) != null)));
        }

        /// <summary>
        /// Check that it is a define.
        /// </summary>
        /// <param name="name"> The define symbol </param>
        /// <returns></returns>
        private bool IsDefine(string name)
        {
            // For an ST POU, the POU answers through IsDefine. Only when the model is not an ST
            // POU is the container's global define list searched, ignoring case. Without either,
            // the result is false.
            bool result = false;
            IECObjectPOU_ST pou = this.__View.Model as IECObjectPOU_ST;
            if (pou != null)
            {
                result = pou.IsDefine(name, false);
            }
            else if (this.__View.Model.Container.GlobalDefines != null)
            {
                result = this.__View.Model.Container.GlobalDefines.GlobalDefines.Any(item => string.Compare(item.DisplayName, name, true) == 0);
            }

            return result;
        }

        public override void Initialize(JalvadorViewST view)
        {
            // First create instance of the FoldingProvider because its initialized in base.Initialize method
            _foldingProvider = new FoldingProvider(view.__Editor, new STFoldingStrategy(view.__Editor));

            // Then create base initialization
            base.Initialize(view);

            // ST-specific indentation replaces the editor's strategy. Its completion event
            // refreshes the folding sections, and Dispose unsubscribes it again.
            IndentationStrategy_ST indentation = new IndentationStrategy_ST(view.__Editor);
            view.__Editor.TextArea.IndentationStrategy = indentation;
            indentation.IndentationCompleted += this.OnChangeUpdateFoldings;

            // forceNew is false, so a definition already cached for this project is reused.
            this.SetSyntaxHighlighting(Model.Container, false);
        }

        public override void SetSyntaxHighlighting(IECContainer project, bool forceNew)
        {
            // Returns early when the view or editor is not yet set, so calling this before
            // Initialize has no effect.
            if (__View == null || __View.__Editor == null)
            {
                return;
            }

            // The key joins the prefix and the project's hash code. For a hash of 12345 it is
            // "iecSTEditHighlighting12345".
            string hightLightKey = _keySTEditHighlighting + project.GetHashCode().ToString();
            IHighlightingDefinition syntaxHighlighting = null;
            if (!forceNew)
            {
                // With forceNew, the cache is bypassed and a new definition replaces the stored
                // one below.
                syntaxHighlighting = project.Project.GetAttachedObject(hightLightKey) as IHighlightingDefinition;
            }
            if (syntaxHighlighting == null)
            {
                syntaxHighlighting = new HighlightingDefinition_EditSTProgramControl(project);
                project.Project.SetAttachedObject(hightLightKey, syntaxHighlighting);
            }

            __View.__Editor.SyntaxHighlighting = syntaxHighlighting;
        }

        protected override void OnCaretPositionChanged()
        {
            // Records the caret's line and column in the inherited fields. OnTextEntered later
            // re-indents the line recorded in _lastCaretY when a statement ends.
            base.OnCaretPositionChanged();

            if (__View != null)
            {
                int changeYPos = __View.__Editor.TextArea.Caret.Line;
                int changeXpos = __View.__Editor.TextArea.Caret.Column;

                // Are they the same as the previous values?
                if (changeYPos == _lastCaretY && changeXpos == _lastCaretX)
                {
                    return;
                }

                _lastCaretX = changeXpos;
                _lastCaretY = changeYPos;
            }
        }

        /// <summary>
        /// Has an empty body and does not call the base, so project property changes cause no
        /// action in this context.
        /// </summary>
        protected override void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reuses the open template window, calling PushState before reconfiguring it, or creates a
        /// new one styled like the editor. It then sets the command, the first parameter, the text
        /// range and the start line, runs extraInitializer last so it can override those defaults,
        /// and shows the window.
        /// </summary>
        protected void OpenCommandTemplateWindow(IntellisenseItem item, int startLine, int startOffset, int endOffset, Action<CommandTemplateWindow_ST> extraInitializer)
        {
            CommandTemplateWindow_ST window = null;
            if (_commandTemplateWindow == null)
            {
                window = new CommandTemplateWindow_ST(this.__View.__Editor.TextArea);
                window.Background = this.__View.__Editor.Background;
                // Clearing the field on close makes the next call build a new window instead of
                // reusing a closed one.
                window.Closed += (a, b) => { _commandTemplateWindow = null; };
            }
            else
            {
                _commandTemplateWindow.PushState();
                window = _commandTemplateWindow;
            }

            // A first parameter is selected only when the command takes parameters.
            if (item.MaxParams > 0)
            {
                window.CommandList.SelectedParameterIndex = 0;
            }

            window.CommandList.CommandData = item;
            window.CloseWhenCaretAtBeginning = true;

            window.StartOffset = startOffset;
            window.EndOffset = endOffset;
            window.StartLine = startLine; // used in CommandTemplateWindow_ST._onCaretPositionChanged event

            if (null != extraInitializer)
            {
                extraInitializer(window);
            }

            _commandTemplateWindow = window;
            _commandTemplateWindow.Show();
        }

        /// <summary>
        /// Finds variable or function block by the specified position if found in the line
        /// </summary>
        /// <param name="lineText"> The line text </param>
        /// <param name="posX"> The caret position </param>
        /// <param name="functionItem"> Is funcyion item </param>
        /// <returns></returns>
        private IntellisenseItem FindItemFromContext(string lineText, int posX, bool functionItem)
        {
            int newPosX = 0;
            // Takes the word ending at posX in the line prefix up to and including posX; posX must
            // therefore be a valid index in lineText. Comments, separators and brackets delimit
            // the word.
            string word = STParser.GetWordAt(posX, lineText.Substring(0, posX + 1), out newPosX, STParser.IsCommentSeparatorOrBracketToken);
            if (string.IsNullOrEmpty(word))
            {
                return null;
            }

            IEnumerable<FunctionBlockInfo> list = null;
            FunctionBlockInfo info = null;

            // For '(' the word is resolved as a block or function by name, or as an instance
            // through its variable type. Other brackets resolve it as an array variable.
            if (functionItem)
            {
                list = this.__View.Model.Container.GetAllAvailableBlocks(Model as IECObjectPOU, false, true);
                info = list.FirstOrDefault(b => string.Compare(b.DisplayName, word, true) == 0);

                // Check for instance of a block
                if (info == null)
                {
                    var variable = __View.Model.Container.FindVariableByPath(word, Model is IECObjectPOU ? (Model as IECObjectPOU).Group.DisplayName : Model.DisplayName, false);
                    if (variable != null)
                    {
                        info = list.FirstOrDefault(b => string.Compare(b.DisplayName, variable.VariableType, true) == 0);
                    }
                }

                if (info == null)
                {
                    return null;
                }

                return info.CreateIntellisenseItem();
            }
            else
            {
                // Check for array variable
                IECObjectVariable variable = __View.Model.Container.FindVariableByPath(word, Model is IECObjectPOU ? (Model as IECObjectPOU).Group.DisplayName : Model.DisplayName, false);
                if (variable != null && variable.IsArray)
                {
                    IntellisenseItem item = new IntellisenseItem(variable.DisplayName, TokenType_t.tt_var, 0, 0, 0, string.Empty);
                    // Describes the index ranges of an array. Each comma-separated dimension d in
                    // ArrayMultyDimension is shown as "0 .. d-1", so a dimension of 10 becomes "0
                    // .. 9". A non-numeric dimension makes int.Parse throw.
                    IntellisenseItem.ParamList param = new IntellisenseItem.ParamList(
                        string.Format("[{0}]", EnumerableToStringFormatter.Format(variable.ArrayMultyDimension.Split(','), " ,", d => { return string.Format("0 .. {0}", int.Parse(d) - 1); })),
                        item, variable.VariableType, '[', ']', false);

                    item.Variants.Add(param);
                    item.UpdateParamsCountsFromVariants();

                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the symbol if it is on a function block or on an array variable
        /// </summary>
        /// <param name="lineText"> The line text </param>
        /// <param name="dl"> The document line </param>
        /// <param name="enteredText"> The entered text </param>
        /// <returns></returns>
        private bool OpenCommandTemplateWindow(string lineText, DocumentLine dl, string enteredText)
        {
            CaretPos currentPos = this.__View.__Editor.CaretPosition;
            int posX = currentPos.Column - 3; // -1 for the entered symbol '(' or '[' and -2 precede symbol (typically an empty space)
            // Walks back over whitespace to the last character of the name before the bracket.
            // When only whitespace precedes it, no window is opened.
            for (; posX >= 0; posX--)
            {
                if (!char.IsWhiteSpace(lineText[posX]))
                {
                    break;
                }
            }
            if (posX < 0)
            {
                return false;
            }

            char openSymbol = enteredText[enteredText.Length - 1];
            char closeSymmbol = openSymbol == '(' ? ')' : ']';

            // '(' asks for a block or function template, and '[' for an array index template.
            IntellisenseItem item = FindItemFromContext(lineText, posX, openSymbol == '(');
            // Without a matching item with parameters, false is returned and no window opens.
            if (item == null || !item.HasParameters)
            {
                return false;
            }

            int startOffset = __View.__Editor.TextArea.Caret.Offset - 1; // do not include ( or [
            int endOffset = dl.EndOffset;

            // Correct limit offsets
            if (openSymbol == '(' || openSymbol == '[')
            {
                // Looks for the bracket that closes this one on the same line, starting just after
                // the name. A line-relative index becomes a document offset by adding dl.Offset: a
                // match at index 12 on a line starting at offset 100 gives 112. With no match, the
                // range runs to the end of the line.
                endOffset = STParser.MatchOpeningBracket(lineText, posX + 1, lineText.Length - 1, false, openSymbol, closeSymmbol);
                if (endOffset < 0)
                {
                    endOffset = dl.EndOffset;
                }
                else
                {
                    endOffset = endOffset + dl.Offset;
                }
            }

            // The initializer records which bracket pair the window tracks, so '[' templates are
            // closed by ']' rather than ')'.
            OpenCommandTemplateWindow(item, __View.__Editor.TextArea.Caret.Line, startOffset, endOffset,
                d =>
                {
                    d.OpenBracketSymbol = openSymbol;
                    d.CloseBracketSymbol = closeSymmbol;
                    if (d.CommandList.CommandData.MaxParams > 0)
                    {
                        d.CommandList.SelectedParameterIndex = 0;
                    }
                });

            return true;
        }


        ///<summary>
        /// Is the curent caret position in a comment?
        ///</summary>
        public override bool IsInCommment(int pos)
        {
            // Tests the position against the editor's complete text, so multi-line comments opened
            // on earlier lines are taken into account.
            return STParser.IsInComment(pos, this.__View.__Editor.Text);
        }

        internal static bool CheckIfInFunctionCall(string text, int pos, ref string objName)
        {
            int startPos = -1;
            int endPos = -1;
            string openBraket = string.Empty, closeBraket = string.Empty;

            // Only a '(' scope counts as a call; a position inside '[' brackets returns false.
            bool functionOrBlockCallPres = STTraverser.IsInFunctionScope(text, pos, out startPos, out endPos, out openBraket, out closeBraket);

            if (functionOrBlockCallPres && openBraket == "(")
            {
                // Check if it is function or FB call

                // Skip blank spaces
                int skipPos = startPos - 1;
                // Skips whitespace between the call name and the opening bracket. Because of the
                // skipPos > 0 test, a name ending at index 0 is not used. For "Fb1( IN" with the
                // caret after IN, objName becomes "Fb1".
                for (; skipPos >= 0 && char.IsWhiteSpace(text[skipPos]); skipPos--)
                { }

                if (skipPos > 0)
                {
                    int wordStartPos = -1;
                    var word = STParser.GetWordAt(skipPos, text, out wordStartPos, STParser.IsCommentSeparatorOrBracketToken);
                    if (!string.IsNullOrEmpty(word))
                    {
                        objName = word;
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Platform Specific

        /// <summary>
        /// Wraps the private overload. When a variable path precedes an operator, it fills objName
        /// with that variable's type. Inside a call's parentheses, the path is first treated as a
        /// parameter name of the called block. objName is written only when it arrives empty, and
        /// the result is true whenever a path was found, even if no type was resolved.
        /// </summary>
        internal bool CheckIsAfterAssignmentOrCompare(string text, int pos, ref string objName, ref string word, ref int wordStartPos)
        {
            // Text before the caret, used to find the call scope around the operator.
            string allText = text.Substring(0, pos);

            try
            {
                string variablePath = string.Empty;

                // Check if key is entered after assingment or compare operator
                int operatorStartPos;
                CheckIsAfterAssignmentOrCompare(text, pos, out variablePath, out operatorStartPos, out word, out wordStartPos);

                if (!string.IsNullOrWhiteSpace(variablePath))
                {
                    int startPos = -1;
                    int endPos = -1;
                    string openBraket = string.Empty, closeBraket = string.Empty;

                    // Check if it is function or FB call
                    string localObjName = variablePath;
                    // For example, with "Timer1(PT := " and the caret at the end, the path is PT
                    // and Timer1 is resolved as a block name or as an instance whose variable type
                    // is a block.
                    if (STTraverser.IsInFunctionScope(allText, pos, out startPos, out endPos, out openBraket, out closeBraket) && openBraket == "(")
                    {
                        string propName = variablePath;

                        // Skip blank spaces
                        int skipPos = startPos - 1;
                        for (; skipPos >= 0 && char.IsWhiteSpace(allText[skipPos]); skipPos--)
                        { }

                        if (skipPos > 0)
                        {
                            int wordPos = -1;
                            string functionName = STParser.GetWordAt(skipPos, allText, out wordPos, STParser.IsCommentSeparatorOrBracketToken);
                            if (!string.IsNullOrEmpty(functionName))
                            {
                                var list = __View.Model.Container.GetAllAvailableBlocks(Model as IECObjectPOU, false, true);
                                var info = list.FirstOrDefault(b => string.Compare(b.DisplayName, functionName, true) == 0);

                                // Check for instance of a block
                                if (info == null)
                                {
                                    var instance = __View.Model.Container.FindVariableByPath(functionName, __View.Model is IECObjectPOU ? (__View.Model as IECObjectPOU).Group.DisplayName : __View.Model.DisplayName, false);
                                    if (instance != null)
                                    {
                                        info = list.FirstOrDefault(b => string.Compare(b.DisplayName, instance.VariableType, true) == 0);
                                    }
                                }

                                if (info != null)
                                {
                                    var typeInfo = __View.Model.Container.GetTypeDetailedInfo(info.DisplayName);
                                    if (typeInfo != null && typeInfo.ChildrenNames != null)
                                    {
                                        for (int i = 0; i < typeInfo.ChildrenNames.Length; i++)
                                        {
                                            if (string.Compare(typeInfo.ChildrenNames[i], propName, true) == 0)
                                            {
                                                // Only a matching Local or INOUT child supplies its
                                                // type to objName. Any other element type leaves
                                                // objName empty, so the general variable lookup
                                                // below decides.
                                                if (typeInfo.ChildrenElementTypes[i] != DetailedTypeInfoChild.Local
                                                    && typeInfo.ChildrenElementTypes[i] != DetailedTypeInfoChild.INOUT)
                                                {
                                                    break;
                                                }

                                                objName = typeInfo.ChildrenTypes[i];
                                                break;
                                            }
                                        }
                                    }

                                    localObjName = propName;
                                }
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(objName))
                    {
                        // Removes line breaks, because a path may span lines, before resolving it
                        // within the POU's group or the model name.
                        localObjName = localObjName.Replace("\r", string.Empty).Replace("\n", string.Empty);
                        var result = __View.Model.Container.FindVariableByPath(localObjName, Model is IECObjectPOU ? (Model as IECObjectPOU).Group.DisplayName : Model.DisplayName, false);
                        if (result != null)
                        {
                            objName = result.VariableType;
                        }
                    }

                    return true;
                }
            }
            catch (System.Text.RegularExpressions.RegexMatchTimeoutException ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
            }

            return false;
        }

        /// <summary>
        /// Scans left from pos - 1 for the first character of a variable path that may contain
        /// dots, array indexes and whitespace, and returns its index or -1. isPath reports whether
        /// a dot was crossed. For "a.b[i].c" with pos at the end, the result is 0 and isPath is
        /// true. For "x := y", scanning from the end stops at the '=', and the result is 5.
        /// </summary>
        private static int GetVariableStartPos(string text, int pos, out bool isPath)
        {
            int startPos = -1;
            int newStartPos = -1;
            int prevPos = pos - 1;
            isPath = false;
            int prevChar = -1;
            while (prevPos >= 0)
            {
                char c = text[prevPos];
                // A line break is passed over. If the character before it lies inside a comment,
                // the scan stops there instead of continuing into the comment.
                if (c == '\n' || c == '\r')
                {
                    // Check if path of the variable goes to the previous line
                    prevPos--;
                    if (prevPos >= 0 && STParser.IsInComment(prevPos, text))
                    {
                        startPos = Math.Min(prevPos + 2, pos); // Find the original '(*' position
                        break;
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    // Whitespace after a name character that is not next to a dot marks the end of
                    // the path. Any value other than -1 makes the next name character to the left
                    // stop the scan, so "a b" yields only "b".
                    if (startPos != -1 && prevChar != '.')
                    {
                        newStartPos = '.';
                    }
                    prevPos--;
                }
                else if (c == '.')
                {
                    isPath = true;
                    prevPos--;
                    newStartPos = -1;
                    prevChar = c;
                }
                else if (c == ']') // Check for array
                {
                    // Jumps to the '[' that STParser.FindOpenBracket returns for this ']', then
                    // one position left, so the index expression is never part of the scan.
                    prevPos = STParser.FindOpenBracket(text, prevPos);
                    prevPos--;
                    // Check for last variable name separator
                    prevChar = '[';
                    // Skips whitespace between an array name and its '[' so the name before it is
                    // picked up.
                    for (; prevPos >= 0; prevPos--)
                    {
                        c = text[prevPos];
                        if (!char.IsWhiteSpace(c))
                            break;
                    }
                    newStartPos = -1;
                }
                else if (STParser.IsValidVaraibleNameChar(c))
                {
                    prevChar = c;
                    // A name character found after the end marker belongs to a separate word, so
                    // the scan ends without it.
                    if (newStartPos != -1)
                    {
                        break;
                    }

                    startPos = prevPos;
                    prevPos--;
                }
                else
                {
                    break;
                }
            }

            return startPos;
        }

        /// <summary>
        /// Check if is after variable path with dot operator.
        /// </summary>
        /// <param name="text">All text up to the caret position.</param>
        /// <param name="pos">The caret position.</param>
        /// <param name="objName">Out the variable name.</param>
        /// <param name="word">Out word non non delimiter character.</param>
        /// <param name="wordStartPos">The word start position.</param>
        /// <returns></returns>
        internal static bool CheckIsAfterDot(string text, int pos, ref string objName, ref string word, ref int wordStartPos)
        {
            word = string.Empty;
            wordStartPos = -1;

            int startPos;
            bool isPath;
            startPos = GetVariableStartPos(text, pos, out isPath);
            if (startPos > -1 && isPath)
            {
                // Find if we are at '.' operator
                int dotPos = text.LastIndexOf('.');
                int endPos = pos;
                if (dotPos > -1 && (dotPos <= pos))
                {
                    wordStartPos = dotPos + 1;
                    int countSpaces = 0;
                    // Moves wordStartPos past whitespace after the dot. When only whitespace
                    // follows the dot, the loop ends without adding, and the stripped word below
                    // becomes empty.
                    for (int i = wordStartPos; i < pos; i++)
                    {
                        if (char.IsWhiteSpace(text[i]))
                        {
                            countSpaces++;
                        }
                        else
                        {
                            wordStartPos += countSpaces;
                            break;
                        }
                    }
                    word = text.Substring(wordStartPos).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace(" ", string.Empty);

                    if (string.IsNullOrWhiteSpace(word))
                    {
                        word = string.Empty;
                    }
                    endPos = dotPos;
                }

                // Filter comments and new lines
                objName = text.Substring(startPos, endPos - startPos).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace(" ", string.Empty);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Checks if it is just after an assignment '=' operator.
        /// </summary>
        /// <param name="text">All text up to the caret position.</param>
        /// <param name="pos">The caret position.</param>
        /// <param name="variablePath">Out the variable name or enumerated type after the assignment operator.</param>
        /// <param name="operatorStartPos">Out assignment operator start position.</param>
        /// <param name="word">Out word non non delimiter character.</param>
        /// <param name="wordStartPos">The word start position.</param>
        /// <returns></returns>
        private bool CheckIsAfterAssignmentOrCompare(string text, int pos, out string variablePath, out int operatorStartPos, out string word, out int wordStartPos)
        {
            variablePath = string.Empty;
            operatorStartPos = -1;
            word = string.Empty;
            wordStartPos = -1;

            bool isNewLine = false;
            int startPos = -1;
            int prevPos = pos - 1;
            int endPosWord = -1;
            int operatorLength = -1;
            while (prevPos >= 0)
            {
                char c = text[prevPos];
                if (c == '\n' || c == '\r')
                {
                    // A line break is allowed between operator and caret, but it is remembered so
                    // the first name found on the earlier line can be checked for a keyword.
                    isNewLine = true;
                    prevPos--;
                    continue;
                }

                if (c == ';')
                {
                    break;
                }

                if (c == '=' || c == '>' || c == '<')
                {
                    // := or <
                    startPos = prevPos;
                    prevPos--;
                    c = text[prevPos];
                    operatorLength = 1;
                    // Extends the operator one character left. For ":=", startPos moves to the ':'
                    // and operatorLength becomes 2.
                    if (c == '<' || c == '>' || c == ':')
                    {
                        // := or >= or <=
                        startPos = prevPos;
                        operatorLength++;
                    }
                    break;
                }

                // Find the first non delimiter caharacter if any
                if (STParser.IsValidVaraibleNameChar(c))
                {
                    if (isNewLine)
                    {
                        isNewLine = false;
                        int newPos;
                        string wordToTest = STParser.GetWordAt(prevPos, text, out newPos, STParser.IsCommentSeparatorArrayOrBracketToken);
                        // If the first name found after crossing a line break is an IEC keyword,
                        // the scan stops. An operator before that keyword belongs to an earlier
                        // construct and is not used.
                        if (!string.IsNullOrWhiteSpace(wordToTest) && CompilerNode.IECKeywords.Exists(kw => { return (string.Compare(kw, wordToTest, true) == 0); }))
                        {
                            break;
                        }
                    }
                    // Since the scan runs leftwards, endPosWord ends up at the leftmost name
                    // character between the operator and the caret.
                    endPosWord = prevPos;
                    prevPos--;
                }
                else
                {
                    prevPos--;
                }
            }

            if (startPos > 0)
            {
                operatorStartPos = startPos;

                // We found the keyword before the separator (main word)
                // Go back to check if we are accessing a variable path
                bool isPath;
                // The variable path is taken from just before the operator, with whitespace and
                // line breaks removed.
                int varStart = GetVariableStartPos(text, startPos, out isPath);

                // Context of the variable path
                if (varStart >= 0)
                {
                    variablePath = text.Substring(varStart, startPos - varStart).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace(" ", string.Empty);
                }

                // Get the non delimiter character that follows operator ( actually valid character after if any )
                int posFrom = endPosWord > 0 ? endPosWord : (startPos + 1);
                // Scans from the caret back to the word start, or to just after the operator.
                // wordStartPos becomes the leftmost name character, and the scan stops at
                // whitespace or an operator once a name character has been seen.
                for (prevPos = pos - 1; posFrom <= prevPos; prevPos--)
                {
                    char c = text[prevPos];
                    if (STParser.IsValidVaraibleNameChar(c))
                    {
                        wordStartPos = prevPos;
                    }
                    else if (wordStartPos >= 0 && (char.IsWhiteSpace(c) || STParser.IsOperator(c.ToString())))
                    {
                        break;
                    }
                }

                // Get the valid word
                if (wordStartPos != -1)
                {
                    word = STParser.GetWordAt(wordStartPos, text, out wordStartPos, STParser.IsNonVarToken);
                    // If the word found is itself an operator, there is no typed word, and the
                    // start moves past the operator.
                    if (STParser.IsOperator(word))
                    {
                        wordStartPos += word.Length;
                        word = string.Empty;
                    }
                }
                else
                {
                    // Nothing typed after the operator: the word starts right after it. For ":="
                    // at offset 6 that is offset 8.
                    wordStartPos = operatorStartPos + operatorLength;
                }
            }


            return startPos != -1;
        }

        #region Commit Handlers

        /// <summary>
        /// Called when text is entered.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnTextEntered(string e)
        {
            // Read-only editors open no completion or template windows and keep their markers.
            if (__View.__Editor.IsReadOnly)
            {
                return;
            }

            int acceptedChars;
            int caretColumn;
            DocumentLine dl;
            // acceptedChars + caretColumn is used below as the caret's offset in the whole text,
            // so subtracting 1 addresses the character just entered.
            string lineText = __View.__Editor.GetLineAtCaret(out acceptedChars, out caretColumn, out dl);

            char LastChar = e[e.Length - 1];
            // Only the last character of the entered text decides. ';' or a newline ends a
            // statement, and '(' or '[' asks for a parameter template.
            bool IsEnterCodeCharacters = LastChar == ';' || LastChar == '\n';
            bool TriggerCommandParams = LastChar == '(' || LastChar == '[';
            if (IsEnterCodeCharacters || TriggerCommandParams)
            {
                try
                {
                    if (!STParser.IsInComment((acceptedChars + caretColumn - 1), __View.__Editor.Text)
                        && !STParser.IsInQuotes((acceptedChars + caretColumn - 1), __View.__Editor.Text))     // Don't show code windows if we are in a comment
                    {
                        if (IsEnterCodeCharacters)
                        {
                            CloseCompletionWindow();
                            // Re-indents the line recorded in _lastCaretY and, when statement-end
                            // definition is enabled, requests a background parse so ParseCode
                            // reports undefined names right away.
                            __View.__Editor.ApplyIndent(_lastCaretY);
                            if (EditorSettings.Default.DefineVariablesOnStatementEnd)
                            {
                                __View.__Editor.Context.BkgroundParse(true, true);
                            }
                        }
                        else if (TriggerCommandParams)
                        {
                            OpenCommandTemplateWindow(lineText, dl, e);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Statement-end and bracket characters never reach the completion logic below, and
                // errors in that branch are swallowed without logging.
                return;
            }


            // For all other input, this clears the edited line's markers, re-checks it for
            // non-ASCII characters, and decides whether a completion list should open.
            try
            {
                // Remove ST code text markers in this line
                bool isAnyTextMarkerRemoved = __View.__Editor.RemoveTextMarkersByLine(dl);

                // Check the line for a not ASCII character
                isAnyTextMarkerRemoved |= __View.CheckLineForNotAsciiWarning(dl);

                // Only the first character is tested. Multi-character input, such as pasted text,
                // never opens completion, because of the length check below.
                char ch = e[0];
                if (ForceCloseCompletionWindowChars.Contains(ch))
                {
                    CloseCompletionWindow();
                }

                // Completion is only considered when no completion window is open and exactly one
                // character was entered.
                if (_completionWindow == null && e.Length == 1)
                {
                    bool validCharForCompletion = (char.IsLetter(ch) || ch == '_' || ch == '#' || ch == '.' || char.IsDigit(ch));
                    bool isSpaceChar = ch != '\n' && char.IsWhiteSpace(ch);

                    if (validCharForCompletion || isSpaceChar)
                    {
                        lineText = __View.__Editor.GetLineAtCaret(out acceptedChars, out caretColumn, out dl);
                        if (STParser.IsInComment((acceptedChars + caretColumn - 1), __View.__Editor.Text)
                            || STParser.IsInQuotes((acceptedChars + caretColumn - 1), __View.__Editor.Text))    // Don't show code windows if we are in a comment
                        {
                            return;
                        }

                        CompletionItems completionItems = CompletionItems.None;
                        int posStartX = -1;
                        string currentWord = string.Empty;
                        string searchFor = string.Empty;

                        string textUpToCaretPos = lineText.Substring(0, caretColumn);
                        // True when only whitespace precedes the typed character on this line. For
                        // "  x" with the caret after x, caretColumn is 3 and the two-space prefix
                        // makes this true, which suppresses the general list below.
                        bool isFirstCharOfTheLine = caretColumn < 1 || string.IsNullOrWhiteSpace(textUpToCaretPos.Substring(0, caretColumn - 1));

                        // Check if it is after variable path and dot operator
                        string allText = __View.__Editor.Text.Substring(0, (caretColumn) + acceptedChars);
                        // Dot context comes first. searchFor receives the object path and
                        // currentWord the partial member.
                        bool isAfterDot = CheckIsAfterDot(allText, (caretColumn) + acceptedChars, ref searchFor, ref currentWord, ref posStartX);
                        if (isAfterDot)
                        {
                            completionItems = CompletionItems.UDFBComplete;

                            // Inputs are added when the object is a local UDFB or struct variable,
                            // or a block or function name.
                            if (IsLocalSubOrUdfb(searchFor))
                            {
                                completionItems |= CompletionItems.Inputs;
                            }
                        }

                        // Check if it is after assignment operator '=' or not equal '<>' operators to detect the variable type and search for valid enumerated constant value
                        bool isAfterAssignCompare = false;
                        if (!isAfterDot)
                        {
                            // Checked only when not after a dot. searchFor receives the target
                            // variable's type, so enumerated constants of that type can be offered
                            // with keywords and boolean values.
                            isAfterAssignCompare = CheckIsAfterAssignmentOrCompare(allText, (caretColumn) + acceptedChars, ref searchFor, ref currentWord, ref posStartX);
                            if (isAfterAssignCompare)
                            {
                                completionItems |= CompletionItems.EnumerableConstants | CompletionItems.Keywords | CompletionItems.Global_bool | CompletionItems.Global_true_false;
                                if (!string.IsNullOrWhiteSpace(currentWord))
                                {
                                    completionItems |= CompletionItems.Keywords;
                                }
                            }
                        }

                        bool isPreProcessorKeyword = false;
                        int posPrepStartX = -1;
                        if (!isAfterDot && !isAfterAssignCompare)
                        {
                            // Otherwise the word ending at the typed character is used. After
                            // whitespace, or with no word, the list is anchored at the caret.
                            currentWord = STParser.GetWordAt(acceptedChars + caretColumn - 1, __View.__Editor.Text, out posStartX, STParser.IsNonVarToken);

                            if ((isSpaceChar || string.IsNullOrEmpty(currentWord)))
                            {
                                posStartX = acceptedChars + caretColumn;
                                posPrepStartX = -1;
                            }

                            // Preprocessor context is only looked for past the first character of
                            // a line. The first entry whose keyword directly precedes the word
                            // wins, unless that keyword lies in a comment or quotes, in which case
                            // the search stops.
                            if (!isFirstCharOfTheLine)
                            {
                                // Check for preprocessor keyword
                                foreach (STEditorContext.PreprocessorKeywordEntry entry in preprocessorCompletionEntries)
                                {
                                    if (STParser.IsAfter(posStartX, __View.__Editor.Text, entry.Keyword, true, out posPrepStartX))
                                    {
                                        if (STParser.IsInComment(posPrepStartX, __View.__Editor.Text)
                                            || STParser.IsInQuotes(posPrepStartX, __View.__Editor.Text))    // Don't show code windows if we are in a comment
                                        {
                                            break;
                                        }

                                        searchFor = entry.EventName;
                                        completionItems |= entry.CompletionItems;
                                        isPreProcessorKeyword = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Check if it is after function, block or method name
                        if (!isFirstCharOfTheLine && !isAfterDot && !isAfterAssignCompare && !isPreProcessorKeyword)
                        {
                            // Inside a call's parentheses, searchFor becomes the called name.
                            // Inputs are offered only where a parameter name belongs, right after
                            // '(' or ','.
                            if (CheckIfInFunctionCall(__View.__Editor.Text, acceptedChars + caretColumn, ref searchFor))
                            {
                                if (STParser.IsAfter(posStartX, __View.__Editor.Text, "(", false, out posPrepStartX)
                                   || STParser.IsAfter(posStartX, __View.__Editor.Text, ",", false, out posPrepStartX))
                                {
                                    completionItems |= CompletionItems.Inputs;
                                }
                            }
                            else if (!char.IsWhiteSpace(textUpToCaretPos[caretColumn - 1])) // Don't show the window in case of spaces
                            {
                                completionItems |= CompletionItems.Keywords | CompletionItems.BlocksFunctions
                                                   | CompletionItems.Global_bool | CompletionItems.Global_true_false
                                                   | CompletionItems.LocalVars | CompletionItems.InOutVars
                                                   | CompletionItems.Globals // Global variables - they are from the project not from this part of code
                                                   | CompletionItems.Defines // Defines
                                                   | CompletionItems.Actions // Program or parent program actions
                                                   | CompletionItems.Snippets // Snippets
                                                   ;
                            }
                        }

                        if (completionItems != CompletionItems.None)
                        {
                            // The final argument is false here, while the Ctrl+Space path passes
                            // true.
                            OpenCompletionWindow(currentWord, posStartX, GetCompletionList(completionItems, searchFor), false);
                        }
                    }
                }

                // Redraws only when a marker was removed or a warning changed.
                if (isAnyTextMarkerRemoved)
                {
                    // Refresh the editor window after ST code text marker is removed
                    __View.__Editor.TextArea.TextView.Redraw();
                }
            }
            catch (Exception ex)
            {
                // Unexpected failures while typing are logged as warnings rather than interrupting
                // the editor.
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        private bool IsLocalSubOrUdfb(string symbol)
        {
            // Only a POU model can own local variables; other models return false.
            IECObjectPOU pou = Model as IECObjectPOU;
            if (pou == null)
            {
                return false;
            }

            var itemFound = pou.FindVariable(symbol);
            // True for a local variable whose type is a UDFB or struct. Otherwise the result
            // depends on whether the symbol names a block or function.
            if (itemFound != null && itemFound.IsUDFBorStruct)
            {
                return true;
            }

            bool foundResult;
            return Model.Container.IsBlockOrFunction(Model as IECObjectPOU, symbol, out foundResult, false);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler and EditValue get the key first, and either may consume it.
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            if (EditValue(e.Key))
            {
                return;
            }

            if (__View.__Editor.IsReadOnly)
            {
                return;
            }

            var modifiers = Keyboard.Modifiers;

            // Ctrl+Alt+Space also satisfies the Ctrl+Space test below, so this branch must come
            // first and return. It shows the parameter template for the call or index the caret is
            // inside.
            if (e.Key == Key.Space && (modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                if (__View.__Editor.TextArea == null)
                {
                    return;
                }

                CaretPos caretPos = this.__View.__Editor.CaretPosition;
                DocumentLine dl = __View.__Editor.Document.Lines[caretPos.Line - 1];
                string lineText = __View.__Editor.Document.GetText(dl);

                int scope_start = -1;
                int scope_end = -1;
                string scope_open = "(";
                string scope_close = ")";

                int posX = caretPos.Column - 1;
                // The scope is searched within the current line only, so scope_start and scope_end
                // are line-relative, and a call spanning lines is not found.
                if (!STTraverser.IsInFunctionScope(lineText, posX, out scope_start, out scope_end, out scope_open, out scope_close))
                {
                    return; // caret is not inside a scope
                }

                int posEditor = __View.__Editor.CaretOffset - dl.Offset;
                // posEditor is the caret's column relative to the line start; it must fall inside
                // the scope bounds.
                if (posEditor < scope_start || posEditor > scope_end)
                {
                    return;
                }

                // The item is looked up from the name just before the opening bracket. '('
                // resolves a block, and any other bracket resolves an array.
                IntellisenseItem item = FindItemFromContext(lineText, scope_start - 1, scope_open == "(");
                if (item == null || !item.HasParameters)
                {
                    return;
                }

                int startLine = __View.__Editor.TextArea.Caret.Line; // used in CommandTemplateWindow_ST._onCaretPositionChanged event
                int startOffset = scope_start + dl.Offset;
                // The same command already shown at the same line and start offset needs no
                // update. A different position reuses the window through the other overload.
                if (_commandTemplateWindow != null && _commandTemplateWindow.CommandList.CommandData == item)
                {
                    // Already shown
                    if (_commandTemplateWindow.StartLine == startLine && _commandTemplateWindow.StartOffset == startOffset)
                    {
                        return;
                    }
                }

                OpenCommandTemplateWindow(item, startLine, startOffset,
                scope_end + dl.Offset,
                d =>
                {
                    d.OpenBracketSymbol = scope_open[0];
                    d.CloseBracketSymbol = scope_close[0];


                    int posInLine = __View.__Editor.CaretOffset - dl.Offset;
                    List<Jalvador.BaseLib.Span> ranges = new List<BaseLib.Span>();
                    bool bracketOpened;
                    int paramIndex;
                    // Counts the parameters within the scope up to the caret. The resulting ranges
                    // and paramIndex let the template highlight the parameter the caret is in.
                    STParser.CountParameters(lineText, item.ParamDelimiter, d.OpenBracketSymbol, d.CloseBracketSymbol, scope_start, scope_end - scope_start, posInLine, out bracketOpened, out paramIndex, ranges);

                    d.CommandList.SelectItemFiltering(ranges, lineText, paramIndex);
                });

                return;
            }

            // Check for Ctrl + Space key combination for showing completion window
            if (e.Key == Key.Space && modifiers.HasFlag(ModifierKeys.Control))
            {
                try
                {
                    // The key is marked handled before any early return, so Ctrl+Space is consumed
                    // even when no list opens.
                    e.Handled = true;
                    int acceptedChars;
                    int caretColumn;
                    string lineText = __View.__Editor.GetLineAtCaret(out acceptedChars, out caretColumn);

                    // Don't show code windows if we are in a comment
                    if (STParser.IsInComment((acceptedChars + caretColumn - 1), __View.__Editor.Text)
                        || STParser.IsInQuotes((acceptedChars + caretColumn - 1), __View.__Editor.Text))    
                    {
                        return;
                    }

                    int posStartX = -1;
                    CompletionItems completionItems = CompletionItems.None;
                    string currentWord = string.Empty;
                    string searchFor = string.Empty;

                    // Check if it is after variable path and dot operator
                    bool isAfterDot = CheckIsAfterDot(__View.__Editor.Text.Substring(0, (caretColumn + acceptedChars)), (caretColumn + acceptedChars), ref searchFor, ref currentWord, ref posStartX);
                    if (isAfterDot)
                    {
                        completionItems = CompletionItems.UDFBComplete;

                        if (IsLocalSubOrUdfb(searchFor))
                        {
                            completionItems |= CompletionItems.Inputs;
                        }
                    }

                    // Check if it is after assignment operator '=' or not equal '<>'
                    bool isAfterAssignCompare = false;
                    if (!isAfterDot)
                    {
                        // The whole editor text is passed. The backward scan starts at the caret
                        // and the public wrapper truncates to the caret, so text after it is not
                        // examined.
                        isAfterAssignCompare = CheckIsAfterAssignmentOrCompare(__View.__Editor.Text, (caretColumn + acceptedChars), ref searchFor, ref currentWord, ref posStartX);
                        if (isAfterAssignCompare)
                        {
                            completionItems |= CompletionItems.EnumerableConstants | CompletionItems.Keywords | CompletionItems.Global_bool | CompletionItems.Global_true_false;
                        }
                    }


                    bool isPreProcessorKeyword = false;
                    int posPrepStartX = -1;
                    if (!isAfterDot && !isAfterAssignCompare)
                    {
                        currentWord = STParser.GetWordAt(acceptedChars + caretColumn - 1, __View.__Editor.Text, out posStartX, STParser.IsNonVarToken);
                        // Unlike the typing path, whitespace before the caret does not move the
                        // anchor; only an empty word does.
                        if (string.IsNullOrEmpty(currentWord))
                        {
                            posStartX = acceptedChars + caretColumn;
                        }

                        // Here the line-start test gates only preprocessor detection. The general
                        // list below may open at the start of a line, and also after an operator,
                        // when the caret is not in a call.
                        bool isFirstCharOfTheLine = caretColumn < 1 || string.IsNullOrWhiteSpace(lineText.Substring(0, caretColumn - 1));
                        if (!isFirstCharOfTheLine)
                        {

                            // Check for preprocessor keyword
                            foreach (STEditorContext.PreprocessorKeywordEntry entry in preprocessorCompletionEntries)
                            {
                                if (STParser.IsAfter(posStartX, __View.__Editor.Text, entry.Keyword, true, out posPrepStartX))
                                {
                                    if (STParser.IsInComment(posPrepStartX, __View.__Editor.Text)
                                        || STParser.IsInQuotes(posPrepStartX, __View.__Editor.Text))    // Don't show code windows if we are in a comment
                                    {
                                        break;
                                    }

                                    searchFor = entry.EventName;
                                    completionItems |= entry.CompletionItems;
                                    isPreProcessorKeyword = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Check if the caret position is after the '(' begin of procedure call
                    if (!isAfterDot && !isPreProcessorKeyword)
                    {
                        // Inside a call, Inputs are offered at any position in the parentheses,
                        // without the '(' or ',' test used while typing.
                        if (CheckIfInFunctionCall(__View.__Editor.Text, acceptedChars + caretColumn, ref searchFor))
                        {
                            completionItems |= CompletionItems.Inputs;
                        }
                        else
                        {
                            completionItems |= CompletionItems.Keywords | CompletionItems.BlocksFunctions
                                               | CompletionItems.Global_bool | CompletionItems.Global_true_false
                                               | CompletionItems.LocalVars | CompletionItems.InOutVars
                                               | CompletionItems.Globals // Global variables - they are from the project not from this part of code
                                               | CompletionItems.Defines // Defines
                                               | CompletionItems.Actions // Program or parent program actions
                                               | CompletionItems.Snippets // Snippets
                                               ;
                        }
                    }

                    if (completionItems != CompletionItems.None)
                    {
                        OpenCompletionWindow(currentWord, posStartX, GetCompletionList(completionItems, searchFor), true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
        }

        #endregion Commit Handlers

        #region Tooltip hover handlers

        /// <summary>
        /// A range of code offsets (used for comments)
        /// </summary>
        private class CodeSegment
        {
            /// <summary>
            /// Both Offset and EndOffset belong to the segment.
            /// </summary>
            public int Offset { get; }
            public int EndOffset { get; }
            internal CodeSegment(int offset, int endOffset)
            {
                Offset = offset;
                EndOffset = endOffset;
            }

            /// <summary>
            /// Inclusive on both ends: with Offset 10 and EndOffset 15, positions 10 and 15 are
            /// inside and 16 is not.
            /// </summary>
            public bool IsInSegment(int pos)
            {
                return Offset <= pos && pos <= EndOffset;
            }
        }

        /// <summary>
        /// Initialized the tooltip based on the specified information.
        /// </summary>
        /// <param name="content">Info about the entity</param>
        private void InitializeSymbolTooltip(object content)
        {
            // Reuses the current tooltip until the hover stops, replacing its content and opening
            // it.
            if (_labelInfoTooltip == null)
            {
                _labelInfoTooltip = new ToolTip();
            }

            _labelInfoTooltip.Content = content;

            // Open it in new place.
            _labelInfoTooltip.IsOpen = true;
        }

        /// <summary>
        /// Called to end the text editor mouse hover.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected override void OnEditorMouseHoverStopped(object sender, MouseEventArgs e)
        {
            // Closes the tooltip and drops it, so the next hover creates a new one.
            if (_labelInfoTooltip != null)
            {
                _labelInfoTooltip.IsOpen = false;
                _labelInfoTooltip = null;
            }
        }

        private void ShowHoverTooltip(string text)
        {
            InitializeSymbolTooltip(text);
        }

        /// <summary>
        /// Called when the mouse start to hover on the editor window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected override void OnEditorMouseHover(object sender, MouseEventArgs e)
        {
            // Maps the pointer to a text position. The word under it, split with
            // STParser.IsNonPathToken, is then tried as a variable, a block or instance, and a
            // define. Handled is set when something is shown or the word is empty, to suppress the
            // editor's default tooltip.
            var pos = __View.__Editor.GetPositionFromPoint(e.GetPosition(this.__View.__Editor));
            if (pos.HasValue)
            {
                DocumentLine dl = __View.__Editor.Document.GetLineByNumber(pos.Value.Line);

                if (dl != null)
                {
                    string lineText = __View.__Editor.Document.GetText(dl);

                    int posXWord = -1;
                    string currentWord = STParser.GetWordAt(pos.Value.Column, lineText, out posXWord, STParser.IsNonPathToken);
                    if (string.IsNullOrEmpty(currentWord))
                    {
                        e.Handled = true; // Disable the default tooltips of the editor - there is no definition (example: blank space)
                        return;
                    }

                    // Find if hover is above variable
                    var item = __View.Model.Container.FindVariableByPath(currentWord, (__View.Model is IECObjectPOU ? (__View.Model as IECObjectPOU).Group.DisplayName : __View.Model.DisplayName), true);
                    if (item != null)
                    {
                        e.Handled = true; // Disable the default tooltips of the editor - there is only one definition
                        // Shows "name : type", or "name : type = initial" when an initial value
                        // exists, for example "Speed : INT = 10".
                        ShowHoverTooltip(string.IsNullOrEmpty(item.InitialValue)
                            ? string.Format("{0} : {1}", item.DisplayName, item.VariableType)
                            : string.Format("{0} : {1} = {2}", item.DisplayName, item.VariableType, item.InitialValue));

                        return;
                    }

                    // Find if hover is above function block
                    var list = __View.Model.Container.GetAllAvailableBlocks(Model as IECObjectPOU, false, true);
                    var fbInfo = list.FirstOrDefault(b => string.Compare(b.DisplayName, currentWord, true) == 0);

                    // Check for instance of a block
                    if (fbInfo == null)
                    {
                        var instance = __View.Model.Container.FindVariableByPath(currentWord, __View.Model is IECObjectPOU ? (__View.Model as IECObjectPOU).Group.DisplayName : __View.Model.DisplayName, false);
                        if (instance != null)
                        {
                            fbInfo = list.FirstOrDefault(b => string.Compare(b.DisplayName, instance.VariableType, true) == 0);
                        }
                    }

                    // There is no return here, so a define with the same name found below replaces
                    // this block tooltip in the same ToolTip.
                    if (fbInfo != null)
                    {
                        e.Handled = true; // Disable the default tooltips of the editor - there is only one definition
                        ShowHoverTooltip(fbInfo.DetailedInfo);
                    }

                    // Find if hover is above Define
                    IECObjectDefine define = null;
                    IECObjectPOU_ST pou = this.__View.Model as IECObjectPOU_ST;
                    if (pou != null)
                    {
                        define = pou.GetDefine(currentWord, false);
                    }
                    else if (this.__View.Model.Container.GlobalDefines != null)
                    {
                        define = this.__View.Model.Container.GlobalDefines.GlobalDefines.FirstOrDefault(item2 => string.Compare(item2.DisplayName, currentWord, true) == 0);
                    }

                    if (define != null)
                    {
                        e.Handled = true; // Disable the default tooltips of the editor - there is only one definition
                        // Shows the define's parent and name joined by a backslash, followed by
                        // its value when one is set.
                        ShowHoverTooltip(string.IsNullOrEmpty(define.Value)
                            ? string.Format("{0}\\{1}", define.Parent.DisplayName, define.DisplayName)
                            : string.Format("{0}\\{1} {2}", define.Parent.DisplayName, define.DisplayName, define.Value));
                    }
                }
            }
        }

        #endregion Tooltip hover handlers

        #region Margin handlers

        public override void OnLineFeatureClick(int line)
        {
            // A click in the margin toggles a breakpoint on the clicked line.
            ToggleBreakpoint(line);
        }

        /// <summary>
        /// Determines whether a line number is valid for applying a breakpoint.
        /// </summary>
        /// <param name="line">The line number.</param>
        /// <returns></returns>
        private bool LineIsValidBreakepointLine(int line)
        {
            // line is zero-based: it must be below LineCount, and the document line is line + 1.
            if (line < __View.__Editor.Document.LineCount)
            {
                DocumentLine dl = __View.__Editor.Document.GetLineByNumber(line + 1);
                string lineText = __View.__Editor.Document.GetText(dl);
                if (!string.IsNullOrWhiteSpace(lineText))
                {
                    int newStartPos = 0;
                    // When the line starts inside a comment opened on an earlier line, the check
                    // resumes after the first "*)". A line with no "*)" is all comment and is
                    // rejected.
                    if (STParser.IsInComment(dl.Offset, __View.__Editor.Document.Text))
                    {
                        int pos = lineText.IndexOf("*)");
                        if (pos == -1)
                        {
                            return false;
                        }

                        newStartPos = pos + 2;
                    }

                    int lineLen = lineText.Length - 1;
                    while (newStartPos < lineLen)
                    {
                        if (!char.IsWhiteSpace(lineText[newStartPos]))
                        {
                            // A comment opener is skipped by the length EatComment returns, so
                            // trailing comments do not make a line valid. Any other non-whitespace
                            // character means code, and the line is valid.
                            if (STParser.IsCommentToken(lineText, newStartPos, 2) > 0)
                            {
                                string cmt = STParser.EatComment(lineText, newStartPos, lineText.Length - newStartPos);
                                if (!string.IsNullOrWhiteSpace(cmt))
                                {
                                    newStartPos += cmt.Length;
                                    continue;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }

                        newStartPos++;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Toggles a breakpoint on the current line.
        /// </summary>
        public override void ToggleBreakpoint(int line)
        {
            // Breakpoints are only managed for lines inside the document, and only for task
            // containers in a debug configuration.
            if (line >= __View.__Editor.Document.LineCount)
            {
                return;
            }

            IECContainer container = Model.Container;
            ContainerTask task = container as ContainerTask;
            if (task == null)
            {
                return;                 // enable breakpoints only for tasks
            }

            if (!task.Settings.IsDebugConfiguration)
            {
                return;                 // breakpoints in IEC applications (activeConfiguration only) are not supported yet
            }

            int destVersion = 1;

            // Create a code element structure that we will test against the list of breakpoints
            CodeElement codeElement = new CodeElement(container, destVersion); // For now always original version

            // The element is filled before its line and column are set, so FindBreakpoint compares
            // a complete program location.
            PopulateCodeElement(codeElement);

            // Set line & column of selected statement (note: PoU level shall have -1 col and 0 line) - apply to elementZero (original) PoU
            codeElement.SetLine(line, 0);
            codeElement.Col = -1;

            // An existing breakpoint at this element is removed, and a free line gets one. Each
            // action also needs its functionality to be enabled, and adding also needs a line with
            // code outside comments.
            Breakpoint existingBreakpoint = container.DebugManager.BreakpointManager.FindBreakpoint(codeElement);

            if (existingBreakpoint == null)                  // Line is breakpoint free; add it
            {
                if (LineIsValidBreakepointLine(line) && IsFunctionalityEnable("MP.DebugBreakpoint.Toggle"))
                {
                    container.DebugManager.BreakpointManager.AddBreakpoint(codeElement, true);
                    return;
                }
            }
            else if (IsFunctionalityEnable("MP.DebugBreakpoint.Delete"))
            {
                container.DebugManager.BreakpointManager.DeleteBreakpoint(existingBreakpoint);
            }
        }

        #endregion Margin handlers


        #region Drag & drop

        public override void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
        {
            // Read-only views accept no drops.
            if (this.__View.IsReadOnly)
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                // A valid drop position moves the caret there, using one-based to zero-based
                // conversion, so the user sees where the text will land.
                var position = ProgramEditor.RecalculateToPossibleDropPosition(__View.__Editor.TextArea, e);
                if (position.HasValue)
                {
                    e.Effects |= DragDropEffects.Copy | DragDropEffects.Move;
                    __View.__Editor.GotoPosition(new CaretPos()
                    {
                        Line = position.Value.Line - 1,
                        Column = position.Value.Column - 1,
                    });
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }

            // The event is always marked handled, even when no scrolling follows.
            e.Handled = true;

            // Additionally the default editor scroll when happened due to drag&drop is not enough precise, so give little corections for watching
            FrameworkElement elem = e.OriginalSource as FrameworkElement;
            if (elem == null)
            {
                return;
            }

            ScrollViewer scrollViewer = elem.FindVisualParent<ScrollViewer>(Int32.MaxValue);
            if (scrollViewer == null)
            {
                return;
            }

            FrameworkElement contentElement = scrollViewer.Content as FrameworkElement;
            if (contentElement == null)
            {
                return;
            }

            // Manual scrolling near the edges: within 30 pixels of the top of the scroll content
            // it scrolls up by 10, and within 30 pixels of its bottom it scrolls down by 10. With
            // a content height of 500, a pointer at Y 480 scrolls down.
            double minHeightToScroll = 30; // In Pixels. The minimum height from where the scrolling should start
            double mouseYpos = e.GetPosition(contentElement).Y;
            double deltaScroll = 10;       // Fixed scroll step
            if (mouseYpos < minHeightToScroll)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - deltaScroll);
                return;
            }

            if (mouseYpos > (contentElement.ActualHeight - minHeightToScroll))
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + deltaScroll);
            }
        }

        public override void OnTextViewPreviewDrop(object sender, DragEventArgs e)
        {
            if (this.__View.IsReadOnly)
            {
                return;
            }
            // Accepts two clipboard formats: a serialized variable and a serialized function
            // block. Each is inserted through the view as a symbol. Data that fails to
            // deserialize, or has any other format, is left unhandled.
            if (e.Data.GetDataPresent("CF_K5DBEDIT"))
            {
                string varText = string.Empty;
                string offset = string.Empty;
                uint commentID = 0;
                if (VariableDataObject.SerializedVarFromDropData(e.Data, out varText, out offset, out commentID))
                {
                    __View.InsertSymbol(varText);
                    e.Handled = true;
                }
            }
            else if (e.Data.GetDataPresent("CF_K5FUNCBLOCK"))
            {
                string symbol = string.Empty;
                if (FunctionBlockInfo.SerializedBlockFromDropData(e.Data, out symbol))
                {
                    __View.InsertSymbol(symbol);
                    e.Handled = true;
                }
            }
        }

        #endregion Drag & drop


        #region Search & Replace

        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            FindReplaceResult result = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            // Marks every search result from this editor as targeting the program code.
            result.ElementTarget = CodeElement.Target.Program;

            return result;
        }

        #endregion Search & Replace

        private void OnChangeUpdateFoldings(object sender, EventArgs e)
        {
            // Raised after indentation completes, so folding sections are refreshed after each
            // indentation change.
            _foldingProvider.DeferredUpdateSections();
        }

        public override void Dispose()
        {
            // Unsubscribes only if the editor still uses the ST indentation strategy installed by
            // Initialize. The folding provider is disposed and nulled before the base cleanup
            // runs.
            if (__View != null)
            {
                IndentationStrategy_ST indentation = __View.__Editor.TextArea.IndentationStrategy as IndentationStrategy_ST;
                if (indentation != null)
                {
                    indentation.IndentationCompleted -= this.OnChangeUpdateFoldings;
                }
            }

            if (_foldingProvider != null)
            {
                _foldingProvider.Dispose();
                _foldingProvider = null;
            }

            base.Dispose();
        }


        private static bool IsFunctionalityEnable(string key)
        {
            // A feature counts as enabled when no application or functionality manager exists, or
            // when the manager reports the key available. It is disabled only when the manager
            // explicitly refuses it.
            if (MPSingletons.App == null || MPSingletons.App.FunctionalitiesManager == null || MPSingletons.App.FunctionalitiesManager.IsAvailable(key))
            {
                return true;
            }
            return false;
        }


        #endregion  Platform Specific
    }
}
