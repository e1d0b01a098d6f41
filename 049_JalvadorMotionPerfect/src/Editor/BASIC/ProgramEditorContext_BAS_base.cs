using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Language services shared by every editor of BASIC text (programs, libraries, robot programs
    /// and MC_CONFIG): labels, parsed variable names, comments with ', words, scope jumps, line
    /// splitting with the BASIC continuation rules and the sync exit on a rejected edit.
    /// </summary>
    internal abstract class ProgramEditorContext_BAS_base : ProgramEditorContext
    {
        #region Children

        /// <summary>
        /// Used for splitting long lines into more lines when sending to the controller
        /// </summary>
        public class LineSplitter_BAS : ILineSplitter
        {
            /// <summary>
            /// Splits with the BASIC rules (existing '_' continuation marks first), measuring the
            /// provider's limit in UTF-8 bytes.
            /// </summary>
            public string SplitLongLines(string line, IMaxCharsPerLineProvider maxCharsPerLine, out int lineCount) => Parser_BAS.SplitLongLines(line, maxCharsPerLine.MaxCharsPerLine, Encoding.UTF8, out lineCount);
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// A label is a name at the start of a line directly followed by ':'.
        /// </summary>
        private static readonly Regex s_regexLabel = new Regex(@"^\s*(?<label>[A-Za-z]\w*):", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private ILineSplitter _lineSplitter;

        /// <summary>
        /// True while switching sync mode due to a rejected patch.
        /// </summary>
        private bool _isExitingSyncMode;

        /// <summary>
        /// Variable and VR names used on each line of the document.
        /// </summary>
        protected ParsedData _parsedData = new ParsedData();

        /// <summary>
        /// The highlighting of the editor; its label rule follows the program's labels.
        /// </summary>
        protected HighlightDefinitionWithLabels _textHighlightingWithLabels;

        /// <summary>
        /// Shows the tips of this context; a ToolTipPresenter when none is given.
        /// </summary>
        protected ITipPresenter _tipPresenter;

        private JumpBackToCallerInlineAnnotation _jumpBackAnnotation;

        /// <summary>
        /// The document's line count when the parsed data was last filled.
        /// </summary>
        private int _parsedLineCount = -1;

        private Snippets _snippets;
        #endregion

        #region Constructors
        public ProgramEditorContext_BAS_base(ProgramEditor editor, ITipPresenter tipPresenter) : base(editor)
        {
            _lineSplitter = new LineSplitter_BAS();
            _tipPresenter = tipPresenter ?? new ToolTipPresenter();
        }
        #endregion

        #region Public Properties
        internal ParsedData ParsedData => _parsedData;

        /// <summary>
        /// Manifest resource name of the snippets of this language; null when it has none.
        /// </summary>
        protected virtual string SnippetsFilePathName => null;

        /// <summary>
        /// Snippets of SnippetsFilePathName, loaded on first use.
        /// </summary>
        public override Snippets Snippets
        {
            get
            {
                if (_snippets == null && SnippetsFilePathName != null)
                    _snippets = new Snippets(SnippetsFilePathName, typeof(ProgramEditorContext_BAS_base).Assembly, _editor.Program?.Controller,
                        System.Windows.Application.Current?.Resources, LocalResources.StringTable.ResourceManager);
                return _snippets;
            }
        }
        #endregion

        public override void Dispose()
        {
            _tipPresenter.Hide();
            _jumpBackAnnotation?.Hide();
            base.Dispose();
        }

        #region Parsing the text

        /// <summary>
        /// Updates the label and the variable names of one line.
        /// </summary>
        public override void ParseLine(DocumentLine dl)
        {
            int line = dl.LineNumber - 1;
            string text = _editor.Document.GetText(dl);
            if (UpdateLabel(line, text))
                _textHighlightingWithLabels?.UpdateLabelRule();

            // Lines inserted or removed since the last parse: the whole text is taken again.
            if (_parsedLineCount != _editor.Document.LineCount)
                InitializeParsedData();
            else
                _parsedData.UpdateLine(text, line);
        }

        public override void ParseDocument(bool checkForUnexpectedSymbols)
        {
            var labels = _editor.Program.CodeLabels;
            labels.Clear();
            foreach (var dl in _editor.Document.Lines)
            {
                UpdateLabel(dl.LineNumber - 1, _editor.Document.GetText(dl));
                if (checkForUnexpectedSymbols)
                    CheckLineForUnexpectedSymbols(dl);
            }
            _textHighlightingWithLabels?.UpdateLabelRule();
            InitializeParsedData();
        }

        /// <summary>
        /// Marks variable names longer than the controller takes and characters outside ASCII
        /// (outside comments and strings).
        /// </summary>
        public override void CheckLineForUnexpectedSymbols(DocumentLine dl)
        {
            var markers = _editor.TextMarkers.GetMarkersForLine(dl.LineNumber).ToList();
            _editor.RemoveLongVariableWarnings(markers.Where(m => m.Type == TextMarker.TextMarkerType.LongVariableName).ToList());
            _editor.RemoveNonAsciiCharsWarnings(markers.Where(m => m.Type == TextMarker.TextMarkerType.NotAsciiChars).ToList());

            string text = _editor.Document.GetText(dl);
            var programs = _editor.Program?.Controller?.StaticData?.Programs;
            if (programs != null)
            {
                int maxLength = programs.MaxVariableNameLength;
                Parser_BAS.EnumParts(text, Parser_BAS.Part.Variable, (part, type, pos) =>
                {
                    if (part.Length > maxLength)
                        _editor.AddLongVariableWarning(part, dl.LineNumber, pos, part.Length, maxLength);
                    return true;
                });
            }
            foreach (Match m in Parser_BAS.RegexNotAsciiChars.Matches(text))
            {
                if (Parser_BAS.IsInCommentOrQuotedString(text, m.Index) == Parser_BAS.InQuoteOrComment.Outside)
                    _editor.AddNonAsciiCharsWarning(m.Value, dl.LineNumber, m.Index, m.Length);
            }
        }

        public override bool WillGenerateCode(string lineText) => Parser_BAS.BasWillGenerateCode(lineText);

        /// <summary>
        /// This language supports line splitting
        /// </summary>
        public override ILineSplitter LineSplitter => _lineSplitter;

        public override bool CanExtractLabels => true;

        public override IHibernationManager AlternateEditor => null;

        /// <summary>
        /// The selected name, or the name at the caret, with its array index when one follows.
        /// lineNumber is zero-based; nameLength is the length of the bare name.
        /// </summary>
        public override string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray, out int nameLength)
        {
            lineNumber = nameLength = -1;
            isLocal = isArray = false;

            var location = new TextLocation(_editor.TextArea.Caret.Line, _editor.TextArea.Caret.Column);
            if (_editor.SelectionLength > 0)
                location = _editor.Document.GetLocation(_editor.SelectionStart);
            string name = _editor.SelectionLength > 0 ? _editor.SelectedText.Trim() : GetWordAtLocation(false, ref location);
            if (string.IsNullOrEmpty(name) || !Parser_BAS.IsWordChar(name[0]))
                return null;

            lineNumber = location.Line - 1;
            nameLength = name.Length;
            string lineText = _editor.Document.GetText(_editor.Document.GetLineByNumber(location.Line));
            int end = location.Column - 1 + name.Length;
            while (end < lineText.Length && lineText[end] == ' ')
                end++;
            if (_editor.SelectionLength == 0 && end < lineText.Length && lineText[end] == '(')
            {
                int close = Parser_BAS.MatchClosingBracket(lineText, end, lineText.Length - 1);
                if (close > end)
                {
                    name = name + lineText.Substring(end, close - end + 1);
                    isArray = true;
                }
            }

            string bareName = name.Substring(0, nameLength);
            var variable = _editor.Program.DefinedVariables.FirstOrDefault(v => string.Compare(v.Name, bareName, StringComparison.OrdinalIgnoreCase) == 0);
            if (variable != null)
            {
                isLocal = !string.IsNullOrEmpty(variable.Scope);
                isArray |= variable.IsArray;
            }
            return name;
        }

        /// <summary>
        /// A null location means the caret. When the symbol is a label of the program the
        /// location moves to the label's line.
        /// </summary>
        public override CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol)
        {
            symbol = string.Empty;
            if (selectionOnly && _editor.SelectionLength == 0)
                return null;

            TextLocation textLocation;
            if (selectionOnly)
                textLocation = _editor.Document.GetLocation(_editor.SelectionStart);
            else if (location != null)
                textLocation = new TextLocation(location.Line + 1, location.Column + 1);
            else
                textLocation = new TextLocation(_editor.TextArea.Caret.Line, _editor.TextArea.Caret.Column);

            string word = selectionOnly ? _editor.SelectedText.Trim() : GetWordAtLocation(false, ref textLocation);
            if (string.IsNullOrEmpty(word))
                return null;
            symbol = word;

            var label = _editor.Program.CodeLabels.FirstOrDefault(l => string.Compare(l.Name, word, StringComparison.OrdinalIgnoreCase) == 0)
                ?? Jalvador.SharedLibrary.LibraryManager.GetItems(_editor.Program.Project).FirstOrDefault(l => string.Compare(l.Name, word, StringComparison.OrdinalIgnoreCase) == 0);
            if (label != null)
            {
                location = new CodeLocation(label.Location) { Line = label.Line, Column = 0 };
                return label;
            }
            if (location == null)
                location = new CodeLocation(_editor.Program) { Line = textLocation.Line - 1, Column = textLocation.Column - 1 };
            return null;
        }
        #endregion

        #region Command Handling

        /// <summary>
        /// One line is formatted from the start of its block, more lines as a whole.
        /// </summary>
        public override void FormatProgramText(int startLine, int lineCount)
        {
            IndentationStrategy_BAS iss = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS;
            if (iss != null)
            {
                var options = iss.CreateFormatOptions(enableIndentation: true, formatWhiteSpaces: SharedLib_SettingsProxy.Default.FormatWhiteSpacesOnDemand);
                if (lineCount == 1)
                    iss.IndentLookBack(_editor.Document, startLine, options);
                else
                    iss.FormatProgram(startLine, lineCount, options);
            }
        }

        public override void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            CommentLines(_editor, startLine, lineCount, addComment);
        }

        /// <summary>
        /// Puts ' in front of each line (startLine is zero-based) or removes the ' that is the first
        /// thing after the indentation.
        /// </summary>
        protected static void CommentLines(ProgramEditor editor, int startLine, int lineCount, bool addComment)
        {
            var doc = editor.Document;
            if (doc.LineCount <= 0 || startLine < 0 || startLine >= doc.LineCount)
                return;
            doc.UndoStack.StartUndoGroup();
            try
            {
                DocumentLine line = doc.GetLineByNumber(startLine + 1);
                while (line != null && lineCount-- > 0)
                {
                    string text = doc.GetText(line);
                    if (addComment)
                    {
                        doc.Replace(line, "'" + text);
                    }
                    else
                    {
                        int idx = Parser_BAS.CountLeadingSpaces(text, text.Length);
                        if (idx < text.Length && text[idx] == '\'')
                            doc.Replace(line, text.Remove(idx, 1));
                    }
                    line = line.NextLine;
                }
            }
            finally
            {
                doc.UndoStack.EndUndoGroup();
            }
        }

        /// <summary>
        /// Moves the caret to the keyword matching the one under it (e.g. IF to ENDIF, GOTO to its
        /// label).
        /// </summary>
        public override void JumpToScopeKeyword()
        {
            var iss = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS_base;
            if (iss == null)
                return;
            int line = _editor.TextArea.Caret.Line - 1;
            int pos = _editor.TextArea.Caret.Column - 1;
            if (iss.FindScopeMatch(ref line, ref pos))
            {
                _editor.TextArea.Caret.Location = new TextLocation(line + 1, pos + 1);
                _editor.TextArea.Caret.BringCaretToView();
            }
        }

        /// <summary>
        /// The help keyword is the controller word under the caret; null for user names.
        /// </summary>
        public override string ShowHelp()
        {
            var location = new TextLocation(_editor.TextArea.Caret.Line, _editor.TextArea.Caret.Column);
            string word = GetWordAtLocation(false, ref location);
            var tokenTable = _editor.Program?.Controller?.TokenTable;
            if (string.IsNullOrEmpty(word) || tokenTable == null)
                return null;
            var token = tokenTable.FindToken<CommunicationsLibrary.TOKENTABLE.TokenBase_t>(t => string.Compare(t._name, word, StringComparison.OrdinalIgnoreCase) == 0);
            return token != null ? "MinoLin/" + token._name : null;
        }

        /// <summary>
        /// The controller rejected an edit: the program leaves sync mode so that no more edits
        /// of this file are sent.
        /// </summary>
        public override void HandleApplyEditsError(Exception ex, IController c)
        {
            if (_isExitingSyncMode || !(c is Controller controller))
                return;
            try
            {
                _isExitingSyncMode = true;
                controller.IsSynchronized = false;
            }
            finally
            {
                _isExitingSyncMode = false;
            }
        }

        public override IProgramSectionEditHelper CreateProgramSectionEditHelper()
        {
            return ProgramSectionEditHelper.Create(_editor.Program.Controller?.MainWindow, _editor.Program.ItemName);
        }
        #endregion

        #region Other overrides/events handlers

        /// <summary>
        /// The word (name or number) at the location; null when there is none or when it is in a
        /// comment or string and allowTextInComment is false. The location moves to the word's
        /// start.
        /// </summary>
        public override string GetWordAtLocation(bool allowTextInComment, ref TextLocation location)
        {
            if (location.Line < 1 || location.Line > _editor.Document.LineCount)
            {
                location = TextLocation.Empty;
                return null;
            }
            string text = _editor.Document.GetText(_editor.Document.GetLineByNumber(location.Line));
            int pos = Math.Max(0, Math.Min(location.Column - 1, text.Length));
            int start, length;
            if ((!allowTextInComment && Parser_BAS.IsInCommentOrQuotedString(text, pos) != Parser_BAS.InQuoteOrComment.Outside)
                || !Parser_BAS.GetWordAtPos(text, pos, out start, out length) || length <= 0)
            {
                location = TextLocation.Empty;
                return null;
            }
            location = new TextLocation(location.Line, start + 1);
            return text.Substring(start, length);
        }

        /// <summary>
        /// After a jump from a caller (e.g. the debugger stepping into a function of another
        /// program) the target line gets a button that jumps back to the caller.
        /// </summary>
        public override void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
        {
            _jumpBackAnnotation?.Hide();
            if (callerLine == null)
                return;
            if (_jumpBackAnnotation == null)
                _jumpBackAnnotation = new JumpBackToCallerInlineAnnotation();
            _jumpBackAnnotation.Display(_editor, new CodeLocation(_editor.Program) { Line = targetLine.Line, Column = Math.Max(0, targetLine.Column) }, callerLine);
        }

        public override bool IsInComment(int pos)
        {
            var dl = _editor.Document.GetLineByOffset(pos);
            return dl != null && Parser_BAS.IsInComment(_editor.Document.GetText(dl), 0, pos - dl.Offset);
        }

        /// <summary>
        /// A constant declared in the program (DEFCONST) in the given function scope (empty for the
        /// program scope); null when there is none.
        /// </summary>
        protected IProcessVariable GetProgramConst(IRunningProcess process, string programName, string functionName, string name)
        {
            var constant = _editor.Program.DefinedVariables.FirstOrDefault(v => v.HasAttribute(ProgramVariableAttributes.ProgramConst)
                && string.Compare(v.Name, name, StringComparison.OrdinalIgnoreCase) == 0
                && string.Compare(v.Scope ?? string.Empty, functionName ?? string.Empty, StringComparison.OrdinalIgnoreCase) == 0);
            if (constant == null)
                return null;
            return new MinoLinProgramConstant(_editor.Program.Controller, process, programName, functionName, constant.Name, constant.ValueExpression, 0, null);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns true when the program's labels changed.
        /// </summary>
        private bool UpdateLabel(int line, string text)
        {
            var labels = _editor.Program.CodeLabels;
            Match m = s_regexLabel.Match(text);
            if (m.Success)
                return labels.SetAtLine(line, m.Groups["label"].Value);
            return labels.RemoveAtLine(line, 1);
        }

        private void InitializeParsedData()
        {
            int count = _parsedLineCount = _editor.Document.LineCount;
            _parsedData.Initialize(count, count);
            foreach (var dl in _editor.Document.Lines)
                _parsedData.UpdateLine(_editor.Document.GetText(dl), dl.LineNumber - 1);
        }
        #endregion
    }
}
