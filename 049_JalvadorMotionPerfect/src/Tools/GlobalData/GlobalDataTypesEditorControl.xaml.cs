/*
 * Hosts the editor for global data types. It switches between a text editor and four tabbed grid
 * trees (structures, unions, enums, bit fields). Clipboard, undo, save, delete, import/export and
 * find commands go to whichever adapter is active. UpdateContent tears down the previous editor
 * through Dispose and builds the new one into __currentEditor. In grid mode the selected tree
 * becomes the adapter through the tab's SelectionChanged handler. The nested tool exposes the
 * project's global data manager and the value-presenter choice, and saves and disposes the control
 * on hibernate.
 */
namespace Jalvador.MotionPerfect.Tools.GlobalData
{   
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Jalvador.SharedLibrary.Global;
    using LocalResources;
    using SharedLibrary;
    using Jalvador.SharedLibrary.Properties;
    using Themes;

    /// <summary>
    /// Interaction logic for GlobalDataTypesEditorControl.xaml
    /// </summary>
    public partial class GlobalDataTypesEditorControl : UserControl, IToolControl, IHelp, IDisposable, IQuickFindTarget, INotifyPropertyChanged, INavigator<IGlobalItem>
    {
        /// <summary>
        /// Tool wrapper registered through the shared Factory; it resolves the current project's
        /// global data manager and keeps the list of value presenters that format initial values.
        /// </summary>
        internal class MyTool : Tool<GlobalDataTypesEditorControl>, IToolWithSelectablePresenter, IToolWithSearch
        {
            public EditorMode Mode { get; set; }

            /// <summary>
            /// Resolved on every access through the controller's main window; yields null if any
            /// link in that chain is null, so the members below need a loaded project.
            /// </summary>
            public GlobalDataManager GlobalDataManager => Controller?.MainWindow?.Project?.GlobalData;
            /// <summary>
            /// Seeded with the IEC enum value presenters for mask All; the constructor picks entry
            /// 0 as current, so the list needs at least one presenter.
            /// </summary>
            private List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.IECEnumValuePresenters(ValuePresenterMask.All));
            public IEnumerable<IToolValueConverter> ValuePresenters => _valuePresenters;

            private IToolValueConverter _currentValuePresenter;

            public IToolValueConverter CurrentValuePresenter
            {
                get
                {
                    return _currentValuePresenter;
                }
                set
                {
                    // Only a real change triggers the refresh below, so reassigning the same
                    // presenter does nothing.
                    if(_currentValuePresenter != value)
                    {
                        _currentValuePresenter = value;
                        NotifyPropertyChanged(nameof(CurrentValuePresenter));
                        // Structures and unions each tell their members that initial values
                        // changed, so bound cells re-render in the new format; ToList iterates
                        // over a snapshot of the types collection.
                        foreach (var item in GlobalDataManager.Types.OfType<DataTypeStructure>().ToList())
                        {
                            item.NotifyMembersInitialValueChanged();
                        }

                        foreach (var item in GlobalDataManager.Types.OfType<DataTypeUnion>().ToList())
                        {
                            item.NotifyMembersInitialValueChanged();
                        }
                    }
                }
            }

            internal MyTool(GlobalDataTypesEditorControl control) : base(control, GlobalDataTypesEditorControl.Factory)
            {
                Title = StringTable.StrDataTypes;
                // Going from null to the first presenter runs the setter's refresh, which reads
                // GlobalDataManager during construction.
                CurrentValuePresenter = ValuePresenters.ElementAt(0);
            }

            /// <summary>
            /// Saves the global data first, then disposes the control, which unsubscribes from the
            /// manager and drops its trees and adapter.
            /// </summary>
            protected override void OnHibernate()
            {
                GlobalDataManager.SaveGlobalData(false, false);
                _control.Dispose();
                base.OnHibernate();
            }

            public void Search(string searchText)
            {
                _control.Search(searchText);
            }
        }

