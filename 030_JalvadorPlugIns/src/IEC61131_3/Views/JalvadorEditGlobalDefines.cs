/*
 * Shows and edits the text of a global definitions object in a code editor. Loading copies the
 * model's text into the editor with change tracking and auto-indent switched off, and saving
 * writes the editor text back with the model's lock lifted for the moment of the write. The view
 * registers itself as a line tracker on the editor document, so inserted text that spans several
 * lines is re-indented. If the document is inside an update batch, the affected line ranges are
 * queued and indented together when UpdateFinished fires. The constructor subscribes to the
 * document, and Dispose removes the subscription.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
    using ICSharpCode.AvalonEdit.Document;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvador.PlugIns.IEC61131_3.Models;
    using Jalvador.SharedLibrary;
    using Jalvador.PlugIns.IEC61131_3.Views.Commands;

    internal class JalvadorEditGlobalDefines : JalvadorViewST, ILineTracker, IHelp
    {
        public JalvadorEditGlobalDefines(IECObjectGlobalDefines context)
            : base(context, new GlobalDefinesEditorContext())
        {
            // The line tracker and the UpdateFinished handler are attached to the document that
            // exists at construction, and Dispose detaches both from the current document.
            SubscribeForDocumentChanges();
        }

        public override CodeElement.Target Target
        {
            get { return CodeElement.Target.GlobalDefines; }
        }

        public IECObjectGlobalDefines Defines
        {
            get { return Model as IECObjectGlobalDefines; }
        }

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return (prog is IECObjectGlobalDefines);
        }


        public override string HelpKeyword
        {
            // A help page for the selected variable's type comes first. Next comes the selected
            // symbol itself, if it matches an IEC keyword ignoring case. Otherwise the general
            // editing page is used. For example, a variable of type TON gives "IEC/TON", and a
            // bare "if" gives "IEC/if".
            get
            {
                string keyword = string.Empty;
                string sym = string.Empty;

                IECObjectVariable vd = FindSelectedVariable(out sym);
                if (vd != null)
                {
                    keyword = vd.VariableType;
                }

                // Symbols that start with "#" never count as keywords, even if the rest matches
                // one.
                if (string.IsNullOrEmpty(keyword) && !sym.StartsWith("#") &&
                    CompilerNode.IECKeywords.FirstOrDefault(k =>
                    k.ToUpperInvariant() == sym.ToUpperInvariant()) != null)
                {
                    keyword = sym;
                }

                if (!string.IsNullOrEmpty(keyword))
                    return "IEC/" + keyword;

                return "IEC/Editing_Global_Definitions";
            }
        }


        protected override void InitCommands()
        {
            base.InitCommands();

            // The null entries split the list into four groups: save, clipboard with undo and
            // redo, find and replace, and select all.
            _editCommands.Add(new ControlCommand_Edit_Save(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_Cut(this));
            _editCommands.Add(new ControlCommand_Edit_Copy(this));
            _editCommands.Add(new ControlCommand_Edit_Paste(this));
            _editCommands.Add(new ControlCommand_Edit_Undo(this));
            _editCommands.Add(new ControlCommand_Edit_Redo(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Find(this, false));
            _editCommands.Add(new ControlCommand_Find(this, true));
            _editCommands.Add(new ControlCommand_Replace(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_SelectAll(this));
        }

        /// <exclude />
        protected override void LoadContentsCore(bool resetUndoStack, bool force,
            bool redraw, bool isHidden = false)
        {
            if (Defines != null)
            {
                // Text is reloaded only on the first load or when forced, so repeated calls leave
                // edits in the editor untouched.
                if (!_isContentLoaded || force)
                {
                    // While this flag is set, ChangeComplete ignores the insertion, so loading the
                    // whole text does not trigger re-indenting.
                    _isLoadingContents = true;
                    __Editor.EnableIndent = false;
                    bool trackChanges = __Editor.TrackEditChanges;
                    try
                    {
                        // The finally block restores the previous tracking state even if reading
                        // Defines.Text throws. In that case the error is logged and the editor is
                        // left empty.
                        __Editor.TrackEditChanges = false;
                        Text = Defines.Text;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        Text = string.Empty;
                    }
                    finally
                    {
                        __Editor.TrackEditChanges = trackChanges;
                    }

                    __Editor.EnableIndent = true;
                    // Freshly loaded text counts as unmodified, so SaveContents will not write it
                    // back until the user edits it.
                    IsModified = false;
                    if (resetUndoStack)
                    {
                        // make edits unable to undo 
                        __Editor.Document.UndoStack.ClearAll();
                    }
                    _isLoadingContents = false;
                    // The editor's read-only state follows the view and is applied only after the
                    // text has been assigned.
                    __Editor.IsReadOnly = IsReadOnly;
                    _isContentLoaded = true;

                    // Hidden loads skip the background parse and the folding refresh.
                    if (!isHidden)
                    {
                        __Editor.Context.BkgroundParse(redraw);
                        if (__Editor.FoldingProvider != null)
                        {
                            __Editor.FoldingProvider.UpdateSections();
                        }
                    }
                }
            }
        }

        protected override void SaveContentsCore(string text, List<ParserException> warnings)
        {
            // Both EnableUpdateText and IsLocked are saved and later restored, so callers see the
            // same state afterward, and even a locked model receives the new text.
            bool enableUpdate = this.EnableUpdateText;

            // disable the text update to Model in Xml before text editing is completed
            // e.g. text update is only needed after parameter change.
            this.EnableUpdateText = false;

            bool isLocked = this.Defines.IsLocked;
            this.Defines.IsLocked = false;

            this.Defines.Text = text;

            this.Defines.IsLocked = isLocked;
            this.EnableUpdateText = enableUpdate;
        }

        public override void SaveContents(System.ComponentModel.CancelEventArgs args)
        {
            // Nothing is saved unless the view is modified and writable. A Saving handler can
            // cancel through args, and null args cannot cancel.
            if (IsModified && !IsReadOnly)
            {
                RaiseSaving(args);
                if (args != null && args.Cancel)
                    return;
                // Old syntax markers are cleared before the write, and the view is redrawn only if
                // any markers were actually removed.
                bool cleared = __Editor.ClearSyntaxErrorsAndWarnings();
                // disable evaluation of property changed events 
                using (Model.Container.DisableNotifications())
                {
                    SaveContentsCore(Text, null);
                }
                if (cleared)
                {
                    __Editor.TextArea.TextView.Redraw();
                }
                IsModified = false;
            }
        }

        private void SubscribeForDocumentChanges()
        {
            __Editor.Document.LineTrackers.Add(this);
            __Editor.Document.UpdateFinished += OnDocumentUpdated;
        }

        private void UnsubscribeForDocumentChanges()
        {
            if (__Editor != null && __Editor.Document != null)
            {
                __Editor.Document.LineTrackers.Remove(this);
                __Editor.Document.UpdateFinished -= OnDocumentUpdated;
            }
        }

        /// <summary>
        /// Holds (first line, last line) pairs of multi-line insertions made while the document was
        /// in an update.
        /// </summary>
        private Queue<Tuple<int, int>> _pendingIndents = new Queue<Tuple<int, int>>();

        private void OnDocumentUpdated(object sender, EventArgs e)
        {
            if (_pendingIndents.Any())
            {
                var minLine = int.MaxValue;
                var maxLine = int.MinValue;
                while (_pendingIndents.Any())
                {
                    var indent = _pendingIndents.Dequeue();
                    minLine = Math.Min(minLine, indent.Item1);
                    maxLine = Math.Max(maxLine, indent.Item2);
                }
                __Editor.ApplyIndent(minLine, maxLine - minLine + 1);
            }
        }

        private bool _isInChangedComplete = false;
        public void ChangeComplete(DocumentChangeEventArgs e)
        {
            // Any nested call that arrives while this handler runs returns at once, and so does
            // any call during loading.
            if (_isInChangedComplete || _isLoadingContents)
                return;
            try
            {
                _isInChangedComplete = true;
                if ((e.InsertedText != null) && (e.InsertionLength > 0))
                {
                    var startLine = __Editor.Document.GetLineByOffset(e.Offset);
                    var endLine = __Editor.Document.GetLineByOffset(e.Offset + e.InsertionLength);
                    // Insertions that stay within one line are not re-indented.
                    if (startLine.LineNumber != endLine.LineNumber)
                    {
                        if (!__Editor.Document.IsInUpdate)
                        {
                            __Editor.ApplyIndent(startLine.LineNumber, endLine.LineNumber - startLine.LineNumber + 1);
                        }
                        else
                        {
                            _pendingIndents.Enqueue(new Tuple<int, int>(startLine.LineNumber, endLine.LineNumber));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // nothing
            }
            finally
            {
                _isInChangedComplete = false;
            }
        }

        public override void Dispose()
        {
            // The null checks in UnsubscribeForDocumentChanges allow this to run even when the
            // editor or its document is missing.
            UnsubscribeForDocumentChanges();
            base.Dispose();
        }

        /// <summary>
        /// This and the other ILineTracker members below do nothing, so only ChangeComplete reacts
        /// to document changes.
        /// </summary>
        public void BeforeRemoveLine(DocumentLine line)
        {
        }

        public void SetLineLength(DocumentLine line, int newTotalLength)
        {
        }

        public void LineInserted(DocumentLine insertionPos, DocumentLine newLine)
        {
        }

        public void RebuildDocument()
        {
        }
    }
}
