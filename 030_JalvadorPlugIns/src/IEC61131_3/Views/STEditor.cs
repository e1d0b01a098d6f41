using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Interfaces;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.PlugIns.IEC61131_3.Models;
using Bookmark = Jalvador.PlugIns.IEC61131_3.Models.Bookmark;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The structured-text editor. It manages error, warning and invalid-character balloons,
    /// indentation, breakpoints, bookmarks, the debug step line and one pending debug command at a
    /// time.
    /// </summary>
    public class STEditor : TextEditorBase, IProgramEditorErrorPresenter
    {
        public void SetCompilerErrors(IEnumerable<ProgramError> errors)
        {
            // The factory is passed so that each error balloon is created lazily, with the
            // compile-error line colour as its background.
            _lineFeaturesManager?.SetCompilerErrors(errors, () =>
            {
                var tooltip = GetToolTipErrorMessage(EditorProgramErrorMessage.IconId.Error);
                tooltip.Background = _lineDecorator.BrushLineCompileError.BackgroundBrush();
                tooltip.Foreground = this.Foreground;
                return tooltip;
            });
        }


        public void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings)
        {
            _lineFeaturesManager?.SetCompilerWarnings(warnings, () =>
            {
                return GetToolTipErrorMessage(EditorProgramErrorMessage.IconId.Warning);
            });
        }


        private bool _displayWarnings;

        public bool DisplayWarnings
        {
            get => _displayWarnings;
            set
            {
                if (_displayWarnings != value)
                {
                    _displayWarnings = value;
                    NotifyPropertyChanged("DisplayWarnings");
                }
            }
        }

        /// <summary>
        /// The context of the editor containing the models.
        /// </summary>
        private STEditorContext _editorContext;
        public STEditorContext Context
        {
            get
            {
                return _editorContext;
            }
            // Assigning a context always disposes the previous one, even when the same instance is
            // assigned again, which leaves a disposed context in place; callers must pass a new
            // instance.
            set
            {
                if (_editorContext != null)
                {
                    // When a new context is assigned release the previous one.
                    _editorContext.Dispose();
                    _editorContext = null;
                }

                if (_editorContext != value)
                {
                    _editorContext = value;
                }
            }
        }

        /// <summary>
        /// The responsible for the debug decorations of a single line. For example: breakpoints, warnings, errors, debug steps.
        /// To document features use those managed by AvalonEdit. For example: printing, lenses, indent...
        /// </summary>
        protected LineBackgroundDecorator _lineDecorator;


        /// <summary>
        /// Responsible for the line features
        /// </summary>
        private LineFeaturesManager _lineFeaturesManager;

        private AwaitingCompletionMessage _awaitingCompletionMessage;

        public LineBackgroundDecorator LineDecorator
        {
            get
            {
                return _lineDecorator;
            }
        }

        /// <summary>
        /// Flag that enables or disables the indenting features.
        /// </summary>
        private bool _enableIndent = true;

        /// <summary>
        /// List of syntax error messages
        /// </summary>
        private List<EditorProgramErrorMessage> _syntaxErrorTooltips = new List<EditorProgramErrorMessage>();

        /// <summary>
        /// List of non ASCII warning messages
        /// </summary>
        private List<CharOutOfRangeMessage> _asciiWarningsTooltips = new List<CharOutOfRangeMessage>();

        private int _lastExecutionLine = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="STEditor"/> class.
        /// </summary>
        public STEditor() : base(new MPTextArea())
        {
            // Initialize the text area 
            TextArea.Options.ConvertTabsToSpaces = true;
            TextArea.Options.AllowToggleOverstrikeMode = true;

            // Line background decorator
            _lineDecorator = new LineBackgroundDecorator(this);
            _lineFeaturesManager = new LineFeaturesManager(this, _lineFeatures);
            TextArea.TextView.BackgroundRenderers.Add(_lineDecorator);

            // Add the annotations layer to the text view, used for error tooltips
            TextArea.TextView.InsertLayer(Annotations, KnownLayer.Text, LayerInsertionPosition.Above);

            // Set the default text editor text colour from the color scheme
            HighlightingColor color = EditorColorScheme.Instance.GetColor("Common", "Text");
            // The colour scheme overrides a colour only when it defines one; otherwise the WPF
            // default brush is kept.
            if (color != null && color.Foreground != null)
            {
                Foreground = color.Foreground.GetBrush(null);
            }

            // Set the default text editor background colour from the color scheme
            color = EditorColorScheme.Instance.GetColor("Common", "Background");
            if (color != null && color.Background != null)
            {
                Background = color.Background.GetBrush(null);
            }

            // right mouse button press.
            TextArea.PreviewMouseRightButtonDown += this.TextArea_PreviewMouseRightButtonDown;

            // Responsible for the TextArea selection changing.
            TextArea.SelectionChanged += OnTextArea_SelectionChanged;

            TextArea.TextView.PreviewDragOver += OnTextViewPreviewDragOver;
            TextArea.TextView.PreviewDrop += OnTextViewPreviewDrop;

            // Responsible for the margin that shows the lines modification state
            AddDocumentFeature(new DocumentCompileMargin(this, _lineFeatures));
        }

        private void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
        {
            Context?.OnTextViewPreviewDragOver(sender, e);
        }

        private void OnTextViewPreviewDrop(object sender, DragEventArgs e)
        {
            Context?.OnTextViewPreviewDrop(sender, e);
        }

        public bool EnableIndent
        {
            set
            {
                _enableIndent = value;
            }
            get
            {
                return _enableIndent;
            }
        }

        /// <summary>
        /// Manage the indent of the current line or if it is zero all the document.
        /// </summary>
        /// <param name="line">
        /// Line number or zero to indent all the document.
        /// </param>
        public void ApplyIndent(int line)
        {
            if (IsReadOnly)
            {
                return;
            }

            if ((_enableIndent) && (TextArea.IndentationStrategy != null))
            {
                // Any line outside 1..LineCount, including zero or a negative value, indents the
                // whole document.
                if ((line > 0) && (line <= Document.LineCount))
                {
                    TextArea.IndentationStrategy.IndentLine(Document, Document.GetLineByNumber(line));
                }
                else
                {
                    TextArea.IndentationStrategy.IndentLines(Document, 1, Document.LineCount);
                }
            }
        }

        /// <summary>
        ///  Manage the indent of a block of code starting in the specified line number.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="lineCount"></param>
        public void ApplyIndent(int line, int lineCount)
        {
            if (IsReadOnly)
            {
                return;
            }
            if ((_enableIndent) && (TextArea.IndentationStrategy != null))
            {
                // The range is clamped to the document: for line 0, count 5 in a 3-line document,
                // lines 1..3 are indented. The end is line + lineCount, one line more than
                // FormatProgramText covers.
                int lineStart = Math.Max(line, 1);
                int lineEnd = Math.Min(line + lineCount, Document.LineCount);

                TextArea.IndentationStrategy.IndentLines(Document, lineStart, lineEnd);
            }
        }


        public override FoldingProvider FoldingProvider
        {
            get
            {
                if (Context != null)
                {
                    return Context.FoldingProvider;
                }

                return null;
            }
        }

        /// <summary>
        ///         Creates a new tool tip style error message for programs.
        /// </summary>
        /// <param name="iconId">The icon that tells an error from a warning</param>
        /// <returns></returns>
        private static EditorProgramErrorMessage GetToolTipErrorMessage(EditorProgramErrorMessage.IconId iconId)
        {
            return new EditorProgramErrorMessage
            {
                Icon = iconId,
                Background = Application.Current.FindResource("WarningBalloon.Background") as Brush,
                BorderBrush = Application.Current.FindResource("WarningBalloon.BorderBrush") as Brush,
                Foreground = Application.Current.FindResource("WarningBalloon.Foreground") as Brush
            };
        }

        private static EditorProgramErrorMessage GetToolTipErrorMessage(EditorProgramErrorMessage.IconId iconId, string message, int lineNumber)
        {
            EditorProgramErrorMessage errorMessageControl = GetToolTipErrorMessage(iconId);
            errorMessageControl.SetFrom(message, lineNumber);

            return errorMessageControl;
        }

        /// <summary>
        /// Action that adds a new syntax error in the Text Editor View from Build in the ErrorMarkerList
        /// </summary> 
        /// 
        public void AddSyntaxError(string text, int lineNumber, int column, int length, string message, IProjectItem program)
        {
            // Adds the error in the error marker list
            TextMarker errorMarker = new TextMarker(program, text, lineNumber, column, this.Document, message, TextMarker.TextMarkerType.Error);

            // Markers stay sorted by line so that navigation through them follows document order.
            this.TextMarkers.InsertSorted(errorMarker, (a, b) => a.Line.CompareTo(b.Line));

            EditorProgramErrorMessage errorMessageControl = GetToolTipErrorMessage(EditorProgramErrorMessage.IconId.Error, message, lineNumber);
            // Annotation lines are zero-based while lineNumber is one-based, hence the minus one.
            Annotations.AddAnnotation(lineNumber - 1, column, errorMessageControl, AnnotationLayer.AnnotationBehaviour.ShowUntilAnnotationMouseOver, 0, length);

            // The balloon starts hidden and appears only through the annotation layer, on hover
            // over the marked text.
            errorMessageControl.Visibility = Visibility.Hidden;
            // The tag links the balloon to its marker; the clear and remove methods find the
            // balloon by this reference.
            errorMessageControl.Tag = errorMarker;

            // Use a list there are a few validations about the count
            _syntaxErrorTooltips.Add(errorMessageControl);
        }

        /// <summary>
        /// Action that adds a new syntax warning in the Text Editor View from Build or verification in the ErrorMarkerList
        /// </summary> 
        /// 
        public void AddWarning(string text, int lineNumber, int column, int length, string message, IProjectItem program, object warningContent = null)
        {

            // Adds the error in the error marker list
            TextMarker warningMarker = new TextMarker(program, text, lineNumber, column, this.Document, message, TextMarker.TextMarkerType.Warning);
            this.TextMarkers.InsertSorted(warningMarker, (a, b) => a.Line.CompareTo(b.Line));

            EditorProgramErrorMessage errorMessageControl = GetToolTipErrorMessage(EditorProgramErrorMessage.IconId.Warning, message, lineNumber);
            errorMessageControl.ErrorMessageContent = warningContent;

            Annotations.AddAnnotation(lineNumber - 1, column, errorMessageControl, AnnotationLayer.AnnotationBehaviour.ShowUntilAnnotationMouseOver, 0, length);

            errorMessageControl.Visibility = Visibility.Hidden;
            errorMessageControl.Tag = warningMarker;

            // Use a list there are a few validations about the count
            _syntaxErrorTooltips.Add(errorMessageControl);
        }

        /// <summary>
        /// Marks the item as an error in the marker list, so error navigation and
        /// ClearSyntaxErrorsAndWarnings handle it, while the balloon still shows the warning icon.
        /// </summary>
        public void AddWarningAsErrorMarker(string text, int lineNumber, int column, int length, string message, IProjectItem program, object warningContent = null)
        {
            // Adds the error in the error marker list
            TextMarker warningMarker = new TextMarker(program, text, lineNumber, column, this.Document, message, TextMarker.TextMarkerType.Error);
            this.TextMarkers.InsertSorted(warningMarker, (a, b) => a.Line.CompareTo(b.Line));

            EditorProgramErrorMessage errorMessageControl = GetToolTipErrorMessage(EditorProgramErrorMessage.IconId.Warning, message, lineNumber);
            errorMessageControl.ErrorMessageContent = warningContent;

            Annotations.AddAnnotation(lineNumber - 1, column, errorMessageControl, AnnotationLayer.AnnotationBehaviour.ShowUntilAnnotationMouseOver, 0, length);

            errorMessageControl.Visibility = Visibility.Hidden;
            errorMessageControl.Tag = warningMarker;

            // Use a list there are a few validations about the count
            _syntaxErrorTooltips.Add(errorMessageControl);
        }

        /// <summary>
        /// Action that adds a non ascii char warning in the Text Editor View from Build or verification in the ErrorMarkerList and ToolTip messages in the CharOutOfRangeMessage
        /// </summary> 
        /// 
        public void AddNotAsciiWarning(string text, int lineNumber, int column, int length, IProjectItem program)
        {
            var warningString = Localizable.StrInvalidCharacterInEditor;

            // Adds the error in the error marker list
            var warningMarker = new TextMarker(program, text, lineNumber, column, Document, warningString, TextMarker.TextMarkerType.Non_ASCII);

            TextMarkers.InsertSorted(warningMarker, (a, b) => a.Line.CompareTo(b.Line));

            var hintControl = new CharOutOfRangeMessage
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Background = Application.Current.FindResource("WarningBalloon.Background") as Brush,
                BorderBrush = Application.Current.FindResource("WarningBalloon.BorderBrush") as Brush,
                Foreground = Application.Current.FindResource("WarningBalloon.Foreground") as Brush
            };

            // Unlike error balloons, the invalid-character hint also highlights the affected text.
            Annotations.AddAnnotation(lineNumber - 1, column, hintControl, AnnotationLayer.AnnotationBehaviour.ShowUntilAnnotationMouseOver | AnnotationLayer.AnnotationBehaviour.HighlightShow, 0, length);
            hintControl.Visibility = Visibility.Hidden;
            hintControl.Tag = warningMarker;

            // Use a list that are managed from the class like a hash table.
            _asciiWarningsTooltips.Add(hintControl);
        }


        /// <summary>
        /// Only invalid-character markers are removed, because only they have a balloon in the
        /// ASCII list; error and warning markers on the line stay in place.
        /// </summary>
        public bool RemoveTextMarkersByLine(DocumentLine line)
        {
            bool result = false;

            // ToList takes a snapshot so TextMarkers can be changed while looping.
            foreach (var tm in TextMarkers.Where(tm => tm.Line == line.LineNumber).ToList())
            {
                CharOutOfRangeMessage tooltip = _asciiWarningsTooltips.FirstOrDefault(m => m.Tag == tm);

                if (tooltip != null)
                {
                    TextMarkers.RemoveMarkers(tm);
                    Annotations.RemoveAnnotation(tooltip);
                    _asciiWarningsTooltips.Remove(tooltip);

                    result = true;
                }
            }
            return result;
        }


        /// <summary>
        /// The clear button operation is the responsible for the clear text markers and Syntax Error Tooltips 
        /// of the editor instance.
        /// </summary>
        public bool ClearSyntaxErrorsAndWarnings()
        {
            // ========================================== Main task of the Clear Button ============================================
            // Syntax Error Tooltips and TextMarkers list cleaning.
            var result = false;

            // Markers are collected first and removed after the loop, since removing from
            // TextMarkers while enumerating it would throw.
            List<TextMarker> toBeRemoved = new List<TextMarker>();

            foreach (var tm in TextMarkers)
            {
                if ((tm.Type == TextMarker.TextMarkerType.Error)
                  || (tm.Type == TextMarker.TextMarkerType.Warning))
                {
                    // A marker without a balloon is still removed; the balloon lookup may find
                    // nothing.
                    var tooltip = _syntaxErrorTooltips.FirstOrDefault(m => m.Tag == tm);
                    if (tooltip != null)
                    {
                        Annotations.RemoveAnnotation(tooltip);
                        _syntaxErrorTooltips.Remove(tooltip);
                    }

                    toBeRemoved.Add(tm);

                    result = true;
                }
            }

            foreach (var tm in toBeRemoved)
            {                
                TextMarkers.Remove(tm);
            }

            return result;
        }


        /// <summary>
        /// The clear button  operation is the responsible for the clear CharOutOfRangeMessage Tooltips 
        /// of the editor instance.
        /// </summary>
        public bool ClearNotAsciiSymbolsWarnings()
        {
            // ========================================== Main task of the Clear Button ============================================
            // Non ASCII Tooltips and TextMarkers list cleaning.
            var result = false;

            List<TextMarker> toBeRemoved = new List<TextMarker>();
            foreach (var tm in TextMarkers)
            {
                if (tm.Type == TextMarker.TextMarkerType.Non_ASCII)
                {
                    // Every invalid-character marker is expected to have a matching balloon added
                    // with it in AddNotAsciiWarning.
                    CharOutOfRangeMessage tooltip = _asciiWarningsTooltips.FirstOrDefault(m => m.Tag == tm);
                    Annotations.RemoveAnnotation(tooltip);
                    _asciiWarningsTooltips.Remove(tooltip);
                    toBeRemoved.Add(tm);

                    result = true;
                }
            }

            foreach (var tm in toBeRemoved)
            {                
                TextMarkers.Remove(tm);
            }

            return result;
        }


        /// <summary>
        /// The format button operation is the responsible for the format code of the editor instance.
        /// </summary>
        public virtual void FormatProgramText(int startLine, int lineCount)
        {
            // Format the document.
            if (TextArea.IndentationStrategy != null)
            {
                // Here the end is inclusive: startLine 4 with lineCount 3 indents lines 4..6. No
                // clamping is done, so the caller must pass a range inside the document.
                TextArea.IndentationStrategy.IndentLines(Document, startLine, startLine + lineCount - 1);
            }
        }


        public void CommentProgramText(int startLine, int lineCount, bool addComment)
        {

        }

        public void JumpToScopeKeyword()
        {

        }

        public void ShowHelp()
        {
        }

        public override IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            return Context.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
        }

        public override Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition(IEditorNavigationItemsPresenter presenter)
        {
            if (Context == null)
                return null;

            IEnumerable<IFindReplaceResult> findReplaceResults = presenter.FindReplaceResults;

            IEnumerable<IFindReplaceResult> results = Context.GetResultsForCurrentItem(findReplaceResults);

            IFindReplaceResult bestFit = null;

            int currentLine = TextArea.Caret.Line;

            List<CodeElement> sameLineResults = new List<CodeElement>();
            foreach (IFindReplaceResult result in results)
            {
                var code = result as CodeElement;
                // The matching caret line is compared to GetLine(1), the one-based line, while
                // document line conversion uses GetLine(0).
                if (code != null && currentLine == code.GetLine(1))
                {
                    sameLineResults.Add(code);
                }
            }


            // With several matches on the caret line, the first one starting at or after the caret
            // column is chosen. Caret columns are one-based and match columns zero-based, so the
            // caret column is reduced by one.
            if (sameLineResults.Count > 1)
            {
                var sortedByColumn = sameLineResults.OrderBy(item => item.Col);

                int caretIndex = TextArea.Caret.Column - 1;

                bestFit = sortedByColumn.FirstOrDefault(item => item.Col >= caretIndex) as IFindReplaceResult;
            }

            // If not found by using the column go back to the common behaviour.
            if (bestFit == null)
            {
                // If nothing lies at or after the caret, the first match on the line in result
                // order is used, or null if the line has no match.
                bestFit = sameLineResults.FirstOrDefault() as IFindReplaceResult;
            }

            return new Tuple<IFindReplaceResult, CodeLabel>(bestFit, null);
        }

        public override IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            return Context.GetResultsForCurrentItem(findReplaceResults);
        }

        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            CodeElement codeElement = result as CodeElement;
            if (codeElement != null)
                return codeElement.GetLine(0);

            return -1;
        }

        private void TextArea_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A negative offset means the click missed the text, and the caret stays where it was.
            int initialOffset = GetOffsetFromMousePosition(e, out var outOffset);
            if (initialOffset >= 0)
            {
                // Moving the caret on a right click lets context menu commands act on the clicked
                // position.
                TextArea.Caret.Position = new TextViewPosition(TextArea.Document.GetLocation(initialOffset), outOffset);
                // NaN resets the remembered horizontal position, so vertical caret moves start
                // from the new column.
                TextArea.Caret.DesiredXPos = Double.NaN;
            }
        }

        private void OnTextArea_SelectionChanged(object sender, EventArgs e)
        {
            Context?.OnTextAreaSelectionChanged();
        }

        /// <summary>
        /// Programs are stored as ASCII, matching the invalid-character warnings and
        /// IsNonAsciiAllowedAtCurrentPos, which always returns false.
        /// </summary>
        public Encoding CharEncoding => Encoding.ASCII;

        protected override bool IsNonAsciiAllowedAtCurrentPos()
        {
            // Note: For the moment we do not have to parse the context so it is not allowed in comments or strings by default.
            return false;
        }

        /// <summary>
        /// Adds a bookmark on the specified line of the text editor document.
        /// </summary>
        /// <param name="line">
        /// Line where the bookmark will be added
        /// </param>
        /// <param name="bk">
        /// Element added
        /// </param>
        public void AddBookmark(int line, Bookmark bk)
        {
            _lineFeatures.SetDecoration(line, LineDecorationIndex.Bookmark, bk);
        }

        /// <summary>
        /// Adds a breakpoint on the specified line of the text editor document.
        /// </summary>
        /// <param name="bk">
        /// Breakpoint added on its own line
        /// </param>
        public void AddBreakpoint(Breakpoint bk)
        {
            _lineFeatures.SetDecoration(bk.GetBkpLineAtBase(0), bk.IsBkpEnabled ? LineDecorationIndex.BreakpointEnabled : LineDecorationIndex.BreakpointDisabled, bk);
        }


        public void RemoveBookmark(Bookmark bk)
        {
            _lineFeatures.RemoveByOwner(bk);
        }

        public void RemoveBreakpoint(Breakpoint bk)
        {
            _lineFeatures.RemoveByOwner(bk);
        }

        public void RemoveAllBookmarks()
        {
            _lineFeatures.RemoveAllDecorations(LineDecorationIndex.Bookmark);
        }

        public void RemoveAllBreakpoints()
        {
            _lineFeatures.RemoveAllDecorations(LineDecorationIndex.BreakpointEnabled, LineDecorationIndex.BreakpointDisabled);
        }


        /// <summary>
        /// Only one step position is shown at a time, so the previous one is cleared before the new
        /// line is set.
        /// </summary>
        public void SetStepPos(CodeElement location)
        {
            ResetStepPos();

            // Highlights the step position if the ide is in debug mode.
            int line = location.GetLine(0);

            // Avoid exceptions in extreme cases where you go to debug an empty program        
            if (line >= 0 && line < Document.LineCount)
            {
                // The last valid step line is remembered so the awaiting-completion message for
                // the next debug command can be placed on it.
                _lastExecutionLine = line;

                _lineFeatures.SetDecoration(line, LineDecorationIndex.StepPositionOutdated, this);

                // Reaching a new step position means the pending debug command has completed.
                HideAwaitingCompletionMessage();
            }
        }

        /// <summary>
        /// Clears the CurrentExecPosition.
        /// </summary>
        public void ResetStepPos()
        {
            _lineFeatures.RemoveAllDecorations(LineDecorationIndex.StepPositionOutdated);
        }

        protected override void OnLineFeatureClick(int line)
        {
            Context.OnLineFeatureClick(line);
        }

        protected override bool IsInComment(int pos)
        {
            return _editorContext.IsInCommment(pos);
        }

        public void ClearSelection()
        {
            Context?.ClearSelection();
        }

        public void GoToTop()
        {
            Context?.GoToTop();
        }

        public void GoToBottom()
        {
            Context?.GoToBottom();
        }

        public override string PrintTitle
        {
            get
            {
                return Context.Model.DisplayName;
            }
        }

        private OState? _ignoreState;

        /// <summary>
        /// StepIn and Pause return null, so for them the very first status change counts as
        /// completion.
        /// </summary>
        private static OState? GetIgnoreStateByCommand(DebugProgramCommandID command)
        {
            switch (command)
            {
                case DebugProgramCommandID.StepOut:
                case DebugProgramCommandID.StepOver:
                    return OState.Step;

                case DebugProgramCommandID.StepIn:
                case DebugProgramCommandID.Pause:
                default:
                    return null;
            }
        }

        public bool StartingCommandExecution(DebugProgramCommandID command)
        {
            // Someone already has called to this method.
            if (_awaitingCompletionMessage != null)
            {
                return false;
            }

            // Removing before adding keeps exactly one subscription when this is called again
            // after a previous command completed, so the handler never runs twice for one status
            // change.
            Context.Model.Container.DebugManager.RawDebugStatusChanged -= DebugManager_RawDebugStatusChanged;
            Context.Model.Container.DebugManager.RawDebugStatusChanged += DebugManager_RawDebugStatusChanged;

            // Stores the debugger state that the command itself raises first (Step for step
            // over/out) so that echo is not taken as completion.
            _ignoreState = GetIgnoreStateByCommand(command);

            ShowAwaitingCompletionMessage(command, _lastExecutionLine);

            // Returns true only if the awaiting message was actually created, which tells the
            // caller the command is now tracked as pending.
            return _awaitingCompletionMessage != null;
        }

        private void DebugManager_RawDebugStatusChanged(object sender, DebugStatusChangeEventArgs e)
        {
            // The first status change matching the expected intermediate state is swallowed once;
            // the next change, of any state, ends the pending command.
            if (_ignoreState.HasValue && _ignoreState.Value == e.State)
            {
                _ignoreState = null;
                return;
            }

            // Any other state means the command finished or was interrupted, so the pending
            // message is removed and the handler unsubscribes itself; a later command subscribes
            // again.
            HideAwaitingCompletionMessage();
            _ignoreState = null;

            // Makes sure that unregistration happens in any case
            var debugManager = Context?.Model?.Container?.DebugManager;
            if (debugManager != null)
            {
                debugManager.RawDebugStatusChanged -= DebugManager_RawDebugStatusChanged;
            }
        }


        /// <summary>
        /// Reuses an existing message instance rather than creating a second one; the delay lets a
        /// fast reply hide it before it is ever shown.
        /// </summary>
        private void ShowAwaitingCompletionMessage(DebugProgramCommandID cmd, int line)
        {
            _awaitingCompletionMessage = _awaitingCompletionMessage ?? new AwaitingCompletionMessage(this);
            _awaitingCompletionMessage.ShowDelayed(cmd, line);
        }

        /// <summary>
        /// Hide may throw when the editor is being torn down; the error is only logged and the
        /// field is still cleared so new commands are accepted again.
        /// </summary>
        private void HideAwaitingCompletionMessage()
        {
            try
            {
                _awaitingCompletionMessage?.Hide();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            _awaitingCompletionMessage = null;
        }

        public override void Dispose()
        {
            if (TextArea != null)
            {
                TextArea.PreviewMouseRightButtonDown -= this.TextArea_PreviewMouseRightButtonDown;
                TextArea.SelectionChanged -= OnTextArea_SelectionChanged;

                if (TextArea.TextView != null)
                {
                    TextArea.TextView.PreviewDragOver -= OnTextViewPreviewDragOver;
                    TextArea.TextView.PreviewDrop -= OnTextViewPreviewDrop;
                }
            }

            // The field is cleared before disposing, so callbacks during disposal see null and
            // skip the manager through the null-conditional calls.
            var lineFeaturesManager = _lineFeaturesManager;
            if (lineFeaturesManager != null)
            {
                _lineFeaturesManager = null;
                lineFeaturesManager.Dispose();
            }

            // Removes the handler in case a debug command is still pending when the editor closes.
            if (Context?.Model?.Container?.DebugManager != null)
            {
                Context.Model.Container.DebugManager.RawDebugStatusChanged -= DebugManager_RawDebugStatusChanged;
            }

            base.Dispose();
        }
    }
}
