/*
 * Provides the text editor view for Structured Text program units, built on the base ST view and
 * an AvalonEdit document; the same class also edits IL units and SFC child sections. Loading
 * copies the program text into the editor, or calls a supplied delegate for SFC children. Saving
 * writes the text back while the program is unlocked for the moment of the write. The class
 * registers as a line tracker so bookmarks, breakpoints and text markers follow inserted and
 * removed lines, and it re-indents edited line ranges at once, after a document update finishes,
 * or when the caret leaves a line edited on its own. In debug mode it scans the text token by
 * token to collect variables and IF/ELSIF/WHILE/UNTIL conditions, kept sorted by offset, whose
 * runtime values are then shown inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Documents;


using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.MathLib.Expressions;
using Jalvador.CommunicationsLibrary;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Properties;

using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.SharedLibrary.ToolBox;
using BreakpointEventArgs = Jalvador.PlugIns.IEC61131_3.Models.BreakpointEventArgs;
using IProcessVariableFactory = Jalvador.PlugIns.IEC61131_3.Models.IProcessVariableFactory;
using ArrayIndexProviderBuilder = Jalvador.PlugIns.IEC61131_3.Models.ArrayIndexProviderBuilder;


using Bookmark = Jalvador.PlugIns.IEC61131_3.Models.Bookmark;
using BooleanExpressionRuntimeValueProviderBuilder = Jalvador.PlugIns.IEC61131_3.Models.BooleanExpressionRuntimeValueProviderBuilder;
using Span = Jalvador.BaseLib.Span;
using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
namespace Jalvador.PlugIns.IEC61131_3.Views {
    /// <summary>
    /// Implementing ILineTracker makes the AvalonEdit document call BeforeRemoveLine, LineInserted,
    /// SetLineLength, RebuildDocument and ChangeComplete once this instance is added to its
    /// LineTrackers in SubscribeForDocumentChanges.
    /// </summary>
    public class JalvadorEditST : JalvadorViewST, ICSharpCode.AvalonEdit.Document.ILineTracker, IToolBoxContentProvider   {

        #region Public Data
        /// <summary>
        /// Derived from the runtime type name, so each derived editor type reports its own toolbox
        /// id without overriding this property.
        /// </summary>
        public virtual String ToolBoxId {
            get {
                return GetType().Name;
            }
        }
        
        #endregion Public Data

	    #region Protected Data

        /// <summary>
        /// Set while BeforeRemoveLine deletes breakpoints itself, so the BreakpointChanged events
        /// raised by those deletions do not start a full SyncBreakpoints while the document is
        /// mid-edit.
        /// </summary>
        private bool _suppressSyncBreakpoints;
        /// <summary>
        /// Used only when the editor context is an SFC child editor: the load delegate fills this
        /// editor and the save delegate writes its contents back to the SFC parent.
        /// </summary>
        protected LoadSaveSFCChildDelegate _sfcChildLoadContents;
        protected LoadSaveSFCChildDelegate _sfcChildSaveContents;

        /// <summary>
        /// Caret line at the previous PositionChanged event; paired with the new caret line it
        /// bounds the range re-indented after a single-line edit.
        /// </summary>
        private int _prevCaretLine;
        /// <summary>
        /// Guards Caret_PositionChanged against re-entry, because ApplyIndent can move the caret
        /// and raise PositionChanged again.
        /// </summary>
        private bool _applyIndentInProcess;
        
        /// <summary>
        /// Re-entry guard for ChangeComplete, since indenting inside it changes the document and
        /// triggers further change notifications.
        /// </summary>
        private bool _isInChangedComplete;
        /// <summary>
        /// True when the last edit stayed within one line; indentation of that line is then
        /// postponed until the caret moves to another line.
        /// </summary>
        private bool _hasSingleLineChange;
        /// <summary>
        /// First and last line numbers of multi-line edits made while the document is inside an
        /// update; OnDocumentUpdated merges them into one indent call.
        /// </summary>
        private Queue<Tuple<int, int>> _pendingIndents = new Queue<Tuple<int, int>>();

        /// <summary>
        /// Whether runtime values are currently shown inside the text.
        /// </summary>
        private bool _showValueInTextEnabled;
        /// <summary>
        /// The user's remembered choice for inline values, restored by UpdateValueInText whenever
        /// the editor enters debug mode.
        /// </summary>
        private bool _showValueInTextDefaultValue = true;

        /// <summary>
        /// When true, IsDebugMode reports false and IsReadOnly ignores whether the container is
        /// editable.
        /// </summary>
        private bool _isForcedEditMode;
        #endregion Protected Data
                
        #region Private Data
        /// <summary>
        /// ThreadStatic gives each thread its own instance, shared by every editor of this type on
        /// that thread; on each thread the field starts as null, which triggers lazy creation in
        /// DefaultToolBoxContent.
        /// </summary>
        [ThreadStatic]
        protected static IECToolboxContent _toolboxContent;

        /// <summary>
        /// Static cache filled once by the Snippets property and then reused by all instances.
        /// </summary>
        private static SnippetSource[] _snippets;
        #endregion Private Data

        #region Implementation
        
        /// <summary>
        /// Subscriptions are made in the constructor body, after the base constructor has created
        /// __Editor and set the model.
        /// </summary>
        public JalvadorEditST( IECObjectPOU_ST program ) : base(program, new EditSTProgramContext()) {
            this.__Editor.ShowLineFeatures = true;
            
            SubscribeForDocumentChanges();
            SubscribeForContainerChnages();
            // Only this constructor selects a value presenter, the first in ValuePresenters; the
            // IL and SFC constructors do not set it.
            this.CurrentValuePresenter = this.ValuePresenters.First();
        }

        /// <summary>
        /// IL units get the same ST editing context as ST units.
        /// </summary>
        public JalvadorEditST(IECObjectPOU_IL program)
            : base(program, new EditSTProgramContext()) {
            this.__Editor.ShowLineFeatures = true;

            SubscribeForDocumentChanges();
            SubscribeForContainerChnages();
        }

        /// <summary>
        /// The context built here records the SFC child type, its id and the parent editor, which
        /// later makes Context.IsSFCChildEditor true and sends loading and saving through the two
        /// delegates.
        /// </summary>
        public JalvadorEditST(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave,
                            K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, new EditSTProgramContext(sfcChildType, sfcChildID, sfcParent)) {
            _sfcChildLoadContents = _sfcLoad;
            _sfcChildSaveContents = _sfcSave;
            __Editor.ShowLineFeatures = true;

            SubscribeForDocumentChanges();
            SubscribeForContainerChnages();
        }

        /// <summary>
        /// Switching models first detaches from the old container's breakpoint manager and then
        /// attaches to the new one, so only the current model's breakpoint changes reach
        /// SyncBreakpoints.
        /// </summary>
        public override IECObject Model {
            get {
                return base.Model;
            }
            set {
                if(this.Model != null) {
                    UnsubscribeBreakpoints();
                }
                base.Model = value;
                if(this.Model != null) {
                    SubscribeBreakpoints();
                }
            }
        }

        /// <summary>
        /// Does nothing when the model is not a POU or its container has no debug or breakpoint
        /// manager.
        /// </summary>
        private void UnsubscribeBreakpoints() {
            if(this.Model is IECObjectPOU) {
                if(this.Model.Container.DebugManager != null &&
                    this.Model.Container.DebugManager.BreakpointManager != null) {
                    this.Model.Container.DebugManager.BreakpointManager.BreakpointChanged -= BreakpointManager_BreakpointChanged;
                }
            }
        }

        private void SubscribeBreakpoints() {
            if(this.Model is IECObjectPOU) {
                if(this.Model.Container.DebugManager != null &&
                    this.Model.Container.DebugManager.BreakpointManager != null) {
                    // Removing before adding keeps the handler attached exactly once even if this
                    // method runs again for the same model.
                    this.Model.Container.DebugManager.BreakpointManager.BreakpointChanged -= BreakpointManager_BreakpointChanged;
                    this.Model.Container.DebugManager.BreakpointManager.BreakpointChanged += BreakpointManager_BreakpointChanged;
                }
            }
        }

        /// <summary>
        /// Re-syncs the editor's breakpoint glyphs from the manager unless BeforeRemoveLine is
        /// deleting breakpoints itself.
        /// </summary>
        private void BreakpointManager_BreakpointChanged(object sender, BreakpointEventArgs e) {
            if(_suppressSyncBreakpoints == false) {
                SyncBreakpoints();
            }
        }
        /// <summary>
        /// Null when the model is not a POU, for example before a model is set.
        /// </summary>
        public IECObjectPOU Program {
            get {
                return this.Model as IECObjectPOU;
            }
        }

        /// <summary>
        /// Claims to be the default editor only for ST units, although IL and SFC units can also be
        /// opened with this class.
        /// </summary>
        public override bool IsDefaultEditorFor( IECObject prog ) {
            return ( prog is IECObjectPOU_ST );
        }

        /// <summary>
        /// Without a context nothing loads. A normal editor reloads only on the first call or when
        /// forced; an SFC child editor reloads on every call as long as it has a load delegate.
        /// During loading indentation is off and _isLoadingContents makes ChangeComplete ignore the
        /// text change. Afterwards the modified flag is cleared, the undo stack is optionally
        /// emptied, read-only state is applied and, unless the view is hidden, a background parse
        /// starts.
        /// </summary>
        protected override void LoadContentsCore( bool resetUndoStack, bool force, bool redraw, bool isHidden = false ) {

            if(__Editor.Context == null) {
                return;
            }
            if(!__Editor.Context.IsSFCChildEditor) {
                if(Program != null && (!_isContentLoaded || force)) {
                    _isLoadingContents = true;
                    __Editor.EnableIndent = false;
                    // Edit tracking is switched off for the assignment and restored in finally to
                    // its previous value, even when reading Program.Text throws.
                    var prevTrackingState = __Editor.TrackEditChanges;
                    try {
                        __Editor.TrackEditChanges = false;
                        this.Text = Program.Text;
                    }
                    catch(Exception e) {
                        // A failure to read the program text leaves an empty editor and logs a
                        // warning instead of stopping the load.
                        Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                        this.Text = String.Empty;
                    }
                    finally {
                        __Editor.TrackEditChanges = prevTrackingState;
                    }
                    __Editor.EnableIndent = true;
                    // Loading is not a user edit, so the modified flag is cleared after the text
                    // assignment.
                    this.IsModified = false;
                    if(resetUndoStack) {
                        this.__Editor.Document.UndoStack.ClearAll();
                    }
                    _isLoadingContents = false;
                    __Editor.IsReadOnly = this.IsReadOnly;
                    _isContentLoaded = true;
                    if(isHidden == false) {
                        __Editor.Context.BkgroundParse( redraw, false );
                    }
                }
            }
            else {//for sfc child editing
                // With no load delegate the SFC branch leaves the editor untouched, and the flags
                // below are not set either.
                if(_sfcChildLoadContents != null) {
                    _isLoadingContents = true;
                    __Editor.EnableIndent = false;
                    _sfcChildLoadContents(this);
                    __Editor.EnableIndent = true;
                    this.IsModified = false;
                    if(resetUndoStack) {
                        this.__Editor.Document.UndoStack.ClearAll();
                    }
                    _isLoadingContents = false;
                    __Editor.IsReadOnly = this.IsReadOnly;
                    _isContentLoaded = true;
                    if(isHidden == false) {
                        __Editor.Context.BkgroundParse(redraw, false);
                    }
                }
            }
            // Folding sections are refreshed for any visible view, even when the checks above
            // skipped reloading.
            if(!isHidden) {
                __Editor.FoldingProvider?.UpdateSections();
            }
        }

        /// <summary>
        /// Saves only a modified, writable editor. Subscribers to the Saving event may cancel
        /// through args; null args cannot cancel. Syntax error markers are cleared before saving,
        /// and the view is redrawn only if there were any, so stale underlines disappear.
        /// </summary>
        public override void SaveContents( System.ComponentModel.CancelEventArgs args ) {
            if(IsModified && (IsReadOnly == false)) {
                this.RaiseSaving( args );
                if(args != null && args.Cancel) {
                    return;
                }

                var documentHasSyntaxErrors = __Editor.ClearSyntaxErrorsAndWarnings();
                // Container notifications are off for the duration of the write.
                using(Model.Container.DisableNotifications())
                    SaveContentsCore( Text, null );
                if(documentHasSyntaxErrors) {
                    __Editor.TextArea.TextView.Redraw();
                }
                IsModified = false;
            }
        }


        /// <summary>
        /// EnableUpdateText is turned off while the model text changes, so the change is not pushed
        /// back into this view, and it is restored to its previous value at the end. All views
        /// attached to the program's group save first, each with null args, and then this editor's
        /// text is written with the program lock cleared and restored.
        /// </summary>
        protected override void SaveContentsCore( string text, List<ParserException> warnings ) {
            var prevProp = this.EnableUpdateText;
            this.EnableUpdateText = false;
            if(Program != null) {
                foreach(var v in Program.Group.AttachedViews.ToList()) {
                    v.SaveContents(null);
                }
            }
            // A normal editor writes the given text straight into the program; the SFC child
            // branch ignores the text argument and lets the save delegate read the editor instead.
            if(!__Editor.Context.IsSFCChildEditor) {
                var prj = Program.IsLocked;
                Program.IsLocked = false;
                Program.Text = text;
                Program.IsLocked = prj;
            }
            else { //SFC children...
                var prj = Program.IsLocked;
                Program.IsLocked = false;
                _sfcChildSaveContents(this);
                Program.IsLocked = prj;
            }

            this.EnableUpdateText = prevProp;
        }

        #region Document changes tracking

        /// <summary>
        /// Undone by UnsubscribeForDocumentChanges, which Dispose calls.
        /// </summary>
        private void SubscribeForDocumentChanges() {
            this.__Editor.Document.LineTrackers.Add(this);
            this.__Editor.Document.UpdateFinished += OnDocumentUpdated;
            this.__Editor.TextArea.Caret.PositionChanged += Caret_PositionChanged;
        }

        private void UnsubscribeForDocumentChanges() {
            this.__Editor.Document.LineTrackers.Remove(this);
            this.__Editor.Document.UpdateFinished -= OnDocumentUpdated;
            this.__Editor.TextArea.Caret.PositionChanged -= Caret_PositionChanged;
        }

        private void Caret_PositionChanged(object sender, EventArgs e) {
            if(_hasSingleLineChange && !_applyIndentInProcess) {
                if(__Editor?.TextArea?.Caret != null) {
                    int insertLine = Math.Min(_prevCaretLine, __Editor.TextArea.Caret.Position.Line);
                    int lastLine = Math.Max(_prevCaretLine, __Editor.TextArea.Caret.Position.Line);
                    if(insertLine != lastLine) {
                        try {
                            _applyIndentInProcess = true;
                            __Editor.ApplyIndent(insertLine, lastLine - insertLine + 1);
                        }
                        catch(Exception) { }
                        finally {
                            _hasSingleLineChange = false;
                            _applyIndentInProcess = false;
                        }
                    }
                }
            }

            // Recorded on every caret move, including moves that trigger no indentation, so the
            // next move compares against the latest line; with no caret it becomes 0.
            _prevCaretLine = __Editor?.TextArea?.Caret.Position.Line ?? 0;
        }

        private void OnDocumentUpdated(object sender, EventArgs e) {
            // apply saved actions
            if(_pendingIndents.Any()) {
                int minLine = int.MaxValue;
                int maxLine = int.MinValue;
                while(_pendingIndents.Any()) {
                    var pending = _pendingIndents.Dequeue();
                    minLine = Math.Min(minLine, pending.Item1);
                    maxLine = Math.Max(maxLine, pending.Item2);
                }
                __Editor.ApplyIndent(minLine, maxLine - minLine + 1);
            }

            // update defines info
            var programST = Program as IECObjectPOU_ST;
            programST?.UpdateDefines(Text);
        }

        /// <summary>
        /// AvalonEdit numbers lines from 1, while bookmark and breakpoint lines read with
        /// GetLine(0) count from 0, hence the minus one. Items below the removed line move up one
        /// line, and items on it are deleted. Deletions are collected first and done after each
        /// loop, because the bookmark and breakpoint collections are being enumerated at the time.
        /// </summary>
        public void BeforeRemoveLine( ICSharpCode.AvalonEdit.Document.DocumentLine line ) {
            int lineNo = line.LineNumber - 1;

            var toRemove = new List<CodeElement>();

            // Adjust bookmarks
            foreach(Bookmark bkm in this.Program.Container.Bookmarks) {
                if(this.MatchCodeElement( bkm )) {
                    int bkmAt = bkm.GetLine(0);
                    if(bkmAt > lineNo) {
                        bkmAt--;
                        bkm.SetLine( bkmAt, 0 );
                    }
                    else if(bkmAt == lineNo) {
                        toRemove.Add(bkm);
                    }
                }
            }
            foreach(var bkm in toRemove) {
                this.Program.Container.Bookmarks.Remove(((Bookmark)bkm));
                __Editor.RemoveBookmark(((Bookmark)bkm));
            }
            toRemove.Clear();

            // Adjust breakpoints
            if(Model.Container.DebugManager != null &&
                Model.Container.DebugManager.BreakpointManager != null) {
                foreach(Breakpoint bkp in Model.Container.DebugManager.BreakpointManager.AllBreakpoints.OfType<Breakpoint>()) {
                    if(this.MatchCodeElement( bkp )) {
                        int bkmAt = bkp.GetLine(0);
                        if(bkmAt > lineNo) {
                            bkmAt--;
                            bkp.SetLine( bkmAt, 0 );
                        }
                        else if(bkmAt == lineNo) {
                            toRemove.Add(bkp);
                        }
                    }
                }
                // The flag stays set only while this method deletes breakpoints and is reset in
                // finally even if a deletion throws.
                try {
                    _suppressSyncBreakpoints = true;
                    foreach(var bkp in toRemove) {
                        Model.Container.DebugManager.BreakpointManager.DeleteBreakpoint(((Breakpoint)bkp));
                        __Editor.RemoveBreakpoint(((Breakpoint)bkp));
                    }
                }
                finally {
                    _suppressSyncBreakpoints = false;
                }
            }

            // Adjust markers
            __Editor.TextMarkers.AdjustLineNumbers(lineNo, -1);
        }

        /// <summary>
        /// Length changes inside a line move no line-based items, so nothing is needed here.
        /// </summary>
        public void SetLineLength( ICSharpCode.AvalonEdit.Document.DocumentLine line, int newTotalLength ) {
        }

        public void LineInserted( ICSharpCode.AvalonEdit.Document.DocumentLine insertionPos, ICSharpCode.AvalonEdit.Document.DocumentLine newLine ) {
            int insPos = insertionPos.LineNumber - 1;
            int newPos = newLine.LineNumber - 1;
            foreach(Bookmark bkm in this.Program.Container.Bookmarks) {
                if(this.MatchCodeElement( bkm )) {
                    int bkmAt = bkm.GetLine(0);
                    if(bkmAt >= insPos) {
                        bkmAt++;
                        bkm.SetLine( bkmAt, 0 );
                    }
                }
            }
            if(Model.Container.DebugManager != null &&
                Model.Container.DebugManager.BreakpointManager != null) {
                foreach(Breakpoint bkp in Model.Container.DebugManager.BreakpointManager.AllBreakpoints.OfType<Breakpoint>()) {
                    if(this.MatchCodeElement( bkp )) {
                        int bkmAt = bkp.GetLine(0);
                        if(bkmAt >= insPos) {
                            bkmAt++;
                            bkp.SetLine( bkmAt, 0 );
                        }
                    }
                }
            }
            // newPos - 1 is the 0-based index of the line just before the new line, from which
            // markers shift down by one.
            __Editor.TextMarkers.AdjustLineNumbers(newPos - 1, 1);
        }

        /// <summary>
        /// Called when the document is rebuilt as a whole, which per-line tracking cannot follow,
        /// so breakpoints and bookmarks are reapplied from their stored lines.
        /// </summary>
        public void RebuildDocument() {
            this.SyncBreakpoints();
            this.RestoreBookmarks();
        }

        public void ChangeComplete( ICSharpCode.AvalonEdit.Document.DocumentChangeEventArgs e ) {
            if(_isInChangedComplete || _isLoadingContents) return;
            try {
                _isInChangedComplete = true;

                _hasSingleLineChange = false;

                // && binds tighter than ||, so the test means: non-empty insertion, or a removal
                // whose text contains a newline. Deleting characters within one line matches
                // neither and leaves nothing to indent.
                if(e.InsertedText != null && e.InsertionLength > 0 ||
                    e.RemovalLength > 0 && e.RemovedText?.Text?.IndexOf('\n') >= 0) {
                    var insertLineNo = __Editor.Document.GetLineByOffset(e.Offset);
                    var lastLineNo = insertLineNo;
                    if(e.InsertionLength > 0) {
                        lastLineNo = __Editor.Document.GetLineByOffset(e.Offset + e.InsertionLength);
                    }
                    else {
                        // For a removal the line after the joined line is included when it exists,
                        // so a removal becomes a two-line range.
                        if(__Editor.Document.LineCount > lastLineNo.LineNumber) {
                            lastLineNo = lastLineNo.NextLine;
                        }
                    }

                    if(insertLineNo.LineNumber != lastLineNo.LineNumber) {
                        if(!__Editor.Document.IsInUpdate) {
                            __Editor.ApplyIndent(insertLineNo.LineNumber, lastLineNo.LineNumber - insertLineNo.LineNumber + 1);
                        }
                        else {
                            _pendingIndents.Enqueue(new Tuple<int, int>(insertLineNo.LineNumber, lastLineNo.LineNumber));
                        }
                    }
                    else {
                        _hasSingleLineChange = true;
                    }
                }
            }
            catch(Exception) {
            }
            finally {
                _isInChangedComplete = false;
            }
        }

        #endregion Document changes tracking

        #region Container Property changes tracking
        /// <summary>
        /// Subscribes once at construction; when Model has no container at that point, nothing is
        /// attached.
        /// </summary>
        void SubscribeForContainerChnages() {
            var container = Model?.Container;
            if(container != null) {
                container.PropertyChanged += Container_PropertyChanged;
            }
        }

        private void Container_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
            // Only changes to IsEditable matter: they are copied into the editor's read-only flag,
            // which IsReadOnly derives from the container's editability.
            if(e.PropertyName == nameof(IECContainer.IsEditable)) {
                if(__Editor != null) {
                    __Editor.IsReadOnly = IsReadOnly;
                }
            }
        }

        void UnsubscribeForContainerChnages() {
            var container = Model?.Container;
            if(container != null) {
                container.PropertyChanged -= Container_PropertyChanged;
            }
        }
        #endregion Container Property changes tracking

        /// <summary>
        /// Null becomes EmptyInstanceData. For a different instance, inline values are switched off
        /// first, which the existing comment says restores formatting; then the base changes
        /// instance and the previous on/off state is reapplied. Passing true as rememberValue also
        /// stores that state as the remembered preference.
        /// </summary>
        public override InstanceInfo InstanceData {
            get {
                return base.InstanceData;
            }
            set {
                if(value == null)
                    value = InstanceInfo.EmptyInstanceData;
                if(!value.IsSameAs( this.InstanceData )) {
                    var wasEnabled = GetValueInText();
                    if(wasEnabled)
                        SetValueInText( false, false );//restore formatting
                    base.InstanceData = value;
                    SetValueInText( wasEnabled, true );
                }
            }
        }

        public override bool GetValueInText() {
            return _showValueInTextEnabled;
        }

        /// <summary>
        /// A real change while in debug mode restarts runtime updates: they stop and start again
        /// only when values are being enabled. Outside debug mode only the flag changes.
        /// rememberValue stores the choice for UpdateValueInText to reuse, and is applied even when
        /// the state did not change.
        /// </summary>
        public override void SetValueInText( bool set, bool rememberValue ) {
            if(set != _showValueInTextEnabled) {
                _showValueInTextEnabled = set;
                if(IsDebugMode) {
                    StopRuntimeValueUpdate();
                    if(set) {
                        StartRuntimeValueUpdate();
                    }
                }
            }
            if(rememberValue) {
                _showValueInTextDefaultValue = set;
            }
        }

        /// <summary>
        /// Runtime updates start only while inline values are enabled.
        /// </summary>
        protected override void StartRuntimeValueUpdate() {
            if(!_showValueInTextEnabled) return;
            base.StartRuntimeValueUpdate();
        }

        /// <summary>
        /// Outside debug mode values are forced off without touching the remembered preference; in
        /// debug mode that preference is reapplied.
        /// </summary>
        private void UpdateValueInText() {
            if(!IsDebugMode) {
                SetValueInText(false, false);
                return;
            }
            SetValueInText(_showValueInTextDefaultValue, false);
        }
        /// <summary>
        /// Forced edit mode hides debug mode from callers. The setter compares against the base
        /// state, so it acts only on a real change, and then it refreshes inline values and checks
        /// whether an external unit must close.
        /// </summary>
        public override bool IsDebugMode {
            get {
                return !_isForcedEditMode && base.IsDebugMode;
            }
            set {
                if(base.IsDebugMode != value) {
                    base.IsDebugMode = value;
                    UpdateValueInText();
                    AutoCloseIfNeeded();
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||: read-only when the base says so, or when a model
        /// exists whose container is not editable and edit mode is not forced.
        /// </summary>
        public override bool IsReadOnly {
            get {
                return base.IsReadOnly || this.Model != null && this.Model.Container.IsEditable == false && !_isForcedEditMode;
            }
        }

        /// <summary>
        /// An external unit leaving debug mode is closed at ApplicationIdle. The conditions are
        /// checked again inside the queued action because debug mode or the model may change before
        /// the dispatcher runs it, and a failure is logged rather than thrown.
        /// </summary>
        private void AutoCloseIfNeeded() {
            if(!IsDebugMode && Model != null && Model.IsExternal) {
                Dispatcher.BeginInvoke(new Action(() => {
                    try {
                        if(!IsDebugMode &&
                            Model != null &&
                            Model.IsExternal) {
                            Close();
                        }
                    }
                    catch(Exception e) {
                        Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Stores the forced mode, then refreshes control state now or queues the refresh through
        /// DeferredUpdateControl.
        /// </summary>
        public override void ForceEditMode(bool editorMode, bool deferredUpdate) {
            if(editorMode != _isForcedEditMode) {
                _isForcedEditMode = editorMode;
            }
            if(!deferredUpdate) {
                UpdateControlState(true);
            }
            else {
                DeferredUpdateControl();
            }
        }

        /// <summary>
        /// Queued at ApplicationIdle; a failure during the refresh is logged as a warning.
        /// </summary>
        public void DeferredUpdateControl() {
            Dispatcher.BeginInvoke(new Action(() => {
                try {
                    UpdateControlState(true);
                }
                catch(Exception e) {
                    Logger.LogMessage(LogMessageType.Warning, e.Message, e);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The status line shows the auto-complete hint only when editing is possible.
        /// </summary>
        public override void UpdateControlState(bool force) {
            base.UpdateControlState(force);
            this.UpdateValueInText();
            NotifyPropertyChanged( "IsReadOnly" );
            Status = this.IsReadOnly ? String.Empty : Localizable.StrCtrlSpaceToShowAutoComplete;
        }

        /// <summary>
        /// Debug mode follows the task's debugging state unless edit mode is forced, and the
        /// editor's read-only flag is written only when it differs.
        /// </summary>
        public override void UpdateControlStateForTask( ContainerTask task, bool force ) {
            this.IsDebugMode = !_isForcedEditMode && task.IsDebugging;
            if(__Editor.IsReadOnly != this.IsReadOnly)
                __Editor.IsReadOnly = this.IsReadOnly;
        }

        /// <summary>
        /// Skipped when inline values are off or the POU is not enabled in cycle. Edit tracking is
        /// off so the inserted displays do not count as edits. The whole text is scanned into a
        /// list sorted by offset. Each display then added shifts the text after it, so later
        /// offsets are moved by the running total. Example: if the first display adds 8 characters,
        /// an entry recorded at offset 40 is placed at 48.
        /// </summary>
        protected override void InsertRuntimeValueDisplays() {//background operation
            if(!_showValueInTextEnabled) return;
            if(!((IECObjectPOU)Model).IsEnabledInCycle) return;
            using(__Editor.DisableTrackEditChanges(true)) {
                bool canceled = false;
                CancelableOperation.ExecuteInUIContext((oc) => {
                    CancelableOperation.Progress.LogMessage(String.Format(Localizable.StrCreatingDebugVariableEntriesFor_0_, Model.DisplayName));
                    var text = this.__Editor.Text;
                    var scope = Model.Container.AllVisibleFrom(Program);
                    var factory = new ProcessVariableFactory(this, scope);
                    var arrIndexBuilder = new ArrayIndexProviderBuilder(factory);
                    var infos = new List<RuntimeValueInfo>();
                    // The scan starts at offset 0 and ends at text.Length - 1, the index of the
                    // last character, with no offset shift for the top level.
                    DoInsertVariablesRuntimeValues(factory, arrIndexBuilder, new LiteralParser(Model.Container), text, 0, text.Length - 1, 0, infos, oc);
                    int totalOffsetShift = 0;
                    foreach(var info in infos) {
                        var shiftOffset = 0;
                        __Editor.AddRuntimeValue(totalOffsetShift + info.offset, Model.Container, info.value, out shiftOffset);
                        totalOffsetShift += shiftOffset;
                    }
                    canceled = oc.Cancel;
                }, 500);
            }
        }

        /// <summary>
        /// Offset in the text as it was before any displays were inserted, paired with the variable
        /// or expression whose value is shown there.
        /// </summary>
        internal class RuntimeValueInfo
        {
            public int offset;
            public IProcessVariable value;
            public RuntimeValueInfo(int offset, IProcessVariable value)
            {
                this.offset = offset;
                this.value = value;
            }
        }

        /// <summary>
        /// Also called recursively for the text inside array brackets, where startOffset is the
        /// position of the enclosing token, so offsets found in the index text map back to the full
        /// document.
        /// </summary>
        internal static void DoInsertVariablesRuntimeValues(IProcessVariableFactory factory, ArrayIndexProviderBuilder arrayIndexBuilder, IValueParser valueParser, string text,
            int startAt, int endAt, int startOffset, List<RuntimeValueInfo> infos, ICommunicationsContext oc)
        {
            var tokenEnumerator = new TokenEnumerator(text, factory, arrayIndexBuilder, valueParser, infos, startOffset, oc);
            STParser.EnumTokens(text, startAt, endAt, tokenEnumerator.OnTokenEnumerated);
        }

        
        /// <summary>
        /// Receives tokens from STParser.EnumTokens. A token is either a conditional keyword,
        /// pushed or popped on a stack of open conditions, or a variable path turned into a runtime
        /// value. All results are written to the shared list in ascending offset order.
        /// </summary>
        private class TokenEnumerator
        {
            /// <summary>
            /// Opening keyword, the keyword that closes the condition, and the offset right after
            /// the opening keyword where the condition text begins.
            /// </summary>
            private class ExpressionInfo
            {
                public readonly string TokenOpen;
                public readonly string TokenClose;
                public readonly int StartOffset;

                public ExpressionInfo(string tokenOpen, string tokenClose, int startOffset)
                {
                    TokenOpen = tokenOpen;
                    TokenClose = tokenClose;
                    StartOffset = startOffset;
                }

                /// <summary>
                /// The comparison covers only the keyword's length and ignores case, so it tests
                /// whether the token, from offset on, begins with the closing keyword.
                /// </summary>
                public bool IsMatch(string token, int offset) {
                    return String.Compare(token, offset, TokenClose, 0, TokenClose.Length, StringComparison.InvariantCultureIgnoreCase) == 0;
                }

                /// <summary>
                /// A condition lies between each pair: WHILE ... DO, UNTIL ... END_REPEAT, IF ...
                /// THEN, ELSIF ... THEN.
                /// </summary>
                static readonly Tuple<string, string>[] ExpressionPairs = new Tuple<string, string>[] {
                    new Tuple<string, string>("WHILE", "DO"),
                    new Tuple<string, string>("UNTIL", "END_REPEAT"),
                    new Tuple<string, string>("IF", "THEN"),
                    new Tuple<string, string>("ELSIF", "THEN")
                };
                /// <summary>
                /// Returns the first pair whose opening keyword begins the token, ignoring case, or
                /// null. Example: IF at position 100 gives a condition start of 102.
                /// </summary>
                public static ExpressionInfo IsExpression(string token, int offset, int tokenPos) {
                    foreach(var ep in ExpressionPairs) {
                        if(String.Compare(token, offset, ep.Item1, 0, ep.Item1.Length, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return new ExpressionInfo(ep.Item1, ep.Item2, tokenPos + ep.Item1.Length);
                    }
                    return null;
                }
            }

            /// <summary>
            /// The stack allows nested conditions; only the top entry is compared against incoming
            /// tokens.
            /// </summary>
            private Stack<ExpressionInfo> _expressionStack = new Stack<ExpressionInfo>();

            private string _text;
            private List<RuntimeValueInfo> _infos;
            private ICommunicationsContext _oc;
            private IProcessVariableFactory _factory;
            private ArrayIndexProviderBuilder _arrayIndexBuilder;
            private int _startOffset;
            private IValueParser _valueParser;
            public TokenEnumerator(string text, IProcessVariableFactory factory, ArrayIndexProviderBuilder arrayIndexBuilder, 
                                        IValueParser valueParser, List<RuntimeValueInfo> infos,
                                        int startOffset, ICommunicationsContext oc) {
                this._text = text;
                this._factory = factory;
                this._infos = infos;
                this._arrayIndexBuilder = arrayIndexBuilder;
                this._valueParser = valueParser;
                this._oc = oc;
                this._startOffset = startOffset;
            }

            /// <summary>
            /// Keeps the list in ascending offset order. The common case appends; otherwise it
            /// scans backwards and inserts after the last entry whose offset is not greater, so
            /// equal offsets keep arrival order. Example: [5, 20, 40] plus 20 scans past 40, stops
            /// at 20 and gives [5, 20, 20, 40].
            /// </summary>
            void AddSorted(RuntimeValueInfo info) {
                if(_infos.Any() == false) {
                    _infos.Add(info);
                    return;
                }
                if(info.offset >= _infos.Last().offset) {
                    _infos.Add(info);
                    return;
                }
                int at = _infos.Count - 1;
                while(at >= 0 && _infos[at].offset > info.offset) {
                    --at;
                }
                _infos.Insert(at + 1, info);
            }

            /// <summary>
            /// The condition text runs from start up to, but not including, end. Its value is shown
            /// at the start of the condition, moved by the enclosing start offset.
            /// </summary>
            void ProcessExpression(int start, int end) {
                var expressionValue = BooleanExpressionRuntimeValueProviderBuilder.BuildSimpleExpression(_text, start, end - start, _arrayIndexBuilder, _valueParser);
                if(expressionValue == null)
                    return;// something wrong here

                AddSorted(new RuntimeValueInfo(start + _startOffset, expressionValue));
            }

            /// <summary>
            /// Builds a path from a token such as a.b[i].c: it splits at each '.' or '[', adds
            /// names, and for brackets scans the index text for its own values and adds index
            /// providers. The result is the elements a, b, [i] and c. It returns false for
            /// conditional keywords, which produce no variable, and true otherwise. Calls after the
            /// first pass false, so keywords are only recognised at the start of a token.
            /// </summary>
            bool ProcessComplexToken(string token, int offset, List<ProcessVariablePathElement> path, int tokenPos, bool checkForExpression) {
                // The return values of the recursive calls are ignored, so reaching the end right
                // after a closing bracket just ends the path.
                if(offset >= token.Length) return false;

                if(checkForExpression) {
                    ExpressionInfo info = null;
                    // A matching closer is checked before any new opener, so THEN pops a pending
                    // IF or ELSIF; the condition runs from just after the opener to this token's
                    // position.
                    if(_expressionStack.Any() && _expressionStack.Peek().IsMatch(token, offset)) {
                        info = _expressionStack.Pop();
                        ProcessExpression(info.StartOffset, tokenPos);
                        return false; // expression tokens cannot be further processed
                    }
                    info = ExpressionInfo.IsExpression(token, offset, tokenPos);
                    if(info != null) {
                        _expressionStack.Push(info);
                        return false; // expression tokens cannot be further processed
                    }
                }

                // Position of the first '.' or '[' at or after offset.
                var slash = token.IndexOfAny(new char[] { '.', '[' }, offset);
                // A separator at index 0 of the whole token counts as none, and the whole token
                // then becomes a single name.
                if(slash > 0) {
                    string name = String.Empty;
                    var nameLen = slash - offset;
                    // An empty name, as when '.' directly follows ']', adds no element.
                    if(nameLen > 0) {
                        name = token.Substring(offset, nameLen);
                        if(!String.IsNullOrWhiteSpace(name))
                            path.Add(new ProcessVariablePathElement() { Name = name });
                    }
                    if(token[slash] == '[') {
                        // The returned index of the matching ']' counts as found only when greater
                        // than 0.
                        var closingBracket = STParser.MatchOpeningBracket(token, slash, token.Length - 1, true);
                        if(closingBracket > 0) {
                            // The index text is scanned as a text of its own, with tokenPos as its
                            // start offset. Example: token a[i] at document position 50 finds i at
                            // position 2, so its value is placed at 50 + 2 + 1 = 53.
                            DoInsertVariablesRuntimeValues(_factory, _arrayIndexBuilder, 
                                _valueParser, token, slash + 1, closingBracket - 1, tokenPos, _infos, _oc);
                            var args = new List<Span>();
                            STParser.ExtractArrayParameters(token, ',',  slash + 1, closingBracket - 1, args);
                            var indices = _arrayIndexBuilder.CreateArrayIndexProviders(args, token);
                            if(indices != null) {
                                path.Add(new ProcessVariablePathElement() { ArrayIndeces = indices });
                            }
                            else {
                                // Unsupported index expressions throw; OnTokenEnumerated catches
                                // the exception and drops only this token.
                                throw new ApplicationException(String.Format(Localizable.StrUnsupportedArrayIndicesExpression_0_, token));
                            }
                            // Parsing resumes after the ']' with keyword detection off.
                            ProcessComplexToken(token, closingBracket + 1, path, tokenPos, false);
                        }
                        else {
                            throw new ApplicationException(String.Format(Localizable.StrUnmatchedClosingBracketInExpression_0_, token));
                        }
                    }
                    else {
                        ProcessComplexToken(token, slash + 1, path, tokenPos, false);
                    }
                }
                else {
                    // No further separator, so the rest of the token is the last name.
                    path.Add(new ProcessVariablePathElement() { Name = token.Substring(offset) });
                }

                return true; // continue processing
            }
            /// <summary>
            /// Returning false stops the enumeration and happens only on cancellation. The path
            /// becomes a variable through the factory, and only variables with a runtime value get
            /// a display right after the token's last character. Errors in one token are swallowed
            /// so the scan carries on.
            /// </summary>
            public bool OnTokenEnumerated(string token, int pos) {
                if(_oc.Cancel) return false;
                var path = new List<ProcessVariablePathElement>();
                try {
                    if(ProcessComplexToken(token, 0, path, pos, true)) {
                        var variable = _factory.CreateVariableFor(path);
                        if(variable != null && variable.HasRuntimeValue) {
                            AddSorted(new RuntimeValueInfo(pos + token.Length + _startOffset, variable));
                        }
                    }
                }
                catch(Exception) {
                }
                return true;
            }
        }
        #endregion Implementation
        #region Command Support
        /// <summary>
        /// Rebuilt from scratch on each call. Library containers get no debug commands. The null
        /// entry sits between command groups in the list.
        /// </summary>
        protected void InitCommonDebugCommands() {
            _debugCommands.Clear();
            if(!Model.Container.IsLibrary) {
                _debugCommands.Add(new ControlCommand_Debug_Start(this));
                _debugCommands.Add(new ControlCommand_Debug_Step(this));
                _debugCommands.Add(new ControlCommand_Debug_StepIn(this));
                _debugCommands.Add(new ControlCommand_Debug_StepOut(this));
                _debugCommands.Add(new ControlCommand_Debug_StepCycle(this));
                _debugCommands.Add(new ControlCommand_Debug_Pause(this));
                _debugCommands.Add(new ControlCommand_Debug_Stop(this));

                _debugCommands.Add(new ControlCommand_Debug_ShowNextStatement(this));
                // The breakpoint command is offered in full editors and in SFC step editors, but
                // not in other SFC child editors.
                if(!__Editor.Context.IsSFCChildEditor || __Editor.Context.IsSFCStep) {
                    _debugCommands.Add(new ControlCommand_Debug_Bkp(this));
                }

                _debugCommands.Add(new ControlCommand_Debug_AddWatch(this, true));
                _debugCommands.Add(new ControlCommand_Edit_GoToDefinition(this, true));
                _debugCommands.Add(new ControlCommand_FindAllReferences(this, true));
                _debugCommands.Add(null);
                _debugCommands.Add(new ControlCommand_Debug_OnlineChange(this));
            }
        }

        /// <summary>
        /// Rebuilt from scratch; the null entries sit between groups of commands.
        /// </summary>
        protected void InitCommonEditCommands() {
            _editCommands.Clear();
            _editCommands.Add(new ControlCommand_Edit_Save(this));
            _editCommands.Add(new ControlCommand_Edit_Print_Ext(this));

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
            _editCommands.Add(new ControlCommand_Edit_ToggleBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_PrevBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_NextBookmark(this));
            _editCommands.Add(new ControlCommand_Edit_ClearBookmarks(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_CollapseAll(this));
            _editCommands.Add(new ControlCommand_ExpandAll(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_SelectAll(this));
        }
        /// <summary>
        /// Edit bindings are added before debug bindings; derived classes may override this to add
        /// their own.
        /// </summary>
        protected virtual void InitCommandBindings() {
            InitCommonEditCommandBindings();
            InitCommonDebugCommandBindings();
        }

        /// <summary>
        /// Each binding routes a WPF or shared command to the command binder's execute handler, and
        /// to its can-execute handler where one is given.
        /// </summary>
        private void InitCommonEditCommandBindings() {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, _commandBinder.CB_Edit_Print));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, _commandBinder.CB_Edit_Cut, _commandBinder.CB_Edit_CanCut));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, _commandBinder.CB_Edit_Copy, _commandBinder.CB_Edit_CanCopy));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, _commandBinder.CB_Edit_Paste, _commandBinder.CB_Edit_CanPaste));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, _commandBinder.CB_Edit_Undo, _commandBinder.CB_Edit_CanUndo));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, _commandBinder.CB_Edit_Redo, _commandBinder.CB_Edit_CanRedo));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, _commandBinder.CB_Edit_SelectAll, _commandBinder.CB_Edit_CanSelectAll));

            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ToggleBookmark, _commandBinder.CB_Edit_ToggleBookmark));
            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_GotoBookmarkForward, _commandBinder.CB_Edit_NextBookmark));
            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_GotoBookmarkBackward, _commandBinder.CB_Edit_PrevBookmark));
            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ClearBookmarks, _commandBinder.CB_Edit_ClearBookmarks));

            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_CollapseAllSections, _commandBinder.CB_Edit_CollapseAll));
            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ExpandAllSections, _commandBinder.CB_Edit_ExpandAll));

            this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_Save, _commandBinder.CB_Edit_Save, _commandBinder.CB_Edit_CanSave));
        }

        /// <summary>
        /// Debug bindings exist only when the container is a ContainerTask. Toggle breakpoint is
        /// left unbound in every SFC child editor, including step editors that still get the
        /// breakpoint command in the list.
        /// </summary>
        private void InitCommonDebugCommandBindings() {
            if(this.Model != null && this.Model.Container is ContainerTask) {
                if(!__Editor.Context.IsSFCChildEditor) {
                    this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ToggleBreakPoint, _commandBinder.CB_Debug_ToggleBreakpoint));
                }
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_WatchVariable, _commandBinder.CB_Debug_AddWatch));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ClearBreakPoints, _commandBinder.CB_Debug_ClearBreakpoints));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramPause, _commandBinder.CB_Debug_ProgramPause, _commandBinder.CB_Debug_CanProgramPause));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramRun, _commandBinder.CB_Debug_ProgramRun, _commandBinder.CB_Debug_CanProgramRun));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStop, _commandBinder.CB_Debug_ProgramStop, _commandBinder.CB_Debug_CanProgramStop));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStep, _commandBinder.CB_Debug_ProgramStep, _commandBinder.CB_Debug_CanProgramStep));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStepIn, _commandBinder.CB_Debug_ProgramStepIn, _commandBinder.CB_Debug_CanProgramStepIn));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramStepOut, _commandBinder.CB_Debug_ProgramStepOut, _commandBinder.CB_Debug_CanProgramStepOut));
                this.CommandBindings.Add(new CommandBinding(SharedLibrary.Commands.Cmd_ProgramCompile, _commandBinder.CB_Debug_ProgramCompile, _commandBinder.CB_Debug_CanCompile));
            }
        }

        /// <summary>
        /// Order: bindings, common edit commands plus comment, uncomment and format, one command
        /// per snippet, debug commands, then tool commands. Model must be set before this runs,
        /// since the container is consulted several times.
        /// </summary>
        protected override void InitCommands() {
            this.InitCommandBindings();
            this.InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_Comment(this));
            _editCommands.Add(new ControlCommand_Uncomment(this));
            _editCommands.Add(new ControlCommand_Format(this));

            foreach(var snippet in Snippets) {
                _snippetCommands.Add(new ControlCommand_Snippet(this, snippet));
            }

            this.InitCommonDebugCommands();
            // Library containers also get no value-display or value-converter commands.
            if(!Model.Container.IsLibrary) {
                _debugCommands.Add(null);
                _debugCommands.Add(new ControlCommand_ShowValueText(this));
                _debugCommands.Add(new ControlCommand_Edit_ToolValueConverter_Ext(this));
            }

            _toolCommands.Add(new ControlCommand_SelectVar(this, Localizable.Cmd_SelectVar, null, true));
            _toolCommands.Add(new ControlCommand_DefineVar(this, Localizable.CmdDefineNewVar, true));
            _toolCommands.Add(new ControlCommand_SelectFunctionBlock(this, true));
            _toolCommands.Add(new ControlCommand_Edit_RenameSymbol(this, true));

            if(!Model.Container.IsLibrary) {
                _toolCommands.Add(new ControlCommand_Debug_AddWatch(this, true));
            }
            _toolCommands.Add(new ControlCommand_Edit_GoToDefinition(this, true));
            _toolCommands.Add(new ControlCommand_FindAllReferences(this, true));
            _toolCommands.Add(null);
            _toolCommands.Add(new ControlCommand_Editor_DisplayWarnings(this));
        }
        
        #endregion Command Support
        #region IToolBoxContentProvider Members
        /// <summary>
        /// Created on first read per thread and activated for this editor on every read, so
        /// whichever editor reads it last owns the shared content.
        /// </summary>
        protected IECToolboxContent DefaultToolBoxContent {
            get {
                if(_toolboxContent == null) {
                    _toolboxContent = new IECToolboxContent();
                }
                _toolboxContent.Activate(this);
                return _toolboxContent;
            }
        }

        /// <summary>
        /// Does nothing when no content was ever created on this thread.
        /// </summary>
        void DeactivateToolboxContent() {
            if(_toolboxContent != null) 
                _toolboxContent.Deactivate(this);
        }

        /// <summary>
        /// Unsubscribing and clearing the command lists and bindings happen on every call;
        /// deactivating the toolbox and disposing the base happen only while a model is set.
        /// </summary>
        public override void Dispose() {
            this.UnsubscribeForDocumentChanges();
            this.UnsubscribeForContainerChnages();
            if(this.Model != null) { // avoid repeatative disposal call
                this.DeactivateToolboxContent();
                base.Dispose();
            }
            _debugCommands.Clear();
            _editCommands.Clear();
            _toolCommands.Clear();
            this.CommandBindings.Clear();
        }

        /// <summary>
        /// Reading this also activates the shared content for this editor through
        /// DefaultToolBoxContent.
        /// </summary>
        public UIElement ToolBoxContent {
            get {
                return this.DefaultToolBoxContent.Content;
            }
        }
        #endregion

        #region Overrides

        public override CodeElement.Target Target {
            get {
                return CodeElement.Target.Program_ST;
            }
        }

        /// <summary>
        /// One toolbox component per cached snippet, each also given the collection that holds it.
        /// </summary>
        public override ToolBoxCategory CreateControlToolBoxCategory() {
            var snippets = new ObservableCollectionEx<IToolBoxComponent>();
            foreach(var sn in Snippets) {
                snippets.Add(new STToolBoxComponent(sn.Title, sn.Shortcut, sn.Id, sn.Code, sn.Title, sn.ToolboxImageKey, snippets));
            }
            return new ToolBoxCategory(Localizable.StrSTTools, snippets);
        }

        /// <summary>
        /// Nothing to reset, because the snippet list is cached and shared.
        /// </summary>
        public void ResetToolBox() {
        }

        /// <summary>
        /// Built on the first read from the model controller and container of the first editor to
        /// ask; every later editor reuses that array.
        /// </summary>
        private SnippetSource[] Snippets {
            get {
                if(_snippets == null) {
                    _snippets = new STEditorSnippetsMenager(this.Model.Controller, this.Model.Container)
                                       .SnippetSources().ToArray();
                }

                return _snippets;
            }
        }
        #region Bookmarks support

        /// <summary>
        /// Works with 0-based lines. The first bookmark of this code element on the caret line is
        /// removed from the container and the editor; otherwise a new one is created. It is filled
        /// from the editor context so MatchCodeElement finds it later, placed on the line with
        /// column -1, and added to both.
        /// </summary>
        public override void ToggleBookmark() {
            int docLineNo = __Editor.TextArea.Caret.Line - 1;
            Bookmark bkm = null;
            foreach(Bookmark m in Program.Container.Bookmarks) {
                if(this.MatchCodeElement( m )) {
                    int line = m.GetLine(0);
                    if(line == docLineNo) {
                        bkm = m;
                        break;
                    }
                }
            }
            if(bkm != null) {
                Program.Container.Bookmarks.Remove(bkm);
                __Editor.RemoveBookmark(bkm);
            }
            else { // add new bookmark here
                bkm = new Bookmark(Model.Container.Project, 1);
                __Editor.Context.PopulateCodeElement(bkm);
                bkm.SetLine(docLineNo, 0);
                bkm.Col = -1;
                Program.Container.Bookmarks.Add(bkm);
                __Editor.AddBookmark(docLineNo, bkm);
            }

        }
        
        /// <summary>
        /// Returns the next bookmark line in the given direction, wrapping around, and returns line
        /// itself when there are no bookmarks. minAt and maxAt start at line, so wrapping happens
        /// when line is at or beyond the extreme. Example with bookmarks 3, 8 and 15: forward from
        /// 5 gives 8, from 15 gives 3, from 20 gives 3; backward from 3 gives 15.
        /// </summary>
        private int NextBookmark(int line, System.Windows.Documents.LogicalDirection dir) {
            int at = line;
            int minAtAfter = at, maxAtBefore = at, minAt = at, maxAt = at;
            if(dir == System.Windows.Documents.LogicalDirection.Forward) {
                foreach(Bookmark bkm in Program.Container.Bookmarks) {
                    if(this.MatchCodeElement( bkm )) {
                        var bkmLine = bkm.GetLine(0);
                        if(bkmLine > at) {
                            // The first bookmark found after line replaces the starting value;
                            // later ones replace it only when nearer.
                            if(minAtAfter == at)
                                minAtAfter = bkmLine;
                            else if(bkmLine < minAtAfter)
                                minAtAfter = bkmLine;
                        }
                        if(bkmLine < minAt)
                            minAt = bkmLine;
                        if(bkmLine > maxAt)
                            maxAt = bkmLine;
                    }
                }
                if(at == maxAt)
                    return minAt;
                else
                    return minAtAfter;
            }
            else {
                foreach(Bookmark bkm in Program.Container.Bookmarks) {
                    if(this.MatchCodeElement( bkm )) {
                        var bkmLine = bkm.GetLine(0);
                        if(bkmLine < at) {
                            // Mirror of the forward case: the first bookmark found before line
                            // replaces the starting value, later ones only when nearer.
                            if(maxAtBefore == at)
                                maxAtBefore = bkmLine;
                            else if(bkmLine > maxAtBefore)
                                maxAtBefore = bkmLine;
                        }
                        if(bkmLine < minAt)
                            minAt = bkmLine;
                        if(bkmLine > maxAt)
                            maxAt = bkmLine;
                    }
                }
                if(at == minAt)
                    return maxAt;
                else
                    return maxAtBefore;
            }

        }

        public override void NavigateToNextBookmark() {
            int bkmLine = __Editor.TextArea.Caret.Line - 1;
            bkmLine = NextBookmark(bkmLine, System.Windows.Documents.LogicalDirection.Forward);
            // The caret moves only when the result lies within the document's lines.
            if((bkmLine >= 0) && (bkmLine < __Editor.Document.LineCount))
                __Editor.GotoPosition(new CaretPos { Line = bkmLine, Column = 0 });
        }

        public override void NavigateToPrevBookmark() {
            int bkmLine = __Editor.TextArea.Caret.Line - 1;
            bkmLine = NextBookmark(bkmLine, System.Windows.Documents.LogicalDirection.Backward);
            if((bkmLine >= 0) && (bkmLine < __Editor.Document.LineCount))
                __Editor.GotoPosition(new CaretPos { Line = bkmLine, Column = 0 });
        }

        /// <summary>
        /// The list is copied because bookmarks are removed while iterating; bookmarks of other
        /// code elements stay.
        /// </summary>
        public override void DeleteAllBookmarks() {
            foreach(Bookmark m in Program.Container.Bookmarks.ToList()) {
                if(this.MatchCodeElement( m )) {
                    Program.Container.Bookmarks.Remove(m);
                    __Editor.RemoveBookmark(m);
                }
            }
        }

        /// <summary>
        /// Nothing to store: BeforeRemoveLine and LineInserted keep bookmark lines current as the
        /// text changes.
        /// </summary>
        public override void StoreBookmarks() {
        }

        /// <summary>
        /// The editor display is cleared and rebuilt from the container. Bookmarks of this code
        /// element that lie beyond the last line are deleted from the container; the list is copied
        /// so that deletion can happen inside the loop.
        /// </summary>
        public override void RestoreBookmarks() {
            __Editor.RemoveAllBookmarks();
            int nlines = __Editor.Document.LineCount;
            foreach(Bookmark m in Program.Container.Bookmarks.ToList()) {
                if(this.MatchCodeElement( m )) {
                    int docLineNo = m.GetLine(0);
                    if(docLineNo < nlines) {
                        __Editor.AddBookmark(docLineNo, m);
                    }
                    else {
                        Program.Container.Bookmarks.Remove(m);
                    }
                }
            }
        }
        #endregion
        #region Breakpoints support

        /// <summary>
        /// The editor's breakpoints are rebuilt from the manager. A breakpoint of this code element
        /// whose line is out of range or fails DocumentValidator is deleted from the manager; the
        /// list is copied so that deletion can happen inside the loop.
        /// </summary>
        protected override void SyncBreakpoints() {
            __Editor.RemoveAllBreakpoints();
            var doc = __Editor.Document;
            var nlines = doc.LineCount;
            if(Model.Container.DebugManager != null &&
                Model.Container.DebugManager.BreakpointManager != null) {
                foreach(var bkp in Model.Container.DebugManager.BreakpointManager.AllBreakpoints.OfType<Breakpoint>().ToList()) {
                    if(this.MatchCodeElement( bkp )) {
                        // Read as a 1-based line, which is what the range check against LineCount
                        // and DocumentValidator expect.
                        var line = bkp.GetBkpLineAtBase(1);
                        if(line <= nlines && line > 0 &&
                            DocumentValidator.LineNumberIsValid(doc, line)) {
                            __Editor.AddBreakpoint(bkp);
                        }
                        else {
                            Model.Container.DebugManager.BreakpointManager.DeleteBreakpoint(bkp);
                        }
                    }
                }
            }
        }
        #endregion
        #region Symbol under cursor support

        /// <summary>
        /// Falls back to BOOL when no variable is found at the caret.
        /// </summary>
        public override string GetTypeName() {
            string symbol = String.Empty;
            var varFound = FindSelectedVariable(out symbol);
            if(varFound != null) return varFound.VariableType;
            return "BOOL";
        }

        /// <summary>
        /// Block or function names are inserted as a call, as an existing instance offered through
        /// intellisense, or as a new instance. A variable whose type is an available block gets a
        /// call to that instance. Anything else, and any failure while choosing, is inserted as
        /// plain text.
        /// </summary>
        public override void InsertSymbol( string symbol ) {
            bool isBracketNeeded = false;
            // Besides the result, this reports whether the symbol is used with brackets, which
            // decides between a direct call and an instance.
            if(Model.Container.IsBlockOrFunction(this.Model as IECObjectPOU, symbol, out isBracketNeeded, true)) {
                try {
                    if(STParser.IsOperator( symbol )) {
                        this.InsertText( symbol );
                        return;
                    }
                    // Without brackets an instance is needed: an existing visible variable of this
                    // type is offered through intellisense, otherwise a new instance named Inst_
                    // plus the symbol, made unique in the program group, is defined and inserted.
                    if(!isBracketNeeded) {
                        var visibleScope = this.Model.Container.AllVisibleFrom(Program);
                        if(visibleScope != null) {
                            var instance = visibleScope.FirstOrDefault(v => { return String.Compare(v.VariableType, symbol) == 0; });
                            if(instance != null) {
                                this.DisplayIntellisense(instance.DisplayName, IntellisenseComponents.All, symbol, Localizable.Cmd_SelectVar, -1, 0);
                                return;
                            }
                        }
                        var newName = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName(
                                            String.Format("Inst_{0}", symbol), Program.Group);
                        this.DefineInsertSymbol( symbol, newName, true );
                        return;
                    }
                }
                catch(Exception) {
                    this.InsertText( symbol );
                    return;
                }

                // Only the bracketed case reaches here; a block with the same display name
                // generates the call text, otherwise the bare symbol is inserted.
                var fbui = this.Model.Container.GetAllAvailableBlocks(this.Model as IECObjectPOU, false, true).FirstOrDefault(
                                b => b.DisplayName == symbol);
                if(fbui != null) {
                    this.InsertText( fbui.GenerateCall(symbol,true) );
                }
                else {
                    this.InsertText( symbol );
                }
            }
            else {
                // The symbol is taken as a variable name; if its type is an available block, a
                // call on that instance is inserted.
                var instance = this.Model.Container.AllVisibleFrom(Program).FirstOrDefault(v => v.DisplayName == symbol);
                if(instance != null) {
                    var fbui = this.Model.Container.GetAllAvailableBlocks(this.Model as IECObjectPOU, false, true).FirstOrDefault(
                                    b => b.DisplayName == instance.VariableType);
                    if(fbui != null) {
                        this.InsertText( fbui.GenerateCall(symbol,true) );
                        return;
                    }
                }
                this.InsertText( symbol );
            }
        }

        /// <summary>
        /// Errors while finding or jumping to the definition go through the main window's try/catch
        /// runner instead of propagating.
        /// </summary>
        public override void GoToCurrentSymbolDefinition() {
            var mw = SharedLibrary.MPSingletons.MainWindow;
            mw.RunTryCatchBlock(()=>{
                var offset = 0;
                var symbol = GetSymbolName(out offset, true);
                EditorExtensions.GoToSymbolDefinition( this, symbol );
            });
        }
        #region Symbol Renaming 

        public override bool CanRenameSymbol() {
            return !this.IsReadOnly;
        }

        /// <summary>
        /// The dialog's validation callback asks the name generator; a non-empty message shows a
        /// tooltip and returns false so the name is refused. Setting DisplayName performs the
        /// rename, and any error is reported in a dialog rather than thrown.
        /// </summary>
        public override void RenameSymbol( System.Windows.FrameworkElement sender ) {
            if(this.IsReadOnly)
                return;
            string symbol = String.Empty;
            var varFound = FindSelectedVariable(out symbol);
            if(varFound != null) {
                string newName = RenameDlg.ShowRenameDlg(sender, varFound.DisplayName, (s, n) => {
                    var serviceMessage = ServiceManager.GetService<IECNameGenerator>().ValidateNewVariableName(varFound, n, varFound.Container, varFound.Group);
                    if(!String.IsNullOrEmpty(serviceMessage)) {
                        s.ShowNameProblemTooltip(serviceMessage);
                        return false;
                    }
                    return true;
                }, varFound.MainWindow, Jalvador.Themes.WindowLocation.Center);
                try {
                    varFound.DisplayName = newName;
                }
                catch(Exception err) {
                    MPErrorReport.ReportError( varFound.MainWindow.Window, Localizable.StrError, err );
                }
            }
        }
        #endregion Symbol Renaming
        public override void ChangeCurrentBlock( FunctionBlockInfo bi ) {
           this.InsertSymbol(bi.DisplayName);
        }
        #endregion
        #region Auto-Format Document
        public override bool CanIndent() {
            return !this.IsReadOnly && __Editor.EnableIndent;
        }

        /// <summary>
        /// With a selection, the 1-based lines from the selection's first to last line are
        /// indented. Without one, the user may first be asked to confirm reformatting the whole
        /// program, and then every line from 1 to LineCount is indented.
        /// </summary>
        public override void Indent() {
            if(!this.IsReadOnly && __Editor.EnableIndent) {
                if(this.HasSelection) {
                    int startLine = __Editor.Document.GetLineByOffset(__Editor.SelectionStart).LineNumber;
                    int lastLine = __Editor.Document.GetLineByOffset(__Editor.SelectionStart + __Editor.SelectionLength).LineNumber;
                    __Editor.TextArea.IndentationStrategy.IndentLines(__Editor.Document, startLine, lastLine);
                }
                else {
                    var settings = SharedLibrary.SharedLib_SettingsProxy.Default;
                    if(settings.ShowMessageReformatWholeProgram ) {
                        var chkBox = new MessageWithCheckBox(SharedLibrary.Properties.Localizable.StrNoSelectionFormatWholeDocument) {
                            CheckText = SharedLibrary.Properties.Localizable.StrDoNotAskMeInTheFeature, IsChecked = false
                        };                       
                        if(SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.OKCancel, this.Model.MainWindow.Window, SharedLibrary.Properties.Localizable.CmdReformat, chkBox)==Pelrorix.Windows.Controls.TaskDialogResult.Cancel) {
                            return;
                        }
                        // The checkbox asks not to be asked again, so the stored setting is its
                        // inverse, and it is saved at once.
                        settings.ShowMessageReformatWholeProgram =!chkBox.IsChecked;
                        settings.EditorSettings_Save();

                    }

                    __Editor.TextArea.IndentationStrategy.IndentLines(__Editor.Document, 1, __Editor.Document.LineCount);
                }
            }
        }
        #endregion

        /// <summary>
        /// Closes the hosting container when there is one; otherwise does nothing.
        /// </summary>
        public override void Close() {
            Container?.Close();
        }

        #region Comment/Uncomment
        /// <summary>
        /// Possible when editable and there is a selection or a non-empty current line.
        /// </summary>
        public override bool CanCommentSelection(bool comment) {
            return !IsReadOnly && (HasSelection || !IsActiveRowEmpty);
        }

        /// <summary>
        /// Runs inside a named undo group so one undo reverts it. The group is ended only when the
        /// undo stack still reports this method's descriptor as its last group descriptor.
        /// </summary>
        public override void CommentSelection(bool comment) {
            if(IsReadOnly) {
                return;
            }
            string groupDescriptor = "groupCommentOutText";
            __Editor.Document.UndoStack.StartUndoGroup(groupDescriptor);
            try {
                if(HasSelection) {
                    int lineno = __Editor.Document.GetLineByOffset(__Editor.SelectionStart).LineNumber;
                    int endlineno = __Editor.Document.GetLineByOffset(__Editor.SelectionStart + __Editor.SelectionLength).LineNumber;
                    CommentLines(__Editor, lineno, endlineno - lineno + 1, comment);
                }
                else {
                    if(!IsActiveRowEmpty) {
                        CommentLines(__Editor, __Editor.CaretPosition.Line, 1, comment);
                    }
                }
            }
            finally {
                if(groupDescriptor.Equals(__Editor.Document.UndoStack.LastGroupDescriptor)) {
                    __Editor.Document.UndoStack.EndUndoGroup();
                }
            }
        }

        /// <summary>
        /// Validates the 1-based start line and the count, returns at once on an empty document,
        /// and stops early at the document's end. Commenting puts // at column 0, in front of any
        /// indentation. Uncommenting removes // only when it directly follows the leading spaces.
        /// Example: "    //x := 1;" becomes "    x := 1;", while "x := 1; // note" stays unchanged.
        /// </summary>
        public static void CommentLines(STEditor editor, int startLine, int lineCount, bool addComment) {
            var doc = editor.Document;
            if(doc.LineCount <= 0) {
                return;
            }
            if(startLine > doc.LineCount || startLine < 1) {
                throw new ArgumentException("startLine");
            }
            if(lineCount > doc.LineCount || lineCount < 0) {
                throw new ArgumentException("lineCount");
            }
            // Its own undo group, so the lines are undone together even when called outside
            // CommentSelection.
            doc.UndoStack.StartUndoGroup();
            try {
                ICSharpCode.AvalonEdit.Document.DocumentLine line = doc.GetLineByNumber(startLine);
                int count = lineCount;
                while(line != null && count-- > 0) {
                    if(addComment) {
                        doc.Replace(line, "//" + doc.GetText(line));
                    }
                    else {
                        string text = doc.GetText(line);
                        int idx = text.IndexOf("//");
                        if(idx == IEC61131_3.Models.STParser.CountLeadingSpaces(text)) {
                            doc.Replace(line, text.Remove(idx, 2));
                        }
                    }
                    line = line.NextLine;
                }
            }
            finally {
                doc.UndoStack.EndUndoGroup();
            }
        }
        #endregion Comment/Uncomment
        #endregion Overrides
    }


}
