/*
 * Keeps a remote controller's copy of a program's source in step with an AvalonEdit document, one
 * line at a time. Acting as a line tracker and listening to text and caret events, it records
 * inserted, removed and changed lines and whole-document rebuilds in an EditAccumulator, which the
 * colorizer also reads to tint edited lines. ApplyEdits drains that queue inside a cancelable UI
 * operation. It sends insert, replace and delete commands through the controller's command queue,
 * or to an in-memory list in debug dummy mode. It then writes the controller's returned text,
 * split long lines and indentation back into the editor while edit tracking is switched off. A
 * busy flag and two reschedule flags turn overlapping requests into one later run instead of
 * nested transfers.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Pelrorix.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Besides the events hooked in the constructor, the document calls this class's ILineTracker
    /// members directly on every line insert, removal, length change or rebuild.
    /// </summary>
    public class EditorControllerProxy : ILineTracker, IDisposable
    {
        #region [Variables]

        /// <summary>
        /// The editor whose document is mirrored; Dispose sets it to null, which is why several
        /// handlers use null-conditional access.
        /// </summary>
        protected TextProjectItemEditorBase _editor;
        /// <summary>
        /// Queue of pending line edits, in the order the document reported them; ApplyEdits
        /// consumes it from the front, and the colorizer is built over the same instance.
        /// </summary>
        protected EditAccumulator _edits = new EditAccumulator();
        protected EditedLineColorizer _colorizer;
        TextLimitBackgroundDecorator _textLimitDecorator;
        LineLengthExceededMessage _lineLengthExceededMsg;
        /// <summary>
        /// True while ApplyEdits is running; a second call in that window does not transfer
        /// anything and may only ask for a rerun.
        /// </summary>
        bool _applyingEdits;
        // flag that is set when currently applying edits to the controller, but other edits arrived
        // and new edits should be applied after current operation is finished.
        bool _rescheduleApplyEditsOnCompletion;
        // disables reschedule of edits until cancel or timeout
        bool _rescheduleApplyEditsDisabled = false;

        /// <summary>
        /// Last caret column and zero-based line seen by the caret handler, used to ignore repeated
        /// notifications for the same position.
        /// </summary>
        int _lastCaretX = -1;
        int _lastCaretY = -1;
        /// <summary>
        /// Line count before the latest bulk document update; it stays at int.MinValue until Reset
        /// takes a real value, and RebuildDocument compares against it.
        /// </summary>
        int _lastLineCount = int.MinValue;

        /// <summary>
        /// Used in three ways: more than this many pending Add/Change edits are collapsed into one
        /// whole-document transfer, a DocumentReplace whose split source string is longer than this
        /// value is sent as a full transfer, and the caret handler uses it as a column margin
        /// before the line limit.
        /// </summary>
        const int MAX_LINE_COUNT_PER_LINE_TRANSFER = 10;
        /// <summary>
        /// Line ending appended by PrepareSourceCodeFromEditor and stripped again by RemoveLastEOL.
        /// </summary>
        const string EOL = "\r\n";

        byte[] terminator = new byte[] { 0xAA };

        /// <summary>
        /// Debugging helper that allows the editor to work against a dummy controller
        /// instead of the real one.
        /// </summary>
        public DebugScriptUI DbgScriptUI { get; set; }

        #endregion [Variables]

        #region [Events]

        public event EventHandler EditsApplied;

        #endregion [Events]

        /// <summary>
        /// Reset runs before any handler is attached, so the first callbacks already see a cleared
        /// queue and a valid line-count snapshot.
        /// </summary>
        public EditorControllerProxy(TextProjectItemEditorBase editor)
        {
            _editor = editor;
            // reset the number of caret position
            Reset();
            // hook-up necessary events
            _editor.Document.TextChanged += DocumentTextChangedHandler;
            // Captures the line count at the start of a grouped update, so RebuildDocument can
            // tell whether a one-line document was one line before the rebuild too.
            _editor.Document.UpdateStarted += (s, a) => _lastLineCount = _editor.LineCount;
            _editor.TextArea.Caret.PositionChanged += CaretPositionChangedHandler;
            // add tracker to line changes
            _editor.Document.LineTrackers.Add(this);
            // add renderer of changes on line level
            _colorizer = new EditedLineColorizer(_edits);
            // Inserted at index 0 so edited-line coloring runs ahead of the transformers already
            // registered on the view.
            _editor.TextArea.TextView.LineTransformers.Insert(0, _colorizer);
            // The limit background is only drawn when a per-line character limit is configured;
            // otherwise the decorator stays null and the caret handler skips its alert logic.
            if (_editor.MaxCharsPerLine > 0)
            {
                _textLimitDecorator = new TextLimitBackgroundDecorator(_editor.MaxCharsPerLine);
                editor.TextArea.TextView.BackgroundRenderers.Add(_textLimitDecorator);
            }
        }

        #region [Dispose]

        /// <summary>
        /// Unhooks the handlers, tracker and renderers added by the constructor, then drops the
        /// editor reference, so a second call does nothing more than clear the decorator field.
        /// </summary>
        public void Dispose()
        {
            if (_editor != null)
            {
                _editor.Document.TextChanged -= this.DocumentTextChangedHandler;
                _editor.TextArea.Caret.PositionChanged -= this.CaretPositionChangedHandler;
                _editor.Document.LineTrackers.Remove(this);
                _editor.TextArea.TextView.LineTransformers.Remove(_colorizer);
                if (_textLimitDecorator != null) _editor.TextArea.TextView.BackgroundRenderers.Remove(_textLimitDecorator);
                _editor = null;
            }
            _textLimitDecorator = null;
        }

        #endregion [Dispose]

        #region [Control Edits Applying]

        /// <summary>
        /// Method called by editor to check if it can apply edits to controller
        /// ... for example due to change in line count (as in adding, removing line or rebuild document).
        /// 
        /// It depends on TrackEditChanges Property
        /// </summary>
        public void ApplyEditsOnLineCountChanged()
        {
            // Only a pending change in line count triggers an immediate transfer here; plain
            // in-line changes wait for the caret to leave the line.
            if (_editor.TrackEditChanges && !_edits.IsEmpty && _edits.LineCountChanged)
            {
                ApplyEdits();
            }
        }

        /// <summary>
        /// Null-conditional access makes this false instead of throwing when the accumulator or its
        /// list is missing.
        /// </summary>
        public bool HasEdits { get { return _edits?.Edits?.Count > 0; } }

        /// <summary>
        /// Apply edits reported by editor
        /// to the connected controller device
        /// </summary>
        /// <exception cref="ApplyEditsException">
        /// An error has occured while trying to apply edits reported in the editor
        /// to the connected DSP controller.
        /// 
        /// Check the Error property for more information.
        /// 
        /// After catching the exception edits to the editor can not be applied again
        /// as this method will simply return without applying edits.  This is the reason that
        /// the source code in the editor must be re-loaded from the controller to retain
        /// synchronization.
        /// </exception>
        public void ApplyEdits()
        {
            // Pending edits cannot be sent from a read-only editor; the check comes before any
            // flag or queue is touched, so the edits stay queued after the exception.
            if (HasEdits)
            {
                if (_editor?.IsReadOnly ?? false)
                {
                    throw new InvalidOperationException(Localizable.StrEditorIsInReadOnlyState);
                }
            }

            // Any earlier rerun request is consumed by this call; only the reentrancy and
            // undo/redo paths below set the flag again.
            _rescheduleApplyEditsOnCompletion = false;

            if (!HasEdits) return;

            // During undo or redo nothing is sent and the queue is kept. Only a pending
            // whole-document replacement asks for a later run, either after the current transfer
            // ends or through the editor's delayed scheduler.
            if (_editor.IsInUndoRedo)
            {
                if (_edits.Edits.Any(ed => ed._type == EditAccumulator.EditType.DocumentReplace))
                {
                    if (_applyingEdits)
                    {
                        // too many changes done at once ... we don't believe that we can recover reliabily from this state
                        // (to keep the number of lines in the editor matching the controller in every state)
                        // we reschedule Apply edits and wait until current operation is done
                        _rescheduleApplyEditsOnCompletion = true;
                    }
                    else
                    {
                        // schedule reload after some time to swallow changes caused by continuing a group of changes made by user
                        _editor.ScheduleApplyEdits();
                    }
                }
                return;
            }

            // notify OnIdle to wait for results
            if (_applyingEdits)
            {
                // reschedule only if not disabled (reschedule is already postponed to next idle state of application)
                if (!_rescheduleApplyEditsDisabled) _rescheduleApplyEditsOnCompletion = true;
                return;
            }

            // Without a controller, or with one that is not synchronized, there is nothing to
            // mirror to, so pending edits are thrown away rather than sent later against a
            // different state.
            IController controller = _editor.Program?.RemoteState?.Controller;

            if (controller == null)
            {
                _edits.Reset();
                return;
            }

            // check if the controller has this project item synchronized
            if (DbgScriptUI == null || DbgScriptUI.UseRealControllerObject)
            {
                if (!controller.IsSynchronized)
                {
                    _edits.Reset();
                    return;
                }
            }

            // at first invalidate the state of the controller so that it will be reloaded from it later
            // due to a fact that some compilation data may be changed by editing
            if (_editor.Program.RemoteState != null)
                _editor.Program.RemoteState.InvalidateCompiledState();
            // when auto-tab settings are activated call editor to update 
            ApplyIndentOnEdits();
            CommandQueue commandQueue = controller.CommandQueue;
            // Remembers the keyboard focus, because dialogs and progress UI shown during the
            // transfer can move it; the finally block restores it.
            var wasOver = Keyboard.FocusedElement;
            try
            {
                _applyingEdits = true;
                // changes in the file after edits
                var changes = new List<ChangedLine>();
                // Lines that SplitLongLines broke into several lines, collected during the loop
                // and written into the editor only after the controller transfer completes.
                List<LongLine> longLines = null;
                try
                {
                    CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        bool requestedSourceCodeReload = false;
                        // Collapses a large batch into one whole-document transfer when every
                        // entry is an Add or Change. For example, 12 Change entries give cnt = 12,
                        // which is at least 10, so the list becomes a single DocumentReplace. One
                        // Remove among them sets cnt to -1 and keeps the per-line path.
                        if (this._edits.Edits.Count > MAX_LINE_COUNT_PER_LINE_TRANSFER)
                        {
                            // count only add and change ... we don't want to optimize if there remove or copyall .. we don't handle that for now
                            int cnt = 0;
                            for (int i = 0; i < this._edits.Edits.Count; i++)
                            {
                                if (this._edits.Edits[i]._type == EditAccumulator.EditType.Add || this._edits.Edits[i]._type == EditAccumulator.EditType.Change)
                                {
                                    cnt++;
                                }
                                else
                                {
                                    cnt = -1;   // force fallback to old path
                                    break;
                                }
                            }
                            if (cnt >= MAX_LINE_COUNT_PER_LINE_TRANSFER)
                            {
                                // convert _edits to one EditType.CopyAll
                                this._edits.Edits.Clear();
                                this._edits.Edits.Add(new EditAccumulator.EditEntry(EditAccumulator.EditType.DocumentReplace, -1));
                                // Marks that this DocumentReplace came from the collapse above;
                                // the reload later keeps the editor's undo state instead of
                                // clearing it.
                                requestedSourceCodeReload = true;
                            }
                        }
                        string lineTextOut = String.Empty;
                        string lineText;
                        // Entries are taken from the front one at a time and removed only after
                        // they are handled, so a cancel or exception leaves the unprocessed tail
                        // in the queue.
                        while (this._edits.Edits.Count > 0)
                        {
                            if (oc.Cancel) throw new OperationCanceledException();
                            // disable reschedule of _applyEdits ... could cause that the actual thread to wait forever
                            try
                            {
                                // UpdateUI lets the UI process input, which can re-enter
                                // ApplyEdits; the flag stops such a call from requesting a rerun
                                // while this thread is still busy.
                                _rescheduleApplyEditsDisabled = true;
                                CancelableOperation.UpdateUI();
                            }
                            finally
                            {
                                _rescheduleApplyEditsDisabled = false;
                            }
                            var edit = this._edits.Edits[0];
                            bool copyComment = true;

                            switch (edit._type)
                            {
                                case EditAccumulator.EditType.Change:
                                case EditAccumulator.EditType.Add:
                                    // An entry pointing past the end of the document refers to a
                                    // line that no longer exists, so it is dropped without
                                    // contacting the controller.
                                    if (edit._lineEditor >= _editor.Document.LineCount)
                                    {
                                        this._edits.Edits.RemoveAt(0);
                                        continue;
                                    }

                                    {
                                        bool isAdd = (edit._type == EditAccumulator.EditType.Add);
                                        // An insert shifts every following line, so listeners are
                                        // told the line count grew by one at this index before the
                                        // controller is changed.
                                        if (isAdd) _editor.Program.RaiseLineCountChanged(edit._lineEditor, 1);
                                        // The text is read from _a when that is non-negative,
                                        // otherwise from _lineEditor; lineTextOut starts as the
                                        // same text in case the controller call does not replace
                                        // it.
                                        lineText = lineTextOut = _editor.GetTextLine((edit._a >= 0) ? edit._a : edit._lineEditor);

                                        // split long lines and change the semantic of the edit
                                        int numberOfLines;
                                        string splitedLines = _editor.SplitLongLines(lineText, out numberOfLines);

                                        // The line did not fit the per-line limit. For a Change,
                                        // leaving the switch skips the controller call, and the
                                        // split text is written into the editor after the loop.
                                        // For an Add, an empty line is still sent so the
                                        // controller's line count matches, and no ChangedLine is
                                        // recorded for it.
                                        if (numberOfLines > 1)
                                        {
                                            if (longLines == null) longLines = new List<LongLine>();

                                            longLines.Add(new LongLine(edit._lineEditor, numberOfLines, splitedLines));
                                            if (!isAdd)
                                            {
                                                // we need add the remaining lines
                                                break;  // exit of the inner switch statement
                                            }
                                            else
                                            {
                                                // we can make change on the line but we must not modify the editor or FLWBLC table
                                                lineText = "";
                                                copyComment = false;
                                            }
                                        }
                                        // The real controller is used unless a debug UI is
                                        // attached and has asked for the dummy list instead.
                                        if (DbgScriptUI == null || DbgScriptUI.UseRealControllerObject)
                                        {
                                            try
                                            {
                                                if (isAdd)
                                                {
                                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c2 =>
                                                    {
                                                        CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrInsertingLine_0_, edit._lineEditor), MessageDisplayTarget.StatusBar);
                                                        // Runs on a worker thread with its own
                                                        // communications context; a false result is turned
                                                        // into an ApplyEditsException that carries the
                                                        // controller error and the failing line.
                                                        if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, edit._lineEditor, lineText, out lineTextOut, c2))
                                                            throw new ApplyEditsException(c2.Error, edit._lineEditor);
                                                    }, new SimpleCommunicationsContext(), 1500);
                                                }
                                                else
                                                {
                                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c2 =>
                                                    {
                                                        CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrReplacingLine_0_, edit._lineEditor), MessageDisplayTarget.StatusBar);
                                                        if (!EDPROG.ExecuteReplaceLine(commandQueue, _editor.Program.ItemName, edit._lineEditor, lineText, out lineTextOut, c2))
                                                            throw new ApplyEditsException(c2.Error, edit._lineEditor);
                                                    }, new SimpleCommunicationsContext(), 1500);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Fix limited syntax check
                                                // for some reason the EDPROG.ExecuteReplaceLine will return false
                                                lineTextOut = lineText;
                                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                                throw;
                                            }
                                        }
                                        else
                                        {
                                            // In dummy mode, the debug UI produces the "returned"
                                            // text and the same insert or replace is mirrored into
                                            // its in-memory program list.
                                            lineTextOut = DbgScriptUI.DummyChangeLine(lineText);

                                            if (isAdd)
                                                DbgScriptUI.DbgDummyModeControllerProgramCode.Insert(edit._lineEditor, lineTextOut);
                                            else                                                 
                                                DbgScriptUI.DbgDummyModeControllerProgramCode[edit._lineEditor] = lineTextOut;
                                        }
                                        // The controller may return the line in a different form,
                                        // so its returned text is kept for writing back into the
                                        // editor after the loop. An empty reply to non-empty text
                                        // falls back to the text that was sent.
                                        if (copyComment)
                                        {
                                            // remember the change to be applied on editor after we go out of the loop
                                            int lineNumber = (edit._a < 0) ? edit._lineEditor : edit._a;
                                            if (lineTextOut.Length == 0 && lineText.Length != 0)
                                                changes.Add(new ChangedLine(lineNumber, lineText));
                                            else
                                                changes.Add(new ChangedLine(lineNumber, lineTextOut));
                                        }
                                    }
                                    break;
                                case EditAccumulator.EditType.Remove:
                                    int deletedLineCount = 1;
                                    while (deletedLineCount < _edits.Edits.Count && _edits.Edits[1]._type == EditAccumulator.EditType.Remove && _edits.Edits[0]._lineEditor == _edits.Edits[1]._lineEditor)
                                    {
                                        deletedLineCount++;
                                        _edits.Edits.RemoveAt(0);
                                    }
                                    // Listeners learn of the shrink before the controller command
                                    // runs, matching the order used for inserts.
                                    _editor.Program.RaiseLineCountChanged(edit._lineEditor, 0 - deletedLineCount);

                                    if (DbgScriptUI == null || DbgScriptUI.UseRealControllerObject)
                                    {
                                        try
                                        {
                                            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c2 =>
                                            {
                                                CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrDeletingLines, edit._lineEditor), MessageDisplayTarget.StatusBar);
                                                // Both bounds are inclusive line indexes, so
                                                // deletedLineCount 1 deletes only edit._lineEditor.
                                                if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, edit._lineEditor, edit._lineEditor + deletedLineCount - 1, c2))
                                                    throw new ApplyEditsException(c2.Error, edit._lineEditor);
                                            }, new SimpleCommunicationsContext(), 1500);
                                        }
                                        catch (Exception)
                                        {
                                            throw;
                                        }
                                    }
                                    else
                                    {
                                        DbgScriptUI.DbgDummyModeControllerProgramCode.RemoveRange(edit._lineEditor, (edit._lineEditor + deletedLineCount) - edit._lineEditor);
                                    }
                                    break;
                                // A whole-document replacement makes earlier per-line results
                                // pointless, so collected changes and pending long lines are
                                // dropped and the full, split source is stored in the program item
                                // before one of three transfer paths is chosen.
                                case EditAccumulator.EditType.DocumentReplace:
                                    // resent all the changes until controller called us again
                                    changes.Clear();
                                    if (longLines != null) longLines.Clear();
                                    {
                                        int numberOfLines;
                                        string splitedLines = _editor.SplitLongLines(PrepareSourceCodeFromEditor(), out numberOfLines);
                                        _editor.Program.ReplaceSourceCode(splitedLines);
                                        _editor.Program.RaiseCodeFileChanged(_editor);
                                        // In dummy mode the editor is reloaded from the program
                                        // item with tracking off, and the dummy controller list is
                                        // rebuilt from the resulting editor text.
                                        if (DbgScriptUI != null && !DbgScriptUI.UseRealControllerObject)
                                        {
                                            using (_editor.DisableTrackEditChanges(false))
                                            {
                                                _editor.TrackEditChanges = false;

                                                string programSourceCode = _editor.Program.LoadSourceCode();
                                                LoadProgramSourceCodeInEditor(programSourceCode, false, true);
                                                _editor.IsProgramDirty = false;
                                                DbgScriptUI.DbgDummyModeControllerProgramCode = _editor.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
                                            }
                                        }
                                        else if (numberOfLines > 1 || splitedLines.Length > MAX_LINE_COUNT_PER_LINE_TRANSFER)
                                        {
                                            // signal that we want to reload all sources to the editor ... it will see that we have no edits
                                            using (_editor.DisableTrackEditChanges(false))
                                            {
                                                // Large or split sources go through a full transfer
                                                // that syncs back. On success the editor is reloaded
                                                // from the program's stored source, with tracking
                                                // off and the document left unmodified.
                                                TransferToControllerContext tc = new TransferToControllerContext(TransferToControllerFlags.SyncBack);
                                                if (!controller.TransferToController(_editor.Program, tc))
                                                {
                                                    Logger.LogMessage(LogMessageType.Error, tc.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, _editor.Program.ItemName));
                                                    // delete doctument in controller
                                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c => {
                                                        if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
                                                            throw new ApplyEditsException(c.Error, 0);
                                                    }, new SimpleCommunicationsContext(), 1500);
                                                    // insert truncated lines back, the truncated lines will be detected during ChangedLines
                                                    for (int i = 0; i < numberOfLines - 1; i++)
                                                        this._edits.Edits.Insert(i + 1, new EditAccumulator.EditEntry(EditAccumulator.EditType.Add, i));
                                                    this._edits.UpdateState();
                                                    // Don't delete text in editor, just update colors ... so the line will be displayed in Orange
                                                    _editor.Dispatcher.BeginInvoke(new Action(() => { _editor.TextArea.TextView.Redraw(); }));
                                                    // This break leaves the switch, so ParseProgram is
                                                    // skipped, and the RemoveAt after the switch drops
                                                    // the DocumentReplace, leaving the queued Adds next.
                                                    break;
                                                }
                                                else
                                                {
                                                    _editor.TrackEditChanges = false;

                                                    // don't reset undo if "true" becasause we are in undo/redo operation in this case
                                                    using (requestedSourceCodeReload ? _editor.KeepState() : null)
                                                    {
                                                        string programSourceCode = _editor.Program.LoadSourceCode();
                                                        LoadProgramSourceCodeInEditor(programSourceCode, false, !requestedSourceCodeReload);
                                                    }
                                                    // reload code and set it as not modified 
                                                    _editor.IsProgramDirty = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            string lineToInsert = splitedLines.Trim('\r', '\n');
                                            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c =>
                                            {
                                                CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrClearingProgram_0_, _editor.Program.DisplayName));
                                                if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
                                                    throw new ApplyEditsException(c.Error, 0);
                                                CancelableOperation.Progress.LogMessage(Localizable.StrInsertingLine);
                                                if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, 0, lineToInsert, out lineTextOut, c))
                                                    throw new ApplyEditsException(c.Error, 0);
                                            }, new SimpleCommunicationsContext(), 1500);
                                            using (_editor.DisableTrackEditChanges(true))
                                            {
                                                if (lineToInsert != lineTextOut) _editor.Document.Replace(_editor.Document.Lines[0], lineTextOut);
                                            }
                                        }
                                    }
                                    // Reached by the replace paths except the failed full
                                    // transfer; the program is parsed again after its whole source
                                    // changed.
                                    _editor.ParseProgram();
                                    break;
                                case EditAccumulator.EditType.None:
                                    {
                                        // do nothing
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // done with this edit
                            this._edits.Edits.RemoveAt(0);
                        } // while end
                    }, 500);

                    // Returned texts are written into the editor with tracking off, so the
                    // controller's formatting does not generate new edits. The caret is restored,
                    // because replacing its line would otherwise move it. Caret columns are
                    // 1-based: on "abc" the end is column 4, and if the new text is "abcd" the
                    // caret goes to column 5.
                    if (changes.Count > 0)
                    {
                        using (_editor.DisableTrackEditChanges(true))
                        {
                            TextViewPosition tvp = _editor.TextArea.Caret.Position;
                            foreach (ChangedLine ln in changes)
                            {
                                bool wasAtCaret = (ln._line + 1 == tvp.Line);
                                bool wasAtEndOfLine = false;
                                if (wasAtCaret)
                                {
                                    string s = _editor.GetTextLine(ln._line);
                                    wasAtEndOfLine = ((s != null) && (tvp.Column == s.Length + 1));
                                }
                                if (_editor.SetTextLine(ln._line, ln._newText, true))
                                {
                                    // workaround to avoid breaking caret position ... otherwise the editor will
                                    // reset position to the end of line...
                                    if (wasAtCaret)
                                    {
                                        if (wasAtEndOfLine && ln._newText != null)
                                            _editor.TextArea.Caret.Column = ln._newText.Length + 1;
                                        else
                                            _editor.TextArea.Caret.Position = tvp;
                                    }
                                }
                            }
                        }
                    }
                    // During undo or redo the document is not touched; the long lines are only
                    // queued again as Change edits for a later run.
                    if (longLines != null)
                    {
                        // we have to insert lines after changes at top of the document
                        if (_editor.IsInUndoRedo)
                        {
                            // do not modify any actual lines
                            foreach (LongLine ll in longLines)
                            {
                                this._edits.Add(EditAccumulator.EditType.Change, ll._line);
                            }
                        }
                        else
                        {
                            try
                            {
                                // do not capture undo in this group! ... we don't want to undo these lines ... actually it is  better not to undo them
                                _editor.Document.UndoStack.StartContinuedUndoGroup("LongLineUndoGroup");
                                // when we are undoing -> do not added lines ... they will be readded
                                int sourceChangeFrom = -1;
                                int sourceChangeTill = -1;
                                // Each long line is replaced by its split text, which adds
                                // _lineCount-1 lines, so later long lines below it are shifted by
                                // that amount. For example, a line at 3 split into 3 lines moves a
                                // queued long line at 10 to 12. sourceChangeFrom and
                                // sourceChangeTill record the span that was touched.
                                while (longLines.Count > 0)
                                {
                                    LongLine ll = longLines[0];
                                    sourceChangeTill = ll._line + ll._lineCount - 1;
                                    if (sourceChangeFrom < 0) sourceChangeFrom = ll._line;
                                    longLines.RemoveAt(0);
                                    _editor.SetTextLine(ll._line, ll._newText, true);
                                    foreach (LongLine ll2 in longLines)
                                    {
                                        // do not modify _edits to avoid logging changes done by splitting long lines
                                        if (ll2._line > ll._line) ll2._line += ll._lineCount - 1;
                                    }

                                }
                                // The whole touched span is re-indented without generating edit
                                // events, and the truncation warning is anchored at its last line.
                                if (sourceChangeFrom >= 0 && sourceChangeTill >= 0)
                                    ApplyIndentOnLines(sourceChangeFrom, sourceChangeTill - sourceChangeFrom + 1, false);
                                ShowLineTruncationWarning(sourceChangeTill);
                            }
                            finally
                            {
                                _editor.Document.UndoStack.EndUndoGroup();
                            }
                        }
                    }
                    // this disables the OnDocumentsTextChange handler and prevents marking document dirty
                    _editor.SaveProgram();
                    // Raised only after a complete, uncancelled pass.
                    if (EditsApplied != null) EditsApplied(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // On a user cancel, a dialog whose default first button keeps the operation
                    // asks for confirmation. Any other answer abandons synchronization: pending
                    // edits are cleared, and a dispatched reload pulls the program back from the
                    // controller and restores the caret location.
                    if (ExceptionExtensions.IsCancel(ex))
                    {
                        if (CancelableOperation.ExecuteWithResultInUIContext(oc =>
                        {
                            // if this returns true then discard all unchanged items
                            // otherwise do nothing ... proceed user changing his mind
                            TaskDialogResult mr = MPMessageBox.Show(MPMessageBox.Outlook.Warning, System.Windows.Window.GetWindow(_editor), Localizable.StrCancelSynchronization, Localizable.StrConfirmEditsCancelLoseUndo, new[] { Localizable.StrDoNotCancel, Localizable.StrYesCancelIt }, TaskDialogResult.Button1, true);
                            return mr != TaskDialogResult.Button1;
                        }, 0))
                        {
                            // table in the Controller will be out of synchronization ... make changes to editor too
                            _rescheduleApplyEditsOnCompletion = false;
                            _edits.Reset();
                            _editor.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(c =>
                                    {
                                        controller.TransferFromController(_editor.Program);
                                    }, new SimpleCommunicationsContext(), 1500);
                                    var tvp = _editor.TextArea.Caret.Location;
                                    string programSourceCode = _editor.Program.LoadSourceCode();
                                    LoadProgramSourceCodeInEditor(programSourceCode, true);
                                    _editor.TextArea.Caret.Location = tvp;
                                    this._edits.Reset();
                                }
                                catch (Exception ex2)
                                {
                                    // Reload failures are logged and handed to the editor's error
                                    // handler. A further non-cancel failure from that handler is
                                    // only logged as a warning, so nothing escapes the dispatched
                                    // callback.
                                    Logger.LogMessage(LogMessageType.Error, ex2.Message, ex2);
                                    try
                                    {
                                        _editor.HandleApplyEditsError(ex2);
                                    }
                                    catch (Exception ex3)
                                    {
                                        if (!ex3.IsCancel())
                                            Logger.LogMessage(LogMessageType.Warning, ex.Message, ex3);
                                    }
                                }
                            }));
                        }

                    }
                    else
                        throw;
                }
            }
            catch (Exception ex)
            {
                _editor?.HandleApplyEditsError(ex);
            }
            finally
            {
                // The busy flag is cleared before any rerun is scheduled, so the scheduled call
                // can proceed. A controller that lost synchronization during the transfer makes
                // the remaining edits and any rerun request meaningless, so both are dropped.
                _applyingEdits = false;
                if (DbgScriptUI == null || DbgScriptUI.UseRealControllerObject)
                {
                    // check for detached debugger and changes made to the editor
                    if (!controller.IsSynchronized)
                    {
                        _edits.Reset();
                        _rescheduleApplyEditsOnCompletion = false;
                    }
                }
                if (_rescheduleApplyEditsOnCompletion)
                {
                    _rescheduleApplyEditsOnCompletion = false;
                    _editor?.ScheduleApplyEdits();
                }
                // Recomputes the accumulator's derived state after entries were removed or added
                // above.
                _edits?.UpdateState();
                var curOver = Keyboard.FocusedElement;
                if (wasOver != null && wasOver != curOver) wasOver.Focus();
            }
        }

        /// <summary>
        /// Runs only when an auto-indent or auto-format setting is on. A DocumentReplace entry
        /// re-indents the entire document at once. Add and Change entries widen a half-open range
        /// [indentStart, indentEnd); for example, a Change at 4 and an Add at 5 give 4 to 6.
        /// </summary>
        private void ApplyIndentOnEdits()
        {
            if (!EditorSettings.Default.AutoTabOnEnter && !EditorSettings.Default.AutoFormatWhiteSpaces) return;
            var indenter = _editor.TextArea.IndentationStrategy;
            if (indenter == null) return;
            int indentStart = -1;
            int indentEnd = -1;
            int isChangeCnt = 0;
            int isAddCnt = 0;
            foreach (var entry in _edits.Edits)
            {
                if (entry._type == EditAccumulator.EditType.DocumentReplace)
                {
                    using (_editor.DisableTrackEditChanges(true))
                    {
                        indenter.IndentLines(_editor.Document, 0, _editor.LineCount);
                        indentStart = indentEnd = -1;
                    }
                }
                else
                {
                    bool isAdd = entry._type == EditAccumulator.EditType.Add;
                    if (isAdd) isAddCnt++;
                    bool isChange = entry._type == EditAccumulator.EditType.Change;
                    if (isChange) isChangeCnt++;

                    if (isAdd || isChange)
                    {
                        int lineNumber = entry._a < 0 ? entry._lineEditor : entry._a;
                        if (indentStart == -1 || indentStart > lineNumber) indentStart = lineNumber;
                        if (indentEnd <= lineNumber) indentEnd = lineNumber + 1;
                    }
                }
            }
            // The collected range is indented when there is at least one Add or exactly one
            // Change; several Changes with no Add leave indentation alone. The end is clamped to
            // the current line count and the start to the end, so deleted lines cannot push the
            // range past the document.
            if (isAddCnt > 0 || isChangeCnt == 1)
            {
                // when just one line changes - change auto indentation
                indentEnd = Math.Min(indentEnd, _editor.Document.LineCount);
                indentStart = Math.Min(indentStart, indentEnd);
                indenter.IndentLines(_editor.Document, indentStart, indentEnd);
            }
        }

        /// <summary>
        /// Re-indents lines startLine to startLine+count-1. Edit tracking is forced to
        /// generateEditEvents for the duration, and the using scope puts it back afterwards.
        /// </summary>
        private void ApplyIndentOnLines(int startLine, int count, bool generateEditEvents)
        {
            if (!EditorSettings.Default.AutoTabOnEnter && !EditorSettings.Default.AutoFormatWhiteSpaces) return;
            using (_editor.DisableTrackEditChanges(false))
            {
                var indenter = _editor.TextArea.IndentationStrategy;
                if (indenter == null) return;
                _editor.TrackEditChanges = generateEditEvents;
                indenter.IndentLines(_editor.Document, startLine, startLine + count);
            }
        }

        /// <summary>
        /// A single message control is created on first use and reused. It is shown at the given
        /// line and the limit column, and hides on caret move or click.
        /// </summary>
        private void ShowLineTruncationWarning(int lineNumber)
        {
            if (_editor.MaxCharsPerLine > 0)
            {
                if (_lineLengthExceededMsg == null)
                {
                    _lineLengthExceededMsg = new LineLengthExceededMessage();
                    _lineLengthExceededMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }
                _editor.Annotations.AddAnnotation(lineNumber, _editor.MaxCharsPerLine, _lineLengthExceededMsg, AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition | AnnotationLayer.AnnotationBehaviour.HideOnClick, 700);
            }
        }

        #endregion [Control Edits Applying]

        #region [Control Edit Interceptors]

        /// <summary>
        /// intercept lines removed from the editor
        /// </summary>
        /// <param name="line"></param>
        public void BeforeRemoveLine(DocumentLine line)
        {
            // AvalonEdit line numbers are 1-based, so 1 is subtracted. The preceding line is also
            // marked changed, since it absorbs the text joined by the removal.
            if (_editor.TrackEditChanges)
            {
                int lineNumber = line.LineNumber - 1;
                _edits.Add(EditAccumulator.EditType.Remove, lineNumber);
                if (lineNumber > 0)
                {
                    _edits.Add(EditAccumulator.EditType.Change, lineNumber - 1);
                }
            }
        }

        public void ChangeComplete(DocumentChangeEventArgs e)
        {
            if (_editor.TrackEditChanges)
            {
            }
        }

        /// <summary>
        /// Any length change of an existing line is recorded as a Change of that zero-based line.
        /// </summary>
        public void SetLineLength(DocumentLine line, int newTotalLength)
        {
            if (_editor.TrackEditChanges)
            {
                int lineNumber = line.LineNumber - 1;
                _edits.Add(EditAccumulator.EditType.Change, lineNumber);
            }
        }

        public void LineInserted(DocumentLine insertionPos, DocumentLine newLine)
        {
            if (_editor.TrackEditChanges)
            {
                int lineNumber = newLine.LineNumber - 1;
                if (lineNumber > 0)
                {
                    _edits.Add(EditAccumulator.EditType.Change, lineNumber - 1);
                }
                _edits.Add(EditAccumulator.EditType.Add, lineNumber);
            }
        }

        public void RebuildDocument()
        {
            if (_editor.TrackEditChanges)
            {
                if (_editor.Document.LineCount == 1 && _lastLineCount == 1)
                {
                    _edits.Add(EditAccumulator.EditType.Change, 0);
                }
                else
                {
                    _edits.Add(EditAccumulator.EditType.DocumentReplace, -1);
                }
            }
        }

        #endregion [Control Edit Interceptors]

        #region [Text Handlers]

        /// <summary>
        /// source text of program is changed after undo/redo, paste etc.
        /// </summary>
        void DocumentTextChangedHandler(object sender, EventArgs e)
        {
            // Any change marks the program dirty unless the editor is read-only. A pending
            // line-count change is sent at once, which covers undo, redo and paste. Otherwise the
            // dirty flag also stays set while unsent edits exist.
            _editor.IsProgramDirty = !_editor.IsReadOnly;

            // check for undo/redo operations
            if (_editor.TrackEditChanges && !_edits.IsEmpty && _edits.LineCountChanged)
            {
                ApplyEdits();
            }
            else
            {
                _editor.IsProgramDirty = _editor.IsProgramDirty || (!_editor.IsReadOnly && !_edits.IsEmpty);
            }
            // Guarded because ApplyEdits can end in error handling that may leave _editor null,
            // and the snapshot must follow every text change for RebuildDocument.
            if (_editor != null) _lastLineCount = _editor.LineCount;
        }

        #endregion [Text Handlers]

        #region [Synchronization Check]

        public bool CheckControllerAndEditorCRC()
        {
            return true;
        }

        #endregion [Synchronization Check]

        #region [Editor Signal Handlers ]

        /// <summary>
        /// Called when the caret has been moved for example due to 
        /// editing source code in the editor
        /// </summary>
        void CaretPositionChangedHandler(object sender, EventArgs e)
        {
            // Notifications during a document update are ignored, so bulk changes do not trigger
            // transfers midway. Duplicate notifications for the same line and column are dropped.
            if (_editor?.Document == null || _editor.Document.IsInUpdate || _editor.TextArea?.Caret == null) return;
            int newLineNumber = _editor.TextArea.Caret.Line - 1;
            int newCaretLinePos = _editor.TextArea.Caret.Column;
            if (newLineNumber == _lastCaretY && newCaretLinePos == _lastCaretX) return;
            bool lineChanged = (_lastCaretY != newLineNumber);
            _lastCaretX = newCaretLinePos;
            _lastCaretY = newLineNumber;
            if (_editor.TrackEditChanges && !_edits.IsEmpty)
            {
                // Edits are sent when the caret moves to another line, or when the line count
                // changed. Moves within the same line keep collecting edits on that line.
                if (lineChanged || _edits.LineCountChanged)
                {
                    // first we check if user is doing content change ... we can't to application of edits right away, due to issues with undo
                    // we shouldn't apply edits when user is editing because we don't know if he did not
                    // do something completely wrong, we schedule apply edits with timeout
                    // and only when user is idle we apply edits
                    // 
                    // For some reason editor.AcceptChanges was true while user was editing ... so we have to do nasty check for UndoStack
                    if (_editor.Document.UndoStack?.AcceptChanges ?? false)
                    {
                        try
                        {
                            ApplyEdits();
                        }
                        catch (Exception ex) when (_editor != null)
                        {
                            _editor.HandleApplyEditsError(ex);
                        }
                    }

                }
            }
            // Turns the limit background's alert state on when the caret passes a margin before
            // the limit. With MaxCharsPerLine = 80 that is any column above 70. The layer is
            // redrawn only when the state actually flips.
            if (_editor?.Program != null && _editor.MaxCharsPerLine > 0)
            {
                bool isAlerted = newCaretLinePos > _editor.MaxCharsPerLine - MAX_LINE_COUNT_PER_LINE_TRANSFER;
                if (_textLimitDecorator != null && isAlerted != _textLimitDecorator.IsAlerted)
                {
                    _textLimitDecorator.IsAlerted = isAlerted;
                    _editor.TextArea?.TextView?.InvalidateLayer(_textLimitDecorator.Layer);
                }
            }
        }

        #endregion [Editor Signal Handlers ]

        #region [Controller/Editor Synchronization Methods]

        /// <summary>
        /// Pending edits are sent first, so the returned text matches what the controller was
        /// given.
        /// </summary>
        public string GetProgramSourceCodeFromEditor()
        {
            ApplyEdits();
            return PrepareSourceCodeFromEditor();
        }

        /// <summary>
        /// In multiline mode the pattern matches only whitespace that fills a line up to its line
        /// break, so blank lines keep their place and lose their spaces. For example, "a\r\n
        /// \r\nb" becomes "a\r\n\r\nb\r\n" with the appended EOL. Trailing spaces after text are
        /// kept.
        /// </summary>
        private string PrepareSourceCodeFromEditor()
        {
            return _regexEmptyLineFilter.Replace(_editor.Document.Text, "") + EOL;
        }

        /// <summary>
        /// Both sides lose one final line break before they are compared, so text that differs only
        /// in a trailing newline does not replace the document. Assigning Document.Text only on a
        /// real difference avoids a rebuild and its edit events.
        /// </summary>
        public void LoadProgramSourceCodeInEditor(string programSourceCode, bool resetUndo, bool setDocAsModified = false)
        {
            string newSrc = programSourceCode;
            newSrc = RemoveLastEOL(newSrc);
            string shownSrc = RemoveLastEOL(PrepareSourceCodeFromEditor());
            if ((shownSrc.Length != newSrc.Length) || (shownSrc != newSrc))
            {
                _editor.Document.Text = newSrc;
            }
            if (setDocAsModified)
            {
                _editor.SetEntireDocumentAsModified();
            }
            // Any open undo groups are closed before the history is cleared, so a half-open group
            // does not survive the reset.
            if (resetUndo)
            {
                // keep the undo parameter in this method while resetting the "undefined" state of the document
                _editor.Document.UndoStack.EndOpenedUndoGroups();
                _editor.Document.UndoStack.ClearAll();
            }
        }

        /// <summary>
        /// Removes at most one trailing CRLF or LF. For example, "a\r\n\r\n" becomes "a\r\n".
        /// </summary>
        private string RemoveLastEOL(string src)
        {
            int removeLastNChars = 0;
            if (src.EndsWith(EOL)) removeLastNChars = 2;
            else if (src.EndsWith("\n")) removeLastNChars = 1;
            if (removeLastNChars != 0) src = src.Substring(0, src.Length - removeLastNChars);
            return src;
        }

        static Regex _regexEmptyLineFilter = new Regex(@"^\s*?(?=\r\n|$)", RegexOptions.Multiline | RegexOptions.Compiled);

        #endregion [Controller/Editor Synchronization Methods]

        #region [Misc Private Types]

        /// <summary>
        /// A line index and the text to write there once the controller has answered.
        /// </summary>
        private struct ChangedLine
        {
            public int _line;
            public string _newText;

            public ChangedLine(int line, string newText)
            {
                _line = line;
                _newText = newText;
            }
        }

        /// <summary>
        /// Kept as a class so the shifting loop after the transfer can adjust _line on entries
        /// still in the list; struct copies in a foreach could not be changed.
        /// </summary>
        private class LongLine
        {
            public int _line;
            public string _newText;
            public int _lineCount;

            public LongLine(int line, int lineCount, string newText)
            {
                _line = line;
                _newText = newText;
                _lineCount = lineCount;
            }
        }

        #endregion [Misc Private Types]

        #region Reset

        /// <summary>
        /// Sets caret tracking to 0, clears the queue and snapshots the current line count. The
        /// constructor calls it before hooking events, so _editor must already be assigned.
        /// </summary>
        public void Reset()
        {
            _lastCaretX = _lastCaretY = 0;
            _edits.Reset();
            _lastLineCount = _editor.LineCount;
        }
     
        /// <summary>
        /// Returns the live accumulator only while a debug UI is attached, and null otherwise.
        /// </summary>
        [Obsolete]
        internal EditAccumulator DbgEditAccumulator { get { return (DbgScriptUI != null) ? _edits : null; } }

        #endregion
    }
}
