/*
 * A WPF user control that hosts the global variables editor in one of two modes, a data-grid tree
 * or a text editor. The nested MyTool attaches the control to the tool framework, gets the
 * GlobalDataManager from the main window's project, and keeps the value presenters together with
 * the one currently selected. UpdateContent disposes the current editor and builds a new
 * IGlobalItemEditorAdaptor for the active mode. The routed command handlers, quick find and
 * navigation all forward to that adapter, and most of them do nothing or answer false while it is
 * null. The control also exposes the Table and VR binding managers for the range dialogs, and
 * saves when GlobalDataManager raises GlobalDataSave.
 */
using System.ComponentModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Functionalities;
using System.Collections.Generic;
using Jalvador.MotionPerfect.LocalResources;
using System.Runtime.CompilerServices;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Interaction logic for GlobalVariablesEditorControl.xaml
    /// </summary>
    public partial class GlobalVariablesEditorControl : UserControl, IToolControl, IHelp, IDisposable, IQuickFindTarget, INotifyPropertyChanged, INavigator<IGlobalItem>
    {
        /// <summary>
        /// The editor for the current mode. It is null after Dispose until UpdateContent assigns a
        /// new one.
        /// </summary>
        private IGlobalItemEditorAdaptor _adapter;

        public static readonly DependencyProperty DocumentContainerProperty = DependencyProperty.Register("DocumentContainer", typeof(IDocumentContainer), typeof(GlobalVariablesEditorControl));

        private bool _isTextEditor;

        private MyTool _tool;

        /// <summary>
        /// _tool must exist before UpdateContent runs, because UpdateContent reads
        /// _tool.GlobalDataManager. InitializeComponent must also come first, since it creates
        /// _currentEditor from the XAML. Each value presenter's shortcut is then bound to its
        /// converter command, with this control as the parameter.
        /// </summary>
        public GlobalVariablesEditorControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
            UpdateContent();
            foreach (var presenter in _tool.ValuePresenters)
            {
                InputBindings.Add(new InputBinding(presenter.ConverterCommand, presenter.Shortcut) { CommandParameter = this });
            }
        }

        public bool IsTextEditor
        {
            get
            {
                return _isTextEditor;
            }

            // The editor is rebuilt only on an actual change, so setting the same mode again keeps
            // the current adapter and its state.
            set
            {
                if (_isTextEditor != value)
                {
                    _isTextEditor = value;
                    NotifyPropertyChanged("IsTextEditor");
                    UpdateContent();
                }
            }
        }
        /// <summary>
        /// Gets the table binding manager.
        /// </summary>
        /// <value>
        /// The Table binding manager.
        /// </value>
        public IBindingManager TableBindingManager
        {
            get; private set;
        }

        /// <summary>
        /// Gets the VR binding manager.
        /// </summary>
        /// <value>
        /// The Variable Replacement binding manager.
        /// </value>
        public IBindingManager VRBindingManager
        {
            get; private set;
        }

        public GlobalDataManager GlobalDataManager
        {
            get
            {
                return _tool.GlobalDataManager;
            }
        }

        public IDocumentContainer DocumentContainer
        {
            get { return (IDocumentContainer)GetValue(DocumentContainerProperty); }
            set { SetValue(DocumentContainerProperty, value); }
        }

        /// <summary>
        /// Static field initializers run in textual order, so _defaultPosition must stay above
        /// Factory. Moving it below would hand Factory a null position.
        /// </summary>
        private static  ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.TabbedDocument);

        public static ToolFactory Factory
        {
            get;
        } = new ToolFactory<GlobalVariablesEditorControl>(_defaultPosition);

        public ITool Tool
        {
            get
            {
                return _tool;
            }
        }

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
                return "MotionPerfect/Variable_Editor";
            }
        }


        public static RoutedUICommand Cmd_ToggleTextMode = new RoutedUICommand(LocalResources.StringTable.CmdToggle, "Cmd_ToggleTextMode", typeof(GlobalVariablesEditorControl));
        /// <summary>
        /// Ctrl+S is attached to the command itself, so the shortcut works wherever the command is
        /// bound.
        /// </summary>
        public static RoutedUICommand Cmd_Save = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdSave, "Cmd_Save", typeof(GlobalVariablesEditorControl),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.S, ModifierKeys.Control) }));
        public static RoutedUICommand Cmd_Add = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrAdd, "Cmd_Add", typeof(GlobalVariablesEditorControl));
        public static readonly RoutedUICommand Cmd_ExportGlobalItems = new RoutedUICommand("Export Global Items", "Cmd_ExportGlobalItems", typeof(GlobalVariablesEditorControl));
        public static readonly RoutedUICommand Cmd_ImportGlobalItems = new RoutedUICommand("Import Global Items", "Cmd_ImportGlobalItems", typeof(GlobalVariablesEditorControl));


        /// <summary>
        /// The adapter's ToggleMode decides whether the switch may happen, for example after
        /// dealing with unsaved edits. Only when it returns true is IsTextEditor flipped, and that
        /// flip rebuilds the editor through UpdateContent. Exceptions that count as cancellations
        /// are swallowed; all others are reported against the owning window.
        /// </summary>
        private void Cmd_ToggleTextMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (_adapter != null)
                {
                    if (_adapter.ToggleMode()) IsTextEditor = !IsTextEditor;
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrError, ex);
                }
            }
        }

        /// <summary>
        /// Each CanExecute and Execute handler in this group marks the event Handled, so the
        /// command is not routed further up the tree. With no adapter, the command is disabled.
        /// </summary>
        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanCut;
            e.Handled = true;

        }

        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Cut();
            e.Handled = true;
        }
        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanCopy;
            e.Handled = true;

        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Copy();
            e.Handled = true;
        }

        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanPaste;
            e.Handled = true;

        }

        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Paste();
            e.Handled = true;
        }

        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanUndo;
            e.Handled = true;

        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Undo();
            e.Handled = true;
        }
        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanRedo;
            e.Handled = true;

        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Redo();
            e.Handled = true;
        }


        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanSave;
            e.Handled = true;

        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.SaveContents();
            e.Handled = true;
        }

        private void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter !=null && _adapter.CanAdd;
            e.Handled = true;

        }

        private void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The command sender is passed on so the adapter can tell where the add was requested.
            if (_adapter != null) _adapter.Add(sender);
            e.Handled = true;
        }
        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adapter != null && _adapter.CanDelete;
            e.Handled = true;

        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adapter != null) _adapter.Delete(sender);
            e.Handled = true;
        }

        /// <summary>
        /// Unlike the other handlers, this one calls the adapter without a null check and leaves
        /// Handled unset.
        /// </summary>
        private void Cmd_ExportGlobalItems_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter.ExportGlobalItems(sender);
        }

        private void Cmd_ImportGlobalItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled while no adapter exists. Handled is not set here, so routing continues.
            e.CanExecute = _adapter?.CanImportGlobalItems ?? false;
        }

        private void Cmd_ImportGlobalItems_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _adapter.ImportGlobalItems(sender);
        }


        /// <summary>
        /// Dispose first tears down the old adapter and clears the content host. Removing the
        /// handler before adding it keeps exactly one GlobalDataSave subscription, because removing
        /// a handler that is not attached has no effect. The binding managers are fetched again on
        /// every rebuild, and change notifications are raised so that bindings such as the range
        /// buttons pick them up.
        /// </summary>
        private void UpdateContent()
        {
            Dispose();
            
            _tool.GlobalDataManager.GlobalDataSave -= OnGlobalDataSave;
            _tool.GlobalDataManager.GlobalDataSave += OnGlobalDataSave;

            TableBindingManager = _tool.GlobalDataManager.Project.GetBindingManager(BindingType.Table);
            NotifyPropertyChanged("TableBindingManager");
            VRBindingManager = _tool.GlobalDataManager.Project.GetBindingManager(BindingType.VR);
            NotifyPropertyChanged("VRBindingManager");

            if (IsTextEditor)
            {
                string firstKey = string.Empty;
                IProgramGeneratorFactory firstFactory = null;
                // Enumeration stops when the callback returns false, so this picks the first
                // registered factory that has an EditorFactory. If none has one, firstFactory
                // stays null and is passed as is.
                CodeGenerationRegistry.EnumFactories((k, f) => { if (f.EditorFactory != null) { firstKey = k; firstFactory = f; return false; } else return true; });



                _adapter = new VariablesEditorAdapterForText(_tool.GlobalDataManager, firstFactory, _currentEditor, _tool.MainWindow);
            }
            else
            {
                // The tree and its data model refer to each other: the model is built with the
                // tree, then assigned back to it. The tree is both the adapter and the displayed
                // content.
                var tv = new GlobalItemDataGridTree(_tool, StringTable.StrVariables); 
                var model = new VariablesDataModel(_tool.GlobalDataManager, tv);
                tv.TreeViewDataModel = model;

               
                _adapter = tv;
                _currentEditor.Content = tv;

                
            }
        }

        private void OnGlobalDataSave(object sender, EventArgs e)
        {
            // The save runs through command routing with this control as target, so it happens
            // only when the adapter reports CanSave.
            if (Cmd_Save.CanExecute(null, this)) Cmd_Save.Execute(null, this);
        }

        /// <summary>
        /// The dialog edits the range of the Table binding manager and is shown as a child of that
        /// manager's project main window.
        /// </summary>
        private void TableEditRange_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new EditRangeDlg(TableBindingManager);

            TableBindingManager.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg);
        }

        private void VREditRange_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new EditRangeDlg(VRBindingManager);

            VRBindingManager.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg);
        }

        public void Search(string searchText)
        {
            // Placing the text in the in-place find box is how an external search request reaches
            // this editor.
            _quickInPlaceFind.SearchBoxText = searchText;
        }

        /// <summary>
        /// Connects the control to the tool framework. It provides the global data and search entry
        /// points and owns the value presenter selection that ValueConverter reads through
        /// IToolWithSelectablePresenter.
        /// </summary>
        internal class MyTool : Tool<GlobalVariablesEditorControl>, IToolWithSelectablePresenter, IToolWithSearch
        {
            private IToolValueConverter _currentValuePresenter;
            /// <summary>
            /// Only presenters that match the Values and ExecuteIEC mask are offered.
            /// </summary>
            List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.IECEnumValuePresenters(ValuePresenterMask.Values | ValuePresenterMask.ExecuteIEC));

            internal MyTool(GlobalVariablesEditorControl control) : base(control, GlobalVariablesEditorControl.Factory)
            {
                Title = StringTable.StrGlobalVariables;
                // The first presenter is selected by default. ElementAt(0) throws
                // ArgumentOutOfRangeException if the filtered list is empty.
                CurrentValuePresenter = ValuePresenters.ElementAt(0);
            }

            public GlobalDataManager GlobalDataManager
            {
                get
                {
                    // Gives null when there is no controller, main window or project yet.
                    return Controller?.MainWindow?.Project?.GlobalData;
                }
            }
            public IEnumerable<IToolValueConverter> ValuePresenters
            {
                get
                {
                    return _valuePresenters;
                }
            }

            public IToolValueConverter CurrentValuePresenter
            {
                get
                {
                    return _currentValuePresenter;
                }
                set
                {
                    if (_currentValuePresenter != value)
                    {
                        _currentValuePresenter = value;
                        NotifyPropertyChanged("CurrentValuePresenter");
                    }
                }
            }

            /// <summary>
            /// Global data is saved before the control is disposed, so the adapter is still present
            /// while the save runs. Only after that does base hibernation proceed.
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

        /// <summary>
        /// Can run repeatedly: both handler removal and a using block over a null adapter are
        /// harmless. It is called from UpdateContent before every rebuild and from
        /// MyTool.OnHibernate.
        /// </summary>
        public void Dispose()
        {
            _tool.GlobalDataManager.GlobalDataSave -= OnGlobalDataSave;
            using (_adapter as IDisposable)
            {
                _adapter = null;
            }
            _currentEditor.Content = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass property names as explicit strings, so a property rename must also update
        /// those strings.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        

        

        public void QuickFind(IFindReplaceTextParams p)
        {
            // Assumes that every adapter type also implements IQuickFindTarget; any other adapter
            // would make this cast throw InvalidCastException.
            if(_adapter != null)
            ((IQuickFindTarget)_adapter).QuickFind(p);
        }

        public bool IsTarget(object container, IGlobalItem target)
        {
            if (_adapter == null) return false;
            return _adapter.IsTarget(container, target);
        }

        public bool NavigateTo(IGlobalItem target)
        {
            if (_adapter == null) return false;
            return _adapter.NavigateTo(target);
        }

        public bool NavigateTo(IGlobalItem target, object parameter)
        {
            // The extra parameter is ignored.
            return this.NavigateTo(target);
        }
    }
}
