/*
 * Implements the program editor control: an AvalonEdit-based text editor that hands its language
 * work (parsing, formatting, commenting, folding, help, word lookup) to an IProgramEditorContext
 * created from the program's descriptor. Warnings follow one pattern: a TextMarker in TextMarkers
 * is paired with an annotation balloon whose Tag points back at the marker, so removing a marker
 * can find its balloon. Compile and runtime errors share one reusable error balloon, and compile
 * errors also get a line decoration held by a document anchor. Controller events (program state,
 * debug commands, execution-line notifications, breakpoint collection and property changes) are
 * collected under locks and replayed on the dispatcher, where they attach or detach a running
 * process and draw the step, execution, error and breakpoint line decorations. A MultiBinding over
 * the RemoteState.IsRunning of every program that includes this one keeps
 * IsIncludedByRunningProgram current.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Printing;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Markup;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

using Jalvador.SystemLibrary.DebugTrace;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class ProgramEditor : TextProjectItemEditorBase, ITextLineControl, INotifyPropertyChanged, IMaxCharsPerLineProvider,
        IProgramEditorErrorPresenter, IHelp
    {

        /// <summary>
        /// Help keyword for the editor: null while no context exists; otherwise the value the
        /// context's ShowHelp returns, which is called again on every read of the property.
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                if (_context == null) { return null; }
                return _context.ShowHelp();
            }
        }

        /// <summary>
        /// Language context for the current program, replaced by SetEditorContext. Many members
        /// check it for null, but those that call it directly expect SetEditorContext to have run
        /// already.
        /// </summary>
        protected IProgramEditorContext _context;
        /// <summary>
        /// Supplies the background brush for compile-error balloons in SetCompilerError.
        /// </summary>
        protected LineBackgroundDecorator _lineDecorator;

        /// <summary>
        /// Builds the editor on a fresh MPTextArea handed to the base class.
        /// </summary>
        public ProgramEditor() : base(new MPTextArea())
        {
        }

        #region Long Variable Warning

        /// <summary>
        /// Backing dependency property for LongVariableWarning. It defaults to false, and every
        /// change runs OnLongVariableWarningChanged.
        /// </summary>
        public static readonly DependencyProperty LongVariableWarningProperty =
           DependencyProperty.Register("LongVariableWarning", typeof(bool), typeof(ProgramEditor),
                new FrameworkPropertyMetadata(BoxedBool.False, OnLongVariableWarningChanged));


        #endregion

        #region Long Variable Warning

        /// <summary>Display a warning balloon whenever the user types a variable that is too long for the controller.</summary>
        public bool LongVariableWarning
        {
            // Reads the dependency property, so a binding or style can set this value.
            get { return (bool)GetValue(LongVariableWarningProperty); }
            set { SetValue(LongVariableWarningProperty, value); }
        }
        /// <summary>
        /// One balloon per long-name marker. Each balloon's Tag is its TextMarker, and
        /// RemoveLongVariableWarnings matches on that reference.
        /// </summary>
        private List<EditorProgramErrorMessage> _longVariableTooltips = new List<EditorProgramErrorMessage>();
        /// <summary>
        /// Same pairing as the list above, for the markers of characters outside the allowed range.
        /// </summary>
        private List<CharOutOfRangeMessage> _nonAsciiCharsTooltips = new List<CharOutOfRangeMessage>();

        /// <summary>
        /// Switching the warning on re-parses the whole document so the context can report every
        /// long name again. Switching it off removes the balloons and markers of all long-name
        /// warnings.
        /// </summary>
        private static void OnLongVariableWarningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgramEditor editor = d as ProgramEditor;
            if (editor != null)
            {
                if (editor.LongVariableWarning)
                {
                    // when we check, every variable has to be analyzed once again
                    editor.ParseProgram();
                }
                else
                {
                    // Takes a snapshot copy because RemoveLongVariableWarnings removes entries
                    // from TextMarkers while it walks the list. Markers with no long-name balloon,
                    // such as non-ASCII ones, are skipped there and stay.
                    List<TextMarker> markers = editor.TextMarkers.ToList();
                    editor.RemoveLongVariableWarnings(markers);
                }
                // Redraws in both branches so added or removed markers show at once.
                editor.TextArea.TextView.Redraw();
            }
        }

        #endregion

        /// <summary>
        /// A click in the line-feature margin toggles the breakpoint on that line. An
        /// ApplicationException marked as a cancel ends quietly. Any other ApplicationException is
        /// logged at debug level and shown as a warning box; other exception types are not caught
        /// here.
        /// </summary>
        protected override void OnLineFeatureClick(int line)
        {
            try
            {
                ToggleBreakPoint(line);
            }
            catch (ApplicationException ex)
            {
                if (ex.IsCancel()) { return; } // User canceled without error

                Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
                // Display error message to user
                Window window = Window.GetWindow(this);
                // The window can be null when the editor is not hosted in one, and then the
                // caption is null as well.
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, window, window?.Title, ex.Message, true);
            }
        }

        /// <summary>
        /// Folding comes from the context. Without a context there is no folding provider.
        /// </summary>
        public override FoldingProvider FoldingProvider
        {
            get
            {
                if (_context != null)
                {
                    return _context.FoldingProvider;
                }
                return null;
            }
        }

        #region Read Only

        /// <summary>
        /// Zero-based line of the debug step marker; -1 means no marker is drawn.
        /// </summary>
        private int _debugTraceLine = -1;
        /// <summary>
        /// Zero-based line of the execution-line marker; -1 means none.
        /// </summary>
        private int _currentExecutionLine = -1;

        /// <summary>
        /// ID of the process this editor is attached to, or -1. AttachToProcess compares it to
        /// decide whether a new attach is needed.
        /// </summary>
        private int _processID = -1;
        /// <summary>
        /// Owner object passed to SetDecoration and RemoveByOwner for the step marker, so that
        /// marker can be removed without touching others.
        /// </summary>
        private object _debugTraceLineRef;
        /// <summary>
        /// Owner object for the execution-line decoration, used the same way.
        /// </summary>
        private object _currentExecutionLineRef;
        #endregion

        /// <summary>
        /// Forwards drag-over on the text view to the context; does nothing while there is no
        /// context.
        /// </summary>
        private void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
        {
            if (Context != null)
            {
                Context.OnTextViewPreviewDragOver(sender, e);
            }
        }

        /// <summary>
        /// Forwards the drop to the context in the same way.
        /// </summary>
        private void OnTextViewPreviewDrop(object sender, DragEventArgs e)
        {
            if (Context != null)
            {
                Context.OnTextViewPreviewDrop(sender, e);
            }
        }

        /// <summary>
        /// When the editor becomes read-only while the controller proxy still holds unapplied
        /// edits, the local copy is dropped and the program is reloaded from the controller. The
        /// program is then reopened in a fresh editor and this one is closed. A failed transfer
        /// throws, and the catch below routes it to HandleApplyEditsError. With no controller the
        /// proxy is only reset.
        /// </summary>
        private void ProgramEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReadOnly")
            {
                if (IsReadOnly && ControllerProxy.HasEdits)
                {
                    try
                    {
                        // Set only after a reopen has been scheduled. If it is still false after
                        // the transfer attempt, the InvalidOperationException below reports that
                        // the editor stays read-only.
                        bool cached_deletePrograms = false;

                        ControllerProxy.Reset();

                        IController controller = Program?.Controller;
                        if (controller != null)

                        {
                            if (controller.TransferFromController(Program))
                            {

                                Program program = Program;
                                // An attached process makes the new editor open with
                                // DebuggerEditorOpenArgs for that process ID; -1 falls back to
                                // plain debugger-purpose arguments.
                                int processID = this.RunningProcess != null ? this.RunningProcess.ProcessID : -1;
                                EditorOpenArgs openArgs = null;
                                if (processID != -1)
                                {
                                    openArgs = new DebuggerEditorOpenArgs(processID);
                                }
                                else
                                {
                                    openArgs = new EditorOpenArgs(EditorOpenArgs.Purpose.Debugger);
                                }

                                // BeginInvoke is needed to wait
                                // until this event has finished.
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    // The program and open arguments were copied to locals before
                                    // this call, so the deferred call does not read the editor
                                    // that is being closed.
                                    var window = MPSingletons.MainWindow;
                                    window.OpenProgramEditor(program, openArgs, null);

                                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, window, string.Format(Properties.Localizable.Title_ReopenEditor, program.DisplayName),
                                        string.Format(Properties.Localizable.StrReopenWithControlerVersion, program.DisplayName), true);

                                }));
                                // The container closes now, while the new editor only opens once
                                // the queued call runs.
                                this.FindParentContainer().Close();
                                cached_deletePrograms = true;


                            }
                            if (!cached_deletePrograms)
                            {
                                throw new InvalidOperationException(Properties.Localizable.StrEditorIsInReadOnlyState);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleApplyEditsError(ex);
                    }
                }
            }
        }

        #region Runtime Values in Text Editing
        /// <summary>
        /// When markers leave the collection, the balloons paired with them are removed too. Each
        /// marker is looked up in both balloon lists because it may belong to either kind of
        /// warning.
        /// </summary>
        private void TextMarkers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.Action == NotifyCollectionChangedAction.Remove)
            {
                RemoveLongVariableWarnings(e.OldItems.Cast<TextMarker>());
                RemoveNonAsciiCharsWarnings(e.OldItems.Cast<TextMarker>());
            }
        }
        #endregion

        /// <summary>
        /// After the base class replaces the line, the context re-parses it and checks it for
        /// unexpected symbols, so warnings stay current for the new text. lineNumber indexes
        /// Document.Lines, so it is zero-based here. The base result is returned unchanged.
        /// </summary>
        public override bool SetTextLine(int lineNumber, string text, bool onlyIfDiffer)
        {
            bool differ = base.SetTextLine(lineNumber, text, onlyIfDiffer);
            if (_context != null)
            {
                _context.ParseLine(Document.Lines[lineNumber]);
                _context.CheckLineForUnexpectedSymbols(Document.Lines[lineNumber]);
            }
            return differ;
        }

        /// <summary>
        /// Any change to the global includes may change which programs include this one, so a
        /// rebuild of the running-includer binding is queued.
        /// </summary>
        private void OnGlobalIncludesChanged(IProject sender, NotifyCollectionChangedEventArgs args)
        {
            ScheduleUpdateIncludedByRunningProgramState();
        }

        public void AddLongVariableWarning(string name, int lineNumber, int column, int length, int maxVariableNameLength)
        {
            string content = string.Format(Properties.Localizable.StrVariableNameIsLongerThan_0_Chars, maxVariableNameLength);

            TextMarker marker = new TextMarker(Program, name, lineNumber, column, Document, content, TextMarker.TextMarkerType.LongVariableName);
            // Keeps TextMarkers ordered by line. Only the line is compared, so markers on the same
            // line are not ordered by column.
            TextMarkers.InsertSorted(marker, (a, b) => { return a.Line.CompareTo(b.Line); });

            EditorProgramErrorMessage message = new EditorProgramErrorMessage()
            {
                Background = Application.Current.FindResource("WarningBalloon.Background") as Brush,
                BorderBrush = Application.Current.FindResource("WarningBalloon.BorderBrush") as Brush,
                Foreground = Application.Current.FindResource("WarningBalloon.Foreground") as Brush,
                Icon = EditorProgramErrorMessage.IconId.CompileError,
                Text = content,
                Line = lineNumber,
            };
            // The balloon hides on caret moves and focus loss but stays registered, and a tooltip
            // event can show it again.
            Annotations.AddAnnotation(lineNumber - 1, column, message, AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnLostFocus | AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent | AnnotationLayer.AnnotationBehaviour.HideButDontRemove | AnnotationLayer.AnnotationBehaviour.AutoYPosition, 0, length);
            // Starts hidden, so the warning appears only when revived. The Tag set next is the
            // link RemoveLongVariableWarnings searches for.
            message.Visibility = Visibility.Hidden;
            message.Tag = marker;

            _longVariableTooltips.Add(message);
        }

        /// <summary>
        /// For each marker, finds its balloon by reference to the Tag. Only a match removes the
        /// marker, the annotation and the list entry. Markers without a long-name balloon pass
        /// through unchanged, and an empty input does nothing. The search is linear, once per
        /// marker.
        /// </summary>
        public void RemoveLongVariableWarnings(IEnumerable<TextMarker> removedMarkers)
        {
            foreach (TextMarker tm in removedMarkers)
            {
                var foundMessage = _longVariableTooltips.FirstOrDefault(m => m.Tag == tm);
                if (foundMessage != null)
                {
                    TextMarkers.RemoveMarkers(tm);
                    Annotations.RemoveAnnotation(foundMessage);
                    _longVariableTooltips.Remove(foundMessage);
                }
            }
        }

        /// <summary>
        /// Same pattern as AddLongVariableWarning with a fixed localized text. The balloon is a
        /// right-aligned CharOutOfRangeMessage that carries no text of its own. lineNumber is
        /// one-based here too.
        /// </summary>
        public void AddNonAsciiCharsWarning(string name, int lineNumber, int column, int length)
        {
            string message = Properties.Localizable.StrInvalidCharacterInEditor;

            TextMarker marker = new TextMarker(Program, name, lineNumber, column, Document, message, TextMarker.TextMarkerType.NotAsciiChars);
            TextMarkers.InsertSorted(marker, (a, b) => { return a.Line.CompareTo(b.Line); });

            CharOutOfRangeMessage nonAsciiWarning = new CharOutOfRangeMessage();
            nonAsciiWarning.HorizontalAlignment = HorizontalAlignment.Right;
            // Unlike the long-name balloon, AutoXPosition is also set, so its horizontal place is
            // computed too.
            Annotations.AddAnnotation(lineNumber - 1, column, nonAsciiWarning, AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnLostFocus | AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent | AnnotationLayer.AnnotationBehaviour.HideButDontRemove | AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition, 0, length);
            nonAsciiWarning.Visibility = Visibility.Hidden;
            nonAsciiWarning.Tag = marker;

            _nonAsciiCharsTooltips.Add(nonAsciiWarning);
        }

        /// <summary>
        /// Mirror of RemoveLongVariableWarnings for the non-ASCII balloons. A marker without a
        /// matching balloon is left alone.
        /// </summary>
        public void RemoveNonAsciiCharsWarnings(IEnumerable<TextMarker> removedMarkers)
        {
            foreach (TextMarker tm in removedMarkers)
            {
                var foundMessage = _nonAsciiCharsTooltips.FirstOrDefault(m => m.Tag == tm);
                if (foundMessage != null)
                {
                    TextMarkers.RemoveMarkers(tm);
                    Annotations.RemoveAnnotation(foundMessage);
                    _nonAsciiCharsTooltips.Remove(foundMessage);
                }
            }
        }
        #region Editor context logic
        /// <summary>
        /// Read-only view of the context. SetEditorContext raises PropertyChanged for it on each
        /// replacement.
        /// </summary>
        public IProgramEditorContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Disposes any previous context before the factory builds a new one for the program's
        /// descriptor with this editor as its host. Clearing the field first means that if the
        /// factory throws, the editor is left with no context rather than a disposed one.
        /// </summary>
        protected virtual void SetEditorContext(Program program)
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }

            _context = ProgramEditorContextFactory.CreateContext(program.Descriptor, this);
            NotifyPropertyChanged("Context");
        }

        /// <summary>
        /// Full re-parse through the context; without a context nothing happens.
        /// </summary>
        public override void ParseProgram()
        {
            if (_context != null)
            {
                _context.ParseDocument(true);
            }
        }
        #endregion

        #region ProgramEditor Behaviour
        /// <summary>
        /// Narrows the base project item to Program. The result is null when the item is of another
        /// type.
        /// </summary>
        public Program Program
        {
            get { return base.Program as Program; }
            protected set { base.Program = value; }
        }

        /// <summary>
        /// When the target applies code changes, the program is saved with the flag set to true.
        /// </summary>
        private void OnApplyCodeChanges(object sender, IProjectItemRemoteState prs)
        {
            // save the editor with apply the target changes
            SaveProgram(true);
        }

        /// <summary>
        /// Only the variable name is returned. The start line, array, position and element-count
        /// outputs are discarded. Returns null without a context.
        /// </summary>
        public string VariableFromSelection()
        {
            int startLine;
            bool isArray;
            bool isPosVariable;
            int elementCount;
            if (_context == null) return null;
            return _context.VariableFromSelection(out startLine, out isArray,
                out isPosVariable, out elementCount);
        }

        /// <summary>
        /// Starts with a null location and returns whatever name the context reports at the caret.
        /// The name stays null when there is no context.
        /// </summary>
        public string VariableUnderCaret()
        {
            CodeLocation location = null;
            string variableName = null;
            _context?.SymbolAtLocation(false, ref location, out variableName);
            return variableName;
        }

        /// <summary>
        /// Ignored when read-only or when there is no context. The format and the push of edits to
        /// the controller proxy form one undo group, so a single undo reverts the whole reformat.
        /// The finally block closes the group even if formatting or ApplyEdits throws.
        /// </summary>
        public virtual void FormatProgramText(int startLine, int lineCount)
        {
            if (!IsReadOnly)
            {
                if (_context != null)
                {
                    //This will be executed as 1 item in the undo stack
                    Document.UndoStack.StartUndoGroup();
                    try
                    {
                        _context.FormatProgramText(startLine, lineCount);
                        this.ControllerProxy.ApplyEdits();
                    }
                    finally
                    {
                        Document.UndoStack.EndUndoGroup();
                    }
                }
            }
        }

        /// <summary>
        /// Same guards as FormatProgramText. The undo group has a name so the finally block can
        /// tell whether the innermost open group is its own.
        /// </summary>
        public void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            if (!IsReadOnly)
            {
                if (_context != null)
                {
                    //This will be executed as 1 item in the undo stack (if no one is building an upper layer by larger group operations)
                    Document.UndoStack.StartUndoGroup("groupCommentOutText");
                    try
                    {
                        _context.CommentProgramText(startLine, lineCount, addComment);
                        ControllerProxy.ApplyEdits();
                    }
                    finally
                    {
                        //If we are in the upper layer operation, let it end our group (not we)
                        if ("groupCommentOutText".Equals(Document.UndoStack.LastGroupDescriptor))
                            Document.UndoStack.EndUndoGroup();
                    }
                }
            }
        }

        /// <summary>
        /// If couser cursor is over keyword, this method will go to matching keyword.
        /// </summary>
        public void JumpToScopeKeyword()
        {
            // Delegated to the context; nothing happens without one.
            if (_context != null)
            {
                _context.JumpToScopeKeyword();
            }
        }

        /// <summary>
        /// A right click moves the caret to the clicked text before the context menu opens, so menu
        /// commands act at that point. A negative offset, meaning no text under the pointer, leaves
        /// the caret where it was.
        /// </summary>
        private void TextArea_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int column;
            int offsetFromMousePosition = GetOffsetFromMousePosition(e, out column);
            if (offsetFromMousePosition >= 0)
            {
                TextArea.Caret.Position = new TextViewPosition(TextArea.Document.GetLocation(offsetFromMousePosition), column);
                // Clears the remembered horizontal position so later up and down moves start from
                // the new column.
                TextArea.Caret.DesiredXPos = double.NaN;
            }
        }

        #endregion

        /// <summary>Get the maximum number of characters that can be in a line.</summary>

        public override int MaxCharsPerLine
        {
            // 0 when no program is loaded; otherwise the limit of the program's controller, or the
            // default.
            get
            {
                if (Program == null) return 0;
                return GetMaxCharsPerLine(Program.Controller);
            }
        }
        /// <summary>
        /// Fallback line length used when no controller limit is available.
        /// </summary>
        public const int _defaultMaxCharsPerLine = 80;

        /// <summary>Get the maximum number of characters that can be in a line.</summary>

        public static int GetMaxCharsPerLine(IController c)
        {
            // Each link of the chain is checked, so a null controller, StaticData or Programs
            // yields the default; for example, GetMaxCharsPerLine(null) returns 80.
            if (c != null && c.StaticData != null && c.StaticData.Programs != null) { return c.StaticData.Programs.MaxCharsPerLine; }

            return _defaultMaxCharsPerLine;
        }


        /// <summary>Get the correct character encoding.</summary>

        public Encoding CharEncoding => CommunicationsPort.GetEncoding();

        /// <summary>
        /// Delegated to the context, which must exist when the base class calls this.
        /// </summary>
        protected override bool IsNonAsciiAllowedAtCurrentPos() => _context.IsNonAsciiAllowedAtCurrentPos();


        /// <summary>Called when applying edits to the controller generates and error.</summary>
        /// This error is expected and is handled by reloading the controller copy of the program.
        /// <param name="ex">The error that was generated.</param>

        public override void HandleApplyEditsError(Exception ex)
        {
            // Nothing happens without a context. An ApplyEditsException gets a synchronization
            // report with its message, a cancel is silent, and any other error gets a generic
            // report. In every case the context then handles the error against the controller, if
            // there is one.
            if (_context != null)
            {
                var e = ex as ApplyEditsException;
                if (e != null)
                {
                    MPErrorReport.ReportError(Window.GetWindow(this), Properties.Localizable.StrSynchronizationError,
                                              e, string.Format(Properties.Localizable.StrSynchronizationErrorMessageX, e.Message));
                }
                else if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(Window.GetWindow(this), Properties.Localizable.StrError, ex);
                }

                IController controller = Program?.Controller;
                if (controller != null && _context != null)
                {
                    _context.HandleApplyEditsError(ex, controller);
                }
            }
        }

        /// <summary>Split long lines in the text editor.</summary>

        public override string SplitLongLines(string line, out int lineCount)
        {
            // The context's splitter receives this editor as the provider of the maximum line
            // length; lineCount returns how many lines the split produced.
            return _context.LineSplitter.SplitLongLines(line, this, out lineCount);
        }

        /// <summary>
        /// Delegated to the context, which receives the location by reference.
        /// </summary>
        public override string GetWordAtLocation(bool allowTextInComment, ref TextLocation location)
        {
            return _context.GetWordAtLocation(allowTextInComment, ref location);
        }

        /// <summary>
        /// Every kind of change is accepted.
        /// </summary>
        public bool CanApplyEdits(bool lineChanged, bool columnChanged, bool lineCountChanged) => true;

        /// <summary>
        /// Delegated to the context without a null check.
        /// </summary>
        protected override void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
        {
            _context.JumpToPositionRequested(targetLine, callerLine);
        }

        /// <summary>
        /// Comment detection is delegated to the context.
        /// </summary>
        protected override bool IsInComment(int pos) => _context.IsInComment(pos);

        /// <summary>
        /// Last presenter given to UpdateRuntimeValues. The timer tick reuses it.
        /// </summary>
        private IToolValueConverter _currentValuePresenter = null;
        /// <summary>
        /// Refresh timer, created on first start and then only enabled or disabled.
        /// </summary>
        DispatcherTimer _sdBUpdateRuntimeValues;

        /// <summary>
        /// The timer is created and its Tick handler attached only once, so repeated starts never
        /// add handlers. Each start only enables it, with a 250 ms interval.
        /// </summary>
        public void StartRuntimeValueUpdate()
        {
            if (_sdBUpdateRuntimeValues == null)
            {
                _sdBUpdateRuntimeValues = new DispatcherTimer();
                _sdBUpdateRuntimeValues.Interval = TimeSpan.FromMilliseconds(250);
                _sdBUpdateRuntimeValues.Tick += new EventHandler(UpdateRuntimeValues);
            }

            if (_sdBUpdateRuntimeValues.IsEnabled == false)
            {
                _sdBUpdateRuntimeValues.IsEnabled = true;
            }
        }

        /// <summary>
        /// Disables the timer but keeps it and its handler for the next start.
        /// </summary>
        public void StopRuntimeValueUpdate()
        {
            if (_sdBUpdateRuntimeValues != null && _sdBUpdateRuntimeValues.IsEnabled == true)
            {
                _sdBUpdateRuntimeValues.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each tick repeats the refresh with the most recent presenter.
        /// </summary>
        private void UpdateRuntimeValues(object sender, EventArgs e)
        {
            UpdateRuntimeValues(_currentValuePresenter);
        }

        /// <summary>
        /// The presenter is stored even while the timer is off, so the next tick uses it. Displays
        /// are refreshed only if the hosting container is selected and their line is laid out in
        /// the view. All other displays are unsubscribed, so a hidden tab or off-screen lines stop
        /// getting values; for example, an unselected container unsubscribes every display.
        /// </summary>
        public void UpdateRuntimeValues(IToolValueConverter currentValuePresenter)
        {
            _currentValuePresenter = currentValuePresenter;
            if (_sdBUpdateRuntimeValues == null || !_sdBUpdateRuntimeValues.IsEnabled) { return; }

            IDocumentContainer container = FindParentContainer();
            bool isSelected = container != null && container.IsSelected;
            var updatingDisplays = new List<RuntimeValueDisplay>();
            // Iterates over a copy because Unsubscribe may act on the marker collection.
            foreach (RuntimeValueDisplay display in TextMarkers.OfType<RuntimeValueDisplay>().ToList())
            {
                if (isSelected && TextArea.TextView.GetVisualLine(display.Line) != null)
                {
                    updatingDisplays.Add(display);
                }
                else
                {
                    display.Unsubscribe();
                }
            }

            foreach (RuntimeValueDisplay display in updatingDisplays)
            {
                // no context here: RuntimeValuesPoller reads the values in the background, this only shows them
                display.Subscribe(null);
                display.Update(_currentValuePresenter, null);
            }
        }

        /// <summary>
        /// Returns a modified text position if it's nicer -> same as Word.
        /// </summary>
        public static TextViewPosition? RecalculateToPossibleDropPosition(TextArea textArea, DragEventArgs e)
        {
            // Adds the scroll offset so the mouse point is in document coordinates.
            Point p = e.GetPosition(textArea.TextView) + textArea.TextView.ScrollOffset;
            //Important to get the start of the line for also the "End d" drag drop.
            var textPos = textArea.TextView.GetPosition(p);
            // No text position means the pointer is below the text. The drop is then moved to the
            // last line: at most as far right as its end, and at the vertical middle of the line.
            if (!textPos.HasValue)
            {
                var lastLine = textArea.TextView.GetVisualLine(textArea.Document.LineCount);
                // Position at the end of the last line's first visual text line.
                TextViewPosition textPosEOL = lastLine.GetTextViewPosition(lastLine.TextLines.First().Length);
                Point eolPosition = textArea.TextView.GetVisualPosition(textPosEOL, VisualYPosition.LineMiddle);

                // The smaller x keeps the mouse column when it is inside the line. Example: mouse
                // x 300 with end of line at 120 gives 120, the end of the line; mouse x 50 gives
                // the column under x 50.
                double xPos = Math.Min(eolPosition.X, p.X);
                Point newP = new Point(xPos, eolPosition.Y);
                textPos = textArea.TextView.GetPosition(newP);
            }

            return textPos;
        }

        #region Process interaction
        /// <summary>
        /// This event is raised when the Editor gets aware that a controller process has died.
        /// </summary>
        public event EventHandler ControllerProcessDied;
        /// <summary>
        /// This event is raised when the process paused (Property PauseState of the IRunningProcess changes to true)
        /// </summary>
        public event EventHandler ProcessPaused;

        /// <summary>
        /// The process to interact for debugging / error reporting purposes.
        /// This is to be set from outside (from the editor manager).
        /// </summary>
        public IRunningProcess RunningProcess
        {
            get { return _runningProcess; }
            // Only a real change does anything. OnRunningProcessChanging runs before the field
            // changes, so it can still unsubscribe from the old process.
            set
            {
                if (_runningProcess != value)
                {
                    OnRunningProcessChanging(_runningProcess, value);
                    _runningProcess = value;
                    NotifyPropertyChanged("RunningProcess");
                }
            }
        }

        private IRunningProcess _runningProcess;
        #endregion

        #region IProgramEditor implementation
        /// <summary>
        /// Update the (A) Warning with the collection of the compiled warnings.
        /// </summary>
        /// <param name="warnings"></param>

        public void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings)
        {
        }

        public bool DisplayWarnings
        {
            get;
            set;
        }

        /// <summary>
        /// Dependency property for the compile error, default null. Every change, by binding or
        /// SetValue, goes through the callback.
        /// </summary>
        public static readonly DependencyProperty CompileErrorProperty =
            DependencyProperty.Register("CompileError", typeof(ProgramError), typeof(ProgramEditor),
                new UIPropertyMetadata(null, CompileErrorPropertyChangedCallback));

        /// <summary>
        /// Anchor at the start of the compile-error line, so the decoration follows edits. It is
        /// null while no compile error is drawn.
        /// </summary>
        private ICSharpCode.AvalonEdit.Document.TextAnchor _errorLineAnchor;

        /// <summary>
        /// Reacts to the "Compile Error" dependency attribute change.
        /// It's implemented in the way that the reactions are independent of the way the attribute
        /// is set (e.g. binding or via "SetValue()"-method)
        /// </summary>

        private static void CompileErrorPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Compares references, so setting the same error object again does not redraw it.
            if (e.NewValue != e.OldValue)
            {
                (d as ProgramEditor).SetCompilerError((ProgramError)e.NewValue);
            }
        }

        /// <summary>
        /// Wrapper over CompileErrorProperty.
        /// </summary>
        public ProgramError CompileError
        {
            get { return (ProgramError)GetValue(CompileErrorProperty); }
            set { SetValue(CompileErrorProperty, value); }
        }

        /// <summary>
        /// Display the error caused by editor compilation.
        /// Call this function with null as parameter to clear the error output
        /// </summary>
        /// <param name="error"> Errors, null if no errors found (currently only one error is supported) </param>
        public void SetCompilerErrors(IEnumerable<ProgramError> errors)
        {
            // Only the first error is shown. A null or empty sequence gives null, which clears the
            // error display.
            SetCompilerError(errors == null ? null : errors.FirstOrDefault());
        }

        /// <summary>
        /// Pending dispatcher call that replays program-state events. It is non-null while one is
        /// queued, and no second call is queued meanwhile.
        /// </summary>
        private DispatcherOperation _programStateChangedHandler;
        /// <summary>
        /// Latest state event not yet replayed; a newer event overwrites it.
        /// </summary>
        private ProgramStateEvent _lastProgramStateChangedEvent = null;
        /// <summary>
        /// True when an Error event replaced an unreplayed event from the same process.
        /// </summary>
        private bool _runtimeErrorOverwriteLastEvent = false;

        /// <summary>
        /// Flag read by OnRunningProcessChanging. The setter only stores it and raises
        /// PropertyChanged.
        /// </summary>
        private bool _highlightCurrentExecutionLine = false;
        /// <summary>
        /// Zero-based execution line last reported for this module; -1 when none is shown.
        /// </summary>
        private int _runningLine = -1;
        /// <summary>
        /// Last queued execution-line update. SetActiveLine checks its status to merge or abort
        /// updates.
        /// </summary>
        private DispatcherOperation _setLineDispatcherOperation;
        /// <summary>
        /// Guards the three state-event fields above between OnProgramStateChanged and its queued
        /// callback.
        /// </summary>
        private object _programStateChangedLock = new object();
        /// <summary>
        /// Created on first use by ShowAwaitingCompletionMessage.
        /// </summary>
        private TextEditorBase.AwaitingCompletionMessage _awaitingCompletionMessage;

        /// <summary>
        /// Display the error caused by editor compilation.
        /// Call this function with null as parameter to clear the error output
        /// </summary>
        /// <param name="error"> Errors, null if no errors found (currently only one error is supported) </param>
        protected void SetCompilerError(ProgramError error)
        {
            // Any previous compile-error decoration is removed first, so at most one exists.
            if (_errorLineAnchor != null)
            {
                _lineFeatures.RemoveAllDecorations(LineDecorationIndex.CompileError);
                _errorLineAnchor = null;
            }

            if (error != null)
            {
                int lineNumber = error.Line + 1;
                if (lineNumber < 1 || lineNumber > Document.LineCount)
                {
                    // Can happen if controller generates error above existing program start
                    return;
                }

                // BeforeInsertion keeps the anchor before text typed at its offset. With
                // SurviveDeletion off, deleting the anchored text deletes the anchor, and the
                // Deleted handler then drops the decoration.
                _errorLineAnchor = Document.CreateAnchor(Document.GetLineByNumber(lineNumber).Offset);
                _errorLineAnchor.MovementType = AnchorMovementType.BeforeInsertion;
                _errorLineAnchor.SurviveDeletion = false;
                _errorLineAnchor.Deleted += (s, a) =>
                {
                    _lineFeatures.RemoveAllDecorations(LineDecorationIndex.CompileError);
                    _errorLineAnchor = null;
                };

                // The decoration uses the zero-based line and is tied to the anchor.
                _lineFeatures.SetDecoration(error.Line, LineDecorationIndex.CompileError, _errorLineAnchor, false);
            }

            // Shows the balloon with the compile-error brush, or clears it when error is null.
            SetProgramError(error, _lineDecorator.BrushLineCompileError.BackgroundBrush(), EditorProgramErrorMessage.IconId.CompileError);
        }

        /// <summary>
        /// Set the last error from the controller and show it in the report area. If the error is null, clear previous
        /// errors.
        /// </summary>
        /// <param name="error"></param>
        public void SetRuntimeError(ProgramError error)
        {
            // A null error clears the balloon. An error with code 31 is skipped completely,
            // leaving the current balloon as it is.
            if (error == null || error.Code != 31)
            {
                SetProgramError(error, LineBackgroundDecorator.BrushLineRuntimeError.BackgroundBrush(), EditorProgramErrorMessage.IconId.RuntimeError);
            }
        }

        /// <summary>
        /// The EditorProgramErrorMessage is used to display errors from the Controller's internal machine language compiler
        /// as well as errors from runtime of the program. If the error line is given as -1 then no location has been
        /// specified.
        /// </summary>
        protected EditorProgramErrorMessage _programErrorTip;

        /// <summary>
        /// Clears the current error message.
        /// </summary>
        private void ClearProgramError()
        {
            // Acts only while the balloon is annotated. Setting Line to -1 makes repeated calls do
            // nothing.
            if (_programErrorTip != null && _programErrorTip.Line >= 0)
            {
                Annotations.RemoveAnnotation(_programErrorTip);
                _programErrorTip.Line = -1;
            }
        }

        /// <summary>
        /// Display the error caused by the controller or editor compilation.
        /// Call this function with null as parameter to clear the error output.
        /// </summary>
        /// <param name="error"> Errors, null if no errors found (currently only one error is supported) </param>
        private void SetProgramError(ProgramError error, Brush backgroundBrush, EditorProgramErrorMessage.IconId icon)
        {
            // Null clears the balloon. Otherwise its icon, colour, text and line are updated and
            // it is annotated again.
            if (error == null)
            {
                ClearProgramError();
                return;
            }

            if (_programErrorTip == null)
            {
                _programErrorTip = new EditorProgramErrorMessage();
            }

            _programErrorTip.Icon = icon;
            _programErrorTip.Balloon.Background = backgroundBrush;
            _programErrorTip.SetFrom(error.Text, error.Line);

            // jump to the affected line and annotate it with an error balloon
            int lineNumber = _programErrorTip.Line;
            // The error line is clamped into the document. With 10 lines, -1 becomes 0 and 15
            // becomes 9, so an error without a location lands on the first line.
            int lines = Document.LineCount;
            if (lineNumber < 0) { lineNumber = 0; }
            if (lineNumber >= lines) { lineNumber = lines - 1; }

            // ScrollToLine and the caret take one-based lines, hence + 1.
            ScrollToLine(lineNumber + 1);
            TextArea.Caret.Line = lineNumber + 1;

            Annotations.AddAnnotation(lineNumber, 0, _programErrorTip, AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnLostFocus | AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent | AnnotationLayer.AnnotationBehaviour.HideButDontRemove | AnnotationLayer.AnnotationBehaviour.AutoYPosition, 0, 0);
            _programErrorTip.Visibility = Visibility.Visible;
        }

        #endregion
        /// <summary>
        /// Toggle the Breakpoint at the given line.
        /// </summary>
        /// <param name="line">The line to toggle the breakpoint for.</param>
        public void ToggleBreakPoint(int line)
        {
            // Cycles the breakpoint on the zero-based line: none, then set, only if the line
            // produces code and the functionality is enabled; disabled, then re-enabled by setting
            // it again; enabled, then removed. Nothing happens without a controller. Decorations
            // are not drawn here but by the breakpoint collection and property handlers below.
            var bp = Program.Breakpoints.GetAtLine(line);
            if (bp == null && Program.Controller != null)
            {
                // There is no breakpoint yet at the given location, so we create one, if its allowed to do so
                // in the controller
                if (IsFunctionalityEnable("MP.DebugBreakpoint.Toggle"))
                {
                    // Document.Lines is indexed with line, so line is zero-based here.
                    string lineText = this.Document.GetText(this.Document.Lines[line]);
                    if (_context.WillGenerateCode(lineText))
                    {
                        this.Program.Controller.SetBreakpoint(this.Program, line);
                    }
                }
            }
            else if (Program.Controller != null)
            {
                // There is already a breakpoint
                if (!bp.IsBkpEnabled)
                {
                    // Breakpoint is currently disabled, so we set it, so its enabled again
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable"))
                    {
                        this.Program.Controller.SetBreakpoint(this.Program, line);
                    }
                }
                else
                {
                    // Breakpoint is currently enabled, so we remove it, inorder to delete it.
                    if (IsFunctionalityEnable("MP.DebugBreakpoint.Delete"))
                    {
                        this.Program.Controller.RemoveBreakpoint(this.Program, line);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a visual decoration for a breakpoint, when it was added to the current program in the editor.
        /// </summary>
        /// <param name="sender">Collection of breakpoints, that fired the event.(e.g. Program.Breakpoints of the current program)</param>
        /// <param name="e">Event arguments of the event.</param>
        private void OnBreakpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events sent by this editor are ignored, as are senders that are not breakpoint
            // collections.
            if (sender == this)
            {
                // event comes from this editor, which means it's a program state changed event -> do nothing
                return;
            }
            if (!(sender is ICollection<ProgramBreakpoint> breakpoints))
            {
                return;
            }

            switch (e.Action)
            {
                // An added breakpoint is drawn only if it is still in the collection. The enabled
                // style is always used; OnBreakpointPropertyChanged switches to the disabled
                // style.
                case NotifyCollectionChangedAction.Add:
                    // add decoration for each new item
                    foreach (ProgramBreakpoint newItem in e.NewItems)
                    {
                        if (breakpoints.Contains(newItem))
                        {
                            _lineFeatures.SetDecoration(newItem.Line, LineDecorationIndex.Breakpoint, newItem);
                        }
                    }
                    break;
                // A decoration is removed only when its breakpoint is really gone. An item
                // reported as removed but still present keeps its decoration.
                case NotifyCollectionChangedAction.Remove:
                    // remove decoration for each old item
                    foreach (ProgramBreakpoint oldItem in e.OldItems)
                    {
                        // Update of breakpoints (set new breakpoint or last breakpoint in this line was deleted)
                        // E.g. program is loaded and breakpoints will be set
                        // or
                        // A breakpoint on a line that already has one will be deleted, so the new one from the program will be set
                        if (!breakpoints.Contains(oldItem))
                        {
                            _lineFeatures.RemoveByOwner(oldItem);
                        }
                    }
                    break;
                // Reset removes both enabled and disabled breakpoint decorations.
                case NotifyCollectionChangedAction.Reset:
                    // remove all decorations
                    _lineFeatures.RemoveAllDecorations(LineDecorationIndex.Breakpoint, LineDecorationIndex.BreakpointDisabled);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Sets a visual decoration for a breakpoint, when one of the properties of a breakpoint changed.
        /// </summary>
        /// <param name="sender">Breakpoint, that changed one of its properties.</param>
        /// <param name="e">Event arguments of the event.</param>
        private void OnBreakpointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsBkpEnabled changes matter. Breakpoints of another program, or of a program
            // with no controller, are ignored.
            if (e.PropertyName == "IsBkpEnabled")
            {
                ProgramBreakpoint item = sender as ProgramBreakpoint;

                if (item.Program != Program)
                {
                    // program and breakpoint do not match any more
                    return;
                }

                if (item.Program == null || item.Program.Controller == null) { return; }

                // Swaps the decoration for the style that matches the new state, then redraws.
                if (Program.Breakpoints.Contains(item))
                {
                    // remove old decoration
                    _lineFeatures.RemoveByOwner(item);
                    // add a new one with the correct type to the edit line from breakpoint feature
                    _lineFeatures.SetDecoration(item.Line, item.IsBkpEnabled ? LineDecorationIndex.Breakpoint : LineDecorationIndex.BreakpointDisabled, item);
                    // redraw the text editor
                    base.TextArea.TextView.Redraw();
                }
            }
        }

        /// <summary>
        /// Add or remove a marker to the specified line.
        /// </summary>
        /// <param name="line">The line, where the execution is currently on</param>
        protected void SetStepRunCurrentLine(int line)
        {
            // Removes the old step marker by its owner, stores the new line and draws it with
            // focus. Passing -1 only clears it. The line is zero-based.
            if (_debugTraceLine >= 0)
            {
                _lineFeatures.RemoveByOwner(_debugTraceLineRef);
            }

            _debugTraceLine = line;

            if (_debugTraceLine >= 0)
            {
                SetRunCurrentLine(_debugTraceLine, LineDecorationIndex.DebugStep, true, _debugTraceLineRef);
            }
        }

        /// <summary>
        /// Same as SetStepRunCurrentLine for the execution-line decoration, but without taking
        /// focus, and skipped when line features are missing.
        /// </summary>
        protected void SetExecutionLine(int line)
        {
            if (_currentExecutionLine >= 0 && _lineFeatures != null)
            {
                _lineFeatures.RemoveByOwner(_currentExecutionLineRef);
            }

            _currentExecutionLine = line;

            if (_currentExecutionLine >= 0)
            {
                SetRunCurrentLine(_currentExecutionLine, LineDecorationIndex.CurrentExecutionLine, false, _currentExecutionLineRef);
            }
        }

        /// <summary>
        /// EnsurePositionVisible takes a one-based line, so the zero-based line is increased by
        /// one.
        /// </summary>
        private void SetRunCurrentLine(int line, LineDecorationIndex lineDecorationIndex, bool setFocus, object owner)
        {
            if (_lineFeatures == null) { return; }

            _lineFeatures.SetDecoration(line, lineDecorationIndex, owner);
            this.EnsurePositionVisible(line + 1, 0);
            if (setFocus)
            {
                Focus();
            }
        }

        /// <summary>
        /// With an attached process the event must carry its ID; strict mode also requires the
        /// program name to match DisplayName, ignoring case. Without one, strict mode rejects.
        /// Otherwise a process the controller does not know is accepted only for Error events whose
        /// code is not Continue_to_a_cursor, and a known process is accepted if it runs this
        /// program's module.
        /// </summary>
        private bool IsEventForThisEditor(ProgramStateEvent e, bool strict)
        {
            IRunningProcess runningProcess = RunningProcess;
            Program program = Program;
            if (runningProcess != null)
            {
                return runningProcess.ProcessID == e._processID &&
                       (!strict || string.Compare(e._programName, program.DisplayName, true) == 0);
            }


            if (strict)
            {
                return false;
            }

            runningProcess = Program.Controller.FindProcess(e._processID);
            if (runningProcess == null)
            {
                return (e._programState == ProgramStateEvent.State.Error && e._programError != (int)PC_ERRORS.Continue_to_a_cursor);
            }

            return runningProcess.HasModule(Program.RemoteState);
        }

        private bool IsSameModule(string stepModuleName)
        {
            // Compares with ItemName ignoring case; false when no program is loaded.
            return Program != null && string.Compare(Program.ItemName, stepModuleName, true) == 0;
        }

        /// <summary>
        /// Events not meant for this editor are dropped before the lock. The others are merged:
        /// each call stores the latest event, and only the first call with nothing queued schedules
        /// the dispatcher replay. Example: Paused and then Error for process 5 arrive before the
        /// dispatcher runs; only the Error is replayed, with the overwrite flag set.
        /// </summary>
        private void OnProgramStateChanged(ProgramStateEvent programStateChanged)
        {
            if (!IsEventForThisEditor(programStateChanged, false)) return;
            try
            {
                // Recording and scheduling happen under one lock, so the callback cannot clear the
                // handler field between the null check and the assignment.
                System.Threading.Monitor.Enter(_programStateChangedLock);

                if (_lastProgramStateChangedEvent != null &&
                    programStateChanged._programState == ProgramStateEvent.State.Error &&
                    _lastProgramStateChangedEvent._processID == programStateChanged._processID)
                {
                    _runtimeErrorOverwriteLastEvent = true;
                }
                else
                {
                    _runtimeErrorOverwriteLastEvent = false;
                }

                _lastProgramStateChangedEvent = programStateChanged;

                if (_programStateChangedHandler == null)
                {
                    _programStateChangedHandler = Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            ProgramStateEvent programStateEvent = null;
                            bool runtimeErrorOverwriteLastEvent = false;
                            try
                            {
                                System.Threading.Monitor.Enter(_programStateChangedLock);

                                // The handler field is cleared first, so events arriving after
                                // this point schedule a new replay instead of being lost.
                                _programStateChangedHandler = null;
                                programStateEvent = _lastProgramStateChangedEvent;
                                _lastProgramStateChangedEvent = null;
                                runtimeErrorOverwriteLastEvent = _runtimeErrorOverwriteLastEvent;
                                _runtimeErrorOverwriteLastEvent = false;
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(_programStateChangedLock);
                            }

                            // If nothing is attached, the editor tries to attach to the event's
                            // process. RunningProcess stays null when the controller does not know
                            // that process.
                            IRunningProcess runningProcess = RunningProcess;
                            if (runningProcess == null)
                            {
                                AttachToProcess(programStateEvent._processID);
                                runningProcess = RunningProcess;
                            }

                            switch (programStateEvent._programState)
                            {
                                case ProgramStateEvent.State.Error:
                                    {
                                        // Detaches when the attached process is no longer in an
                                        // error state or is dead. The runtime error is shown only
                                        // for this module, and only if no process is attached or
                                        // the IDs match.
                                        if (runningProcess != null || runtimeErrorOverwriteLastEvent)
                                        {
                                            if (runningProcess != null && (!runningProcess.IsInErrorState || runningProcess.IsDead))
                                                DetachFromProcess();
                                        }

                                        // line features are set before check on module name is done
                                        // since program can be included and execution can jump to other del modules
                                        if (IsSameModule(programStateEvent._programName))
                                        {
                                            if (runningProcess == null || (runningProcess.ProcessID == programStateEvent._processID))
                                                SetRuntimeError(new ProgramError(programStateEvent._programLine, programStateEvent._programErrorMsg, programStateEvent._programError));
                                        }
                                    }
                                    break;

                                case ProgramStateEvent.State.Paused:
                                    {
                                        // A pause clears the error balloon. An attached process
                                        // gets the step marker on the zero-based line, or the
                                        // marker cleared when the pause is in another module, and
                                        // ProcessPaused is raised.
                                        ClearProgramError();
                                        if (runningProcess != null)
                                        {
                                            int executionLine = IsSameModule(programStateEvent._programName) ? programStateEvent._programLine - 1 : -1;
                                            SetStepRunCurrentLine(executionLine);
                                            if (ProcessPaused != null)
                                                ProcessPaused(this, EventArgs.Empty);
                                        }
                                    }
                                    break;

                                case ProgramStateEvent.State.Running:
                                    {
                                        // Running attaches again, a no-op when the process is
                                        // unchanged, and clears the error balloon.
                                        AttachToProcess(programStateEvent._processID);
                                        ClearProgramError();
                                    }
                                    break;

                                case ProgramStateEvent.State.Released:
                                    {
                                        // Released clears the error balloon and, when attached,
                                        // the step marker.
                                        ClearProgramError();
                                        if (runningProcess != null) SetStepRunCurrentLine(-1);
                                    }
                                    break;
                            }
                            // The awaiting-completion message is hidden for every replayed state.
                            HideAwaitingCompletionMessage();

                            // Compares the process attached before the switch with the one
                            // attached now, so ControllerProcessDied fires only on a transition
                            // from attached to detached.
                            if (RunningProcess == null && runningProcess != null && ControllerProcessDied != null)
                            {
                                // This event can only happen when there was a running process before 
                                // but none exists anymore. E.g. code execution completed, 
                                // Kill or Continue_to_a_cursor
                                ControllerProcessDied(this, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                        }
                    }), new object[0]);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_programStateChangedLock);
            }
        }

        /// <summary>
        /// Only stores the flag; subscribing is done by the Enable and Disable methods and by
        /// OnRunningProcessChanging.
        /// </summary>
        public bool HighlightCurrentExecutionLine
        {
            get { return _highlightCurrentExecutionLine; }
            set
            {
                if (_highlightCurrentExecutionLine != value)
                {
                    _highlightCurrentExecutionLine = value;
                    NotifyPropertyChanged("HighlightCurrentExecutionLine");
                }
            }
        }

        /// <summary>
        /// Subscribes to execution-line changes of this module in the attached process. Clearing
        /// the ignore flag under the lock lets UpdateActiveLine pass notifications again. Does
        /// nothing without a process.
        /// </summary>
        public void EnableHighlightCurrentExecutionLine()
        {
            if (RunningProcess != null)
            {
                lock (_lockSubscription)
                {
                    _ignoreNotifications = false;
                    Program.Controller.ExecutionChangeNotifier.SubscribeForExecutionChange(
                        Program.ItemName, RunningProcess.ProcessID, UpdateActiveLine);
                }
            }
        }

        public void DisableHighlightCurrentExecutionLine()
        {
            DisableHighlightCurrentExecutionLine(RunningProcess);
        }

        /// <summary>
        /// The ignore flag is set before unsubscribing, so a notification that is already in flight
        /// is dropped. SetActiveLine with -1 and executing false then queues removal of any
        /// execution-line marker.
        /// </summary>
        private void DisableHighlightCurrentExecutionLine(IRunningProcess process)
        {
            if (process != null)
            {
                lock (_lockSubscription)
                {
                    _ignoreNotifications = true;
                    Program.Controller.ExecutionChangeNotifier.UnsubscribeForExecutionChange(Program.ItemName, process.ProcessID);
                    SetActiveLine(this, -1, null, false);
                }
            }
        }

        /// <summary>
        /// Only when highlighting is on, the subscription moves from the old process to the new
        /// one. A null new process only unsubscribes.
        /// </summary>
        private void OnRunningProcessChanging(IRunningProcess oldProcess, IRunningProcess newProcess)
        {
            if (_highlightCurrentExecutionLine)
            {
                DisableHighlightCurrentExecutionLine(oldProcess);
                if (newProcess != null)
                {
                    lock (_lockSubscription)
                    {
                        _ignoreNotifications = false;
                        Program.Controller.ExecutionChangeNotifier.SubscribeForExecutionChange(
                            Program.ItemName, newProcess.ProcessID, UpdateActiveLine);
                    }
                }
            }
        }

        /// <summary>
        /// Lock shared by subscription changes and UpdateActiveLine, which keeps the ignore flag
        /// and the callbacks consistent.
        /// </summary>
        private object _lockSubscription = new object();
        private bool _ignoreNotifications;

        /// <summary>
        /// Notifier callback; dropped while notifications are ignored.
        /// </summary>
        private void UpdateActiveLine(object sender, int lineNumber, string module, bool executing)
        {
            lock (_lockSubscription)
            {
                if (_ignoreNotifications) return;
                SetActiveLine(sender, lineNumber, module, executing);
            }
        }

        private void SetActiveLine(object sender, int lineNumber, string module, bool executing)
        {
            bool isMyCurrentLine = executing && module == Program.ItemName;

            if (_setLineDispatcherOperation != null)
            {
                if (_setLineDispatcherOperation.Status == DispatcherOperationStatus.Pending && !executing && _runningLine != -1)
                {
                    _setLineDispatcherOperation.Abort();
                }

                // After an abort, the previous operation's status is Aborted, so the update does
                // not count as this editor's line.
                isMyCurrentLine = isMyCurrentLine && (_setLineDispatcherOperation.Status == DispatcherOperationStatus.Completed ||
                                                      _setLineDispatcherOperation.Status == DispatcherOperationStatus.Executing ||
                                                      _setLineDispatcherOperation.Status == DispatcherOperationStatus.Pending);
            }

            if (isMyCurrentLine)
            {
                _runningLine = lineNumber;
                // A pending action will read the new _runningLine itself, so nothing else is
                // queued.
                if (_setLineDispatcherOperation != null && _setLineDispatcherOperation.Status == DispatcherOperationStatus.Pending) return;
            }
            else
            {
                // A line is shown but execution left this module. Resetting to -1 and forcing a
                // dispatch makes the action clear the marker.
                if (_runningLine >= 0)
                {
                    _runningLine = -1;
                    isMyCurrentLine = true;
                }
            }

            _setLineDispatcherOperation = null;

            if (isMyCurrentLine)
            {
                Action action = () =>
                {
                    try
                    {
                        int runningLine = _runningLine;
                        if (Document.LineCount >= runningLine + 1)
                        {
                            SetExecutionLine(runningLine);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                };
                _setLineDispatcherOperation = Dispatcher.BeginInvoke(action);
            }
        }

        private void OnProgramCompileStateChanged(object sender, COMPILEStateEventArgs args)
        {
            // Names are compared ignoring case; events for other programs are ignored.
            if (string.Compare(args.ProgramName, Program?.ItemName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return; // It was not raised for this editor's program.
            }

            // The controller and program are read now, so the deferred sync uses the program the
            // event was for.
            IController controller = Program.Controller;
            Program program = Program;

            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (controller != null)
                {
                    try
                    {
                        // Breakpoint sync runs on the dispatcher; its failures are logged, not
                        // rethrown.
                        controller.SynchBreakpointsWithController(program);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }), new object[0]);
        }

        /// <summary>
        /// Does nothing without a program. A new attach happens only when the ID differs from the
        /// recorded one or the controller now returns another process object. It first detaches,
        /// which clears the step marker and turns off in-text values, and then takes the found
        /// process, possibly null.
        /// </summary>
        public void AttachToProcess(int processID)
        {
            if (Program == null) return;
            IRunningProcess runningProcess = Program.Controller.FindProcess(processID);
            if (processID != _processID || runningProcess != RunningProcess)
            {
                DetachFromProcess();
                IProjectItemRemoteState prs = Program.RemoteState;

                RunningProcess = runningProcess;

                // The step line is used only if the process is in step mode, otherwise -1.
                int line = RunningProcess != null && RunningProcess.InStepMode ? RunningProcess.StepLine : -1;

                if (RunningProcess != null && RunningProcess.StepModule != null && IsSameModule(RunningProcess.StepModule.ItemName))
                {
                    // Updates the layout before the step line is marked and scrolled into view.
                    UpdateLayout();
                    SetStepRunCurrentLine(line);
                }
                else
                {
                    SetStepRunCurrentLine(-1);
                }

                if (RunningProcess != null)
                {
                    // The ID is recorded only when a process was found, so an unknown ID leaves -1
                    // and is looked up again next time.
                    _processID = RunningProcess.ProcessID;
                    // Watches the process for IsDead; DetachFromProcess removes this handler.
                    RunningProcess.PropertyChanged += OnRunningProcessPropertyChanged;

                    if (Properties.EditorSettings.Default.ShowValueInText)
                    {
                        // In-text values depend on the editor setting. Folding sections are
                        // refreshed after they are enabled.
                        Context.EnableShowValuesInText();
                        Context.FoldingProvider.UpdateSections();
                    }
                }
            }
        }

        private void OnRunningProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDead matters. Detaching, hiding the message and raising ControllerProcessDied
            // are deferred to the dispatcher, and their failures are logged.
            if (e.PropertyName == "IsDead")
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        DetachFromProcess();
                        HideAwaitingCompletionMessage();
                        if (ControllerProcessDied != null)
                            ControllerProcessDied(this, null);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                    }
                }), new object[0]);
            }
        }

        /// <summary>
        /// The handler is removed before RunningProcess is cleared. The setter then lets
        /// OnRunningProcessChanging unsubscribe highlighting, and the step marker and recorded ID
        /// are reset. In-text values are switched off even when nothing was attached.
        /// </summary>
        public void DetachFromProcess()
        {
            if (RunningProcess != null)
            {
                RunningProcess.PropertyChanged -= OnRunningProcessPropertyChanged;
                RunningProcess = null;
                SetStepRunCurrentLine(-1);
                _processID = -1;
            }

            if (Context != null)
            {
                Context.DisableShowValuesInText();
            }
        }

        /// <summary>
        /// Builds a state event so the strict IsEventForThisEditor check can compare process ID and
        /// module name. The name is the current module's if given, else the item's. The strict
        /// check reads no other fields, so the Error state and Success code do not affect its
        /// result.
        /// </summary>
        private static ProgramStateEvent DebugCommandToProgramStateEvent(IProjectItemRemoteState prs, ProgramDebugCommandExecutionEventArgs e)
        {
            return new ProgramStateEvent(e.ProcessID, (e.CurrentModule != null ? e.CurrentModule.DisplayName : prs.DisplayName),
                e.CurrentLine, (int)PC_ERRORS.Success, string.Empty, ProgramStateEvent.State.Error, string.Empty);
        }

        private void OnDebugCommandExecution(IProjectItemRemoteState prs, ProgramDebugCommandExecutionEventArgs args)
        {
            // A Run command is also accepted when nothing is attached and it carries no process
            // ID yet (negative), since the process does not exist before the start completes.
            if ((IsEventForThisEditor(DebugCommandToProgramStateEvent(prs, args), true)) ||
                (args.CommandID == DebugProgramCommandID.Run && RunningProcess == null && args.ProcessID < 0))
            {
                // Starting shows the awaiting-completion message and Failed hides it. Other stages
                // are ignored; OnProgramStateChanged and process death also hide the message.
                switch (args.CommandStage)
                {
                    case DebugProgramCommandStage.Starting:
                        {
                            ShowAwaitingCompletionMessage(args.CommandID, args.CurrentLine);
                        }
                        break;

                    case DebugProgramCommandStage.Failed:
                        {
                            HideAwaitingCompletionMessage();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The message object is created once; ShowDelayed receives the command and line.
        /// </summary>
        private void ShowAwaitingCompletionMessage(DebugProgramCommandID cmd, int line)
        {
            if (_awaitingCompletionMessage == null)
            {
                _awaitingCompletionMessage = new AwaitingCompletionMessage(this);
            }
            _awaitingCompletionMessage.ShowDelayed(cmd, line);
        }

        private void HideAwaitingCompletionMessage()
        {
            if (_awaitingCompletionMessage != null)
            {
                _awaitingCompletionMessage.Hide();
            }
        }

        #region IsIncludedByRunningProgram

        /// <summary>
        /// Registered without metadata, so it is false until a binding sets it.
        /// </summary>
        public static readonly DependencyProperty IsIncludedByRunningProgramProperty =
                   DependencyProperty.Register("IsIncludedByRunningProgram", typeof(bool), typeof(ProgramEditor));

        /// <summary>
        /// Pending rebuild of the includer binding; at most one is queued.
        /// </summary>
        private DispatcherOperation _scheduledUpdateIncludedByRunningProgramState;

        public bool IsIncludedByRunningProgram
        {
            get { return (bool)GetValue(IsIncludedByRunningProgramProperty); }
            set { SetValue(IsIncludedByRunningProgramProperty, value); }
        }

        /// <summary>
        /// Makes IsIncludedByRunningProgram true while any program that includes this one is
        /// running. With no includers the binding is cleared. Otherwise existing child bindings are
        /// compared with the current includers: stale ones are dropped, bound ones are kept, and
        /// the rest are added. Example: bound A and B, includers now B and C, gives a new binding
        /// over C and B.
        /// </summary>
        private void UpdateIncludedByRunningProgramState()
        {
            // This is done to test if a program has been compiled and is still actively running within a controller

            if (Program.Project != null)
            {
                //get all cases of this program being included in all other programs
                List<IProjectItem> includedByPrograms = Program.Project.GetIncludersOf(Program.ItemName);

                if (includedByPrograms == null || includedByPrograms.Count == 0)
                {
                    BindingOperations.ClearBinding(this, IsIncludedByRunningProgramProperty);
                    return;
                }

                // remove the bindings for the programs that are no longer includee by this program
                MultiBinding existingBinding = BindingOperations.GetMultiBinding(this, IsIncludedByRunningProgramProperty);
                // The children are copied into a list because a MultiBinding in use cannot be
                // changed; a new one is built instead.
                List<BindingBase> existingBindings = existingBinding != null ? 
                    (new List<BindingBase>(existingBinding.Bindings)) : 
                    (new List<BindingBase>());

                //save the number of bindings from the set of all programs, for comparison later
                var previousBindingCount = existingBindings.Count;

                //clear the binding of any programs that no longer have an include for this program
                for (int i = 0; i < existingBindings.Count; i++)
                {
                    // Only plain Binding children whose source is a project item are checked;
                    // other children are kept.
                    if (existingBindings[i] is Binding bindingRef)
                    {
                        if (bindingRef.Source is IProjectItem p)
                        {
                            if (!includedByPrograms.Contains(p))
                            {
                                // Removes the stale binding and steps i back so the next item is
                                // not skipped.
                                existingBindings.RemoveAt(i--);
                            }
                            else
                            {
                                // Already bound, so it is removed from the list of bindings still
                                // to create.
                                includedByPrograms.Remove(p);
                            }
                        }
                    }
                }

                // if the number of bindings changed, or there are additional programs, 
                // reset the bindings IE make sure all the programs are bound still
                if ((existingBindings.Count != previousBindingCount) || (includedByPrograms.Count > 0))
                {
                    //ensure that we have no programs at all
                    if (existingBindings.Count == 0 && includedByPrograms.Count == 0)
                    {
                        BindingOperations.ClearBinding(this, IsIncludedByRunningProgramProperty);
                    }
                    else
                    {
                        //if the conditon has changed, we need to make sure all the programs are bound
                        MultiBinding binding = new MultiBinding();

                        //Now adding the existing bindings to the new multibinding
                        //If we dont do this, you only ever get one value from a mulitbinding...
                        foreach (IProjectItem p in includedByPrograms)
                        {
                            Binding b = new Binding();
                            // Each includer adds a one-way binding to its RemoteState.IsRunning.
                            b.Path = new PropertyPath("RemoteState.IsRunning");
                            b.Source = p;
                            b.Mode = BindingMode.OneWay;
                            binding.Bindings.Add(b);
                        }
                        binding.Bindings.AddRange(existingBindings);
                        // The converter ORs all child values.
                        binding.Converter = RunningIncludersConverter.Instance;
                        BindingOperations.SetBinding(this, IsIncludedByRunningProgramProperty, binding);
                    }
                }
            }
        }

        /// <summary>
        /// Merges bursts of include changes into one rebuild. The field is cleared after the
        /// rebuild so later changes queue again.
        /// </summary>
        private void ScheduleUpdateIncludedByRunningProgramState()
        {
            if (_scheduledUpdateIncludedByRunningProgramState == null)
            {
                _scheduledUpdateIncludedByRunningProgramState = Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateIncludedByRunningProgramState();
                    _scheduledUpdateIncludedByRunningProgramState = null;
                }), DispatcherPriority.Normal);
            }
        }
        #endregion

        private bool IsFunctionalityEnable(string key)
        {
            // Counts as enabled when there is no app or functionality manager; otherwise the
            // manager decides for the key.
            return (MPSingletons.App == null || MPSingletons.App.FunctionalitiesManager == null || MPSingletons.App.FunctionalitiesManager.IsAvailable(key));
        }

        //If any of the includers are running, then the program is running...
        private class RunningIncludersConverter : IMultiValueConverter
        {
            /// <summary>
            /// Shared instance, created on first use through Instance.
            /// </summary>
            private static RunningIncludersConverter _instance;
            /// <summary>
            /// Returns true if any value is a boxed true. Non-bool values, such as
            /// DependencyProperty.UnsetValue from an unresolved binding, count as false, and no
            /// values gives false.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                foreach (object o in values)
                {
                    if (o is bool && (bool)o)
                    {
                        return Jalvador.BaseLib.BoxedBool.True;
                    }
                }
                return Jalvador.BaseLib.BoxedBool.False;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                // Conversion back is not supported and returns null.
                return null;
            }

            /// <summary>
            /// Returns the shared instance, creating it on the first read.
            /// </summary>
            public static RunningIncludersConverter Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new RunningIncludersConverter();
                    }
                    return _instance;
                }
            }
        }
    }
}
