/*
 * Shows the local variables of a POU either in a text editor or in a grid, and routes edit
 * commands to whichever one is active. Each change of DataContext or IsTextEditor calls
 * UpdateContent. It disposes the previous editor and adaptor, fetches the global data and binding
 * managers from the POU's project, builds the new editor for the POU's variable group and wraps it
 * in an ILocalVariablesEditorAdaptor. Command handlers, navigation, saving and value presenter
 * changes all go through that adaptor and do nothing while it is null. Runtime instance data and a
 * pending navigation target are carried across each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    // A simple control wrapper to contain both the text editing widget and the grid.
    public partial class LocalVariablesEditor : UserControl, INotifyPropertyChanged, IDisposable, IToolWithSelectablePresenter, IHelp, INavigator<System.String>
    {
        public String HelpKeyword
        {
            get { return "IEC/Program_Local_Variables"; }
        }

        /// <summary>
        /// Registered without a change callback, so a new container reaches a text adaptor only on
        /// the next UpdateContent.
        /// </summary>
        public static readonly DependencyProperty DocumentContainerProperty = DependencyProperty.Register("DocumentContainer", typeof(IDocumentContainer), typeof(LocalVariablesEditor));

        public IDocumentContainer DocumentContainer
        {
            get { return (IDocumentContainer)GetValue(DocumentContainerProperty); }
            set { SetValue(DocumentContainerProperty, value); }
        }

        /// <summary>
        /// At most one of _gridEditor and _textEditor is set after UpdateContent, and _adaptor
        /// wraps that one; all three are null when the DataContext is not a POU with a group.
        /// </summary>
        private VariablesEditorContent _gridEditor;
        private IItemView _textEditor;
        private ILocalVariablesEditorAdaptor _adaptor;

        /// <summary>
        /// Starts in text mode, so the first build creates the text view.
        /// </summary>
        private Boolean _isTextEditor = true;
        /// <summary>
        /// Target kept by NavigateTo while no adaptor exists; UpdateContent selects it once an
        /// adaptor is built and then clears it.
        /// </summary>
        private System.String _targetSelection = System.String.Empty;

        public LocalVariablesEditor()
        {
            // Attached before InitializeComponent, so every DataContext change from that point on
            // triggers UpdateContent.
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();

            // Data context setting to increase commandbind flexibility
            __editorContainer.ContextMenu.DataContext = this;

            // First() needs the list built by the _valuePresenters initializer to hold at least
            // one entry. No adaptor exists yet unless a DataContext was already set, so usually no
            // runtime refresh happens here.
            CurrentValuePresenter = ValuePresenters.First();
            foreach (IToolValueConverter selector in ValuePresenters)
            {
                // Each presenter's shortcut is bound to its converter command with this control as
                // parameter, so the gesture works while focus is anywhere inside the control.
                InputBindings.Add(new InputBinding(selector.ConverterCommand, selector.Shortcut) { CommandParameter = this });
            }
        }

        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        public IBindingManager TableBindingManager
        {
            get; private set;
        }

        public IBindingManager VRBindingManager
        {
            get; private set;
        }

        public GlobalDataManager GlobalDataManager
        {
            get; private set;
        }

        public Boolean IsTextEditor
        {
            get { return _isTextEditor; }
            set
            {
                // Only an actual change rebuilds, so setting the same mode keeps the current
                // editor and its undo state.
                if (_isTextEditor != value)
                {
                    _isTextEditor = value;
                    NotifyPropertyChanged();

                    UpdateContent();
                }
            }
        }

        public Boolean CanShowBindings
        {
            get { return _adaptor != null ? _adaptor.CanShowBindings : false; }
        }

        public Boolean ShowBindings
        {
            // Without an adaptor this reads false, and the setter still raises PropertyChanged
            // although nothing stores the value.
            get { return _adaptor != null ? _adaptor.ShowBindings : false; }
            set
            {
                if (ShowBindings != value)
                {
                    if (_adaptor != null)
                    {
                        _adaptor.ShowBindings = value;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public System.Boolean IsTarget(object container, System.String target)
        {
            // True only when the DataContext is a POU whose group contains the named variable; the
            // container argument is not used.
            var p = DataContext as IECObjectPOU;
            var g = p?.Group;
            if (g != null)
            {
                var item = g.FindVariable(target);
                return item != null;
            }
            return false;
        }

        public System.Boolean NavigateTo(System.String target)
        {
            // With an adaptor the selection happens now and any stored target is dropped. Without
            // one, the target is remembered, false is returned, and UpdateContent selects it after
            // the next build.
            if (_adaptor != null)
            {
                _targetSelection = System.String.Empty;
                return _adaptor.Select(target);
            }

            _targetSelection = target;
            return false;
        }

        /// <summary>
        /// The extra parameter is ignored.
        /// </summary>
        public System.Boolean NavigateTo(System.String target, System.Object parameter)
        {
            return NavigateTo(target);
        }

        public System.Boolean IsContentModified
        {
            get { return _adaptor != null && _adaptor.IsModified; }
        }

        public void SaveContents()
        {
            if (_adaptor != null)
            {
                _adaptor.SaveContents();
            }
        }

        private void UpdateContent()
        {
            // Read before Dispose clears the adaptor, so the rebuilt adaptor gets the same
            // instance data.
            var instanceData = _adaptor?.InstanceData;

            // Clears both binding managers and disposes the old editor and adaptor before anything
            // new is built.
            Dispose();

            if (DataContext is IECObjectPOU p)
            {
                GlobalDataManager = p.Container.Project.GlobalData;
                NotifyPropertyChanged(nameof(GlobalDataManager));

                TableBindingManager = p.Container.Project.GetBindingManager(BindingType.Marshalling);
                NotifyPropertyChanged(nameof(TableBindingManager));

                VRBindingManager = p.Container.Project.GetBindingManager(BindingType.VR);
                NotifyPropertyChanged(nameof(VRBindingManager));

                var g = p.Group;
                if (g != null)
                {
                    if (IsTextEditor)
                    {
                        // The view is created for the group, its element is built inside the
                        // container and placed there, and only then is LoadContents(false) called.
                        var textEditor = ViewFactory.CreateView(g);
                        _textEditor = textEditor;

                        var element = textEditor.Create(__editorContainer);
                        _adaptor = new LocalVariablesEditorAdaptorForText(textEditor, DocumentContainer);

                        __editorContainer.Content = element;
                        textEditor.LoadContents(false);
                    }
                    else
                    {
                        var gridEditor = new VariablesEditorContent();
                        // The grid receives this control along with the group.
                        gridEditor.ShowVariablesFor(g, this);

                        _adaptor = new LocalVariablesEditorAdaptorForGrid(gridEditor);
                        _gridEditor = gridEditor;

                        __editorContainer.Content = gridEditor;
                    }
                    // Also runs on the first build, when instanceData is null.
                    _adaptor.InstanceData = instanceData;
                }
                else
                {
                    // _adaptor stays null after Dispose here, so every command reports it cannot
                    // execute.
                    __editorContainer.Content = null;
                }
            }
            else
            {
                __editorContainer.Content = null;
            }

            // Applies a target that NavigateTo stored while no adaptor existed; the target is
            // cleared even if Select finds nothing.
            if (_adaptor != null && !System.String.IsNullOrEmpty(_targetSelection))
            {
                _adaptor.Select(_targetSelection);
                _targetSelection = System.String.Empty;
            }

            // Both properties read from the adaptor, which has just been replaced, so bindings
            // must re-read them.
            NotifyPropertyChanged(nameof(CanShowBindings));
            NotifyPropertyChanged(nameof(ShowBindings));
        }

        public void UpdateInstanceData(InstanceInfo instanceData)
        {
            // Ignored while there is no adaptor; data passed at that point is not kept for a later
            // rebuild.
            if (_adaptor != null)
            {
                _adaptor.InstanceData = instanceData;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static readonly RoutedUICommand Cmd_ShowBindings = new RoutedUICommand("Show Bindings", "Cmd_ShowBindings", typeof(LocalVariablesEditor));
        private void Cmd_ShowBindings_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            // Flips the adaptor's own flag directly without raising this control's ShowBindings
            // change.
            if (_adaptor != null)
            {
                _adaptor.ShowBindings = !_adaptor.ShowBindings;
            }
        }

        /// <summary>
        ///  Toggles between text/table mode
        /// </summary>
        public static RoutedUICommand Cmd_ToggleTextMode = new RoutedUICommand(Localizable.CmdToggle, "Cmd_ToggleTextMode", typeof(LocalVariablesEditor));
        /// <summary>
        ///  Toggles between text/table mode
        /// </summary>
        private void Cmd_ToggleTextMode_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The adaptor decides whether the switch goes ahead. Only when ToggleMode returns
                // true does IsTextEditor flip, which rebuilds the editor through UpdateContent.
                if (_adaptor != null && _adaptor.ToggleMode())
                {
                    IsTextEditor = !IsTextEditor;
                }
            }
            catch (Exception ex)
            {
                // Exceptions for which IsCancel returns true are swallowed; all others are
                // reported against the window that holds this control.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, ex);
                }
            }
        }

        /// <summary>
        ///  Cuts the selected text
        /// </summary>
        private void Cmd_Cut_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Each CanExecute handler reports false while there is no adaptor, and sets Handled so
            // the query does not route further.
            e.CanExecute = _adaptor != null && _adaptor.CanCut;
            e.Handled = true;
        }

        /// <summary>
        ///  Cuts the selected text
        /// </summary>
        private void Cmd_Cut_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                // Each Execute handler forwards to the adaptor when one exists and marks the
                // command handled either way.
                _adaptor.Cut();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Copies the selected text
        /// </summary>
        private void Cmd_Copy_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanCopy;
            e.Handled = true;
        }

        /// <summary>
        ///  Copies the selected text
        /// </summary>
        private void Cmd_Copy_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Copy();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Pastes test from the cliboard
        /// </summary>
        private void Cmd_Paste_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanPaste;
            e.Handled = true;
        }

        /// <summary>
        ///  Pastes test from the cliboard
        /// </summary>
        private void Cmd_Paste_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Paste();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Undo the last editing
        /// </summary>
        private void Cmd_Undo_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanUndo;
            e.Handled = true;
        }

        /// <summary>
        ///  Undo the last editing
        /// </summary>
        private void Cmd_Undo_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Undo();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Redo the last editing
        /// </summary>
        private void Cmd_Redo_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanRedo;
            e.Handled = true;
        }

        /// <summary>
        ///  Redo the last editing
        /// </summary>
        private void Cmd_Redo_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Redo();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Deletes the current selection
        /// </summary>
        private void Cmd_Delete_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanDelete;
            e.Handled = true;
        }

        /// <summary>
        ///  Deletes the current selection
        /// </summary>
        private void Cmd_Delete_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Delete();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Inserts a new element
        /// </summary>
        public static RoutedUICommand Cmd_Insert = new RoutedUICommand(Localizable.TLInsertNewVar, "Cmd_Insert", typeof(LocalVariablesEditor));
        /// <summary>
        ///  Inserts a new element
        /// </summary>
        private void Cmd_Insert_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanInsert;
            e.Handled = true;
        }

        /// <summary>
        ///  Inserts a new element
        /// </summary>
        private void Cmd_Insert_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                // In grid mode the adaptor selects the local group before inserting.
                _adaptor.Insert();
            }
            e.Handled = true;
        }

        /// <summary>
        ///  Saves the current variables
        /// </summary>
        public static RoutedUICommand Cmd_Save = new RoutedUICommand(Localizable.StrSaveChanges, "Cmd_Save", typeof(LocalVariablesEditor));
        /// <summary>
        ///  Saves the current variables
        /// </summary>
        private void Cmd_Save_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanSave;
            e.Handled = true;
        }

        /// <summary>
        ///  Saves the current variables
        /// </summary>
        private void Cmd_Save_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                // Grid mode reports CanSave false, so this path is reached only for adaptors that
                // enable saving.
                _adaptor.SaveContents();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Finds all references for the selected variable
        /// </summary>
        public static RoutedUICommand Cmd_FindAllReferences = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrFindAllReferences, "Cmd_FindAllReferences", typeof(LocalVariablesEditor));
        /// <summary>
        /// Finds all references for the selected variable
        /// </summary>
        private void Cmd_FindAllReferences_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null && _adaptor.CanFindAllReferences;
            e.Handled = true;
        }

        /// <summary>
        /// Finds all references for the selected variable
        /// </summary>
        private void Cmd_FindAllReferences_Execute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.FindAllReferences();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Built by the field initializer, which runs before the constructor body, so it is filled
        /// before CurrentValuePresenter is first set.
        /// </summary>
        private List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.IECEnumValuePresenters(ValuePresenterMask.IncludeCustomValues));

        /// <summary>
        /// Get the different options for the current value presenter.
        /// </summary>
        public IEnumerable<IToolValueConverter> ValuePresenters
        {
            get { return _valuePresenters; }
        }

        private IToolValueConverter _currentValuePresenter;

        /// <summary>
        /// Get or set the variable presenter currently being utilized.
        /// </summary>
        public IToolValueConverter CurrentValuePresenter
        {
            get { return _currentValuePresenter; }
            set
            {
                // Only a different presenter triggers work; the adaptor is then asked to refresh
                // with forced notification, so displayed runtime values take the new format.
                if (_currentValuePresenter != value)
                {
                    _currentValuePresenter = value;
                    NotifyPropertyChanged();
                    if (_adaptor != null)
                    {
                        _adaptor.UpdateRuntimeValues(_currentValuePresenter, true);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Called on every UpdateContent as well as by owners, so the control stays usable
            // afterwards; the next rebuild repopulates everything.
            TableBindingManager = null;
            NotifyPropertyChanged("TableBindingManager");

            VRBindingManager = null;
            NotifyPropertyChanged("VRBindingManager");

            // Each field is cleared before its object is disposed, so nothing reached during
            // disposal can still use the old editor through these fields.
            var textEditor = (IDisposable)_textEditor;
            _textEditor = null;
            textEditor?.Dispose();

            var gridEditor = _gridEditor;
            _gridEditor = null;
            gridEditor?.Dispose();

            var adapter = _adaptor;
            _adaptor = null;
            adapter?.Dispose();
        }

        private void TableEditRange_Click(Object sender, RoutedEventArgs e)
        {
            // Acts only when a marshalling binding manager is present. The range dialog is shown
            // through the project's main window, centred, with the clicked element passed along.
            if (TableBindingManager != null)
            {
                var dlg = new EditRangeDlg(TableBindingManager);
                TableBindingManager.Project.MainWindow.ShowChildDialog(sender as System.Windows.FrameworkElement, dlg, true, Jalvador.Themes.WindowLocation.Center);
            }
        }

        private void VREditRange_Click(Object sender, RoutedEventArgs e)
        {
            // Same as TableEditRange_Click, but for the VR binding manager.
            if (VRBindingManager != null)
            {
                var dlg = new EditRangeDlg(VRBindingManager);
                VRBindingManager.Project.MainWindow.ShowChildDialog(sender as System.Windows.FrameworkElement, dlg, true, Jalvador.Themes.WindowLocation.Center);
            }
        }
    }
}
