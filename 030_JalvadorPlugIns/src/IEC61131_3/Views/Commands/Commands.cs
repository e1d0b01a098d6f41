/*
 * Provides the editor commands that act on an IItemView, each a subclass of
 * ControlCommand_Base<IItemView> that hands the base constructor a label, an icon key and optional
 * key gestures, reports IsEnabled or IsChecked from the view, and forwards DoExecute to one view
 * method. Most classes keep the last reported state in a field and, in OnUpdateState, raise
 * PropertyChanged only when the live value differs from that cache. A few also subscribe to the
 * view's own PropertyChanged, which requires the view to implement INotifyPropertyChanged or the
 * explicit cast throws at construction. The recipe column commands act only when the view is a
 * JalvadorEditRecipe.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Bound to Shift+F12 and kept off the toolbar; IsEnabled is read live from the view each time
    /// it is queried.
    /// </summary>
    public class ControlCommand_FindAllReferences : ControlCommand_Base<IItemView>
    {
        public ControlCommand_FindAllReferences(IItemView control, bool rootLevelMenu)
            : base(control, SharedLibrary.Properties.Localizable.StrFindAllReferences, null, new List<KeyGesture>(new[] { new KeyGesture(Key.F12, ModifierKeys.Shift) }))
        {
            AppearsInToolBar = false;
            // With rootLevelMenu false the entry is nested under the Variables context submenu;
            // with true, ContextMenuPath keeps whatever the base assigned.
            if (rootLevelMenu == false)
                ContextMenuPath = Localizable.StrVariables;
        }

        public override bool IsEnabled => _control.CanFindAllReferences;

        protected override void DoExecute()
        {
            _control.FindAllReferences();
        }
    }


    /// <summary>
    /// Toggle whose checked state lives in the view's IsGridVisible rather than in the command;
    /// DoExecute is empty, so changes arrive through the IsChecked setter, as IsCheckable is true.
    /// </summary>
    public class ControlCommand_Grid : ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// Last grid visibility announced, compared in OnUpdateState to detect changes made to the
        /// view by other paths.
        /// </summary>
        private bool _wasOn;

        public ControlCommand_Grid(IItemView control)
            : base(control, Localizable.Cmd_DisplayGrid, SharedLibrary.Themes.IconSet.UseGrid, null)
        {
            _wasOn = IsChecked;
            AppearsInContextMenu = false;
        }

        /// <summary>
        /// Overriding with an empty body means the base handling of view property changes does not
        /// run here; grid changes are caught by polling in OnUpdateState instead.
        /// </summary>
        protected override void OnControlPropertyChanged(string name)
        {
        }

        public override bool IsCheckable => true;

        public override bool IsEnabled => true;

        protected override void DoExecute()
        {
        }

        protected override void OnUpdateState()
        {
            base.OnUpdateState();
            bool on = IsChecked;
            // Example: _wasOn is false and the grid is shown elsewhere, so IsGridVisible is true;
            // the cache becomes true and IsChecked is raised once, and later calls with the same
            // value return early.
            if (on == _wasOn)
                return;
            _wasOn = on;
            NotifyPropertyChanged("IsChecked");
        }

        public override bool IsChecked
        {
            get => _control.IsGridVisible;

            set
            {
                // An equal value returns without writing the view. The setter leaves _wasOn
                // unchanged, so the next OnUpdateState sees a difference and raises IsChecked
                // again.
                if (IsChecked == value)
                    return;
                _control.IsGridVisible = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
    }


    /// <summary>
    /// Inserts a new symbol with an empty name on the Insert key; with enabledWhenDebugging false
    /// the command is disabled while the view is in debug mode.
    /// </summary>
    public class ControlCommand_InsertVar : ControlCommand_Base<IItemView>
    {
        private static readonly ResourceKey imageKey = Themes.IconSet.ButtonAddVar;
        private bool _wasEnabled;
        private bool _enabledWhenDebugging;

        public ControlCommand_InsertVar(IItemView control, bool enabledWhenDebugging)
            : base(control, Localizable.TLInsertNewVar, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.Insert) }))
        {
            _enabledWhenDebugging = enabledWhenDebugging;
            _wasEnabled = IsEnabled;
            ((INotifyPropertyChanged)_control).PropertyChanged += onControlPropertyChanged;
        }

        private void onControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDebugMode changes can alter IsEnabled, and only when debugging may disable
            // the command; with enabledWhenDebugging true, IsEnabled is constantly true and no
            // notification is needed.
            if (_enabledWhenDebugging || e.PropertyName != "IsDebugMode")
                return;
            NotifyPropertyChanged("IsEnabled");
        }

        /// <summary>
        /// Example: enabledWhenDebugging false and IsDebugMode true gives false;
        /// enabledWhenDebugging true gives true regardless of mode.
        /// </summary>
        public override bool IsEnabled => _enabledWhenDebugging || !_control.IsDebugMode;

        protected override void DoExecute()
        {
            _control.InsertSymbol(string.Empty);
        }
    }

    /// <summary>
    /// Bound to Ctrl+I; enablement is announced both from the view's CanSelectReplaceSymbol change
    /// event and from polling in OnUpdateState, so one change can raise IsEnabled twice.
    /// </summary>
    public class ControlCommand_SelectVar : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;

        public ControlCommand_SelectVar(IItemView control, string name, ResourceKey resourceKey = null, bool rootLevelMenu = false)
            : base(control, name, resourceKey ?? imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.I, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
            var notify = (INotifyPropertyChanged)_control;
            notify.PropertyChanged += OnControlPropertyChanged;
            if (rootLevelMenu == false)
                ContextMenuPath = Localizable.StrVariables;
        }

        private void OnControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CanSelectReplaceSymbol")
                return;
            NotifyPropertyChanged("IsEnabled");
        }

        public override bool IsEnabled => _control.CanSelectReplaceSymbol;

        protected override void DoExecute()
        {
            _control.SelectReplaceSymbol(string.Empty);
        }

        protected override void OnUpdateState()
        {
            // State is compared and announced before base.OnUpdateState runs, the same order used
            // by the other polling commands here.
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
        private static readonly ResourceKey imageKey = Themes.IconSet.ButtonAddVar;
    }

    /// <summary>
    /// Bound to Ctrl+D; shares the CanSelectReplaceSymbol condition with the select command but
    /// calls DefineInsertSymbol, and learns of changes only by polling.
    /// </summary>
    public class ControlCommand_DefineVar : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;

        public ControlCommand_DefineVar(IItemView control, string name, bool rootLevelMenu = false)
            : base(control, name, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.D, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
            if (rootLevelMenu == false)
                ContextMenuPath = Localizable.StrVariables;
        }

        public override bool IsEnabled => _control.CanSelectReplaceSymbol;

        protected override void DoExecute()
        {
            _control.DefineInsertSymbol();
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
        private static readonly ResourceKey imageKey = SharedLibrary.Themes.IconSet.ButtonAddGuided;
    }

    /// <summary>
    /// Bound to Ctrl+B; enablement follows CanChangeBlock and is detected only by polling.
    /// </summary>
    public class ControlCommand_SelectFunctionBlock : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;

        public ControlCommand_SelectFunctionBlock(IItemView control, bool rootLevelMenu = false)
            : base(control, Localizable.Cmd_SelectFunctionBlock, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.B, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
            if (rootLevelMenu == false)
                ContextMenuPath = Localizable.StrVariables;
        }

        public override bool IsEnabled => _control.CanChangeBlock;

        protected override void DoExecute()
        {
            _control.ChangeBlock();
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
        private static readonly ResourceKey imageKey = Themes.IconSet.ButtonAddBlock;
    }


    /// <summary>
    /// Checkable command whose checked state is read and written through GetValueInText and
    /// SetValueInText on the view; DoExecute is empty.
    /// </summary>
    public class ControlCommand_ShowValueText : ControlCommand_Base<IItemView>
    {
        private static readonly ResourceKey imageKey = SharedLibrary.Themes.IconSet.ShowValuesInText;
        private bool _wasChecked;
        private bool _wasEnabled;

        public ControlCommand_ShowValueText(IItemView control)
            : base(control, Localizable.Cmd_ShowValueText, imageKey, null)
        {
            _wasChecked = IsChecked;
            _wasEnabled = IsEnabled;
        }

        /// <summary>
        /// The constructor already reads IsChecked through the view, so the view must be non-null
        /// when the command is built even though this property tolerates null.
        /// </summary>
        public override bool IsEnabled => _control != null;

        public override bool IsCheckable => true;

        public override bool IsChecked
        {
            get => _control.GetValueInText();

            set => _control.SetValueInText(value, true);
        }

        protected override void DoExecute()
        { }

        protected override void OnUpdateState()
        {
            // Checked and enabled states are polled independently, and each raises its own
            // notification when it differs from its cache.
            if (_wasChecked != IsChecked)
            {
                _wasChecked = IsChecked;
                NotifyPropertyChanged("IsChecked");
            }
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }


    /// <summary>
    /// Bound to Ctrl+K; calls CommentSelection with true, while the uncomment command calls the
    /// same pair of methods with false.
    /// </summary>
    public class ControlCommand_Comment : ControlCommand_Base<IItemView>
    {
        private static readonly ResourceKey imageKey = SharedLibrary.Themes.IconSet.SelectionComment;
        private bool _wasEnabled;

        public ControlCommand_Comment(IItemView control)
            : base(control, Localizable.StrCommentSelection, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.K, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
        }

        /// <summary>
        /// IsReadOnly.Equals(false) is the same as !IsReadOnly; because &amp;&amp; short-circuits,
        /// CanCommentSelection is not called on a read-only view.
        /// </summary>
        public override bool IsEnabled => _control.IsReadOnly.Equals(false) && _control.CanCommentSelection(true);

        protected override void DoExecute()
        {
            _control.CommentSelection(true);
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }

    /// <summary>
    /// Bound to Ctrl+U; enablement has the same shape as the comment command, with false passed to
    /// CanCommentSelection.
    /// </summary>
    public class ControlCommand_Uncomment : ControlCommand_Base<IItemView>
    {
        private static readonly ResourceKey imageKey = SharedLibrary.Themes.IconSet.SelectionUncomment;
        private bool _wasEnabled;

        public ControlCommand_Uncomment(IItemView control)
            : base(control, Localizable.StrUnCommentSelection, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.U, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled => _control.IsReadOnly.Equals(false) && _control.CanCommentSelection(false);

        protected override void DoExecute()
        {
            _control.CommentSelection(false);
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }


    /// <summary>
    /// Bound to Ctrl+Q with the reformat label; enablement comes from CanIndent and execution calls
    /// Indent.
    /// </summary>
    public class ControlCommand_Format : ControlCommand_Base<IItemView>
    {
        private static readonly ResourceKey imageKey = SharedLibrary.Themes.IconSet.AutoFormat;
        private bool _wasEnabled;

        public ControlCommand_Format(IItemView control)
            : base(control, SharedLibrary.Properties.Localizable.CmdReformat, imageKey, new List<KeyGesture>(new[] { new KeyGesture(Key.Q, ModifierKeys.Control) }))
        {
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled => _control.CanIndent();

        protected override void DoExecute()
        {
            _control.Indent();
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }

    /// <summary>
    /// Label and toolbar icon come from the snippet, read in the base call, so snippet must be
    /// non-null; the command is shown only outside the context menu.
    /// </summary>
    public class ControlCommand_Snippet : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        private SnippetSource _snippet;

        public ControlCommand_Snippet(IItemView control, SnippetSource snippet)
            : base(control, snippet.Title, snippet.ToolbarImageKey, null)
        {
            AppearsInContextMenu = false;
            _snippet = snippet;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled => !_control.IsReadOnly;

        protected override void DoExecute()
        {
            // With caret information the snippet is inserted at the view's caret column and line;
            // otherwise its raw Code is inserted as text inside a PushCaret and PopCaret(true)
            // pair. Focus returns to the view in both cases.
            if (_control.HasCaretInfo)
            {
                _control.InsertSnippet((int)_control.CaretColumn, (int)_control.CaretLine, _snippet);
            }
            else
            {
                _control.PushCaret();
                _control.InsertText(_snippet.Code);
                _control.PopCaret(true);
            }
            _control.Focus();
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }

    /// <summary>
    /// Bound to Delete; enabled when the view has a selection and is writable, tracked both by the
    /// view's change event and by polling.
    /// </summary>
    public class ControlCommand_Edit_Delete : ControlCommand_Base<IItemView>
    {
        private bool _canDelete;

        public ControlCommand_Edit_Delete(IItemView control, bool appearsInToolbar = true)
            : base(control, Localizable.Cmd_Delete, SharedLibrary.Themes.IconSet.Delete16, new List<KeyGesture>(new[] { new KeyGesture(Key.Delete) }))
        {
            // Reads the view directly, so construction requires a non-null view even though
            // IsEnabled handles null.
            _canDelete = _control.HasSelection && _control.IsReadOnly.Equals(false);
            ((INotifyPropertyChanged)_control).PropertyChanged += OnControlPropertyChanged;
            AppearsInToolBar = appearsInToolbar;
        }

        private void OnControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasSelection and IsReadOnly feed the enabled state; other property names are
            // ignored.
            if (e.PropertyName != "HasSelection" && e.PropertyName != "IsReadOnly")
                return;
            NotifyPropertyChanged("IsEnabled");
        }

        /// <summary>
        /// The null-conditional yields false for a missing view, and the short-circuit then skips
        /// reading IsReadOnly.
        /// </summary>
        public override bool IsEnabled => (_control?.HasSelection ?? false) && _control.IsReadOnly.Equals(false);

        protected override void DoExecute()
        {
            _control.Delete();
        }

        protected override void OnUpdateState()
        {
            // base.OnUpdateState is not called here, unlike most of the other polling commands.
            bool canDelete = _control.HasSelection && _control.IsReadOnly.Equals(false);
            if (canDelete == _canDelete)
                return;
            _canDelete = canDelete;
            NotifyPropertyChanged("IsEnabled");
        }
    }


    #region RECIPE TABLE COMMANDS

    /// <summary>
    /// Adding a column depends only on the control being writable. The action itself runs only when
    /// the control is a JalvadorEditRecipe.
    /// </summary>
    public class ControlCommand_Columns_New : ControlCommand_Base<IItemView>
    {
        private bool _isEnabled;

        public ControlCommand_Columns_New(IItemView control)
            : base(control, Localizable.StrAddNewColumn, null, null)
        {
            // Cache starts from writability, the same condition IsEnabled uses.
            _isEnabled = _control.IsReadOnly.Equals(false);
            AppearsInToolBar = false;
        }

        public override bool IsEnabled => _control.IsReadOnly.Equals(false);

        protected override void DoExecute()
        {
            if (_control is JalvadorEditRecipe edit)
                edit.AddNewColumn();
        }

        protected override void OnUpdateState()
        {
            // Same test as IsEnabled; this override also does not call base.OnUpdateState.
            bool newState = !_control.IsReadOnly;
            if (_isEnabled != newState)
            {
                _isEnabled = newState;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }

    public class ControlCommand_Columns_Rename : ControlCommand_Base<IItemView>
    {
        private bool _isEnabled;

        public ControlCommand_Columns_Rename(IItemView control)
            : base(control, Localizable.StrRenameColumn, null, null)
        {
            // Cache starts from writability while IsEnabled uses CanRenameColumn; for a writable
            // view with CanRenameColumn false the first OnUpdateState sees true against false and
            // raises IsEnabled.
            _isEnabled = _control.IsReadOnly.Equals(false);
            AppearsInToolBar = false;
        }

        /// <summary>
        /// Views that are not a JalvadorEditRecipe are never enabled for renaming.
        /// </summary>
        public override bool IsEnabled => _control is JalvadorEditRecipe edit && edit.CanRenameColumn;

        protected override void DoExecute()
        {
            if (_control is JalvadorEditRecipe edit)
                edit.ColumnRename();
        }

        protected override void OnUpdateState()
        {
            // Views that are not a JalvadorEditRecipe yield false, matching IsEnabled.
            bool newState = false;
            if (_control is JalvadorEditRecipe edit)
                newState = edit.CanRenameColumn;
            if (_isEnabled != newState)
            {
                _isEnabled = newState;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }

    public class ControlCommand_Columns_Delete : ControlCommand_Base<IItemView>
    {
        private bool _canDelete;

        public ControlCommand_Columns_Delete(IItemView control)
            : base(control, SharedLibrary.Properties.Localizable.StrDeleteColumn, null, null)
        {
            // For other views _canDelete keeps its default false, which matches IsEnabled, so no
            // spurious first notification occurs.
            if (_control is JalvadorEditRecipe edit)
                _canDelete = edit.CanDeleteColumn;
            AppearsInToolBar = false;
        }

        public override bool IsEnabled => _control is JalvadorEditRecipe edit && edit.CanDeleteColumn;

        protected override void DoExecute()
        {
            if (_control is JalvadorEditRecipe edit)
                edit.DeleteColumn();
        }

        protected override void OnUpdateState()
        {
            // Defaults to false so non-recipe views compute the same state IsEnabled reports.
            bool newState = false;
            if (_control is JalvadorEditRecipe edit)
                newState = edit.CanDeleteColumn;
            if (_canDelete != newState)
            {
                _canDelete = newState;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }

    #endregion
}
