/*
 * Hosts the Data Types and Variables tree grid: it wires a BaseViewDataModel into the tree,
 * forwards clipboard, undo, save, rename, insert and import/export commands to that model, and
 * shows model exceptions as warnings. Cell interactions open popups for type, array dimensions,
 * initial value and binding, and each popup calls back into an apply method that checks free
 * binding memory before changing the model. Mouse and drag events go to a DragDropHelper unless
 * the cell under the pointer is being edited. Quick find is coalesced onto an idle dispatcher
 * pass. Dispose commits pending edits, then detaches the model and the binding popup.
 */
using Aga.Controls.Tree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.CustomControlsLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.MotionPerfect.Tools.GlobalData.ValueModelGlobal;
using MPMessageBox = Jalvador.SharedLibrary.MPMessageBox;
using Size = System.Windows.Size;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    using Properties = Jalvador.SharedLibrary.Properties;

    // global item window for Data Types and Variables tabs
    public partial class GlobalItemDataGridTree : UserControl, IQuickFindTarget, INavigator<IGlobalItem>,
        INotifyPropertyChanged, IHelp, IGlobalItemEditorAdaptor, IDisposable, IChangeAPIAccessTool
    {
        #region Fields

        /// <summary>
        /// Backing field for IsInEditMode; nothing in this file reads or sets it apart from the
        /// property.
        /// </summary>
        private bool _isInEditMode;

        /// <summary>
        /// Current model, set through TreeViewDataModel; every command, popup and edit handler in
        /// this control reads it and checks it for null.
        /// </summary>
        private BaseViewDataModel _viewModel;

        /// <summary>
        /// Once true, the value-presenter menu items have been added to the grid context menu and
        /// OnGridContextMenuLoaded will not add them again.
        /// </summary>
        private bool _menuItemsInserted;

        /// <summary>
        /// A single binding popup, created lazily by RunBindingPopup and reused for every binding
        /// button; Dispose detaches and drops it.
        /// </summary>
        private BindingPopup _bindingPopup;

        public static readonly RoutedUICommand Cmd_Save;
        public static readonly RoutedUICommand Cmd_Rename;
        public static readonly RoutedUICommand Cmd_FindAllReferences;
        public static readonly RoutedUICommand Cmd_Insert;
        public static readonly RoutedUICommand Cmd_ExportTypes;
        public static readonly RoutedUICommand Cmd_ImportTypes;
        public static readonly RoutedUICommand Cmd_IsRetain;

        /// <summary>
        /// A missing model or data manager counts as writable here. Callers that need an explicit
        /// writable state compare IsReadOnly == false themselves.
        /// </summary>
        public bool IsReadOnly => TreeViewDataModel?.GlobalDataManager?.IsReadOnly ?? false;
        #endregion

        #region Properties

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so assigning the same value
        /// twice sends no second notification.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return _isInEditMode;
            }
            set
            {
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    NotifyPropertyChanged(nameof(IsInEditMode));
                }
            }
        }

        public string HelpKeyword => TreeViewDataModel?.HelpKeyword;

        /// <summary>
        /// Assigning a non-null model moves the data-manager subscription from the old model to the
        /// new one. It appends the new model's columns to the tree's column collection and then
        /// makes it the tree's Model. Assigning null only clears the field and leaves any
        /// subscription in place, which is why Dispose unsubscribes before nulling this property.
        /// </summary>
        public BaseViewDataModel TreeViewDataModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (!ReferenceEquals(_viewModel, value))
                {
                    if (value != null)
                    {
                        // The old model's manager must be unsubscribed before the field is
                        // overwritten, because after that the old reference is lost and its events
                        // would keep calling this control.
                        if (_viewModel != null)
                        {
                            _viewModel.GlobalDataManager.PropertyChanged -= GlobalDataManager_PropertyChanged;
                        }

                        _viewModel = value;
                        // Columns are added before the Model is set, so the tree has its columns
                        // when it first reads the model's rows.
                        foreach (DataGridTemplateColumn col in _viewModel.Columns)
                        {
                            __tree.Columns.Add(col);
                        }
                        _viewModel.GlobalDataManager.PropertyChanged += GlobalDataManager_PropertyChanged;

                        __tree.Model = _viewModel;
                    }
                    else
                    {
                        _viewModel = value;
                    }
                }
            }
        }

        /// <summary>
        /// The owning tool. It supplies value converters and the current value presenter, and it is
        /// checked for search support.
        /// </summary>
        private IToolWithSelectablePresenter Tool { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Created in the constructor with this control as owner; the preview mouse handlers feed
        /// it only when no cell editor is active.
        /// </summary>
        private readonly DragDropHelper _dragDropHelper;
        /// <summary>
        /// Tool is assigned before anything else, so the drag helper and the converter lookup can
        /// already use it. TryFindResource only works after InitializeComponent has loaded the
        /// control's resources, hence the order. The name passed in replaces any name set in XAML.
        /// </summary>
        public GlobalItemDataGridTree(IToolWithSelectablePresenter tool, string name)
        {
            Tool = tool;
            _dragDropHelper = new DragDropHelper(this);

            InitializeComponent();
            Name = name;

            if (TryFindResource("ValueConverter") is ValueConverter converter)
            {
                // this is not very nice, but converter is used also for dragdrop templates
                converter.ConverterProvider = tool;
            }
        }

        /// <summary>
        /// Re-raises the manager's IsReadOnly change under this control's own IsReadOnly property,
        /// so bindings to this control refresh when the project's read-only state flips. Other
        /// manager property changes are ignored.
        /// </summary>
        private void GlobalDataManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsReadOnly))
            {
                NotifyPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool CanCut => TreeViewDataModel?.CanCut ?? false;

        public bool CanCopy => TreeViewDataModel?.CanCopy ?? false;

        /// <summary>
        /// The read-only test uses != true, so a missing manager still lets paste through if the
        /// model reports CanPaste or CanPasteMember. Pasting a whole item and pasting a member are
        /// two separate paths, and either one enables paste.
        /// </summary>
        public bool CanPaste => TreeViewDataModel?.GlobalDataManager?.IsReadOnly != true
            && ((TreeViewDataModel?.CanPaste ?? false) || (TreeViewDataModel?.CanPasteMember ?? false));

        public bool CanAdd => TreeViewDataModel?.CanAdd ?? false;

        public bool CanDelete => TreeViewDataModel?.CanDelete ?? false;

        public bool CanUndo => TreeViewDataModel?.CanUndo ?? false;

        public bool CanRedo => TreeViewDataModel?.CanRedo ?? false;

        /// <summary>
        /// Unlike CanPaste, this requires IsReadOnly to be exactly false. A null model or manager
        /// gives false from the first operand, so save stays disabled until a manager exists, is
        /// writable and reports IsModified.
        /// </summary>
        public bool CanSave => (TreeViewDataModel?.GlobalDataManager?.IsReadOnly == false)
            && (TreeViewDataModel?.GlobalDataManager?.IsModified ?? false);

        /// <summary>
        /// Same explicit false test as CanSave: a missing manager disables import.
        /// </summary>
        public bool CanImportGlobalItems => TreeViewDataModel?.GlobalDataManager?.IsReadOnly == false;

        public bool IsModified => TreeViewDataModel?.GlobalDataManager?.IsModified ?? false;


        /// <summary>
        /// Always returns true and changes no state.
        /// </summary>
        public bool ToggleMode()
        {
            return true;
        }

        /// <summary>
        /// Each model operation below is wrapped so that an exception becomes a warning dialog
        /// owned by this control instead of escaping into the routed-command system. A null model
        /// makes the call a no-op.
        /// </summary>
        public void Cut()
        {
            try
            {
                TreeViewDataModel?.Cut();
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        public void Copy()
        {
            try
            {
                TreeViewDataModel?.Copy();
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        public void Paste()
        {
            try
            {
                TreeViewDataModel?.Paste();
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        /// <summary>
        /// The sender is passed through to the model unchanged, so the model decides from the
        /// originating element where to add.
        /// </summary>
        public void Add(object sender)
        {
            try
            {
                TreeViewDataModel?.Add(sender);
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        public void Delete(object sender)
        {
            try
            {
                TreeViewDataModel?.Delete(sender);
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        public void Undo()
        {
            try
            {
                TreeViewDataModel?.ExecuteUndo();
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        public void Redo()
        {
            try
            {
                TreeViewDataModel?.ExecuteRedo();
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        /// <summary>
        /// Saving goes through the data manager with the two fixed flags (true, false). Failures
        /// show a warning, and IsModified keeps whatever value the manager left.
        /// </summary>
        public void SaveContents()
        {
            try
            {
                TreeViewDataModel?.GlobalDataManager.SaveGlobalData(true, false);
            }
            catch (Exception e)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, e);
            }
        }

        /// <summary>
        /// Unlike ExportGlobalItems, this neither checks for a null model nor catches exceptions.
        /// Its command is enabled only when a writable manager exists.
        /// </summary>
        public void ImportGlobalItems(object sender)
        {
            TreeViewDataModel.ImportGlobalItems(sender);
        }


        public void ExportGlobalItems(object sender)
        {
            if (TreeViewDataModel != null)
            {
                TreeViewDataModel.ExportGlobalItems(sender);
            }
        }

        #endregion // Public methods

        #region Private methods

        #region Command handlers

        /// <summary>
        /// No Handled flag is set here, so the CanExecute query keeps routing after this result.
        /// </summary>
        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanSave;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SaveContents();
        }

        /// <summary>
        /// Setting Handled stops the CanExecute query at this control, so an outer binding for the
        /// same command cannot override this answer while focus is inside the grid. Undo, Redo,
        /// Copy, Cut, Paste and Delete follow this pattern.
        /// </summary>
        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanUndo;
            e.Handled = true;
        }


        /// <summary>
        /// Marks the execution handled so the undo is not also run by an ancestor's binding for the
        /// same command.
        /// </summary>
        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Undo();
            e.Handled = true;
        }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanRedo;
            e.Handled = true;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Redo();
            e.Handled = true;
        }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCopy;
            e.Handled = true;
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Copy();
        }

        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCut;
            e.Handled = true;
        }

        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Cut();
        }

        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPaste;
            e.Handled = true;
        }

        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Paste();
        }


        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanDelete;
            e.Handled = true;
        }

        /// <summary>
        /// Passes the element that raised the command, not the current selection, and the model
        /// resolves what to delete from it.
        /// </summary>
        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Delete(sender);
        }

        private void Cmd_Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TreeViewDataModel?.CanRename ?? false;
        }

        /// <summary>
        /// Starts a rename through the model. The name cell that enters edit mode is picked up
        /// later by OnNameCellLoaded.
        /// </summary>
        private void Cmd_Rename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewDataModel?.ExecuteRename();
        }

        /// <summary>
        /// Runs whenever a name cell is realized. If the model has queued this row's object for
        /// renaming (PopObjectForRename returns true and removes it from the queue), the cell opens
        /// its editor with empty initial text. This lets a newly inserted item appear already in
        /// rename mode once its row is created.
        /// </summary>
        private void OnNameCellLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is CellContentControl presenter)
            {
                if (TreeViewDataModel?.PopObjectForRename(presenter.DataContext) == true)
                {
                    presenter.BeginEdit(string.Empty);
                }
            }
        }

        private void Cmd_FindAllReferences_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TreeViewDataModel?.CanFindAllReferences ?? false;
        }

        /// <summary>
        /// Find-all-references needs a tool that implements IToolWithSearch; with any other tool
        /// the command does nothing even when CanExecute was true.
        /// </summary>
        private void Cmd_FindAllReferences_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Tool is IToolWithSearch searchTool)
            {
                TreeViewDataModel?.FindAllReference(searchTool);
            }
        }

        private void Cmd_Insert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TreeViewDataModel?.CanInsert ?? false;
        }

        /// <summary>
        /// Insert errors are shown as warnings, the same as the other editing commands.
        /// </summary>
        private void Cmd_Insert_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                TreeViewDataModel?.Insert();
            }
            catch (Exception ex)
            {
                MPErrorReport.DisplayWarning(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void Cmd_ExportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportGlobalItems(sender);
        }

        private void Cmd_ImportTypes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TreeViewDataModel?.GlobalDataManager?.IsReadOnly == false;
        }

        private void Cmd_ImportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ImportGlobalItems(sender);
        }

        /// <summary>
        /// The target item is the DataContext of the element that raised the command. A sender that
        /// is not a FrameworkElement passes null to the model.
        /// </summary>
        private void ClearIntialValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            TreeViewDataModel?.ClearInitialValue(element?.DataContext);
        }

        /// <summary>
        /// Enabled only when the manager is writable and the sender is a CheckBox bound to a
        /// Variable. That variable must be unbound, bound as RETAIN, or auto-bound. Example: a
        /// writable project and a variable bound to another binding type with IsAuto false gives
        /// true &amp; false, so the checkbox is disabled. A sender that is not a Variable checkbox
        /// is always disabled, even when writable.
        /// </summary>
        private void Cmd_IsRetain_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TreeViewDataModel?.GlobalDataManager?.IsReadOnly == false;
            Variable var = (sender as CheckBox)?.DataContext as Variable;
            if (var != null)
            {
                e.CanExecute &= var.Binding == null || var.Binding.VariableBindingType == BindingType.RETAIN || var.Binding.IsAuto;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Any exception from ChangeIsRetain is reported as the tooltip for no free RETAIN entries,
        /// regardless of what actually failed. The event is marked handled whether or not the
        /// change succeeded.
        /// </summary>
        private void Cmd_IsRetain_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                TreeViewDataModel?.ChangeIsRetain(sender);
            }
            catch (Exception)
            {
                GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(this, TreeViewDataModel?.GlobalDataManager?.Project, BindingType.RETAIN);
            }

            e.Handled = true;
        }

        #endregion // Command handlers

        #region Drag and drop for GlobalItem
        /// <summary>
        /// Finds the cell under the pointer, either the original source itself or its nearest
        /// CellContentControl ancestor. If that cell's editor is active, the press is left to the
        /// editor so text selection is not taken as a drag start. The same lookup is repeated in
        /// the mouse-up and mouse-move handlers.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool isEditing = false;
            CellContentControl presenter = e.OriginalSource as CellContentControl;
            if (presenter == null)
            {
                if (e.OriginalSource is FrameworkElement element)
                {
                    presenter = element.FindVisualParent<CellContentControl>();
                }
            }

            if (presenter != null)
            {
                isEditing = presenter.EditingElementFactory.IsEditing(presenter.EditingElement);
            }

            if (!isEditing)
            {
                _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
            }
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool isEditing = false;
            CellContentControl presenter = e.OriginalSource as CellContentControl;
            if (presenter == null)
            {
                if (e.OriginalSource is FrameworkElement element)
                {
                    presenter = element.FindVisualParent<CellContentControl>();
                }
            }

            if (presenter != null)
            {
                isEditing = presenter.EditingElementFactory.IsEditing(presenter.EditingElement);
            }

            if (!isEditing)
            {
                _dragDropHelper.OnMouseUp(sender as FrameworkElement, e);
            }
        }

        /// <summary>
        /// Errors during drag tracking are only logged, because a dialog here would interrupt every
        /// mouse move.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                bool isEditing = false;
                CellContentControl presenter = e.OriginalSource as CellContentControl;
                if (presenter == null)
                {
                    if (e.OriginalSource is FrameworkElement element)
                    {
                        presenter = element.FindVisualParent<CellContentControl>();
                    }
                }

                if (presenter != null)
                {
                    isEditing = presenter.EditingElementFactory.IsEditing(presenter.EditingElement);
                }

                if (!isEditing)
                {
                    _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// Expands the node being dragged over and scrolls the view near its edges. The drag helper
        /// sees every DragOver first, before any tree changes.
        /// </summary>
        private void __tree_DragOver(object sender, DragEventArgs e)
        {
            // handle the drag & drop that goes counter clock wise
            // when moving the globalitem from a bitfield to a bitfieldmember
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }

            _dragDropHelper.OnDragOver(element, e);

            // Only rows whose DataContext is a DataType are considered. The first node in
            // CurrentTree.Nodes whose Tag is that same object is expanded if collapsed, and the
            // loop ends at that match either way.
            if (element.DataContext is DataType t)
            {
                foreach (TreeNode node in TreeViewDataModel?.CurrentTree.Nodes)
                {
                    if (node.Tag == element.DataContext)
                    {
                        if (node.IsExpanded)
                        {
                            break;
                        }
                        else
                        {
                            node.IsExpanded = true; // expand it for the dragged item to be inserted at the appropriate place
                            break;
                        }
                    }
                }
            }

            // scroll while dragging 
            ScrollViewer viewer = element.FindVisualParent<ScrollViewer>();
            if (viewer == null)
            {
                return;
            }

            var grid = viewer.Content as FrameworkElement;
            if (grid == null)
            {
                return;
            }

            // Auto-scroll: within 60 units of the top or bottom of the scroll content, each
            // DragOver moves the view 20 units. Example: content ActualHeight 500 and pointer Y
            // 470 is above 500 - 60 = 440, so the offset grows by 20; Y 30 is below 60, so it
            // shrinks by 20; Y 200 does nothing.
            double dMarge = 60;
            double dPosition = e.GetPosition(grid).Y;
            double dOffset = 20;
            if (dPosition < dMarge) // near to up
            {
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset - dOffset);
            }
            else if (dPosition > grid.ActualHeight - dMarge) // near to bottom
            {
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + dOffset);
            }
        }

        /// <summary>
        /// The drop itself is carried out by the model. Failures go to the main window as an error
        /// report, not a warning.
        /// </summary>
        private void __tree_Drop(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewDataModel?.OnPreviewDrop(e);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        #endregion // Drag and drop for GlobalItem

        #region Edit cells helpers

        #region Change GlobalItem name

        /// <summary>
        /// Renames only when the committed text differs from the item's current Name, so committing
        /// an unchanged name issues no rename. Both old and new text are passed so the model can
        /// record the change.
        /// </summary>
        private void OnGlobalItemNameTextChanged(object sender, EditableCell.TextChangedEventArgs args)
        {
            IGlobalItem globalItem = (sender as FrameworkElement).DataContext as IGlobalItem;
            if (globalItem != null && args.NewValue.ToString() != globalItem?.Name)
            {
                TreeViewDataModel?.RenameGlobalItem(globalItem, args.OldValue?.ToString(), args.NewValue?.ToString());
            }
        }

        /// <summary>
        /// ValidateName's out string becomes the validation message only when validation explicitly
        /// returns false. A passing name, or no model at all, leaves Message unset.
        /// </summary>
        private void OnGlobalItemNameValidating(object sender, EditableCell.CellValidateArgs args)
        {
            IGlobalItem gitem = (sender as FrameworkElement).DataContext as IGlobalItem;

            string calculatedName = string.Empty;
            if (TreeViewDataModel?.ValidateName(args.Content, gitem, out calculatedName) == false)
            {
                args.Message = calculatedName;
            }
        }

        #endregion // Change GlobalItem name

        #region Change array dimensions

        /// <summary>
        /// The clicked element may be a FrameworkElement or a FrameworkContentElement such as a
        /// Hyperlink, so both DataContext paths are tried. A popup is opened at the mouse with the
        /// item's current dimensions. The item travels as the popup parameter and comes back to
        /// OnApplyArrayMultiDimensions. The click is handled even when no item was found.
        /// </summary>
        private void OnArrayMultyDimensionsClick(object sender, RoutedEventArgs e)
        {
            IGlobalItemWithTypeAndDimensions globalItem = null;
            var hyperlink = sender as FrameworkElement;
            if (hyperlink != null)
            {
                globalItem = hyperlink.DataContext as IGlobalItemWithTypeAndDimensions;
            }
            else
            {
                var hyperlinkFC = sender as FrameworkContentElement;
                if (hyperlinkFC != null)
                {
                    globalItem = hyperlinkFC.DataContext as IGlobalItemWithTypeAndDimensions;
                }
            }
            if (globalItem != null)
            {
                var popup = new ArrayDimensionsPopup(globalItem.Dimensions, OnApplyArrayMultiDimensions, globalItem)
                {
                    Placement = PlacementMode.Mouse,
                    PlacementTarget = this,
                    IsOpen = true
                };
            }

            e.Handled = true;
        }

        /// <summary>
        /// For a BaseVariable, the size under the new dimensions is computed first
        /// (CalculateSizeInBytes result divided by 8, or 0 without a manager), then checked against
        /// free binding memory. Example: 64 from CalculateSizeInBytes gives newSize 8. If space is
        /// short, the change is abandoned and the message has already been shown. Other items skip
        /// the check. After a change the initial-value column is rebuilt, because the new shape can
        /// make the old value unsuitable.
        /// </summary>
        private void OnApplyArrayMultiDimensions(string value, object parameter)
        {
            IGlobalItemWithTypeAndDimensions variable = parameter as IGlobalItemWithTypeAndDimensions;
            if (variable != null)
            {
                BaseVariable modelVariable = variable as BaseVariable;
                if (modelVariable != null)
                {
                    int newSize = (modelVariable.Manager?.CalculateSizeInBytes(variable.Type, variable.StringLength.ToString(), value) ?? 0) / 8;
                    if (!HasFreeBindingSpace(modelVariable, newSize, modelVariable.Size, Jalvador.SharedLibrary.Properties.Localizable.StrCannotChangeArrayDimensions).Item1)
                    {
                        return;
                    }
                }

                TreeViewDataModel?.ChangeDimensions(variable, value);
                TreeViewDataModel?.ReinitializeInitialValueColumn();
            }
        }

        #endregion // Change array dimensions

        #region Change Type

        /// <summary>
        /// Multi-binding converter that shows a type together with its string length.
        /// </summary>
        public static FunctionMultiConverter TypeSizeConverter { get; } = new FunctionMultiConverter() { Forward = FormatDataType };
        /// <summary>
        /// Expects values[0] as the type name and values[1] as the string size. Only when the size
        /// is non-blank and the name resolves to SystemDataTypes.String is the result "&lt;type
        /// name&gt;[&lt;size&gt;]"; for example a size of "32" produces the resolved type's Name
        /// followed by [32]. Any other type returns the plain name. Fewer than two values gives
        /// DependencyProperty.UnsetValue, which WPF treats as no value from the converter.
        /// </summary>
        private static object FormatDataType(object[] values)
        {
            if (values?.Length > 1)
            {
                var typeName = values[0] as string;
                var stringSize = values[1] as string;
                if (!string.IsNullOrWhiteSpace(stringSize))
                {
                    var dataType = SystemDataTypes.GetTypeByName(typeName);
                    if (dataType != null && dataType == SystemDataTypes.String)
                    {
                        return $"{dataType.Name}[{stringSize}]";
                    }
                }
                return typeName;
            }
            return DependencyProperty.UnsetValue;
        }

        #endregion // Change Type

        #region Change Comment

        /// <summary>
        /// The sender is handed to the model, which works out from it whether to delete or add.
        /// </summary>
        private void ButtonDeleteAdd_Click(object sender, RoutedEventArgs e)
        {
            TreeViewDataModel?.DeleteAddGlobalItem(sender);
        }


        /// <summary>
        /// Changes the comment only when the committed text differs from the current Comment,
        /// passing both old and new text.
        /// </summary>
        private void OnGlobalItemCommentTextChanged(object sender, EditableCell.TextChangedEventArgs args)
        {
            IGlobalItem globalItem = (sender as FrameworkElement).DataContext as IGlobalItem;
            if (globalItem != null && args.NewValue.ToString() != globalItem.Comment)
            {
                TreeViewDataModel?.ChangeComment(globalItem, args.OldValue?.ToString(), args.NewValue?.ToString());
            }
        }

        #endregion // Change Comment

        #endregion  // Edit cells helpers

        #region Type popup
        /// <summary>
        /// Opens the data-type selector for the clicked item. A string type with a non-blank
        /// StringLength is shown as "type[length]" so the popup starts on the full expression. The
        /// chosen value returns through OnApplyDataType with the item as parameter.
        /// </summary>
        private void OnGlobalItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IGlobalItemWithTypeAndDimensions globalItem = null;
                var hyperlink = sender as FrameworkElement;
                if (hyperlink != null)
                {
                    globalItem = hyperlink.DataContext as IGlobalItemWithTypeAndDimensions;
                }
                else
                {
                    var hyperlinkFC = sender as FrameworkContentElement;
                    if (hyperlinkFC != null)
                    {
                        globalItem = hyperlinkFC.DataContext as IGlobalItemWithTypeAndDimensions;
                    }
                }
                if (globalItem != null)
                {
                    var selectableItems = TreeViewDataModel?.GetDataTypeSelectables(globalItem);
                    var type = globalItem.Type;
                    if (SystemDataTypes.GetTypeByName(type) == SystemDataTypes.String &&
                        !string.IsNullOrWhiteSpace(globalItem.StringLength))
                    {
                        type = $@"{type}[{globalItem.StringLength}]";
                    }
                    var popup = new DataTypeSelectorPopup(type, selectableItems, OnApplyDataType, globalItem)
                    {
                        Placement = PlacementMode.Mouse,
                        PlacementTarget = this,
                        IsOpen = true
                    };
                }

                e.Handled = true;
            }
            finally
            {
                e.Handled = false; // must set it to false otherwise it is also handled by the treeview, which although does nothing,
                //it hides the exception I can see in the debug window if I enable Win7 & above exceptions
            }
        }

        /// <summary>
        /// Splits the chosen expression into a type name and a string length. If it resolves to a
        /// known type, the type's Name and the length extracted by SizeFromTypeExpression are used;
        /// otherwise the raw text stays as the name with length "0". For a BaseVariable, the new
        /// size (CalculateSizeInBytes / 8 using the full expression and current dimensions) must
        /// fit the free binding memory before ChangeType runs. The initial-value column is rebuilt
        /// afterwards.
        /// </summary>
        private void OnApplyDataType(string newType, object parameter)
        {
            IGlobalItemWithTypeAndDimensions variable = parameter as IGlobalItemWithTypeAndDimensions;
            if (variable != null)
            {
                var dataType = SystemDataTypes.GetTypeByName(newType);
                var typeName = newType;
                var stringLength = "0";
                if (dataType != null)
                {
                    typeName = dataType.Name;
                    stringLength = dataType.SizeFromTypeExpression(newType, true);
                }

                BaseVariable modelVariable = variable as BaseVariable;
                if (modelVariable != null)
                {
                    int newSize = (modelVariable.Manager?.CalculateSizeInBytes(newType, stringLength, variable.Dimensions) ?? 0) / 8;
                    if (!HasFreeBindingSpace(modelVariable, newSize, modelVariable.Size, Jalvador.SharedLibrary.Properties.Localizable.StrCannotChangeDataType).Item1)
                    {
                        return;
                    }
                }

                TreeViewDataModel?.ChangeType(variable, typeName, stringLength);
                TreeViewDataModel?.ReinitializeInitialValueColumn();
            }
        }


        /// <summary>
        /// Acts only when the current model is a DataModelBitField. The first newly selected item's
        /// text becomes the member's new base type; a selection change that only removes items is
        /// ignored.
        /// </summary>
        private void OnBaseTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataModelBitField = TreeViewDataModel as DataModelBitField;
            if (dataModelBitField != null)
            {
                DataType member = (sender as FrameworkElement).DataContext as DataType;
                if (e.AddedItems.Count > 0)
                {
                    string newBaseType = e.AddedItems[0].ToString();
                    dataModelBitField?.ChangeBitFieldBase(member, newBaseType);
                }
            }
        }

        #endregion // Type popup

        #region Tool value presenter

        /// <summary>
        /// Presenter menu items are inserted only on the first load that sees them enabled. The
        /// flag is set only in that case, so a load while they are disabled lets a later load still
        /// insert them.
        /// </summary>
        private void OnGridContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            if (!_menuItemsInserted)
            {
                if (TreeViewDataModel?.IsMenuItemsForValuePresentersEnabled == true)
                {
                    _menuItemsInserted = true;
                    ContextMenu menu = sender as ContextMenu;
                    ToolValueConverterResourceDictionary.InsertPresenterMenuItems(menu, Tool, Resources);
                }
            }
        }
        #endregion // Tool value presenter

        #region Attributes

        /// <summary>
        /// Ignored in read-only mode; the event then also stays unhandled. Otherwise both element
        /// kinds are tried for the item, the model changes its attribute, and the event is marked
        /// handled even if no item was found.
        /// </summary>
        private void OnAttributesMouseDown(object sender, RoutedEventArgs e)
        {
            if (!IsReadOnly)
            {
                IGlobalItemWithTypeAndDimensionsAndAttribute globalItem = null;
                var hyperlink = sender as FrameworkElement;
                if (hyperlink != null)
                {
                    globalItem = hyperlink.DataContext as IGlobalItemWithTypeAndDimensionsAndAttribute;
                }
                else
                {
                    var hyperlinkFC = sender as FrameworkContentElement;
                    if (hyperlinkFC != null)
                    {
                        globalItem = hyperlinkFC.DataContext as IGlobalItemWithTypeAndDimensionsAndAttribute;
                    }
                }
                if (globalItem != null)
                {
                    TreeViewDataModel?.ChangeAttribute(globalItem);
                }
                e.Handled = true;
            }
        }

        #endregion // Attributes

        #region Binding
        /// <summary>
        /// The item comes from the button's DataContext, and the popup is placed relative to the
        /// element that was actually clicked.
        /// </summary>
        private void OnButtonBindingClick(object sender, RoutedEventArgs e)
        {
            IBindingTarget variable = (sender as FrameworkElement).DataContext as IBindingTarget;
            UIElement placementTarget = e.OriginalSource as UIElement;
            RunBindingPopup(variable, placementTarget);
        }

        /// <summary>
        /// Creates the popup on first use. Every later call closes it, retargets it, sets the new
        /// DataContext and reopens it, so a second click moves the open popup to the new item. The
        /// Closed handler clears DataContext so a closed popup keeps no reference to the last
        /// variable. Removing a binding is switched off for every opening.
        /// </summary>
        private void RunBindingPopup(IBindingTarget variable, UIElement placementTarget)
        {
            if (_bindingPopup == null)
            {
                _bindingPopup = new BindingPopup();
                _bindingPopup.Closed += (s, a) =>
                {
                    if (_bindingPopup != null)
                    {
                        _bindingPopup.DataContext = null;
                    }
                };

                _bindingPopup.BindingApplied += OnBindingApplied;
            }
            _bindingPopup.IsOpen = false;
            _bindingPopup.PlacementTarget = placementTarget;
            _bindingPopup.Placement = PlacementMode.Relative;
            _bindingPopup.DataContext = variable;
            _bindingPopup.IsOpen = true;
            _bindingPopup.IsRemoveBindingPermitted = false;
        }

        /// <summary>
        /// The applied binding is already on the target, and the model receives the previous
        /// binding so it can record the change; a null target is ignored.
        /// </summary>
        private void OnBindingApplied(object sender, BindingPopup.BindingEventArgs e)
        {
            if (e.Target != null)
            {
                TreeViewDataModel?.ChangeBinding(e.Target, e.PreviousBinding);
            }
        }
        #endregion // Binding

        #region Global Memory Map data grid behavior
        /// <summary>
        /// Typing on a cell that is not being edited starts editing with the typed text as initial
        /// content. The event is marked handled so the character is not applied a second time. The
        /// search covers the visual children of the original source and stops at the first
        /// CellContentControl.
        /// </summary>
        private void OnDataGridPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            if ((element != null) && UIExtensions.IsVisual(element))
            {
                var presenter = element.FindVisualChildByType<CellContentControl>(true);
                if ((presenter != null) && (presenter.EditingElement == null))
                {
                    e.Handled = true;
                    presenter.BeginEdit(e.Text);
                }
            }
        }
        #endregion // Global Memory Map data grid behavior

        #region Unified API access
        /// <summary>
        /// Only the variable and the selected value reach the model; the editor argument is not
        /// used.
        /// </summary>
        public void ChangeAPIAccess(IVariableEditor editor, IBindingTarget var, apiaccess_t selectedValue)
        {
            TreeViewDataModel?.ChangeUnifiedAPIAccess(var, selectedValue);
        }

        /// <summary>
        /// Opens the shared unified-API-access context menu for a Variable behind a Hyperlink. Tag
        /// holds this control, which implements IChangeAPIAccessTool, and DataContext holds the
        /// variable; other senders or data contexts open nothing.
        /// </summary>
        private void OnUnifiedAPIAccessClick(object sender, RoutedEventArgs e)
        {
            var hlink = sender as Hyperlink;
            if (hlink != null)
            {
                Variable variable = hlink.DataContext as Variable;
                if (variable != null)
                {
                    var menu = GlobalData_ResourceDictionary.Instance.ContextMenuUnifiedApiAccess;
                    menu.Tag = this;
                    menu.DataContext = variable;
                    menu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Checks if the new binding memory is less than or equal to the sum of target variable's current binding memory plus the extra memory available.
        /// </summary>
        /// <param name="variable">The target variable</param>
        /// <param name="newSize">The new target variable's binding memory size</param>
        /// <param name="oldSize">The old target variables binding memory size</param>
        /// <param name="errorMessage">The message shown when the binding memory is not enough</param>
        /// <param name="showMessage">Whether a message is shown when the binding memory is not enough</param>
        /// <returns>Whether the binding memory is enough or not</returns>
        public Tuple<bool, string> HasFreeBindingSpace(IBindingTarget variable, int newSize, int oldSize, string errorMessage, bool showMessage = true)
        {
            // Items with no binding or a None binding type always pass, as they do when the
            // project has no binding manager for that type. Only this variable goes into the index
            // collection the manager checks against. On failure, an auto binding shows the
            // out-of-memory message and an explicit binding shows a message box with the available
            // size. Item2 holds the available size on failure but echoes errorMessage on success.
            if (variable != null && variable.Binding != null && variable.Binding.VariableBindingType != BindingType.None)
            {
                var bindingManager = variable.Manager?.Project?.GetBindingManager(variable.Binding.VariableBindingType);
                if (bindingManager != null)
                {
                    string availableSizeStr;
                    bool hasFreeBindingSpace = bindingManager.HasFreeBindingSpace(variable.Binding, newSize, oldSize, variable.Manager.AutoBindingMode, BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget> { variable }), out availableSizeStr);
                    if (!hasFreeBindingSpace)
                    {
                        if (showMessage)
                        {
                            if (variable.Binding.IsAuto)
                            {
                                GlobalData_ResourceDictionary.ShowOutOfFreeMemoryMessage(bindingManager, variable.Manager?.Project);
                            }
                            else
                            {
                                MPMessageBox.Show(MPMessageBox.Outlook.Bar, variable.Manager.Project.MainWindow.Window, errorMessage, availableSizeStr, true);
                            }
                        }
                        return new Tuple<bool, string>(false, availableSizeStr);
                    }
                }
            }
            return new Tuple<bool, string>(true, errorMessage);
        }

        #endregion // Unified API access

        #region Initial Value

        /// <summary>
        /// When the inline initial-value combo box ends editing, its trimmed text is compared with
        /// the stored initial value and a change is issued only if they differ. The
        /// structure-member branch expects the model to be a DataTypeDataModel and the variable
        /// branch a VariablesDataModel.
        /// </summary>
        private void OnTypeEndEditing(object sender, RoutedEventArgs e)
        {
            ComboBoxWithEndEditEvent toolComboBox = sender as ComboBoxWithEndEditEvent;
            if (toolComboBox != null)
            {
                DataTypeStructureMember structureMember = ((FrameworkElement)toolComboBox).DataContext as DataTypeStructureMember;
                if (structureMember != null)
                {
                    string newValue = toolComboBox?.Text?.Trim();
                    if (string.Compare(newValue, structureMember.InitialValue) != 0)
                    {
                        (TreeViewDataModel as DataTypeDataModel).ChangeInitialValue(structureMember, structureMember.InitialValue, newValue);
                    }
                }
                else
                {
                    Variable variable = ((FrameworkElement)toolComboBox).DataContext as Variable;
                    if (variable != null)
                    {
                        string newValue = toolComboBox?.Text?.Trim();
                        if (string.Compare(newValue, variable.InitialValue) != 0)
                        {
                            (TreeViewDataModel as VariablesDataModel).ChangeInitialValue(variable, variable.InitialValue, newValue);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gathers the item's current initial value and type definition, then opens the value
        /// editor. For a bitfield type, the member names are offered as bit labels, and enum
        /// suggestions are offered as a list. When the type has no SystemType, the value is edited
        /// as a string. The popup uses the tool's current presenter mask, and its result goes to
        /// OnApplyInitialValue with the item as parameter.
        /// </summary>
        private void OnInitialValueClick(object sender, RoutedEventArgs e)
        {
            string initialValue = null;
            TypeDefinition typeDef = null;
            DataTypeStructureMember modelStructureMember = null;
            Variable modelVariable = null;
            var hyperlink = sender as FrameworkElement;
            if (hyperlink != null)
            {
                modelStructureMember = hyperlink.DataContext as DataTypeStructureMember;
                modelVariable = hyperlink.DataContext as Variable;
            }
            else
            {
                var hyperlinkFC = sender as FrameworkContentElement;
                if (hyperlinkFC != null)
                {
                    modelStructureMember = hyperlinkFC.DataContext as DataTypeStructureMember;
                    modelVariable = hyperlinkFC.DataContext as Variable;
                }
            }
            if (modelStructureMember != null)
            {
                initialValue = modelStructureMember.InitialValue;
                typeDef = modelStructureMember.TypeDefinition;
            }
            else if (modelVariable != null)
            {
                initialValue = modelVariable.InitialValue;
                typeDef = modelVariable.TypeDefinition;
            }

            if (modelVariable != null || modelStructureMember != null)
            {
                // Empty lists stand in when the type is not a bitfield or has no suggestions, so
                // the popup always receives non-null lists.
                var bitFields = (typeDef.DataType as DataTypeBitField)?.Members?.OfType<DataTypeBitFieldMember>()?.Select(x => x.Name)?.ToList()
                    ?? new List<string>();

                var suggestionList = typeDef.EnumInitialValueSuggestions?.ToList()
                    ?? new List<string>();

                // A structure member wins when the DataContext could match both checks; the chosen
                // item becomes the value model's parameter.
                IHasTypeDefinition parameter = modelStructureMember != null ? modelStructureMember : (IHasTypeDefinition)modelVariable;

                var valueModel = new ValueModelGlobal(initialValue,
                                                            typeDef.SystemType ?? typeof(string),
                                                            typeDef.SystemDataType,
                                                            parameter,
                                                            true);
                var popup = new ValueEditorPopup(Jalvador.SharedLibrary.Properties.Localizable.StrInitialValue,
                                                valueModel,
                                                OnApplyInitialValue,
                                                Tool.CurrentValuePresenter.Mask,
                                                ValuePresenterMask.InitialValue,
                                                bitFields, null, suggestionList)
                {
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
                    PlacementTarget = this,
                    IsOpen = true
                };
            }
            e.Handled = true;
        }


        /// <summary>
        /// Uses the parameter carried by the value model to find which item to update. A non-empty
        /// value with a known SystemType goes through the current presenter's ConvertBack under the
        /// UI culture. A null or UnsetValue result falls back to the raw text. Empty text is stored
        /// as is.
        /// </summary>
        private void OnApplyInitialValue(IRawValueModel value)
        {
            ValueModelGlobal modelGlobalValue = (ValueModelGlobal)value;
            var modelStructureMember = modelGlobalValue.Parameter as DataTypeStructureMember;
            if (modelStructureMember != null)
            {
                var newValue = modelGlobalValue.Value.ToString();

                if (!string.IsNullOrEmpty(modelGlobalValue.Value.ToString())
                    && modelStructureMember.TypeDefinition.SystemType != null)
                {
                    // Converts the edited value with the same presenter that displayed it, so the
                    // stored string follows the value's system type rather than the on-screen
                    // format.
                    object tmp = Tool.CurrentValuePresenter.ConvertBack(value, typeof(string), modelStructureMember.TypeDefinition.SystemType, System.Threading.Thread.CurrentThread.CurrentUICulture);
                    if (tmp != null && tmp != DependencyProperty.UnsetValue)
                    {
                        newValue = tmp.ToString();
                    }
                }
                if (modelStructureMember != null)
                {
                    (TreeViewDataModel as DataTypeDataModel).ChangeInitialValue(modelStructureMember, modelStructureMember.InitialValue, newValue);
                }
            }
            else
            {
                var modelVariable = modelGlobalValue.Parameter as Variable;
                if (modelVariable != null)
                {
                    var newValue = modelGlobalValue.Value.ToString();

                    if (!string.IsNullOrEmpty(modelGlobalValue.Value.ToString()) && modelVariable.TypeDefinition.SystemType != null)
                    {
                        object tmp = Tool.CurrentValuePresenter.ConvertBack(value, typeof(string), modelVariable.TypeDefinition.SystemType, System.Threading.Thread.CurrentThread.CurrentUICulture);
                        if (tmp != null && tmp != DependencyProperty.UnsetValue)
                        {
                            newValue = tmp.ToString();
                        }
                    }
                    if (modelVariable != null)
                    {
                        (TreeViewDataModel as VariablesDataModel).ChangeInitialValue(modelVariable, modelVariable.InitialValue, newValue);
                    }
                }
            }
        }

        #endregion // Initial Value

        #endregion // Private methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when called without one; callers in this file pass the
        /// name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        #region Quick Find/Replace

        #region Public Members

        /// <summary>
        /// Upper-cased search text kept between the QuickFind call and the deferred filter pass; it
        /// is null when no parameters were given.
        /// </summary>
        private string _quickFindTextUpperCase;
        /// <summary>
        /// True while a filter pass is queued; it prevents more than one pending pass at a time.
        /// </summary>
        private bool _quickFindDispatched = false;

        /// <summary>
        /// Each call stores the latest search text, but only the first call since the last pass
        /// queues work at ApplicationIdle. Example: three keystrokes before the UI goes idle give a
        /// single filter pass that uses the text from the third.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            _quickFindTextUpperCase = p?.SearchString.ToUpper();

            if (_quickFindDispatched)
            {
                return;
            }
            _quickFindDispatched = true;
            this.Dispatcher.BeginInvoke(new Action(DeferredQuickFind), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The flag is cleared after filtering, so a QuickFind arriving during the pass only
        /// updates the text and queues nothing.
        /// </summary>
        private void DeferredQuickFind()
        {
            UpdateVisibilityFilter();

            _quickFindDispatched = false;
        }


        /// <summary>
        /// Pending edits are cancelled before the filter changes which rows are visible. Any
        /// exception while filtering is swallowed, so a failed filter leaves the previous view.
        /// </summary>
        private void UpdateVisibilityFilter()
        {
            try
            {
                __tree.CancelEdit();
                __tree.CancelEdit();
                TreeViewDataModel?.UpdateVisibilityFilter(_quickFindTextUpperCase);
            }
            catch
            {
            }
        }

        #endregion // Public Members

        #region Quick Find IQuickFindTarget Members

        /// <summary>
        /// Accepts every item from any container.
        /// </summary>
        public bool IsTarget(object container, IGlobalItem target)
        {
            return true;
        }

        #endregion Quick Find IQuickFindTarget Members

        #region Navigation (INavigate) members

        /// <summary>
        /// Members go to SelectedMembers; this covers data type members, and variables that have a
        /// parent. Top-level items go to SelectedItems. The result is false only when the tree's
        /// Model is not a BaseViewDataModel; otherwise it is true whether or not the target is
        /// present.
        /// </summary>
        public bool NavigateTo(IGlobalItem target)
        {
            var dataGridTree = __tree.Model as BaseViewDataModel;
            if (dataGridTree != null)
            {
                if ((target is DataTypeMember) || ((target is Variable) && (((Variable)target).Parent != null))) // variable member
                {
                    dataGridTree.SelectedMembers = new List<IGlobalItem>() { target };
                }
                else
                {
                    dataGridTree.SelectedItems = new List<IGlobalItem>() { target };
                }
                
                return true;
            }
            return false;
        }
        /// <summary>
        /// The parameter is ignored, so this behaves exactly like the single-argument overload.
        /// </summary>
        public bool NavigateTo(IGlobalItem target, object parameter)
        {
            return NavigateTo(target);
        }
        #endregion // Navigation (INavigate) members
        #endregion // Quick Find/Replace

        #region IDisposable Members

        /// <summary>
        /// Commits the open cell edit and then the row edit, so typed text reaches the model before
        /// it is disposed. The manager handler is removed explicitly because setting
        /// TreeViewDataModel to null does not unsubscribe it. The binding popup is detached, closed
        /// and released; its Closed handler then sees a null field and does nothing.
        /// </summary>
        public void Dispose()
        {
            __tree.CommitEdit(DataGridEditingUnit.Cell, true);
            __tree.CommitEdit(DataGridEditingUnit.Row, true);

            if (TreeViewDataModel != null)
            {
                TreeViewDataModel.GlobalDataManager.PropertyChanged -= GlobalDataManager_PropertyChanged;
                TreeViewDataModel.Dispose();
                TreeViewDataModel = null;
            }

            if (_bindingPopup != null)
            {
                _bindingPopup.BindingApplied -= OnBindingApplied;
                _bindingPopup.IsOpen = false;
                _bindingPopup.DataContext = null;
                _bindingPopup = null;
            }
        }

        #endregion
    }
}
