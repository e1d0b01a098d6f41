/*
 * Provides two editors for one bindings object plus three WPF converters.
 * JalvadorEditBindingsGuided is a UserControl that shows binding entries in the __table grid. The
 * model is attached in the constructor, and Create then builds the edit commands, mirrors their
 * shortcuts into InputBindings, syncs the model and starts listening for IsEditable changes;
 * double-clicking a name cell opens an intellisense popup to choose a variable.
 * JalvadorEditBindingsXml is a text editor that loads the bindings' Text into AvalonEdit and
 * writes edits back through SetText with the lock lifted, while its context object sets XML
 * highlighting and tags find results as Bindings. The converters format a position/size pair and
 * turn booleans into localized mode strings and back.
 */
using Windows.Native;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    #region JalvadorEditBindingsGuided

    public partial class JalvadorEditBindingsGuided : UserControl, IItemView
    {
        #region Private Fields

        /// <summary>
        /// Supplied by the host through Container; Close forwards to it and does nothing while it
        /// is null.
        /// </summary>
        private SharedLibrary.IDocumentContainer _container;
        private Models.IECObjectBindings _model;
        /// <summary>
        /// Set by Create and read through both the public Owner property and the explicit
        /// IItemViewBase.Owner.
        /// </summary>
        private FrameworkElement _owner;
        /// <summary>
        /// Backing field for IsDebugMode, which the UpdateControlStateForLibrary and
        /// UpdateControlStateForTask callbacks change.
        /// </summary>
        private bool _isDebugMode;
        /// <summary>
        /// Guard that keeps DisplayIntellisense from opening a second popup; OnIntellisenseClosed
        /// clears it.
        /// </summary>
        private bool _isIntellisenseDisplayed;
        /// <summary>
        /// Ordered command list in which null entries are separators; InitCommands fills it, and
        /// both the context menu and the keyboard/mouse bindings are built from it.
        /// </summary>
        private List<object> _editCommands = new List<object>();
        private List<object> _snippetCommands = new List<object>();

        #endregion

        #region Construction

        /// <summary>
        /// The model becomes the DataContext before InitializeComponent, so XAML bindings created
        /// during initialization resolve against it; AttachView registers this view with the model,
        /// and Dispose undoes that.
        /// </summary>
        public JalvadorEditBindingsGuided(Models.IECObjectBindings model)
        {
            DataContext = _model = model;
            _model.AttachView(this);

            InitializeComponent();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The null check makes a second Dispose harmless, because the model is detached and
            // cleared only once.
            if (_model != null)
            {
                _model.DetachView(this);
                _model = null;
            }

            DataContext = null;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed; the
        /// IsDebugMode setter passes names explicitly so it can notify dependent properties.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Public Properties

        public Models.CodeElement.Target Target
        {
            get { return Models.CodeElement.Target.Bindings; }
        }

        /// <inheritdoc />
        public uint ItemID
        {
            get { return _model.ItemID; }
            set { throw new NotSupportedException(); }
        }

        public SharedLibrary.IDocumentContainer Container
        {
            get => _container;
            set => _container = value;
        }

        public bool CanClose => true;
        public void Close()
        {
            Container?.Close();
        }

        public bool IsDebugMode
        {
            get { return _isDebugMode; }
            set
            {
                // Notifications are raised only on a real change, and they include the properties
                // derived from IsReadOnly so bound command states refresh together.
                if (_isDebugMode != value)
                {
                    _isDebugMode = value;
                    NotifyPropertyChanged("IsDebugMode");
                    NotifyPropertyChanged("IsReadOnly");
                    NotifyPropertyChanged("CanInsert");
                    NotifyPropertyChanged("CanSelectReplaceSymbol");
                }
            }
        }

        public bool IsReadOnly
        {
            // Read-only requires debug mode and a container that is not editable; a null Model or
            // Container counts as not editable. For example, debug on with IsEditable false gives
            // true, while debug off always gives false.
            get { return IsDebugMode && !(Model?.Container?.IsEditable == true); }
        }

        public bool IsModified
        {
            get { return false; }
            set { }
        }

        public bool CanPrint
        {
            get { return false; }
        }

        public bool CanCut
        {
            get { return !IsReadOnly; }
        }

        public bool CanCopy
        {
            get { return true; }
        }

        public bool CanPaste
        {
            get { return !IsReadOnly; }
        }

        public bool CanUndo
        {
            get { return false; }
        }

        public bool CanRedo
        {
            get { return false; }
        }

        public bool CanZoom
        {
            get { return false; }
        }

        public int ZoomRatio
        {
            get { return 1; }
            set { }
        }

        public int CellWidth
        {
            get { return 1; }
            set { }
        }

        public int CellHeight
        {
            get { return 1; }
            set { }
        }

        public bool CodeCollapsingSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Reads and writes go straight to the model; an assignment calls SetText at once and is
        /// not buffered in the view.
        /// </summary>
        public string Text
        {
            get { return _model.Text; }
            set { _model.SetText(value); }
        }

        /// <inheritdoc />
        public FrameworkElement Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Rebuilds the command list from scratch and replaces every InputBinding on the control,
        /// so repeated calls do not pile up duplicate bindings; the order added here is the menu
        /// order.
        /// </summary>
        private void InitCommands()
        {
            _editCommands.Clear();

            _editCommands.Add(new Commands.ControlCommand_Edit_Save(this));
            _editCommands.Add(null);

            _editCommands.Add(new Commands.ControlCommand_InsertVar(this, false));
            _editCommands.Add(new Commands.ControlCommand_SelectVar(this, Properties.Localizable.Cmd_SelectVar, SharedLibrary.Themes.IconSet.ProgramEdit, false));
            _editCommands.Add(new Commands.ControlCommand_Edit_Delete(this, true));
            _editCommands.Add(null);

            _editCommands.Add(new Commands.ControlCommand_Edit_SelectAll(this));
            _editCommands.Add(null);

            {
                // Clearing removes all input bindings on this control, including any declared in
                // XAML, before those derived from the commands are added.
                InputBindings.Clear();

                foreach (var item in _editCommands)
                {
                    // The as-cast drops the null separators and any entry that is not an
                    // IControlCommand.
                    var command = item as IControlCommand;

                    if (command != null && command.Shortcuts != null)
                    {
                        foreach (var shortcut in command.Shortcuts)
                        {
                            // Each key gesture becomes a KeyBinding and each mouse gesture a
                            // MouseBinding; shortcuts of any other type are skipped.
                            var key = shortcut as KeyGesture;
                            if (key != null)
                            {
                                InputBindings.Add(new KeyBinding(command, key));
                            }
                            else
                            {
                                var mouse = shortcut as MouseGesture;
                                if (mouse != null)
                                    InputBindings.Add(new MouseBinding(command, mouse));
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<object> EditCommands { get { return _editCommands; } }
        public IEnumerable<object> SnippetCommands { get { return _snippetCommands; } }
        /// <summary>
        /// These three lists are always empty, and each call returns a new zero-length array.
        /// </summary>
        public IEnumerable<object> ToolCommands { get { return new object[0]; } }
        public IEnumerable<object> DebugCommands { get { return new object[0]; } }
        public IEnumerable<object> ControlCommands { get { return new object[0]; } }

        /// <summary>
        /// The context menu is built from the same EditCommands list as the shortcuts, so both
        /// expose the same commands.
        /// </summary>
        public ControlCommandContainer BuildContextMenuItems()
        {
            return ContextMenuBuilder.BuildContextMenuItems(this, EditCommands);
        }

        /// <summary>
        /// The explicit interface member exposes the control's own CommandBindings collection as a
        /// typed sequence; Cast is evaluated lazily on enumeration.
        /// </summary>
        IEnumerable<CommandBinding> IItemView.CommandBindings { get { return this.CommandBindings.Cast<CommandBinding>(); } }

        public string Status
        {
            get
            {
                // Shows the localized read-only text only while IsReadOnly is true, and an empty
                // string otherwise.
                return IsReadOnly ? Properties.Localizable.StrReadOnly : string.Empty;
            }
        }

        public bool HasCaretInfo { get { return false; } }
        public uint CaretLine { get { return 0; } }
        public string CaretLineText { get { return string.Empty; } }
        public uint CaretColumn { get { return 0; } }
        public string CaretColumnText { get { return string.Empty; } }

        #endregion

        #region IItemView

        public bool CanSelectReplaceSymbol { get { return !IsReadOnly; } }
        public bool CanChangeBlock { get { return false; } }

        public InstanceInfo InstanceData
        {
            get { return null; }
            set { throw new NotSupportedException(); }
        }

        public bool IsGridVisible
        {
            get { return true; }
            set { }
        }

        public event System.ComponentModel.CancelEventHandler SavingContents;
        /// <summary>
        /// Raises SavingContents with a new CancelEventArgs when at least one handler is attached.
        /// </summary>
        private void RaiseSavingContents()
        {
            if (SavingContents != null)
                SavingContents(this, new CancelEventArgs());
        }

        public event EventHandler Disposing;
        private void RaiseDisposing()
        {
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
        }

        public Models.IECObject Model { get { return _model; } }
        public string HelpKeyword { get { return string.Empty; } }

        FrameworkElement IItemViewBase.Owner { get { return _owner; } }
        public event PropertyChangedEventHandler PropertyChanged;
        public void AddSpyListVariable(uint? spyListId) { }
        public void AddWatchVariable(int watchIndex) { }
        public void ApplyEditorSettings() {	}
        public bool CanCommentSelection(bool comment) { return false; }
        public bool CanIndent() { return false; }
        public bool CanRenameSymbol() { return false; }
        public bool CanSwapItemStyle() { return false; }
        public void ChangeBlock() {	}
        public void ChangeCurrentBlock(Models.FunctionBlockInfo bi) { }
        /// <summary>
        /// Clears the bindings by passing an empty string to the model's SetText.
        /// </summary>
        public void ClearContents() { _model.SetText(string.Empty); }
        public void CollapseAllSections() {	}
        public void CommentSelection(bool comment)	{ }
        public void Copy() { }
        /// <summary>
        /// The order matters: commands and input bindings exist before the model is synchronized
        /// and control state is forced, and the container subscription is added last so later
        /// IsEditable changes trigger a refresh. The control returns itself as its visual.
        /// </summary>
        public UIElement Create(FrameworkElement owner)
        {
            Owner = owner;

            InitCommands();
            LoadContents(true);
            UpdateControlState(true);

            Model.Container.PropertyChanged += OnContainerPropertyChanged;

            return this;
        }

        private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matching uses string.Compare, which is case-sensitive; only IsEditable causes a
            // non-forced control-state update.
            if (string.Compare(e.PropertyName, "IsEditable") == 0)
            {
                UpdateControlState(false);
            }
        }

        public SharedLibrary.ToolBox.ToolBoxCategory CreateControlToolBoxCategory() { return null;}
        public void Cut() { }
        public void Delete()
        {
            foreach (var binding in __table.SelectedItems.OfType<Models.IECObjectBindings.BindingEntry>().ToList())
            {
            }
        }
        public void DeleteAllBookmarks() { }
        public void EnableSyntax(bool enable) { }
        public void ExpandAllSections() { }
        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindAll(SharedLibrary.IFindReplaceTextParams frp, bool replaceAll) { return null; }
        public void ForceEditMode(bool editorMode, bool deferredUpdate) { }
        public void FromXml(XElement element) { }
        public IInputElement GetDefaultFocusedElement()
        {
            // Keyboard focus goes to the bindings grid by default.
            return __table;
        }
        public bool GetValueInText() { return false; }
        public void GoToCurrentSymbolDefinition() { }
        public void Indent() { }
        public bool CanInsert => !IsReadOnly;
        public void Insert()
        {
            // Insert forwards to InsertSymbol with an empty string.
            InsertSymbol(string.Empty);
        }
        public void InsertSnippet(int x, int y, SharedLibrary.TextEditing.Snippets.SnippetSource snippet) { }
        public void InsertSymbol(string symbol)
        {
        }
        public void InsertText(int x, int y, string text) { }
        public void InsertText(string text) { }
        public bool IsDefaultEditorFor(Models.IECObject model) { return model is Models.IECObjectBindings; }
        /// <summary>
        /// Both LoadContents overloads ignore their flags and call Synchronize(false) on the model.
        /// </summary>
        public void LoadContents(bool force = false) { _model.Synchronize(false); }
        public void LoadContents(bool force = false, bool isHidden = false) { _model.Synchronize(false); }
        public void LocateError(string pos, bool selectWord = false) { }
        /// <summary>
        /// Only code elements whose target is Bindings belong to this view.
        /// </summary>
        public bool MatchCodeElement(Models.CodeElement element) { return element.ElementTarget == Jalvador.PlugIns.IEC61131_3.Models.CodeElement.Target.Bindings; }
        public bool MatchSFCChildContext(SFCChildContext context) { return false; }
        public void NavigateToNextBookmark() { }
        public void NavigateToPrevBookmark() { }
        public void Paste() { }
        public void PopCaret() {}
        public void PopCaret(bool restore) { }
        public void Print() { }
        public void PushCaret() {}
        public void Redo() { }
        public void RenameSymbol(FrameworkElement sender) {  }
        public void ResetStepPos() { }
        public void RestoreBookmarks() { }
        /// <summary>
        /// Saving ignores the cancel args and runs the same Synchronize(false) as loading.
        /// </summary>
        public void SaveContents(CancelEventArgs args) { _model.Synchronize(false); }
        public void SelectAll()
        {
            __table.SelectAll();
        }
        public void SelectNone()
        {
            // Clearing SelectedItem empties the selection, and the grid's SelectionChanged handler
            // then refreshes HasSelection.
            __table.SelectedItem = null;
        }
        public bool HasSelection => __table.SelectedItem != null;
        public bool CanSelectAll => true;
        public bool CanFindAllReferences => false;
        public void FindAllReferences() { }

        public void SelectReplaceSymbol(string text)
        {
            // The text argument is not used; the popup is seeded from the grid's current selection
            // instead.
            DisplayIntellisense();
        }

        public void SetDefaultBlock() { }
        public void SetProject(Models.IECContainer project) { }
        public void SetStepPos(string pos, string caller, string instance) { }
        public void SetValueInText(bool enable, bool rememberValue) { }
        public bool StartingCommandExecution(Jalvador.SharedLibrary.DebugProgramCommandID command) { return false; }
        public void StoreBookmarks() {}
        public void SwapItemStyle() { }
        public void ToggleBookmark() { }
        public void ToggleBreakpoint() { }
        public System.Xml.Linq.XElement ToXml(string elementName) { return null; }
        public void Undo() { }
        /// <summary>
        /// Control-state refresh is delegated to the container with this view; a null Model or
        /// Container makes it a no-op.
        /// </summary>
        public void UpdateControlState(bool force) { Model?.Container?.UpdateControlState(this, force); }
        /// <summary>
        /// Library items never run in debug mode, while task items follow task.IsDebugging; either
        /// way the IsDebugMode setter raises notifications only when the value changes.
        /// </summary>
        public void UpdateControlStateForLibrary(Models.ContainerLibrary lib, bool force) {	IsDebugMode = false;	}
        public void UpdateControlStateForTask(Models.ContainerTask task, bool force) { IsDebugMode = task.IsDebugging; }
        public void ZoomIn() { }
        public void ZoomOut() { }
        #endregion
        #region IItemViewBase
        /// <summary>
        /// The explicit IItemView.Focus forwards to UIElement.Focus, and IsVisible maps to the
        /// control's own IsVisible.
        /// </summary>
        void IItemView.Focus() { Focus(); }
        bool IItemViewBase.IsVisible { get { return IsVisible; } }
        #endregion IItemViewBase
        #region Private Methods

        /// <summary>
        /// The flag is set before the popup is created, so a reentrant call returns at once until
        /// OnIntellisenseClosed resets it. The FullPath of the selected BindingEntry seeds the
        /// popup and is null when nothing, or another item type, is selected. The popup is limited
        /// to Variables with "BOOL" as the type argument, and its offsets are half the control's
        /// actual size, so a 400x300 control gives (200,150).
        /// </summary>
        protected void DisplayIntellisense()
        {
            if (_isIntellisenseDisplayed)
                return;

            _isIntellisenseDisplayed = true;

            var oldSize = (__table.SelectedItem as Models.IECObjectBindings.BindingEntry)?.FullPath;

            Popup intellisense = new IntellisenseEditorPopup(Model.Container.GetCachedBlocks(Model as Models.IECObjectPOU), oldSize, this,
                IntellisenseComponents.Variables, "BOOL", OnIntellisenseClosed, Properties.Localizable.Cmd_SelectVar);
            var offset = new Point(ActualWidth / 2, ActualHeight / 2);
            intellisense.PlacementTarget = this;
            intellisense.Placement = PlacementMode.Absolute;
            intellisense.IsOpen = true;
            intellisense.HorizontalOffset = offset.X;
            intellisense.VerticalOffset = offset.Y;
        }

        /// <summary>
        /// This view cannot define symbols, so both overloads throw NotSupportedException.
        /// </summary>
        public virtual void DefineInsertSymbol()
        {
            throw new NotSupportedException();
        }

        public void DefineInsertSymbol(string type, string name, bool generateCall)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called when the popup closes: restore is requested when edits were not applied, focus
        /// returns to the control, and the guard is cleared so the popup can open again. It always
        /// returns true.
        /// </summary>
        private bool OnIntellisenseClosed(bool editsApplied)
        {
            PopCaret(!editsApplied);
            Focus();
            _isIntellisenseDisplayed = false;
            return true;
        }


        #endregion

        #region Event Handlers

        private void __table_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Read-only mode blocks editing by double-click.
            if (IsReadOnly)
                return;

            {
                // Only DataGridCell senders in the name column open the popup, and marking the
                // event handled stops further processing of that double-click.
                var cell = sender as DataGridCell;

                if (cell != null && cell.Column == __nameColumn)
                {
                    DisplayIntellisense();

                    e.Handled = true;
                }
            }
        }

        #endregion

        private void __table_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps HasSelection bindings current, because the property is computed from the grid
            // each time it is read.
            NotifyPropertyChanged(nameof(HasSelection));
        }

        public void ApplyStoredSettings()
        {
        }
    }

    #endregion

    #region JalvadorEditBindingsXml

    /// <summary>
    /// Text-editor view of the same bindings object, built on the ST view with its own context
    /// class.
    /// </summary>
    public class JalvadorEditBindingsXml : JalvadorViewST
    {
        #region Construction

        public JalvadorEditBindingsXml(Models.IECObjectBindings context) : base(context, new JalvadorEditBindingsXmlContext()) {}

        #endregion

        #region JalvadorViewST

        public override Models.CodeElement.Target Target { get { return Models.CodeElement.Target.Bindings; } }
        public Models.IECObjectBindings Bindings { get { return Model as Models.IECObjectBindings; } }


        public override bool IsDefaultEditorFor(Models.IECObject prog)
        {
            return prog is Models.IECObjectBindings;
        }

        /// <summary>
        /// The base commands come first and these are appended after them, so the save, clipboard,
        /// undo and select-all entries follow the base entries in the menu.
        /// </summary>
        protected override void InitCommands()
        {
            base.InitCommands();

            _editCommands.Add(new Commands.ControlCommand_Edit_Save(this));
            _editCommands.Add(null);

            _editCommands.Add(new Commands.ControlCommand_Edit_Cut(this));
            _editCommands.Add(new Commands.ControlCommand_Edit_Copy(this));
            _editCommands.Add(new Commands.ControlCommand_Edit_Paste(this));
            _editCommands.Add(new Commands.ControlCommand_Edit_Undo(this));
            _editCommands.Add(new Commands.ControlCommand_Edit_Redo(this));
            _editCommands.Add(null);

            _editCommands.Add(new Commands.ControlCommand_Edit_SelectAll(this));
        }

        protected override void LoadContentsCore(bool resetUndoStack, bool force, bool redraw, bool isHidden = false)
        {
            // Loads only when bindings exist, and only the first time unless force is set.
            if (Bindings != null && (!_isContentLoaded || force))
            {
                _isLoadingContents = true;

                // Indentation and edit tracking are turned off while Text is assigned, so loading
                // neither re-indents the content nor counts as a user edit; tracking is then
                // restored to its earlier value instead of being forced on.
                __Editor.EnableIndent = false;
                bool trackEditChange = __Editor.TrackEditChanges;
                __Editor.TrackEditChanges = false;
                Text = Bindings.Text;
                __Editor.TrackEditChanges = trackEditChange;
                __Editor.EnableIndent = true;
                IsModified = false;

                // Clearing the undo stack keeps undo from returning to the text that was shown
                // before the load.
                if (resetUndoStack)
                    __Editor.Document.UndoStack.ClearAll();

                _isLoadingContents = false;
                // Read-only state is applied after loading, and the background parse is skipped
                // for hidden loads.
                __Editor.IsReadOnly = IsReadOnly;
                _isContentLoaded = true;

                if (!isHidden)
                    __Editor.Context.BkgroundParse(redraw);
            }
        }

        /// <summary>
        /// The lock is lifted only around SetText and restored to its earlier value in the finally
        /// block, even when SetText throws; the warnings list is not used.
        /// </summary>
        protected override void SaveContentsCore(string text, List<Models.ParserException> warnings)
        {
            bool wasLocked = Bindings.IsLocked;
            try
            {
                Bindings.IsLocked = false;
                Bindings.SetText(text);
            }
            finally
            {
                Bindings.IsLocked = wasLocked;
            }
        }

        #endregion
    }

    /// <summary>
    /// Editor context for the XML view: it follows container property changes, turns off automatic
    /// indentation, sets XML highlighting and tags find results as Bindings.
    /// </summary>
    internal class JalvadorEditBindingsXmlContext : STEditorContext
    {
        #region External Data

        const string _keyBindingsEditHighlighting = "iecBindingsEditHighlighting";

        #endregion

        #region STEditorContext

        public override void Initialize(JalvadorViewST view)
        {
            base.Initialize(view);

            var bindings = view.__Editor.DataContext as Models.IECObjectBindings;
            // Removing the handler before adding it prevents a duplicate subscription when
            // Initialize runs again on the same container.
            bindings.Container.PropertyChanged -= OnProjectPropertyChanged;
            bindings.Container.PropertyChanged += OnProjectPropertyChanged;

            // A null IndentationStrategy stops AvalonEdit from indenting new lines automatically.
            view.__Editor.TextArea.IndentationStrategy = null;

            SetSyntaxHighlighting(bindings.Container, false);
        }

        /// <summary>
        /// The override is empty, so the warning and exception lists are returned unchanged.
        /// </summary>
        protected override void BkgroundParseCore(string text, List<Models.ParserException> warnings, List<Models.ParserException> exceptions)
        {
        }

        #endregion

        #region Internal Properties

        public Models.IECObjectBindings Bindings { get { return __View.__Editor.DataContext as Models.IECObjectBindings; } }

        #endregion

        /// <summary>
        /// The project and forceNew arguments are ignored; the shared XML color scheme is used when
        /// one is set, otherwise AvalonEdit's built-in "XML" definition.
        /// </summary>
        public override void SetSyntaxHighlighting(Models.IECContainer project, bool forceNew)
        {
            if (__View == null || __View.__Editor == null)
                return;
            
            __View.__Editor.SyntaxHighlighting = SharedLibrary.TextEditing.XMLEditorColorScheme.Highlighting ??                
                ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("XML");
        }

        #region Caret

        protected override void OnCaretPositionChanged()
        {
            base.OnCaretPositionChanged();

            if (__View == null)
                return;
            
            int lineY = __View.__Editor.TextArea.Caret.Line;
            int lineX = __View.__Editor.TextArea.Caret.Column;

            if (lineY == _lastCaretY && lineX == _lastCaretX)
                return;

            int lastY = _lastCaretY;
            bool lineChanged = _lastCaretY != lineY;

            _lastCaretX = lineX;
            _lastCaretY = lineY;

            if (__View.__Editor.Document.IsInUpdate)
                return;

            if (!__View.__Editor.IsReadOnly)
            {
                if (lineChanged)
                {
                    if (__View.__Editor.Document.UndoStack.AcceptChanges)
                        __View.__Editor.ApplyIndent(lastY);
                }
            }
        }

        #endregion

        #region Removing registered code element instance

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

        #region Find/Replace

        /// <summary>
        /// Tagging results with the Bindings target lets code that matches by target, such as
        /// MatchCodeElement in the guided view, recognize them.
        /// </summary>
        public override Models.FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, SharedLibrary.IFindReplaceTextParams search)
        {
            var result = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            result.ElementTarget = Jalvador.PlugIns.IEC61131_3.Models.CodeElement.Target.Bindings;
            return result;
        }
        #endregion
    }

    #endregion

    #region Converters

    /// <summary>
    /// Formats a position and a size as a range label; the instance comes from the Singleton base.
    /// </summary>
    public class BindingRangeConverter : Jalvador.BaseLib.Singleton<BindingRangeConverter>, IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two values are required; any other count, or a null array, gives an empty
            // string. Each value is parsed from its ToString and becomes 0 when that fails, so 8
            // and 16 give "[8-16]" and "abc" and 4 give "[0-4]".
            if (values != null && values.Length == 2)
            {
                int position;
                int.TryParse(values[0].ToString(), out position);
                int size;
                int.TryParse(values[1].ToString(), out size);
                return $"[{position}-{size}]";
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, because ConvertBack returns null.
            return null;
        }

        #endregion
    }

    public class BoolToExecuteModeConverter : Jalvador.BaseLib.Singleton<BoolToExecuteModeConverter>, System.Windows.Data.IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a value whose text parses as true selects the run-as-fast-as-possible string;
            // false, null or unparsable text selects the triggered string.
            bool runFast = false;

            bool temp = true;
            if (value != null && bool.TryParse(value.ToString(), out temp))
                runFast = temp;

            return runFast ? Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrRunAsFastAsPossible : Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrTriggered;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, or text that matches the fast string ignoring case, maps back to True; any
            // other text maps to False.
            if (value == null)
                return Jalvador.BaseLib.BoxedBool.True;

            if (string.Compare(value.ToString(), Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrRunAsFastAsPossible, true) == 0)
                return Jalvador.BaseLib.BoxedBool.True;

            return Jalvador.BaseLib.BoxedBool.False;
        }

        #endregion
    }

    public class BoolToCompileModeConverter : Jalvador.BaseLib.Singleton<BoolToCompileModeConverter>, System.Windows.Data.IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True selects the debug configuration string, while false, null or unparsable text
            // selects release.
            bool debug = false;

            bool temp = false;
            if (value != null && bool.TryParse(value.ToString(), out temp))
                debug = temp;

            return debug ? Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrConfigurationDebug : Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrConfigurationRelease;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // As with the execute-mode converter, null maps back to True, here meaning debug, and
            // only a case-insensitive match of the debug string also gives True.
            if (value == null)
                return Jalvador.BaseLib.BoxedBool.True;

            if (string.Compare(value.ToString(), Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrConfigurationDebug, true) == 0)
                return Jalvador.BaseLib.BoxedBool.True;

            return Jalvador.BaseLib.BoxedBool.False;
        }

        #endregion
    }

    #endregion
}
