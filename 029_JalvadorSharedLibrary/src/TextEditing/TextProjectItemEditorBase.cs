/*
 * Base for AvalonEdit editors bound to a TextProjectItemBase. LoadContent pulls the item's source
 * into the editor through ControllerProxy, and SaveProgram writes it back while IsProgramDirty is
 * set. Focus changes queue ControllerProxy.ApplyEdits on the dispatcher, so edits reach the
 * program when the user leaves the editor. The constructor replaces AvalonEdit's own Undo, Redo,
 * Cut, Copy and Paste handlers with wrappers that keep the originals in fields and call them,
 * adding undo grouping, debug-script dumps and a CanEditProgram check. The _noScheduledApplyEdits
 * flag is shared by the focus handlers and ScheduleApplyEdits, so at most one apply is queued at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Documents;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Базовый клас за текстови реактори отварани директно в проект-ориентиран контекст.
    /// </summary>
    public abstract class TextProjectItemEditorBase : TextEditorBase
    {

        /// <summary>
        /// True while no apply-edits callback is waiting on the dispatcher. ScheduleApplyEdits
        /// clears it when queuing, and the queued callback sets it back first thing, so repeated
        /// focus events between the two queue nothing more.
        /// </summary>
        private bool _noScheduledApplyEdits = true;

        private static System.Type s_MyType;

        /// <summary>
        /// Cut, Copy and Paste originals sit in static fields because their replacements are static
        /// methods. The first editor constructed fills them, and later constructors skip those
        /// branches once a field is set.
        /// </summary>
        private static ExecutedRoutedEventHandler _CutExecutedTextAreaHandler;
        private static CanExecuteRoutedEventHandler _CutCanExecute;
        private static ExecutedRoutedEventHandler _CopyExecutedTextAreaHandler;
        private static ExecutedRoutedEventHandler _PasteExecutedTextAreaHandler;
        /// <summary>
        /// Undo and Redo originals are kept per instance because they belong to this editor's own
        /// text area input handler and their replacements are instance methods.
        /// </summary>
        private ExecutedRoutedEventHandler _UndoExecutedTextAreaHandler;
        private CanExecuteRoutedEventHandler _UndoCanExecute;
        private ExecutedRoutedEventHandler _RedoExecutedTextAreaHandler;
        private CanExecuteRoutedEventHandler _RedoCanExecute;
        private bool _disposed;


        public abstract int MaxCharsPerLine { get; }

        public abstract string SplitLongLines(string line, out int lineCount);

        public abstract void ParseProgram();

        /// <summary>
        /// Receives any exception ControllerProxy.ApplyEdits throws inside the dispatcher callback
        /// queued by ScheduleApplyEdits; nothing else catches it there.
        /// </summary>
        public abstract void HandleApplyEditsError(Exception ex);

        #region " Properties "

        public TextProjectItemBase Program { get; protected set; }

        /// <summary>
        /// Raises the change notification only on a real change, so assigning the same value twice
        /// notifies once.
        /// </summary>
        public bool IsProgramDirty
        {
            get
            {
                return _isProgramDirty;
            }
            set
            {
                if (value != _isProgramDirty)
                {
                    _isProgramDirty = value;
                    NotifyPropertyChanged(nameof(IsProgramDirty));
                }
            }
        }

        private bool _isProgramDirty;

        public EditorControllerProxy ControllerProxy
        {
            get
            {
                // Created on first access, bound to this editor, and reused afterwards; the
                // DbgScriptUI setter may be the first caller.
                if (_controllerProxy == null)
                {
                    _controllerProxy = new EditorControllerProxy(this);
                }
                return _controllerProxy;
            }
        }

        private EditorControllerProxy _controllerProxy;

        public DebugScriptUI DbgScriptUI
        {
            get
            {
                return _dbgScriptUI;
            }
            set
            {
                // Each non-null assignment pushes a debug input handler onto the text area. The
                // value is then passed on to ControllerProxy, so both hold the same debug UI.
                if (value != null)
                {
                    TextArea.PushStackedInputHandler(new DebugScriptTextAreaInputHandler(TextArea));
                }
                _dbgScriptUI = value;
                ControllerProxy.DbgScriptUI = _dbgScriptUI;
            }
        }

        private DebugScriptUI _dbgScriptUI;

        #endregion


        #region " Inits "

        static TextProjectItemEditorBase()
        {
            s_MyType = typeof(TextProjectItemEditorBase);
            // Turns line numbers off by default for this type and routes every later change of
            // ShowLineNumbers through OnShowLineNumbersChanged.
            ICSharpCode.AvalonEdit.TextEditor.ShowLineNumbersProperty.OverrideMetadata(typeof(TextProjectItemEditorBase), new FrameworkPropertyMetadata(BoxedBool._false, new PropertyChangedCallback(OnShowLineNumbersChanged)));
        }

        protected TextProjectItemEditorBase(ICSharpCode.AvalonEdit.Editing.TextArea textArea) : base(textArea)
        {
            // Initialization for edit commads
            foreach (CommandBinding _binding in TextArea.CommandBindings)
            {
                // For each of the five edit commands, AvalonEdit's handler is detached from the
                // binding and this class's wrapper is attached; the wrapper calls the detached
                // handler itself.
                if (ReferenceEquals(_binding.Command, ApplicationCommands.Undo) || ReferenceEquals(_binding.Command, ApplicationCommands.Redo) || ReferenceEquals(_binding.Command, ApplicationCommands.Cut) || ReferenceEquals(_binding.Command, ApplicationCommands.Copy) || ReferenceEquals(_binding.Command, ApplicationCommands.Paste))
                {
                    if (ReferenceEquals(_binding.Command, ApplicationCommands.Undo))
                    {
                        // A binding can carry several Executed handlers; the AvalonEdit original
                        // is the one whose delegate target is the text area's active input
                        // handler.
                        object _delegate = EventUtilities.EventToMulticastDelegate("Executed", _binding).GetInvocationList().FirstOrDefault(d => ReferenceEquals(d.Target, TextArea.ActiveInputHandler));
                        _UndoExecutedTextAreaHandler = _delegate as System.Windows.Input.ExecutedRoutedEventHandler;
                        _binding.Executed -= _UndoExecutedTextAreaHandler;
                        _binding.Executed += ExecuteUndo;

                        _delegate = EventUtilities.EventToMulticastDelegate("CanExecute", _binding).GetInvocationList().FirstOrDefault(d => ReferenceEquals(d.Target, TextArea.ActiveInputHandler));
                        _UndoCanExecute = _delegate as System.Windows.Input.CanExecuteRoutedEventHandler;
                        _binding.CanExecute -= _UndoCanExecute;
                        _binding.CanExecute += CanExecuteUndo;
                    }
                    else if (ReferenceEquals(_binding.Command, ApplicationCommands.Redo))
                    {
                        object _delegate = EventUtilities.EventToMulticastDelegate("Executed", _binding).GetInvocationList().FirstOrDefault(d => ReferenceEquals(d.Target, TextArea.ActiveInputHandler));
                        _RedoExecutedTextAreaHandler = _delegate as System.Windows.Input.ExecutedRoutedEventHandler;
                        _binding.Executed -= _RedoExecutedTextAreaHandler;
                        _binding.Executed += ExecuteRedo;

                        _delegate = EventUtilities.EventToMulticastDelegate("CanExecute", _binding).GetInvocationList().FirstOrDefault(d => ReferenceEquals(d.Target, TextArea.ActiveInputHandler));
                        _RedoCanExecute = _delegate as System.Windows.Input.CanExecuteRoutedEventHandler;
                        _binding.CanExecute -= _RedoCanExecute;
                        _binding.CanExecute += CanExecuteRedo;
                    }
                    else if (_CutExecutedTextAreaHandler == null && ReferenceEquals(_binding.Command, ApplicationCommands.Cut))
                    {
                        // AvalonEdit's Cut handler is a static method, so it is the delegate with
                        // no target. The null check on the static field in the branch condition
                        // means only the first editor does this replacement.
                        _CutExecutedTextAreaHandler = EventUtilities.EventToMulticastDelegate("Executed", _binding).GetInvocationList().FirstOrDefault(d => d.Target == null) as ExecutedRoutedEventHandler;
                        _binding.Executed -= _CutExecutedTextAreaHandler;
                        _binding.Executed += OnCut;

                        _CutCanExecute = EventUtilities.EventToMulticastDelegate("CanExecute", _binding).GetInvocationList().FirstOrDefault(d => d.Target == null) as CanExecuteRoutedEventHandler;
                        _binding.CanExecute -= _CutCanExecute;
                        _binding.CanExecute += CanExecuteCut;
                    }
                    else if (_CopyExecutedTextAreaHandler == null && ReferenceEquals(_binding.Command, ApplicationCommands.Copy))
                    {
                        _CopyExecutedTextAreaHandler = EventUtilities.EventToMulticastDelegate("Executed", _binding).GetInvocationList().FirstOrDefault(d => d.Target == null) as ExecutedRoutedEventHandler;
                        _binding.Executed -= _CopyExecutedTextAreaHandler;
                        _binding.Executed += OnCopy;
                    }
                    else if (_PasteExecutedTextAreaHandler == null && ReferenceEquals(_binding.Command, ApplicationCommands.Paste))
                    {
                        _PasteExecutedTextAreaHandler = EventUtilities.EventToMulticastDelegate("Executed", _binding).GetInvocationList().FirstOrDefault(d => d.Target == null) as ExecutedRoutedEventHandler;
                        _binding.Executed -= _PasteExecutedTextAreaHandler;
                        _binding.Executed += OnPaste;
                    }
                }

                // Stops scanning once all seven originals are captured. For later editors the
                // static ones are already set, so the stop depends on finding Undo and Redo.
                if (_UndoExecutedTextAreaHandler != null && _RedoExecutedTextAreaHandler != null && _UndoCanExecute != null && _RedoCanExecute != null && _CutExecutedTextAreaHandler != null && _CopyExecutedTextAreaHandler != null && _PasteExecutedTextAreaHandler != null)
                {
                    break;
                }
            }
        }

        #endregion


        #region " Apply Edits to Program "

        /// <summary>
        /// Schedules the apply edits.
        /// </summary>
        public void ScheduleApplyEdits()
        {
            // Nothing is queued for a read-only editor, when the proxy reports no pending edits,
            // or when a callback is already waiting.
            if (!IsReadOnly && ControllerProxy.HasEdits && _noScheduledApplyEdits)
            {
                _noScheduledApplyEdits = false;

                // # use BeginInvoke instead, because if the context thread is busy by some other stuff
                //   LostKeyboardFocus could have been called BEFORE the rest of the stuff that is actually happing
                //   on the same focus leaving action. It happens - replacing all currewnt text with Ctrl-A and Ctrl-V.
                //   It could be because calls are sent through the dispatcher queue
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Reset before applying, so a failure inside ApplyEdits still lets the
                        // next focus change schedule again.
                        _noScheduledApplyEdits = true;
                        try
                        {
                            // Checked again because edits may have been applied or dropped between
                            // scheduling and this background-priority run.
                            if (ControllerProxy.HasEdits)
                            {
                                ControllerProxy.ApplyEdits();
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleApplyEditsError(ex);
                        }
                    }
                ));
            }
        }

        #endregion


        #region " Loading/Unloading content - load/unload editor document while switching code files or editors "

        /// <summary>
        /// Sets to focus.
        /// </summary>
        public void SetFocus()
        {
            Focus();
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Загрузва текстово съдържание от файл-елемент в проектна редактор.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <exception cref="System.ArgumentException">program</exception>
        public void LoadContent(TextProjectItemBase program)
        {

            // A null program is rejected before any work is handed to the UI context.
            if (program == null)
            {
                throw new ArgumentException("program");
            }

            this.ExecuteInUIContext(delegate
                {
                    // Program is set before loading so OnLoadContent overrides can use it.
                    // IsProgramDirty is cleared last, so the freshly loaded text counts as saved.
                    using (DisableTrackEditChanges(true))
                    {
                        Program = program;
                        string _textContent = program.LoadSourceCode();
                        ControllerProxy.LoadProgramSourceCodeInEditor(_textContent, true, false);
                        OnLoadContent();
                        IsProgramDirty = false;
                    }
                }
            );
        }

        /// <summary>
        /// Called once the program's text is in the editor; editors of special files add their
        /// own set-up here.
        /// </summary>
        protected virtual void OnLoadContent()
        {
        }

        /// <summary>
        /// Called on the UI thread when the content is unloaded.
        /// </summary>
        protected virtual void OnUnloadContent()
        {
        }

        /// <summary>
        /// Unload content.
        /// </summary>
        public void UnloadContent()
        {
            // Without a loaded program there is nothing to unload, so OnUnloadContent is not
            // called.
            if (Program == null)
            {
                return;
            }

            this.ExecuteInUIContext(OnUnloadContent);
        }

        private void OnProgramCodeFileChanged(object sender, TextProjectItemBase p)
        {
            // Reloads when another party changed the file. SaveProgram raises the change with this
            // editor as sender, so an editor's own save does not reload it.
            if (!object.ReferenceEquals(sender, this))
            {
                UnloadContent();
                LoadContent(p);
            }
        }

        #endregion

        #region " Programmatic command use "

        /// <summary>
        /// Finds the word at location.
        /// </summary>
        /// <param name="allowTextInComment">if set to <c>true</c> [allow text in comment].</param>
        /// <param name="location">The location.</param>
        /// <returns>System.String.</returns>
        public abstract string GetWordAtLocation(bool allowTextInComment, ref TextLocation location);
        #endregion

        #region " Find and Replace support "

        /// <summary>
        /// Creates the find replace result.
        /// </summary>
        /// <param name="lineText">The line text.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="posLineStart">The position line start.</param>
        /// <param name="posMatch">The position match.</param>
        /// <param name="matchLength">Length of the match.</param>
        /// <param name="search">The search.</param>
        /// <returns>IFindReplaceResult.</returns>
        public override IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            // The find and replace members below hand the work to Program. With no program they
            // return null, or -1 for ToTextEditorDocumentLine.
            return this.Program?.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
        }

        /// <summary>
        /// Finds the near result match to current position.
        /// </summary>
        /// <param name="presenter">The presenter.</param>
        /// <returns>Tuple&lt;IFindReplaceResult, CodeLabel&gt;.</returns>
        public override Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition(IEditorNavigationItemsPresenter presenter)
        {
            return Program?.FindNearResultMatchToCurrentPosition(presenter);
        }

        /// <summary>
        /// Gets the results for current item.
        /// </summary>
        /// <param name="findReplaceResults">The find replace results.</param>
        /// <returns>IEnumerable&lt;IFindReplaceResult&gt;.</returns>
        public override IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            return Program?.GetResultsForCurrentItem(findReplaceResults);
        }

        /// <summary>
        /// toes the text editor document line.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Int32.</returns>
        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            return Program?.ToTextEditorDocumentLine(result) ?? -1;
        }
        #endregion

        #region " Основни събития "

        /// <summary>
        /// Returns true when there is nothing to save or the save succeeded, and false after a
        /// failure; OnClose cancels closing on false. Source text is written only when dirty.
        /// Metadata is saved for every project-type program, even a clean one. The change event is
        /// raised only if source text was written.
        /// </summary>
        public bool SaveProgram(bool messageOnError = true)
        {
            if (Program == null)
            {
                return true;
            }

            // Read before the try block so the error report can still name the program.
            string _programName = Program?.DisplayName;

            try
            {
                bool _notifyChanged = IsProgramDirty;
                if (IsProgramDirty)
                {
                    string _textContent = ControllerProxy.GetProgramSourceCodeFromEditor();
                    Program.SaveSourceCode(_textContent);
                    IsProgramDirty = false;
                }

                if (Program.Project.IsProject)
                {
                    Program.SaveMetadata();
                }

                if (_notifyChanged)
                {
                    Program.RaiseCodeFileChanged(this);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The failure is always logged; the dialog appears only when messageOnError is
                // true.
                Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.ErrProgramSaveErrorX, ex.Message), ex, LogMessageSystemInfo.None);
                if (messageOnError)
                {
                    MPErrorReport.ReportError(Window.GetWindow(this), string.Format(Localizable.ErrProgramXSave, _programName), ex);
                }
                return false;
            }
        }

        public void OnClose(System.ComponentModel.CancelEventArgs e)
        {
            if (IsProgramDirty)
            {
                // The close is cancelled and the content kept when saving fails.
                if (!SaveProgram(true))
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Reached when the program was clean or saved without error.
            UnloadContent();
        }
        #endregion

        #region " Debug Script "

        private void TextArea_PreviewDrop(object sender, DragEventArgs e)
        {
            // Drags and drops are dumped only while a debug script UI is attached. The dumped
            // editor is the one taken from the MPTextArea's DataContext, not necessarily this
            // instance.
            if (DbgScriptUI == null)
            {
                return;
            }

            if (e.Source is MPTextArea ctlTextArea)
            {
                if (ctlTextArea.DataContext is ITextEditorControl ctlEditor)
                {
                    DbgEditorScript.DumpDrop(ctlEditor.TextEditor);
                }
            }
        }

        private void TextArea_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (DbgScriptUI == null)
            {
                return;
            }

            if (e.Source is MPTextArea ctlTextArea)
            {
                if (ctlTextArea.DataContext is ITextEditorControl ctlEditor)
                {
                    DbgEditorScript.DumpDrag(ctlEditor.TextEditor);
                }
            }
        }
        #endregion

        private static bool CanEditProgram(TextProjectItemEditorBase editor)
        {
            // Editing needs a loaded program and an editor that is not read-only. The program must
            // also have either no remote state or one that is not running and is editable. Because
            // && binds tighter than ||, a null RemoteState alone satisfies the middle test.
            return editor?.Program != null && (editor.Program.RemoteState == null || !editor.Program.RemoteState.IsRunning && editor.Program.RemoteState.IsEditable) && editor?.IsReadOnly == false;
        }

        #region " Cut, Copy, Paste "

        /// <summary>
        /// The current state is pushed and the cut is done inside one undo group, so a single Undo
        /// reverses both. When the source is not an editor's text area, the original handler still
        /// runs, without grouping.
        /// </summary>
        private static void OnCut(object sender, ExecutedRoutedEventArgs e)
        {
            TextProjectItemEditorBase _editor = GetTextEditor(e.Source);
            if (_editor != null)
            {
                if (_editor?.DbgScriptUI != null)
                {
                    DbgEditorScript.DumpCut(_editor);
                }
                _editor.Document?.UndoStack?.StartUndoGroup();
                _editor.PushStateToUndoStack();
            }

            _CutExecutedTextAreaHandler(sender, e);

            if (_editor != null)
            {
                _editor.Document?.UndoStack?.EndUndoGroup();
            }
        }

        private static void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            // AvalonEdit's own check runs first; this wrapper only narrows a true result and never
            // turns false into true.
            _CutCanExecute?.Invoke(sender, e);
            if (e.CanExecute)
            {
                TextProjectItemEditorBase _editor = GetTextEditor(e.Source);
                if (_editor != null)
                {
                    e.CanExecute = CanEditProgram(_editor);
                }
            }
        }

        private static void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy changes no text, so only the debug dump is added and no undo group is opened.
            TextProjectItemEditorBase _editor = GetDbgScriptUITextEditor(e.Source);
            if (_editor != null)
            {
                DbgEditorScript.DumpCopy(_editor);
            }

            _CopyExecutedTextAreaHandler(sender, e);
        }

        private static void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same grouping as OnCut, so the pasted text and the pushed state undo
            // together.
            TextProjectItemEditorBase _editor = GetTextEditor(e.Source);
            if (_editor != null)
            {
                if (_editor?.DbgScriptUI != null)
                {
                    DbgEditorScript.DumpPaste(_editor);
                }
                _editor.Document?.UndoStack?.StartUndoGroup();
                _editor.PushStateToUndoStack();
            }

            _PasteExecutedTextAreaHandler(sender, e);

            if (_editor != null)
            {
                _editor.Document?.UndoStack?.EndUndoGroup();
            }
        }

        private static TextProjectItemEditorBase GetTextEditor(object obj)
        {
            // Null unless the source is an MPTextArea whose DataContext is an ITextEditorControl.
            return (obj as MPTextArea)?.DataContext is ITextEditorControl _control ? _control.TextEditor : null;
        }

        private static TextProjectItemEditorBase GetDbgScriptUITextEditor(object obj)
        {
            TextProjectItemEditorBase _editor = GetTextEditor(obj);
            return _editor?.DbgScriptUI != null ? _editor : null;
        }
        #endregion

        #region " Undo, Redo "

        /// <summary>
        /// True only while the original Undo or Redo handler runs inside ExecuteUndo or
        /// ExecuteRedo.
        /// </summary>
        public bool IsInUndoRedo { get; private set; }

        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            _UndoCanExecute?.Invoke(sender, e);
            // Falls back to this editor when the event source does not resolve to one.
            e.CanExecute = e.CanExecute && CanEditProgram(GetTextEditor(e.Source) ?? this);
        }

        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (DbgScriptUI != null)
            {
                DbgEditorScript.DumpUndo(this);
            }
            // The previous value is restored in finally, so a nested call or an exception leaves
            // the flag as it was.
            bool _save = IsInUndoRedo;
            try
            {
                IsInUndoRedo = true;
                _UndoExecutedTextAreaHandler(sender, e);
            }
            finally
            {
                IsInUndoRedo = _save;
            }
            // Runs after the flag is restored, so ApplyEditsOnLineCountChanged sees IsInUndoRedo
            // as it was before the undo.
            ControllerProxy.ApplyEditsOnLineCountChanged();
        }

        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            _RedoCanExecute?.Invoke(sender, e);
            e.CanExecute = e.CanExecute && CanEditProgram(GetTextEditor(e.Source) ?? this);
        }

        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (DbgScriptUI != null)
            {
                DbgEditorScript.DumpRedo(this);
            }
            bool _save = IsInUndoRedo;
            try
            {
                IsInUndoRedo = true;
                _RedoExecutedTextAreaHandler(sender, e);
            }
            finally
            {
                IsInUndoRedo = _save;
            }
            // As after Undo, line-count-driven applying of edits runs only once the redo handler
            // has returned.
            ControllerProxy.ApplyEditsOnLineCountChanged();
        }

        // # check if the new focus window will generate an apply edits
        private bool CheckWndGeneratesApply(Window w)
        {
            // Focus moving to a completion window does not trigger applying edits. A null window
            // is not a completion window, so it does trigger.
            return !(w is CompletionWindowBase);
        }
        #endregion

        protected override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The listener is one-shot: it removes itself from the element that lost focus, then
            // schedules applying edits.
            if (managerType == typeof(EditorWeakEventManager.LostKeyboardFocus))
            {
                if (sender is UIElement _ui)
                {
                    WeakEventManagerT<EditorWeakEventManager.LostKeyboardFocus, UIElement>.RemoveListener(_ui, this);
                }
                ScheduleApplyEdits();
                return true;
            }
            else
            {
                return base.ReceiveWeakEvent(managerType, sender, e);
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Skipped while an apply is already queued, so no listener is added in that case.
            if (_noScheduledApplyEdits)
            {
                bool _apply = true;
                // If focus moves into another window, the editor listens for that window losing
                // focus; otherwise it listens on the newly focused element. Removing before adding
                // keeps a single registration, and ReceiveWeakEvent schedules again when that
                // later focus loss happens.
                if (e.NewFocus is UIElement _ui)
                {
                    Window _wnd = Window.GetWindow(_ui);
                    _apply = CheckWndGeneratesApply(_wnd);
                    if (_apply)
                    {
                        if (!ReferenceEquals(_wnd, Window.GetWindow(this)) && _wnd != null)
                        {
                            WeakEventManagerT<EditorWeakEventManager.LostKeyboardFocus, UIElement>.RemoveListener(_wnd, this);
                            WeakEventManagerT<EditorWeakEventManager.LostKeyboardFocus, UIElement>.AddListener(_wnd, this);
                        }
                        else
                        {
                            WeakEventManagerT<EditorWeakEventManager.LostKeyboardFocus, UIElement>.RemoveListener(_ui, this);
                            WeakEventManagerT<EditorWeakEventManager.LostKeyboardFocus, UIElement>.AddListener(_ui, this);
                        }
                    }
                }

                // An apply is also scheduled right away, unless focus went to a completion window.
                // Focus leaving to nothing (NewFocus null) schedules too.
                if (_apply)
                {
                    ScheduleApplyEdits();
                }
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Regaining focus schedules an apply as well, except when focus comes back from a
            // completion window.
            bool _apply = true;
            if (e.OldFocus is UIElement _ui)
            {
                _apply = CheckWndGeneratesApply(Window.GetWindow(_ui));
            }
            if (_apply)
            {
                ScheduleApplyEdits();
            }
        }

        private static void OnShowLineNumbersChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObservableCollection<UIElement> _margins = ((ICSharpCode.AvalonEdit.TextEditor)d).TextArea.LeftMargins;
            // Only switching line numbers on is handled, and only the first LineNumberMargin found
            // gets NumberOffset -1.
            if ((bool)e.NewValue)
            {
                //  patch for making the index of the line number margin consistent across all Jalvador
                //  realistically we don't need to insert a LineNumbersMargin to the LeftMargin collection
                //  because it's being inserted by AvalonEdit code - all we need to do is to modify the index position
                //  this hack helps to prevent the insertion of one more LineNumbersMargin (that would lead to app crash)
                for (int i = 0; i < _margins.Count; i++)
                {
                    if (_margins[i] is LineNumberMargin)
                    {
                        (_margins[i] as LineNumberMargin).NumberOffset = -1;
                        break;
                    }
                }
            }
        }

        #region " Bookmarks "

        /// <summary>
        /// Program must be loaded, since both bookmark methods read Program.Bookmarks directly.
        /// </summary>
        public void ToggleBookmark(int line)
        {
            Program.Bookmarks.ToggleAtLine(line);
        }

        public void GotoBookmark(System.Windows.Documents.LogicalDirection dir)
        {
            int _line = TextArea.Caret.Line - 1;
            int _modline = _line;

            foreach (Bookmark _b in Program.Bookmarks)
            {
                if (_b.Line == _line && dir != System.Windows.Documents.LogicalDirection.Forward)
                {
                    break;
                }
                if (_b.Line > _line)
                {
                    if (dir != System.Windows.Documents.LogicalDirection.Forward)
                    {
                        break;
                    }
                    else
                    {
                        _modline = _b.Line;
                        break;
                    }
                }
                _modline = _b.Line;
            }
            // When the walk ends on the starting line, the caret stays where it is.
            if (_modline != _line)
            {
                GotoPosition(new CaretPos() { Line = _modline, Column = 0 }, null);
            }
        }

        private void OnBookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes raised with this editor as sender are ignored.
            if (ReferenceEquals(sender, this))
            {
                return;
            }

            // An add decorates each new bookmark's line, a removal drops the decorations owned by
            // the removed bookmark, and Reset clears every bookmark decoration. Other actions
            // change nothing, but the view is still redrawn after the switch.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        foreach (Bookmark _newItem in e.NewItems)
                        {
                            _lineFeatures.SetDecoration(_newItem.Line, LineDecorationIndex.Bookmark, _newItem, false);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        foreach (Bookmark _oldItem in e.OldItems)
                        {
                            _lineFeatures.RemoveByOwner(_oldItem);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        _lineFeatures.RemoveAllDecorations(LineDecorationIndex.Bookmark);
                        break;
                    }
            }
            TextArea.TextView.Redraw();
        }
        #endregion

        #region " Misc "

        /// <summary>
        /// Uses Program's scopes when a program is loaded, otherwise the base class's.
        /// </summary>
        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes => Program?.SupportedContentScopes ?? base.SupportedContentScopes;

        public override string PrintTitle => Program.ItemName;

        protected override int DocToEditorLineNumber(int docLineNumber)
        {
            return docLineNumber - 1;
        }
        #endregion
    }

}