        public static readonly DependencyProperty DocumentContainerProperty = DependencyProperty.Register(nameof(DocumentContainer), typeof(IDocumentContainer), typeof(GlobalDataTypesEditorControl));

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.TabbedDocument);

        public static Jalvador.SharedLibrary.ToolFactory Factory { get; } = new ToolFactory<GlobalDataTypesEditorControl>(_defaultPosition, default(SharedLibrary.Functionalities.KnownFunctionalities));

        public bool NavigateTo(IGlobalItem target)
        {
            // In text mode _trees is null, so no tab is selected and the tree is not asked to
            // navigate.
            if (_trees == null) return false;
            // Chooses the tab whose tree Name equals the StringTable caption it was built with. A
            // structure member goes to the structure tab when its DataType is a structure and to
            // the union tab when its DataType is a union. Enum and bit-field items and their
            // members map directly, and the chosen tree then locates the item.
            if((target is DataTypeStructure) || (target is DataTypeStructureMember structureMember && ((DataTypeMember)structureMember).DataType is DataTypeStructure))
                SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrStructure);
            else if((target is DataTypeUnion) || (target is DataTypeStructureMember unionMember && ((DataTypeMember)unionMember).DataType is DataTypeUnion))
                SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrUnion);
            else if(target is DataTypeEnum || target is DataTypeEnumMember)
                SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrEnum);
            else if (target is DataTypeBitField || target is DataTypeBitFieldMember)
                SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrBitField);
            (SelectedTree as GlobalItemDataGridTree).NavigateTo(target);
            return false;
        }

        public bool NavigateTo(IGlobalItem target, object parameter)
        {
            return NavigateTo(target);
        }

        /// <summary>
        /// Reports any container and target as a match for this navigator.
        /// </summary>
        public bool IsTarget(object container, IGlobalItem target) => true;

        /// <summary>
        /// The tool is created first because UpdateContent reads its GlobalDataManager, and
        /// InitializeComponent must run before UpdateContent fills __currentEditor.
        /// </summary>
        public GlobalDataTypesEditorControl()
        {
            this._tool = new MyTool(this);
            this.InitializeComponent();
            this.UpdateContent();
            
            // Each value presenter's shortcut is bound to its converter command, with this control
            // as the parameter, so the shortcut works while focus is inside the control.
            foreach(IToolValueConverter item in _tool.ValuePresenters)
            {
                this.InputBindings.Add(new InputBinding(item.ConverterCommand, item.Shortcut) { CommandParameter = this});
            }
        }

        /// <summary>
        /// Switches between text and grid editing; IsTextEditor flips only when the adapter accepts
        /// the toggle, and the flip rebuilds the content through UpdateContent.
        /// </summary>
        private void Cmd_ToggleTextMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if(_adapter != null )
                {
                    if(_adapter.ToggleMode())
                    {
                        IsTextEditor = !IsTextEditor;
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation exceptions are dropped silently; any other error is shown in an
                // error report owned by the containing window.
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// The CanExecute handlers below disable their command when there is no adapter and
        /// otherwise defer to it. They mark the event handled, so outer command bindings are not
        /// consulted.
        /// </summary>
        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanCut;
            e.Handled = true;
        }

        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Cut();
            e.Handled = true;
        }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanCopy;
            e.Handled = true;
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Copy();
            e.Handled = true;
        }

        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanPaste;
            e.Handled = true;
        }

        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Paste();
            e.Handled = true;
        }

        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanUndo;
            e.Handled = true;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Undo();
            e.Handled = true;
        }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanRedo;
            e.Handled = true;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Redo();
            e.Handled = true;
        }

        /// <summary>
        /// Toggle, save, export and import commands owned by this control; save also answers to
        /// Ctrl+S.
        /// </summary>
        public static RoutedUICommand Cmd_ToggleTextMode = new RoutedUICommand(StringTable.CmdToggle, "Cmd_ToggleTextMode", typeof(GlobalDataTypesEditorControl));
        public static RoutedUICommand Cmd_Save = new RoutedUICommand(Localizable.CmdSave, "Cmd_Save", typeof(GlobalDataTypesEditorControl),
            new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });
        public static readonly RoutedUICommand Cmd_ExportGlobalItems = new RoutedUICommand("Export Global Items", "Cmd_ExportGlobalItems", typeof(GlobalDataTypesEditorControl));
        public static readonly RoutedUICommand Cmd_ImportGlobalItems = new RoutedUICommand("Import Global Items", "Cmd_ImportGlobalItems", typeof(GlobalDataTypesEditorControl));

        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanSave;
            e.Handled = true;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.SaveContents();
            e.Handled = true;
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanDelete;
            e.Handled = true;
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter?.Delete(sender);
            e.Handled = true;
        }

        /// <summary>
        /// Active editing target: the text adapter in text mode, or the selected tree in grid mode.
        /// It is null between Dispose and the next UpdateContent or tab selection.
        /// </summary>
        IGlobalItemEditorAdaptor _adapter;

        private MyTool _tool;

        public bool IsTextEditor
        {
            get
            {
                return _isTextEditor;
            }
            set
            {
                // Rebuilds the whole editor only on an actual change of mode.
                if (_isTextEditor != value)
                {
                    _isTextEditor = value;
                    NotifyPropertyChanged(nameof(IsTextEditor));
                    UpdateContent();
                }
            }
        }

        public IDocumentContainer DocumentContainer
        {
            get
            {
                return (IDocumentContainer)this.GetValue(DocumentContainerProperty);
            }

            set
            {
                this.SetValue(DocumentContainerProperty, value);
            }
        }

        public ITool Tool => _tool;

        private bool _isTextEditor;
        /// <summary>
        /// The four grid trees in structure, union, enum, bit-field order; null in text mode and
        /// after Dispose.
        /// </summary>
        private List<GlobalItemDataGridTree> _trees;
        private object _selectTree;

        public IEnumerable<GlobalItemDataGridTree> Trees => _trees;

        /// <summary>
        /// Bound two-way to the tab control's selected item; holds a GlobalItemDataGridTree in grid
        /// mode.
        /// </summary>
        public object SelectedTree 
        { 
            get => _selectTree; 
            set
            {
                _selectTree = value;
                NotifyPropertyChanged(nameof(SelectedTree));
            }
        }

        /// <summary>
        /// No element is nominated for initial focus.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get
            {
                return null;
            }
        }

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/IEC_Types_Editor";
            }
        }

        private void Cmd_ExportGlobalItems_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter.ExportGlobalItems(sender);
        }

        /// <summary>
        /// Enabled only when an adapter exists and reports that importing is possible.
        /// </summary>
        private void Cmd_ImportGlobalItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter?.CanImportGlobalItems == true;
        }

        private void Cmd_ImportGlobalItems_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter.ImportGlobalItems(sender);
        }

        /// <summary>
        /// Tears down the current editor and builds the one for the current IsTextEditor mode.
        /// </summary>
        private void UpdateContent()
        {
            // Dispose unsubscribes, disposes the old trees and adapter, and empties
            // __currentEditor, so this method can run again on every mode switch.
            this.Dispose();
            // Removing before adding keeps a single subscription from this instance however often
            // the content is rebuilt.
            _tool.GlobalDataManager.GlobalDataSave -= OnGlobalDataSave;
            _tool.GlobalDataManager.GlobalDataSave += OnGlobalDataSave;
            
            if (IsTextEditor)
            {
                string str = string.Empty;
                IProgramGeneratorFactory programGeneratorFactory = null;
                // Records the first registered code-generation factory that has an EditorFactory
                // and returns false for it, and true for the others. If no factory qualifies, the
                // text adapter receives a null factory.
                CodeGenerationRegistry.EnumFactories((k, f) =>
                {
                    if (f.EditorFactory != null)
                    {
                        str = k;
                        programGeneratorFactory = f;
                        return false;
                    }

                    return true;
                });
                _adapter = new DataTypeEditorAdapterForText(_tool.GlobalDataManager, programGeneratorFactory, this.__currentEditor, _tool.MainWindow);
            }
            else
            {
                // Each tree is paired with its data model both ways: the model receives the tree
                // in its constructor, and the tree receives the model as TreeViewDataModel.
                _trees = new List<GlobalItemDataGridTree>();

                GlobalItemDataGridTree structureTree    = new GlobalItemDataGridTree(_tool, StringTable.StrStructure);
                GlobalItemDataGridTree unionTree        = new GlobalItemDataGridTree(_tool, StringTable.StrUnion);
                GlobalItemDataGridTree enumTree         = new GlobalItemDataGridTree(_tool, StringTable.StrEnum);
                GlobalItemDataGridTree bitFieldTree     = new GlobalItemDataGridTree(_tool, StringTable.StrBitField);

                DataModelStructure structureModel       = new DataModelStructure(_tool.GlobalDataManager, structureTree);
                DataModelUnion     unionModel           = new DataModelUnion(_tool.GlobalDataManager, unionTree);
                DataModelEnum      enumModel            = new DataModelEnum(_tool.GlobalDataManager, enumTree);
                DataModelBitField bitFieldModel         = new DataModelBitField(_tool.GlobalDataManager, bitFieldTree);

                structureTree.TreeViewDataModel         = structureModel;
                unionTree.TreeViewDataModel             = unionModel;
                enumTree.TreeViewDataModel              = enumModel;
                bitFieldTree.TreeViewDataModel          = bitFieldModel;

                // The order here sets the tab order, and _trees[0], the structure tree, is the tab
                // opened first.
                _trees.Add(structureTree);
                _trees.Add(unionTree);
                _trees.Add(enumTree);
                _trees.Add(bitFieldTree);
                
                TabControl tab = new TabControl();
                // SelectedTree is bound two-way to the tab's SelectedItem and Trees one-way to
                // ItemsSource, so the tab shows one page per tree.
                Binding b = new Binding(nameof(SelectedTree))
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                };
                Binding b_treeList = new Binding(nameof(Trees))
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                };
                tab.SetBinding(ItemsControl.ItemsSourceProperty, b_treeList);

                // Tab items keep the theme's TabItem style, with each header bound to its tree's
                // Name.
                Style style = new Style(typeof(TabItem), Jalvador.Themes.Theme.Instance[typeof(TabItem)] as Style);
                Binding tabHdrBinding = new Binding("Name");
                style.Setters.Add(new Setter { Property = HeaderedContentControl.HeaderProperty, Value = tabHdrBinding });

                tab.ItemContainerStyle = style;

                tab.SetBinding(Selector.SelectedItemProperty, b);

                // Subscribed before the initial selection, so setting SelectedTree below pushes
                // through the binding, raises SelectionChanged and makes the structure tree the
                // adapter.
                tab.SelectionChanged += TabControl_SelectionChanged;
                SelectedTree = _trees[0];
                this.__currentEditor.Content = tab;
            }
        }

        /// <summary>
        /// Runs this control's save command, when it is enabled, whenever the manager raises
        /// GlobalDataSave, so the active adapter saves its contents.
        /// </summary>
        private void OnGlobalDataSave(object sender, EventArgs e)
        {
            if(Cmd_Save.CanExecute(null, this))
                Cmd_Save.Execute(null, this);
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalItemDataGridTree selectedTree = this.SelectedTree as GlobalItemDataGridTree;
            // Only a change of tree swaps the adapter and moves focus into the newly selected
            // tree.
            if(_adapter != selectedTree)
            {
                _adapter = selectedTree;
                this.__quickInPlaceFind.IsSearchActive = this.__quickInPlaceFind.IsSearchActive;
                selectedTree.Focus();
            }
        }

        public void Search(string searchText)
        {
            __quickInPlaceFind.SearchBoxText = searchText;
        }

        /// <summary>
        /// Also runs at the start of every UpdateContent, so it handles a null _trees. The adapter
        /// field is cleared before the adapter itself is disposed.
        /// </summary>
        public void Dispose()
        {
            _tool.GlobalDataManager.GlobalDataSave -= OnGlobalDataSave;
            if (_trees != null)
            {
                foreach (GlobalItemDataGridTree item in _trees)
                {
                    item.Dispose();
                }
                _trees.Clear();
                _trees = null;
            }
            IDisposable disposableAdapter = _adapter as IDisposable;
            _adapter = null;
            disposableAdapter?.Dispose();
            this.__currentEditor.Content = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Quick-find requests go to the active adapter and are ignored when there is none.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            if (_adapter != null)
                _adapter.QuickFind(p);
        }
    }
}
