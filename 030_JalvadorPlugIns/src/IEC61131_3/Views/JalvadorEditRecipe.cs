using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.ViewModels;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The recipe editor: a grid of the recipe's entries, a variable path and one value per
    /// column, the columns named by the recipe's headers. Columns are added, renamed (with the
    /// rename popup) and deleted through the recipe's view model; the recipe writes its file on
    /// each change. The grid is built in code (the view has no XAML of its own).
    /// </summary>
    public class JalvadorEditRecipe : UserControl, IItemView
    {
        #region Private Fields

        private IDocumentContainer _container;
        private IECObjectRecipe _recipe;
        private RecipeViewModel _viewModel;
        private FrameworkElement _owner;
        private bool _isDebugMode;
        private readonly DataGrid __table;
        private readonly List<object> _editCommands = new List<object>();
        private readonly List<object> _snippetCommands = new List<object>();

        #endregion

        #region Construction

        public JalvadorEditRecipe(IECObjectRecipe recipe)
        {
            _recipe = recipe;
            _viewModel = new RecipeViewModel(recipe);
            DataContext = _viewModel;

            __table = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = true,
                CanUserDeleteRows = true,
                SelectionUnit = DataGridSelectionUnit.CellOrRowHeader,
                HeadersVisibility = DataGridHeadersVisibility.All,
            };
            __table.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(RecipeViewModel.Entries)));
            __table.SelectedCellsChanged += (s, e) => NotifyPropertyChanged(nameof(HasSelection));
            Content = __table;

            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            BuildColumns();
        }

        public void Dispose()
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.Dispose();
                _viewModel = null;
            }
            if (_recipe != null && _recipe.Container != null)
                _recipe.Container.PropertyChanged -= OnContainerPropertyChanged;
            RaiseDisposing();
            DataContext = null;
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Recipe and columns

        /// <summary>
        /// The recipe edited.
        /// </summary>
        public IECObjectRecipe Recipe
        {
            get { return _recipe; }
        }

        /// <summary>
        /// The view model of the grid.
        /// </summary>
        public RecipeViewModel ViewModel
        {
            get { return _viewModel; }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RecipeViewModel.Headers))
                BuildColumns();
        }

        /// <summary>
        /// The path column, then one column per header bound to that value of the row.
        /// </summary>
        private void BuildColumns()
        {
            if (_viewModel == null)
                return;
            __table.Columns.Clear();
            __table.Columns.Add(new DataGridTextColumn
            {
                Header = Properties.Localizable.StrVariable,
                Binding = new Binding(nameof(RecipeEntryViewModel.Path)) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
            });
            int index = 0;
            foreach (string header in _viewModel.Headers.ToList())
            {
                __table.Columns.Add(new DataGridTextColumn
                {
                    Header = header,
                    Binding = new Binding(string.Format("Values[{0}].Value", index)) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                });
                index++;
            }
        }

        /// <summary>
        /// The value column of the current cell; -1 when the current cell is the path's or none.
        /// </summary>
        private int CurrentValueColumn
        {
            get
            {
                DataGridColumn column = __table.CurrentCell.Column ?? __table.SelectedCells.Select(c => c.Column).FirstOrDefault();
                int displayIndex = column != null ? __table.Columns.IndexOf(column) : -1;
                return displayIndex > 0 ? displayIndex - 1 : -1;
            }
        }

        public bool CanRenameColumn
        {
            get { return !IsReadOnly && CurrentValueColumn >= 0; }
        }

        /// <summary>
        /// Opens the rename popup over the grid for the current value column; the new name may
        /// not be another column's.
        /// </summary>
        public void ColumnRename()
        {
            int columnIdx = CurrentValueColumn;
            if (!CanRenameColumn || columnIdx < 0)
                return;
            string current = _viewModel.GetHeader(columnIdx);
            List<string> others = _viewModel.Headers.Where((h, i) => i != columnIdx).ToList();
            JalvadorEditRecipeRenameColumnPopup popup = new JalvadorEditRecipeRenameColumnPopup
            {
                PlacementTarget = __table,
                Placement = PlacementMode.Center,
            };
            popup.Show(current, others, name => _viewModel?.SetColumnHeader(name, columnIdx));
        }

        /// <summary>
        /// A value column can go while more than one is left.
        /// </summary>
        public bool CanDeleteColumn
        {
            get { return !IsReadOnly && CurrentValueColumn >= 0 && _viewModel != null && _viewModel.Headers.Count() > 1; }
        }

        public void DeleteColumn()
        {
            int columnIdx = CurrentValueColumn;
            if (CanDeleteColumn && columnIdx >= 0)
                _viewModel.DeleteColumn(columnIdx);
        }

        public void AddNewColumn()
        {
            if (!IsReadOnly)
                _viewModel?.AddNewColumn();
        }

        #endregion

        #region Public Properties

        public CodeElement.Target Target
        {
            get { return CodeElement.Target.Recipe; }
        }

        public uint ItemID
        {
            get { return _recipe.ItemID; }
            set { throw new NotSupportedException(); }
        }

        public IDocumentContainer Container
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
                if (_isDebugMode != value)
                {
                    _isDebugMode = value;
                    __table.IsReadOnly = IsReadOnly;
                    NotifyPropertyChanged(nameof(IsDebugMode));
                    NotifyPropertyChanged(nameof(IsReadOnly));
                    NotifyPropertyChanged(nameof(CanInsert));
                }
            }
        }

        /// <summary>
        /// Read-only while debugging a container that is not editable then.
        /// </summary>
        public bool IsReadOnly
        {
            get { return IsDebugMode && !(Model?.Container?.IsEditable == true); }
        }

        /// <summary>
        /// The recipe writes its file on each change, so the view is never left modified.
        /// </summary>
        public bool IsModified
        {
            get { return false; }
            set { }
        }

        public bool CanPrint => false;
        public bool CanCut => false;
        public bool CanCopy => false;
        public bool CanPaste => false;
        public bool CanUndo => false;
        public bool CanRedo => false;
        public bool CanZoom => false;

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

        public bool CodeCollapsingSupported => false;

        /// <summary>
        /// The entries as the recipe's file holds them, one line each.
        /// </summary>
        public string Text
        {
            get { return string.Join(Environment.NewLine, _recipe.Entries.Select(e => e.FormatLine())); }
            set { }
        }

        public FrameworkElement Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region Commands

        private void InitCommands()
        {
            _editCommands.Clear();
            _editCommands.Add(new Commands.ControlCommand_Edit_Save(this));
            _editCommands.Add(null);
            _editCommands.Add(new Commands.ControlCommand_Columns_New(this));
            _editCommands.Add(new Commands.ControlCommand_Columns_Rename(this));
            _editCommands.Add(new Commands.ControlCommand_Columns_Delete(this));
            _editCommands.Add(null);
            _editCommands.Add(new Commands.ControlCommand_Edit_Delete(this, true));
            _editCommands.Add(new Commands.ControlCommand_Edit_SelectAll(this));

            InputBindings.Clear();
            foreach (IControlCommand command in _editCommands.OfType<IControlCommand>())
            {
                if (command.Shortcuts == null)
                    continue;
                foreach (var shortcut in command.Shortcuts)
                {
                    if (shortcut is KeyGesture key)
                        InputBindings.Add(new KeyBinding(command, key));
                    else if (shortcut is MouseGesture mouse)
                        InputBindings.Add(new MouseBinding(command, mouse));
                }
            }
        }

        public IEnumerable<object> EditCommands { get { return _editCommands; } }
        public IEnumerable<object> SnippetCommands { get { return _snippetCommands; } }
        public IEnumerable<object> ToolCommands { get { return new object[0]; } }
        public IEnumerable<object> DebugCommands { get { return new object[0]; } }
        public IEnumerable<object> ControlCommands { get { return new object[0]; } }

        public ControlCommandContainer BuildContextMenuItems()
        {
            return ContextMenuBuilder.BuildContextMenuItems(this, EditCommands);
        }

        IEnumerable<CommandBinding> IItemView.CommandBindings { get { return this.CommandBindings.Cast<CommandBinding>(); } }

        public string Status
        {
            get { return IsReadOnly ? Properties.Localizable.StrReadOnly : string.Empty; }
        }

        public bool HasCaretInfo { get { return false; } }
        public uint CaretLine { get { return 0; } }
        public string CaretLineText { get { return string.Empty; } }
        public uint CaretColumn { get { return 0; } }
        public string CaretColumnText { get { return string.Empty; } }

        #endregion

        #region IItemView

        public bool CanSelectReplaceSymbol { get { return false; } }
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

        public event CancelEventHandler SavingContents;

        public event EventHandler Disposing;

        private void RaiseDisposing()
        {
            Disposing?.Invoke(this, EventArgs.Empty);
        }

        public IECObject Model { get { return _recipe; } }
        public string HelpKeyword { get { return "IEC"; } }

        FrameworkElement IItemViewBase.Owner { get { return _owner; } }
        public event PropertyChangedEventHandler PropertyChanged;
        public void AddSpyListVariable(uint? spyListId) { }
        public void AddWatchVariable(int watchIndex) { }
        public void ApplyEditorSettings() { }
        public bool CanCommentSelection(bool comment) { return false; }
        public bool CanIndent() { return false; }
        public bool CanRenameSymbol() { return false; }
        public bool CanSwapItemStyle() { return false; }
        public void ChangeBlock() { }
        public void ChangeCurrentBlock(FunctionBlockInfo bi) { }

        /// <summary>
        /// Removes every entry of the recipe.
        /// </summary>
        public void ClearContents()
        {
            if (!IsReadOnly)
                _viewModel?.Entries.Clear();
        }

        public void CollapseAllSections() { }
        public void CommentSelection(bool comment) { }
        public void Copy() { }

        public UIElement Create(FrameworkElement owner)
        {
            Owner = owner;
            InitCommands();
            LoadContents(true);
            UpdateControlState(true);
            if (_recipe.Container != null)
                _recipe.Container.PropertyChanged += OnContainerPropertyChanged;
            return this;
        }

        private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "IsEditable") == 0)
                UpdateControlState(false);
        }

        public SharedLibrary.ToolBox.ToolBoxCategory CreateControlToolBoxCategory() { return null; }
        public void Cut() { }

        /// <summary>
        /// Removes the selected rows' entries.
        /// </summary>
        public void Delete()
        {
            if (IsReadOnly || _viewModel == null)
                return;
            foreach (RecipeEntryViewModel entry in __table.SelectedCells.Select(c => c.Item).OfType<RecipeEntryViewModel>().Distinct().ToList())
                _viewModel.Entries.Remove(entry);
        }

        public void DeleteAllBookmarks() { }
        public void EnableSyntax(bool enable) { }
        public void ExpandAllSections() { }

        public List<SharedLibrary.Interfaces.IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll)
        {
            return _recipe.FindAll(frp, replaceAll, null);
        }

        public void ForceEditMode(bool editorMode, bool deferredUpdate) { }
        public void FromXml(XElement element) { }
        public IInputElement GetDefaultFocusedElement() { return __table; }
        public bool GetValueInText() { return false; }
        public void GoToCurrentSymbolDefinition() { }
        public void Indent() { }
        public bool CanInsert => !IsReadOnly;

        /// <summary>
        /// Adds an entry with as many values as there are columns.
        /// </summary>
        public void Insert()
        {
            if (IsReadOnly || _viewModel == null)
                return;
            _viewModel.Entries.Add(RecipeEntryViewModel.CreateNew(Math.Max(1, _viewModel.Headers.Count())));
        }

        public void InsertSnippet(int x, int y, SharedLibrary.TextEditing.Snippets.SnippetSource snippet) { }

        /// <summary>
        /// Adds an entry for the variable given.
        /// </summary>
        public void InsertSymbol(string symbol)
        {
            if (IsReadOnly || _viewModel == null || string.IsNullOrEmpty(symbol))
                return;
            RecipeEntryViewModel entry = RecipeEntryViewModel.CreateNew(Math.Max(1, _viewModel.Headers.Count()));
            entry.Path = symbol;
            _viewModel.Entries.Add(entry);
        }

        public void InsertText(int x, int y, string text) { }
        public void InsertText(string text) { InsertSymbol(text); }
        public bool IsDefaultEditorFor(IECObject model) { return model is IECObjectRecipe; }
        public void LoadContents(bool force = false) { }
        public void LoadContents(bool force = false, bool isHidden = false) { }
        public void LocateError(string pos, bool selectWord = false) { }
        public bool MatchCodeElement(CodeElement element) { return element.ElementTarget == CodeElement.Target.Recipe && string.Compare(element.ProgramName, _recipe.DisplayName, true) == 0; }
        public bool MatchSFCChildContext(SFCChildContext context) { return false; }
        public void NavigateToNextBookmark() { }
        public void NavigateToPrevBookmark() { }
        public void Paste() { }
        public void PopCaret() { }
        public void PopCaret(bool restore) { }
        public void Print() { }
        public void PushCaret() { }
        public void Redo() { }
        public void RenameSymbol(FrameworkElement sender) { }
        public void ResetStepPos() { }
        public void RestoreBookmarks() { }

        /// <summary>
        /// Writes the recipe's file.
        /// </summary>
        public void SaveContents(CancelEventArgs args)
        {
            SavingContents?.Invoke(this, args ?? new CancelEventArgs());
            if (args == null || !args.Cancel)
                _recipe.Save();
        }

        public void SelectAll() { __table.SelectAll(); }
        public void SelectNone() { __table.UnselectAllCells(); }
        public bool HasSelection => __table.SelectedCells.Count > 0;
        public bool CanSelectAll => true;
        public bool CanFindAllReferences => false;
        public void FindAllReferences() { }
        public void SelectReplaceSymbol(string text) { }
        public void SetDefaultBlock() { }
        public void SetProject(IECContainer project) { }
        public void SetStepPos(string pos, string caller, string instance) { }
        public void SetValueInText(bool enable, bool rememberValue) { }
        public bool StartingCommandExecution(DebugProgramCommandID command) { return false; }
        public void StoreBookmarks() { }
        public void SwapItemStyle() { }
        public void ToggleBookmark() { }
        public void ToggleBreakpoint() { }
        public XElement ToXml(string elementName) { return null; }
        public void Undo() { }
        public void UpdateControlState(bool force) { Model?.Container?.UpdateControlState(this, force); }
        public void UpdateControlStateForLibrary(ContainerLibrary lib, bool force) { IsDebugMode = false; }
        public void UpdateControlStateForTask(ContainerTask task, bool force) { IsDebugMode = task.IsDebugging; }
        public void ZoomIn() { }
        public void ZoomOut() { }
        public void DefineInsertSymbol() { }
        public void DefineInsertSymbol(string type, string name, bool generateCall) { InsertSymbol(name); }
        public void ApplyStoredSettings() { }

        #endregion

        #region IItemViewBase

        void IItemView.Focus() { Focus(); }
        bool IItemViewBase.IsVisible { get { return IsVisible; } }

        #endregion
    }
}
