/*
 * Keeps an AvalonEdit document and a program held on a motion controller in step. As a registered
 * line tracker, the class records line removals, insertions, length changes and whole-document
 * rebuilds as entries in an EditAccumulator. ApplyEdits runs when the caret moves to another line
 * or the line count changes. It sends each queued entry to the controller as an EDPROG insert,
 * replace or delete on the controller's command queue, inside a cancelable operation. It then
 * writes the text the controller echoes back into the editor, with change tracking switched off so
 * those writes are not queued again. The `_edits` queue and the `_applyingEdits` and reschedule
 * flags are shared by all of these paths, and Dispose undoes the hookups made by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.AddIn;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Indentation;

using ICSharpCode.AvalonEdit.Highlighting;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using Jalvador.MotionPerfect.Controls;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Editor
{
    public class EditorControllerProxy : ILineTracker, IDisposable
    {
        /// <summary>
        /// Anchored at each line start, this matches the whitespace of a line that holds nothing
        /// but whitespace, up to its CRLF or line end. Replacing the matches with an empty string
        /// blanks such lines but keeps their line breaks, so the line count does not change.
        /// </summary>
        private static Regex _regexEmptyLineFilter = new Regex(@"^\s*?(?=\r\n|$)", RegexOptions.Multiline | RegexOptions.Compiled); 

        /// <summary>
        /// In dummy mode, Change and Add entries get the uppercased editor text back instead of
        /// calling the controller, and Remove entries send no command.
        /// </summary>
        public bool DbgDummyMode { get; set; }      // if true will fake commands to controller

        protected ProgramEditor _editor;
        /// <summary>
        /// Built with the same accumulator instance as `_edits` and inserted first among the view's
        /// line transformers.
        /// </summary>
        protected EditedLineColorizer _colorizer;

        /// <summary>
        /// Its IsAlerted state is toggled by CaretPositionChangedHandler when the caret column
        /// nears MaxCharsPerLine.
        /// </summary>
        private TextLimitBackgroundDecorator _textLimitDecorator;
        /// <summary>
        /// Created lazily on the first truncation warning and reused for later annotations.
        /// </summary>
        private LineLengthExceededMessage _lineLengthExceededMsg;

        /// <summary>
        /// Pending edits in arrival order, filled by the ILineTracker callbacks below. ApplyEdits
        /// always processes the entry at index 0 and removes it when done.
        /// </summary>
        protected EditAccumulator _edits = new EditAccumulator();

        #region Events
        /// <summary>
        /// Raised only at the end of an ApplyEdits pass that completed without an exception, right
        /// after the program is saved.
        /// </summary>
        public event EventHandler EditsApplied;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// The order matters: Reset runs before the handlers are attached, so `_lastLineCount`
        /// holds the current count before any event can read it.
        /// </summary>
        public EditorControllerProxy(ProgramEditor editor)
        {
            _editor = editor;
            Reset();

            _editor.Document.TextChanged += DocumentTextChangedHandler;
            // Records the line count before a grouped update starts, so RebuildDocument can tell
            // whether the document had a single line before a paste replaced it.
            _editor.Document.UpdateStarted += (s, a) => { _lastLineCount = _editor.LineCount; }; 
            _editor.TextArea.Caret.PositionChanged += CaretPositionChangedHandler;
            // Once registered, the document calls BeforeRemoveLine, SetLineLength, LineInserted
            // and RebuildDocument for every structural change.
            _editor.Document.LineTrackers.Add(this);

            _colorizer = new EditedLineColorizer(_edits);
            // Inserted at index 0 so it runs before any line transformer already in the list.
            _editor.TextArea.TextView.LineTransformers.Insert(0, _colorizer);

            // decorate any lines too long for the position of the caret => rendering speed issue - AvalonEdit
            _textLimitDecorator = new TextLimitBackgroundDecorator(_editor.MaxCharsPerLine);
            editor.TextArea.TextView.BackgroundRenderers.Add(_textLimitDecorator);
        }
        /// <summary>
        /// Removes the registrations made in the constructor so the editor no longer calls into
        /// this instance.
        /// </summary>
        public void Dispose()
        {
            _editor.Document.TextChanged -= DocumentTextChangedHandler;
            _editor.TextArea.Caret.PositionChanged -= CaretPositionChangedHandler;
            _editor.Document.LineTrackers.Remove(this);

            _editor.TextArea.TextView.LineTransformers.Remove(_colorizer);

            _editor.TextArea.TextView.BackgroundRenderers.Remove(_textLimitDecorator);
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Drains the edit queue to the controller. The steps run in this order: indent, send every
        /// entry in a cancelable UI loop, write the controller's echoed text back into the editor,
        /// split over-long lines, save, then raise EditsApplied. Re-entrant calls are turned into a
        /// rerun that starts from the finally block.
        /// </summary>
        public void ApplyEdits()
        {
            // Any rerun requested by an earlier pass is cleared here. Only a request made during
            // this call gets honoured in the finally block.
            _rescheduleApplyEditsOnCompletion = false;
            // With an empty queue the method returns before the try, so focus restore and
            // UpdateState do not run.
            if (_edits.Edits.Count == 0) return;

            // apply the edits only in normalmode
            if (_editor.IsInUndoRedo)
            {
                // rerun scheduleapplyedits if this things are set else the _applyingedits is never set to null and 
                // break the apply edits functionality
                if (_edits.Edits.Any((ed) => { return ed._type == EditAccumulator.EditType.DocumentReplace; }))
                {
                    // During undo/redo the entries stay queued. A queued DocumentReplace still
                    // needs a later pass, so one is requested: through the finally block of the
                    // pass already running, or directly from the editor when none is running.
                    if (_applyingEdits) _rescheduleApplyEditsOnCompletion = true;
                    else _editor.ScheduleApplyEdits();
                }
                // The other entry types stay in the queue and are sent by the next pass after
                // undo/redo ends.
                return;
            }

            Controller controller = _editor.Program.Controller;
            // When the controller is not in channel mode, there is nowhere to send the edits, so
            // the queue is discarded.
            if (!controller.IsInChannelMode)
            {
                _edits.Reset();
                return;
            }

            // A call made while a pass is running (for example from the event pumping in UpdateUI)
            // sends nothing. It only asks for another pass once the current one ends, unless the
            // loop has disabled rescheduling at that moment.
            if (_applyingEdits)
            {
                if (!_rescheduleApplyEditsDisabled)
                {
                    _rescheduleApplyEditsOnCompletion = true;
                }
                return;
            }

            // invalidate the download code info
            if (_editor.Program.RemoteState != null)
            {
                // The program text is about to change, so the recorded compiled size on the remote
                // side is zeroed.
                _editor.Program.RemoteState.CompiledSize = 0;
            }

            // apply the indent strategy first
            ApplyIndentOnEdits();

            // Captured once, so every worker-thread action in this pass uses the same command
            // queue.
            CommandQueue commandQueue = controller.CommandQueue;

            // Remembered so the finally block can give focus back if the cancelable-operation UI
            // took it away.
            IInputElement oldFocused = Keyboard.FocusedElement;
            try
            {
                try
                {
                    // Set inside the try so the outer finally always clears it, even when sending
                    // throws.
                    _applyingEdits = true;

                    // Lines whose text must be written back are collected here and applied only
                    // after the loop, so the queue is not changed under the loop. `longLines` is
                    // created only when a split is needed.
                    List<ChangedLine> changes = new List<ChangedLine>();
                    List<LongLine> longLines = null;

                    // Runs on the UI context. Each controller command inside it is handed to a
                    // worker thread through ExecuteInThread.
                    Action<CancelableOperation.UICancelableOperationContext> cancelableAction = delegate(CancelableOperation.UICancelableOperationContext oc)
                    {
                        // At most as many iterations run as there were entries at the start. The
                        // Remove case lowers `editsLeft` itself when it merges several entries,
                        // and the loop stops early when the user cancels.
                        for (int editsLeft = _edits.Edits.Count; editsLeft > 0 && !oc.Cancel; --editsLeft)
                        {
                            try
                            {
                                // UpdateUI lets pending UI work run. While it does, the flag stops
                                // a re-entrant ApplyEdits from requesting a rerun of the pass that
                                // is already draining the queue.
                                _rescheduleApplyEditsDisabled = true;
                                CancelableOperation.UpdateUI();
                            }
                            finally
                            {
                                _rescheduleApplyEditsDisabled = false;
                            }

                            // Always the head of the queue; it is removed after the switch.
                            EditAccumulator.EditEntry edit = _edits.Edits[0];

                            bool sendControllerEdit = true;
                            Action<SimpleCommunicationsContext> insertAction = null, replaceAction = null, deleteAction = null; 

                            // Receives the controller's version of the line through the `out`
                            // argument of the EDPROG call. It starts empty so that a missing reply
                            // can be detected at the changes step.
                            string lineTextOut = string.Empty;

                            switch (edit._type)
                            {
                                case EditAccumulator.EditType.Change:
                                case EditAccumulator.EditType.Add:
                                    // Add and Change share the same sending logic; only the EDPROG
                                    // call and the line-count bookkeeping differ.
                                    bool isAdd = (edit._type == EditAccumulator.EditType.Add);

                                    if (isAdd)
                                        _editor.Program.OnLineCountChanged(edit._lineController, 1);

                                    string lineText = lineTextOut = _editor.GetTextLine(edit._lineEditor);

                                    // split long line if any
                                    {
                                        int lineCount;
                                        // SplitLongLines returns the text as it would be broken
                                        // into controller-sized lines, plus how many lines that
                                        // gives.
                                        string newText = _editor.SplitLongLines(lineText, out lineCount);
                                        if (lineCount > 1)
                                        {
                                            if (longLines == null)
                                                longLines = new List<LongLine>();
                                            // Recorded with the editor line so the split text can
                                            // replace that line after the loop.
                                            longLines.Add(new LongLine(edit._lineEditor, lineCount, newText));
                                            // For an Add, an empty line is still inserted on the
                                            // controller so its numbering stays aligned, and the
                                            // line is left out of `changes`. For a Change, no
                                            // command is sent; the later split creates fresh edits
                                            // for those lines.
                                            if (isAdd)
                                            {
                                                // if line already added to controller, delete it
                                                lineText = "";
                                                sendControllerEdit = false;
                                            }
                                            else
                                                break;
                                        }
                                    }

                                    if (!DbgDummyMode)
                                    {
                                        try
                                        {
                                            // The command is built as a lambda and run on a worker
                                            // thread. A failed EDPROG call throws
                                            // ApplyEditsException carrying the controller error
                                            // and the editor line.
                                            if (isAdd) 
                                                insertAction = (c) =>
                                                {
                                                        CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrInsertingLine_0_, edit._lineController));

                                                        // `lineTextOut` is a captured variable, so the
                                                        // worker's reply is visible to the UI code after
                                                        // ExecuteInThread returns.
                                                        if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, edit._lineController, lineText, out lineTextOut, c))
                                                        {
                                                            throw new ApplyEditsException(c.Error, edit._lineEditor);
                                                        }
                                                };                             
                                            else
                                                replaceAction = (c) =>
                                                {
                                                    CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrReplacingLine_0_, edit._lineController));

                                                    if (!EDPROG.ExecuteReplaceLine(commandQueue, _editor.Program.ItemName, edit._lineController, lineText, out lineTextOut, c))
                                                    {
                                                        throw new ApplyEditsException(c.Error, edit._lineEditor);
                                                    }
                                                };

                                            if (isAdd)
                                            {
                                                CancelableOperation.ExecuteInThread(insertAction, new SimpleCommunicationsContext(), 1500);
                                            }
                                            else
                                            {
                                                CancelableOperation.ExecuteInThread(replaceAction, new SimpleCommunicationsContext(), 1500);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // On failure the reply is reset to the text that was
                                            // sent, the error is logged, and the rethrow ends the
                                            // whole pass; the outer catch hands the error to
                                            // HandleApplyEditsError.
                                            lineTextOut = lineText;
                                            Logger.LogMessage(LogMessageType.Error, e.Message, e);
                                            throw;
                                        }
                                    }
                                    else
                                    {
                                        // Stands in for the controller's reply by uppercasing,
                                        // e.g. "a=1" comes back as "A=1".
                                        lineTextOut = lineText.ToUpper();
                                    }
                                                                    
                                    if (sendControllerEdit)
                                    {
                                        // only track lines where the data was returned by the controller and
                                        if (lineTextOut.Length == 0 && lineText.Length != 0)
                                            changes.Add(new ChangedLine(edit._lineEditor, lineText));
                                        else
                                            changes.Add(new ChangedLine(edit._lineEditor, lineTextOut));
                                    }

                                    break;
                                // Several removals of the same controller line are merged into a
                                // single delete command.
                                case EditAccumulator.EditType.Remove:

                                    // check if the remove for one controller line may have been splitted (ie: for RETURN)
                                    // and need to remove all lines
                                    int deletedLineCount = 1;
                                    while (editsLeft > 1 &&
                                        _edits.Edits[1]._type == EditAccumulator.EditType.Remove &&
                                        _edits.Edits[0]._lineController == _edits.Edits[1]._lineController)
                                    {
                                        ++deletedLineCount;
                                        --editsLeft;
                                        _edits.Edits.RemoveAt(0);
                                    }

                                    // Line-count bookkeeping here uses the editor line number,
                                    // while the Add case uses the controller line number.
                                    _editor.Program.OnLineCountChanged(edit._lineEditor, -deletedLineCount);

                                    if (!DbgDummyMode)
                                    {
                                        try
                                        {
                                            deleteAction = (c) =>
                                            {
                                                // `edit` still refers to the first entry of the
                                                // merged run, so the delete range starts at its
                                                // controller line.
                                                CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrDeletingLines, edit._lineController));

                                                if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, edit._lineController,
                                                    edit._lineController + deletedLineCount - 1, c))
                                                {
                                                    throw new ApplyEditsException(c.Error, edit._lineEditor);
                                                }
                                            };

                                            CancelableOperation.ExecuteInThread(deleteAction, new SimpleCommunicationsContext(), 1500);
                                        }
                                        catch (Exception)
                                        {
                                            throw;
                                        }
                                    }
                                    break;
                                case EditAccumulator.EditType.DocumentReplace:
                                    // The whole program is sent again, so per-line results and
                                    // splits gathered earlier in this pass are dropped.
                                    changes.Clear();
                                    if (longLines != null)
                                        longLines.Clear();

                                    // split long line if any
                                    int lineCountLongLine = 0;
                                    // Uses the editor text with whitespace-only lines blanked and
                                    // a final CRLF, then split to controller line length.
                                    string text = _editor.SplitLongLines(PrepareSourceCodeFromEditor(), out lineCountLongLine);
                                    _editor.Program.ReplaceSourceCode(text);

                                    // Text that splits into several lines or is longer than 32
                                    // characters goes through a full transfer. Anything else is
                                    // sent as a single-line clear-and-insert.
                                    if (lineCountLongLine > 1 || text.Length > 32)
                                    {
                                        bool trackEditChanges = _editor.TrackEditChanges;
                                        if (!controller.TransferToControllerAndSync(_editor.Program, false))
                                        {
                                            insertAction = (c) =>
                                            {
                                                if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
                                                {
                                                    throw new ApplyEditsException(c.Error, 0);
                                                }
                                            };

                                            CancelableOperation.ExecuteInThread(insertAction, new SimpleCommunicationsContext(), 1500);

                                            // add some edits after the new first one so lines are applied individually
                                            for (int i = 0; i < lineCountLongLine - 1; i++)
                                            {
                                                // Example: `lineCountLongLine` 4 inserts Add entries
                                                // for 0, 1 and 2 at queue positions 1, 2 and 3.
                                                _edits.Edits.Insert(i + 1, new EditAccumulator.EditEntry(EditAccumulator.EditType.Add, i));
                                            }
                                            _edits.UpdateState();

                                            // update decorators like breakpoints (not sure why this doesn't work automatically 
                                            _editor.Dispatcher.BeginInvoke((Action)(() => _editor.TextArea.TextView.Redraw()));

                                            // Leaves the switch early, so ParseProgram below is
                                            // skipped on this path; the DocumentReplace entry is
                                            // still removed after the switch.
                                            break;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // After a successful transfer, the program's own
                                                // source is loaded back into the editor with
                                                // tracking off, so the reload queues no edits, and
                                                // the editor is marked clean.
                                                _editor.TrackEditChanges = false;

                                                string sourceCode = _editor.Program.LoadSourceCode();
                                                LoadProgramSourceCodeInEditor(sourceCode, false);
                                                _editor.IsProgramDirty = false;
                                            }
                                            finally
                                            {
                                                _editor.TrackEditChanges = trackEditChanges;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string lineToInsert = text.Trim('\n', '\r');

                                        // always delete lines
                                        CancelableOperation.ExecuteInThread((c) =>
                                        {
                                            CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrClearingProgram_0_, _editor.Program.DisplayName));

                                            if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
                                            {
                                                throw new ApplyEditsException(c.Error, 0);
                                            }

                                            CancelableOperation.Progress.LogMessage(StringTable.StrInsertingLine);

                                            if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, 0, lineToInsert, out lineTextOut, c))
                                            {
                                                throw new ApplyEditsException(c.Error, 0);
                                            }
                                        }, new SimpleCommunicationsContext(), 1500
                                        );

                                        bool trackEditChanges = _editor.TrackEditChanges;
                                        _editor.TrackEditChanges = false;
                                        try
                                        {
                                            // If the controller echoed back different text, the
                                            // first editor line is replaced without tracking.
                                            // Example: "a=1" sent and "A=1" returned changes the
                                            // editor line to "A=1".
                                            if (lineToInsert != lineTextOut)
                                                _editor.Document.Replace(_editor.Document.Lines[0], lineTextOut);
                                        }
                                        finally
                                        {
                                            _editor.TrackEditChanges = trackEditChanges;
                                        }
                                    }

                                    // Reached by both the full-transfer path and the single-line
                                    // path.
                                    _editor.ParseProgram();   // make sure defined symbols are upToDate
                                    break;
                                case EditAccumulator.EditType.None:
                                    break;
                            }

                            // Cancellation is checked only after the current entry has been sent.
                            // The entry that was sent is removed from the queue first.
                            _edits.Edits.RemoveAt(0);

                            // After the last entry has been sent, a cancel no longer throws.
                            // Otherwise the throw leaves the remaining entries in the queue for
                            // the catch below.
                            if (editsLeft > 0 && oc.Cancel)
                                throw new OperationCanceledException();
                        }
                    };  // end of lambda

                    // Runs the sending loop as a cancelable operation on the UI context.
                    CancelableOperation.ExecuteInUIContext(cancelableAction, 500);

                    // apply changes upon completion to make sure the _edit buffer is stable during the process
                    if (changes.Count > 0)
                    {
                        // Written back with tracking off, so the echoed text does not queue new
                        // Change edits.
                        bool trackEditChanges = _editor.TrackEditChanges;
                        try
                        {
                            _editor.TrackEditChanges = false;

                            TextViewPosition caretPos = _editor.TextArea.Caret.Position;

                            foreach (ChangedLine cl in changes)
                            {
                                // The caret line is 1-based and `ChangedLine._line` is 0-based,
                                // hence the +1.
                                bool onCaretLine = cl._line + 1 == caretPos.Line;
                                bool onCaretLineAtEol = false;

                                if (onCaretLine)
                                {
                                    string text = _editor.GetTextLine(cl._line);
                                    // A column equal to length+1 means the caret sits after the
                                    // last character. Example: on "abc" that is column 4.
                                    onCaretLineAtEol = (text != null && caretPos.Column == text.Length + 1);
                                }

                                // perform the set text only if changed
                                if (_editor.SetTextLine(cl._line, cl._newText, true))
                                {
                                    // move back the caret and cancel out the caret changed event
                                    if (onCaretLine)
                                    {
                                        // A caret at the line end follows the new length. Example:
                                        // "abc" becoming "ABC  " moves the caret from column 4 to
                                        // 6. Otherwise the old position is put back.
                                        if (onCaretLineAtEol && cl._newText != null)
                                        {
                                            _editor.TextArea.Caret.Column = cl._newText.Length + 1;
                                        }
                                        else
                                        {
                                            _editor.TextArea.Caret.Position = caretPos;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            _editor.TrackEditChanges = trackEditChanges;
                        }
                    }

                    // take care of lines to long for the firmware buffer size
                    if (longLines != null)
                    {
                        // During undo/redo no splitting is done here. The lines are requeued as
                        // Change entries, and the next pass then handles them as split lines.
                        if (_editor.IsInUndoRedo)
                        {
                            // we do that in a single group for the whole undo operation
                            foreach (LongLine ll in longLines)
                                _edits.Add(EditAccumulator.EditType.Change, ll._line);
                        }
                        else
                        {
                            // long line split into more that 1 controller line
                            try
                            {
                                // All splits of this pass go into one continued undo group; the
                                // finally block closes it even if a split throws.
                                _editor.Document.UndoStack.StartContinuedUndoGroup("LongLineUndoGroup");

                                int fromLine = -1, toLine = -1;
                                while (longLines.Count > 0)
                                {
                                    LongLine line = longLines[0];
                                    toLine = line._line + line._lineCount - 1;
                                    if (fromLine < 0)
                                        fromLine = line._line;
                                    longLines.RemoveAt(0);

                                    // edit events will be generated AFTER our calls, so they will be back in the queue,
                                    // and will have the correct order
                                    _editor.SetTextLine(line._line, line._newText, true);

                                    // update all subsequent lines 
                                    foreach (LongLine ll in longLines)
                                    {
                                        if (ll._line > line._line) ll._line += line._lineCount - 1;
                                    }
                                }

                                // Indents from the first split line to the end of the last one,
                                // without producing edit events.
                                if (fromLine >= 0 && toLine >= 0)
                                    ApplyIndentOnLines(fromLine, toLine - fromLine + 1, false);

                                // The warning is anchored at the last line of the last split.
                                ShowLineTruncationWarning(toLine);
                            }
                            finally
                            {
                                _editor.Document.UndoStack.EndUndoGroup();
                            }
                        }
                    }

                    // Reached only when every step above completed without an exception.
                    _editor.SaveProgram(false);     // force save program on successful edits applied
                    if (EditsApplied != null) EditsApplied(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // A cancel from the loop or from the operation machinery asks the user to
                    // confirm. Any other exception is rethrown to the outer catch.
                    if (e is OperationCanceledException || e is CancelableOperationException)
                    {
                        bool acknowledged = CancelableOperation.ExecuteWithResultInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc)
                        {
                            return !(MPMessageBox.Show(MPMessageBox.Outlook.Critical, Window.GetWindow(_editor),
                                StringTable.StrCancelSynchronization,
                                StringTable.StrConfirmEditsCancelLoseUndo,
                                new string[] { StringTable.StrDoNotCancel, StringTable.StrYesCancelIt },
                                (Pelrorix.Windows.Controls.TaskDialogResult)5, true) ==
                                (Pelrorix.Windows.Controls.TaskDialogResult)5);
                        }, 0);

                        // On confirmation, the controller's copy of the program is loaded back
                        // into the editor with undo history cleared. The caret location is
                        // restored and the remaining queue is discarded. Without confirmation, the
                        // entries not yet sent stay queued.
                        if (acknowledged)
                        {
                            _rescheduleApplyEditsOnCompletion = false;

                            // after we cancel, reload the program from the controller to resurect a potential deleted program
                            // or press the apply buttons
                            CancelableOperation.ExecuteInThread(c =>
                            {
                                controller.TransferFromController(_editor.Program);
                            }, new SimpleCommunicationsContext(), 1500);

                            TextLocation currentLocation = _editor.TextArea.Caret.Location;

                            // reapply the source code without changing the undo stack
                            string sourceCode = _editor.Program.LoadSourceCode();
                            LoadProgramSourceCodeInEditor(sourceCode, true);

                            _editor.TextArea.Caret.Location = currentLocation;

                            _edits.Reset();
                        }
                    }
                    else
                        throw;
                }
            }
            catch (Exception e)
            {
                // Any exception not handled as a confirmed cancel, including ApplyEditsException
                // from a failed command, ends here.
                _editor.HandleApplyEditsError(e);
            }
            finally
            {
                // Cleared first so the rescheduled pass is not taken for a re-entrant call.
                _applyingEdits = false;
                if (_rescheduleApplyEditsOnCompletion)
                {
                    _rescheduleApplyEditsOnCompletion = false;
                    _editor.ScheduleApplyEdits();
                }

                // make sure we don't change the edit state of the area of content
                _edits.UpdateState();

                // Focus is only restored if something else now holds it and there was a previous
                // owner.
                IInputElement focused = Keyboard.FocusedElement;
                if (oldFocused != null && oldFocused != focused)
                {
                    // restore the focus, because we are suspending on the applyedits operation in the
                    // operation cancellation machinery - lost focus
                    oldFocused.Focus();
                }
            }
        }

        #endregion

        /// <summary>
        /// Re-indents the lines touched by queued Add/Change entries before they are sent, so the
        /// controller gets the indented text. Tracking is off during this, so the indentation
        /// itself queues nothing.
        /// </summary>
        private void ApplyIndentOnEdits()
        {
            // We need to do indenting in 2 cases:
            // - As edits are made, we need to indent the code and generate change edits - case where we are typing freely
            // - When a block of lines are copied and paste in the editor, we need to indent the whole selected block
            if (!(Properties.EditorSettings.Default.AutoTabOnEnter ||
                Properties.EditorSettings.Default.AutoFormatWhiteSpaces))
            {
                return;
            }

            // Saved before the try so the finally restores it even on the early return for a
            // missing strategy.
            bool trackEditChanges = _editor.TrackEditChanges;

            try
            {
                IIndentationStrategy indentStrategy = _editor.TextArea.IndentationStrategy;
                if (indentStrategy == null) return;

                _editor.TrackEditChanges = false;

                int firstLine = -1;
                int lastLine = -1;
                int countChanges = 0;
                int countAdditions = 0;

                // create a edit list of all changed lines so far
                foreach (EditAccumulator.EditEntry entry in _edits.Edits)
                {
                    if (entry._type == EditAccumulator.EditType.DocumentReplace)
                    {
                        // A DocumentReplace re-indents the whole document and resets the range
                        // gathered so far.
                        indentStrategy.IndentLines(_editor.Document, 0, _editor.LineCount);
                        firstLine = lastLine = -1;
                    }
                    else
                    {
                        bool isAdd = entry._type == EditAccumulator.EditType.Add;
                        if (isAdd) ++countAdditions;

                        bool isChange = entry._type == EditAccumulator.EditType.Change;
                        if (isChange) ++countChanges;

                        if (isAdd || isChange)
                        {
                            int line = entry._lineEditor;

                            // Builds a half-open range over the touched lines. Example: Change 4
                            // and Add 5 give first 4 and last 6.
                            if (firstLine == -1 || firstLine > line)
                                firstLine = line;
                            if (lastLine <= line)
                                lastLine = line + 1;
                        }
                    }
                }

                // we only apply indent strategy if the program has multiple lines, or added a new line
                if (countAdditions > 0 || countChanges == 1)
                {
                    indentStrategy.IndentLines(_editor.Document, firstLine, lastLine);
                }
            }
            finally
            {
                _editor.TrackEditChanges = trackEditChanges;
            }
        }

        /// <summary>
        /// Indents `count` lines from `startLine`. `generateEditEvents` decides whether the
        /// resulting text changes are queued as edits; tracking is restored afterwards.
        /// </summary>
        private void ApplyIndentOnLines(int startLine, int count, bool generateEditEvents)
        {
            if (!(Properties.EditorSettings.Default.AutoTabOnEnter ||
                Properties.EditorSettings.Default.AutoFormatWhiteSpaces))
            {
                return;
            }

            bool trackEditChanges = _editor.TrackEditChanges;

            try
            {
                IIndentationStrategy strategy = _editor.TextArea.IndentationStrategy;
                if (strategy == null) return;

                _editor.TrackEditChanges = generateEditEvents;

                // The end value is exclusive of the count. Example: start 4 and count 3 pass 4 and
                // 7.
                strategy.IndentLines(_editor.Document, startLine, startLine + count);
            }
            finally
            {
                _editor.TrackEditChanges = trackEditChanges;
            }
        }

        /// <summary>
        /// Shows the shared message at the given line, at column MaxCharsPerLine. It is hidden
        /// again when the caret moves or the user clicks.
        /// </summary>
        private void ShowLineTruncationWarning(int lineNumber)
        {
            if (_lineLengthExceededMsg == null)
            {
                _lineLengthExceededMsg = new LineLengthExceededMessage();
                _lineLengthExceededMsg.HorizontalAlignment = HorizontalAlignment.Right;
            }

            _editor.Annotations.AddAnnotation(lineNumber, _editor.MaxCharsPerLine, _lineLengthExceededMsg,
                AnnotationLayer.AnnotationBehaviour.AutoYPosition |
                AnnotationLayer.AnnotationBehaviour.AutoXPosition |
                AnnotationLayer.AnnotationBehaviour.HideOnCaretChange |
                AnnotationLayer.AnnotationBehaviour.HideOnClick, 700);
        }

        #region ILineTracker Members
        public void BeforeRemoveLine(DocumentLine line)
        {
            if (_editor.TrackEditChanges)
            {
                //when the line has been removed (ie: on DELETE) refresh the line if that's a RETURN action 
                // and we have to concatenate the next line into it
                int lineNumber = line.LineNumber - 1;
                _edits.Add(EditAccumulator.EditType.Remove, lineNumber);
                //- if that's a RETURN, update the line after it
                if (lineNumber > 0)
                    _edits.Add(EditAccumulator.EditType.Change, lineNumber - 1);
            }
        }
        // the current line is changed - called twice by line change
        public void SetLineLength(DocumentLine line, int newTotalLength)
        {
            // Fires for any length change of a line, so repeated calls add Change entries for the
            // same line.
            if (_editor.TrackEditChanges)
            {
                _edits.Add(EditAccumulator.EditType.Change, line.LineNumber - 1);
            }
        }
        public void LineInserted(DocumentLine insertionPos, DocumentLine newLine)
        {
            // indicate an Add
            if (_editor.TrackEditChanges)
            {
                int lineNumber = newLine.LineNumber - 1;

                //- if that's a RETURN, update the line after it
                if (lineNumber > 0)
                    _edits.Add(EditAccumulator.EditType.Change, lineNumber - 1);
                _edits.Add(EditAccumulator.EditType.Add, lineNumber);
            }
        }
        public void RebuildDocument()
        {
            if (_editor.TrackEditChanges)
            {
                // deal with the special case of copy & pasting on a current empty document => we change the line not add!!
                if (_editor.Document.LineCount == 1 && _lastLineCount == 1)
                {
                    _edits.Add(EditAccumulator.EditType.Change, 0);
                }
                else
                    _edits.Add(EditAccumulator.EditType.DocumentReplace, -1);
            }
        }
        #endregion
        /// <summary>
        /// Sends edits at once when the queue reports a line-count change. Every text change marks
        /// the program dirty and updates the line count that RebuildDocument compares against.
        /// </summary>
        private void DocumentTextChangedHandler(object sender, EventArgs e)
        {
            if (_editor.TrackEditChanges && !_edits.IsEmpty)
            {
                // this solves an bug when using the replace pattern, upon [ESC], we do not get any document changed even for the deleted line.
                // so we can't updated the screen => programError squiggle can show on next line
                // [ESC] add empty line, remove current, restore return removed line DELETE 8 chars
                // apply edits when line count is changed
                if (_edits.LineCountChanged)
                {
                    ApplyEdits();
                }
            }

            _editor.IsProgramDirty = true;

            _lastLineCount = _editor.LineCount;
        }

        /// <summary>
        /// Last caret line (0-based) and column (1-based); Reset sets both to 0.
        /// </summary>
        int _lastCaretX = -1, _lastCaretY = -1;
        /// <summary>
        /// True while ApplyEdits is draining the queue; re-entrant calls check it.
        /// </summary>
        bool _applyingEdits = false;
        /// <summary>
        /// Asks the finally block of ApplyEdits to schedule one more pass.
        /// </summary>
        bool _rescheduleApplyEditsOnCompletion;
        /// <summary>
        /// Set only around UpdateUI in the sending loop, so re-entrant calls made then do not
        /// request a rerun.
        /// </summary>
        bool _rescheduleApplyEditsDisabled;
        /// <summary>
        /// Replaced by the real count in the constructor's Reset call.
        /// </summary>
        int _lastLineCount = int.MinValue;

        /// <summary>
        /// Sends pending edits when the caret moves to another line or the line count changed. It
        /// also updates the line-length alert for the caret column.
        /// </summary>
        private void CaretPositionChangedHandler(object sender, EventArgs e)
        {
            // ignore during multiple calls
            if (_editor.Document.IsInUpdate) return;

            int y = _editor.TextArea.Caret.Line - 1;
            int x = _editor.TextArea.Caret.Column;

            // A move to the same position does nothing, including the alert check.
            if (y == _lastCaretY && x == _lastCaretX) return;

            // ignore minor change for caret x offset if we are on the same line
            bool lineDifferent = (_lastCaretY != y);

            _lastCaretX = x; _lastCaretY = y;

            // apply edits when position is changed => down up arrow
            if (_editor.TrackEditChanges && !_edits.IsEmpty)
            {
                // Moves along the same line do not send edits unless lines were added or removed.
                // Sending also waits while the undo stack is not accepting changes.
                if (lineDifferent || _edits.LineCountChanged)
                    if (_editor.Document.UndoStack.AcceptChanges)
                        ApplyEdits();
            }

            // decorate long line offset if too long for the position of the caret
            // display a warning if on the edge of the monitor
            bool mustAlert = (x > (_editor.MaxCharsPerLine - 10));
            // The layer is redrawn only when the alert state flips, not on every caret move.
            if (mustAlert != _textLimitDecorator.IsAlerted)
            {
                _textLimitDecorator.IsAlerted = mustAlert;
                _editor.TextArea.TextView.InvalidateLayer(_textLimitDecorator.Layer);
            }
        }

        /// <summary>
        /// Flushes pending edits to the controller before reading the text, so the result matches
        /// what was sent.
        /// </summary>
        public string GetProgramSourceCodeFromEditor()
        {
            ApplyEdits();
            return PrepareSourceCodeFromEditor();
        }

        /// <summary>
        /// Blanks whitespace-only lines with the filter above and appends a final CRLF.
        /// </summary>
        private string PrepareSourceCodeFromEditor()
        {
            // apply the edit to the controller program
            string sourceCode = _regexEmptyLineFilter.Replace(_editor.Document.Text, "");
            sourceCode += "\r\n";
            return sourceCode;
        }

        /// <summary>
        /// Drops one trailing line break so the document gets no extra empty last line. Example:
        /// "A\r\nB\r\n" loads as "A\r\nB".
        /// </summary>
        public void LoadProgramSourceCodeInEditor(string programSourceCode, bool resetUndo)
        {
            // remove trailing \n to avoid replacing the last empty line with another one (\r\n like the controller)
            string sourceCode = programSourceCode;
            int lenghtToRemove = 0;
            if (sourceCode.EndsWith("\r\n")) lenghtToRemove = 2;
            else if (sourceCode.EndsWith("\n")) lenghtToRemove = 1;
            if (lenghtToRemove != 0)
                sourceCode = sourceCode.Substring(0, sourceCode.Length - lenghtToRemove);

            // try to keep track of changed position so we do less burden on the parser
            // use editor.ReplaceDocument() instead if so!
            _editor.Document.Text = sourceCode;

            // With `resetUndo`, open undo groups are closed and the whole history is cleared.
            if (resetUndo)
            {
                _editor.Document.UndoStack.EndOpenedUndoGroups();
                _editor.Document.UndoStack.ClearAll();
            }
        }

        /// <summary>
        /// Clears the caret memory and the queue, and takes the current line count as the baseline
        /// for RebuildDocument.
        /// </summary>
        public void Reset()
        {
            _lastCaretX = _lastCaretY = 0;
            _edits.Reset();
            _lastLineCount = _editor.LineCount; 
        }

        internal void DbgPrintAccumulatedEdits()
        {
            foreach (EditAccumulator.EditEntry entry in _edits.Edits)
            {
            }
        }

        /// <summary>
        /// An editor line (0-based) and the text to write there after sending completes.
        /// </summary>
        private struct ChangedLine
        {
            public int _line;
            public string _newText;
            public ChangedLine(int line, string newText)
            { _line = line; _newText = newText; }
        }
        /// <summary>
        /// A class rather than a struct, because `_line` is shifted in place as earlier splits add
        /// lines.
        /// </summary>
        private class LongLine
        {
            public int _line;
            public string _newText;
            public int _lineCount;
            public LongLine(int line, int lineCount, string newText)
            { _line = line; _newText = newText; _lineCount = lineCount; }
        }
    }
}
