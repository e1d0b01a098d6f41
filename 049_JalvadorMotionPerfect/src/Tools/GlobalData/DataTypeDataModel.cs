/*
 * Backs a tree-shaped data grid that edits global data types and their members, with undo for each
 * edit. The constructor puts the type rows, followed by one "add" placeholder row, into a
 * CompositeCollection behind a CollectionViewSource, which the tree reads through GetChildren and
 * HasChildren. Changes to GlobalDataManager.Types are mirrored into the row collection, and
 * derived models decide how each added type is wrapped. Selection is read from and written to the
 * selected TreeNodes of the DataGridTree. Each edit becomes a nested action passed to
 * ExecuteAction; the action keeps XML snapshots and names so that redo and undo can find the
 * objects again by name. Copy, cut and paste use two custom clipboard formats, one for whole types
 * and one for single members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Aga.Controls.Tree;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;
using MessageBox = Jalvador.SharedLibrary.MPMessageBox;
using Jalvador.MotionPerfect.Tools.GlobalData;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Derived models supply how types and members are created and wrapped (AddedNewDataType,
    /// DoAddDataType, GetMember). Some shared code also changes its behaviour by testing the
    /// concrete model class, for example DataModelBitField in ValidateName and DataModelEnum,
    /// DataModelStructure and DataModelUnion in MoveMember.
    /// </summary>
    internal abstract class DataTypeDataModel : BaseViewDataModel
    {
        /// <summary>
        /// Clipboard format name under which a whole type_t snapshot is stored. Copy and
        /// CutDataType_Action write it; CanPaste, Paste and PasteDataType_Action read it back.
        /// </summary>
        public const string DATATYPE_CLIPBOARD_DATA = "{6BD51BCD-ABCF-4717-92BC-2C6438BBCF0F}";
        /// <summary>
        /// Clipboard format name for a single baseMember_t snapshot. Copy and CutMember_Action
        /// write it; CanPasteMember, Paste and PasteMember_Action read it.
        /// </summary>
        public const string MEMBER_CLIPBOARD_DATA = "{EB684706-2BEE-406D-A7B7-E90998761C0D}";
        /// <summary>
        /// The hosting control is needed after construction for its resources (CreateColumns), for
        /// UpdateLayout after a selection change, and for its Dispatcher when AddMember_Action
        /// queues the rename command.
        /// </summary>
        protected GlobalItemDataGridTree _control = null;
        /// <summary>
        /// The tree's top-level TreeNodes carry a DataTypeViewModel in Tag, and their child nodes
        /// carry DataTypeMember objects. Every selection getter and setter, IsDirectChild and
        /// ExecuteRename walk these nodes.
        /// </summary>
        private DataGridTree _tree = null;
        /// <summary>
        /// Holds the top-level rows. DataModel_CollectionChanged removes entries by name and clears
        /// them on reset. Actions that delete something select the first entry afterwards.
        /// </summary>
        protected ObservableCollection<DataTypeViewModel> _dataViewModel = new ObservableCollection<DataTypeViewModel>();
        protected IDataTypeEditor _dataTypeEditor = null;
        protected IVariableEditor _variableEditor = null;
        /// <summary>
        /// This placeholder is added to the composite after the real rows, so the add row is shown
        /// last. DeleteAddGlobalItem treats a row DataType whose Name is null as a request to add a
        /// type.
        /// </summary>
        private DataType _dataTypeNewItemPlaceHolder = null;
        /// <summary>
        /// Wraps _dataViewModel for the composite. UpdateVisibilityFilter assigns its MyFilter to
        /// apply the quick-find text.
        /// </summary>
        private MyCollectionContainer _dataTypeMyCC;
        private CompositeCollection _dataTypesCC = null;
        /// <summary>
        /// The View of this source is the root enumerable that GetChildren returns for a null
        /// parent.
        /// </summary>
        private CollectionViewSource _dataTypesCVS;
        /// <summary>
        /// These two fields are reassigned each time CreateColumns runs.
        /// </summary>
        private DataGridTemplateColumn __columnComment;
        private DataGridTemplateColumn __columnError;
        /// <summary>
        /// These are resource keys, not types. CreateColumns looks them up in the control's
        /// Resources and casts the result with as, so a missing or differently typed resource gives
        /// a column with a null selector.
        /// </summary>
        private const string COMMENT_CELL_TEMPLATE = "DataTypeEditorCommentCellTemplateSelector";
        private const string ERROR_CELL_TEMPLATE = "DataTypeEditorErrorCellTemplateSelector";
        /// <inheritdoc />
        /// <summary>
        /// Implementation of GlobalDataCollection
        /// </summary>
        public DataTypeDataModel(GlobalDataManager globalDataManager, GlobalItemDataGridTree control)
            : base(globalDataManager, control)
        {
            // Both fields are set before anything else, because ReloadData and the selection
            // members below use them.
            _control = control;
            _tree = control.__tree;
            // The placeholder is built with the manager so that it behaves as a DataType in the
            // grid, although it stands for the add row rather than a real type.
            _dataTypeNewItemPlaceHolder = new DataTypeNewItemPlaceHolder(globalDataManager);
            _dataTypeMyCC = new MyCollectionContainer { Collection = _dataViewModel };

            // The order of the two entries sets the display order: all real type rows first, then
            // the placeholder row.
            _dataTypesCC = new CompositeCollection
            {
                // Tie the managed collection to the CompositeCollection
                _dataTypeMyCC,
                // Add the new item placeholder 
                _dataTypeNewItemPlaceHolder,
            };

            _dataTypesCVS = new CollectionViewSource { Source = _dataTypesCC };
            // This model owns both editors. Dispose casts them to IDisposable and disposes them.
            _dataTypeEditor = GlobalDataManager.CreateDataTypeEditor();
            _variableEditor = GlobalDataManager.CreateVariableEditor();
            // DataGrid not implementing INotifyCollectionChanged on observableCollection resulting in collection not updating. Need custom binding as a result
            (GlobalDataManager.Types as INotifyCollectionChanged).CollectionChanged += DataModel_CollectionChanged;
            // Loads the initial rows after the subscription above is in place, so that types added
            // later still reach DataModel_CollectionChanged.
            ReloadData();
        }

        public override string HelpKeyword => "MotionPerfect/IEC_Types_Editor";
        public IDataTypeEditor DataTypeEditor => _dataTypeEditor;

        /// <summary>
        /// Each read calls CreateColumns again, so every access builds new column objects and
        /// replaces the stored column fields.
        /// </summary>
        public override IEnumerable<DataGridTemplateColumn> Columns => CreateColumns();

        public override IList<IGlobalItem> SelectedItems
        {
            // Gets and sets the selected items
            get
            {
                // A null result, not an empty list, means nothing usable is selected; every caller
                // tests for null before calling Any.
                IList<IGlobalItem> selectedItems = null;
                if (_tree != null)
                {
                    if (_tree.SelectedItems != null)
                    {
                        var list = _tree.SelectedItems;
                        if (list != null)
                        {
                            selectedItems = new List<IGlobalItem>();
                            // The tree can select member rows as well as type rows. Only nodes
                            // whose Tag is a DataType are kept; DataTypeViewModel rows qualify
                            // because the view model derives from DataType.
                            foreach (TreeNode treeNode in list)
                            {
                                if (treeNode.Tag is DataType data && !(data is INewItemPlaceHolder))
                                    selectedItems.Add(data);
                            }

                            // Turning an empty list into null lets CanRename and the other checks
                            // use one null test for "none". For example, selecting only member
                            // rows gives null here.
                            if (!selectedItems.Any())
                                selectedItems = null;
                        }
                    }
                }

                return selectedItems;
            }
            set
            {
                if (_tree != null && _tree.Model != null)
                {
                    if (SelectedItems != value)
                    {
                        if (value != null)
                        {
                            if (value.Any(item => item != null))
                            {
                                // value is matched against each row's underlying DataType
                                // (dataType.DataType), so callers must pass the wrapped types, not
                                // the view models.
                                var valCount = value.Count;
                                var count = 0;
                                // Each visited node is deselected first and selected again if it
                                // matches. The loop stops once as many matches as requested items
                                // are found, so nodes after that point keep their earlier
                                // selection state. Example: with two requested types at the third
                                // and fifth rows, rows one to five are deselected, rows three and
                                // five are reselected, and rows from six on are left untouched.
                                foreach (TreeNode node in _tree.Nodes)
                                {
                                    _tree.SelectedItems.Remove(node);
                                    if (node.Tag is DataTypeViewModel dataType && value.Contains(dataType.DataType))
                                    {
                                        // The row is scrolled into view and expanded before it is
                                        // added, so that its container can be generated for the
                                        // selection to show.
                                        _tree.ScrollIntoView(node);
                                        node.IsExpanded = true;
                                        _tree.SelectedItems.Add(node);
                                        count++;
                                        if (count == valCount)
                                            break;
                                    }
                                }

                                // Forces a layout pass so that the rows just scrolled into view
                                // and selected are realized straight away.
                                _control.UpdateLayout();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets selected Members
        /// </summary>
        public override IList<IGlobalItem> SelectedMembers
        {
            // Gets and sets the selected items
            get
            {
                // Works like SelectedItems but keeps member rows. It takes every selected node
                // whose Tag is a DataTypeMember, at any depth of the tree, and returns null when
                // none remain.
                IList<IGlobalItem> selectedItems = null;
                if (_tree != null)
                {
                    if (_tree.SelectedItems != null)
                    {
                        var list = _tree.SelectedItems;
                        if (list != null)
                        {
                            selectedItems = new List<IGlobalItem>();
                            foreach (TreeNode treeNode in list)
                            {
                                if (treeNode.Tag is DataTypeMember data && !(data is INewItemPlaceHolder))
                                    selectedItems.Add(data);
                            }

                            if (!selectedItems.Any())
                                selectedItems = null;
                        }
                    }
                }

                return selectedItems;
            }
            set
            {
                if (_tree != null && _tree.Model != null)
                {
                    if (SelectedMembers != value)
                    {
                        if (value != null)
                        {
                            if (value.Any(item => item != null))
                            {
                                // Before new members are selected, every selected node that is not
                                // a type row is deselected, while type rows stay selected. The
                                // nodes are gathered first and removed in a second loop, because
                                // changing SelectedItems while enumerating it would break the
                                // enumeration.
                                var nodesToRemove = new List<TreeNode>();
                                foreach (TreeNode node in _tree.SelectedItems)
                                {
                                    if (!(node.Tag is DataTypeViewModel))
                                        nodesToRemove.Add(node);
                                }

                                foreach (TreeNode node in nodesToRemove)
                                {
                                    _tree.SelectedItems.Remove(node);
                                }

                                // First pass: find the top-level node of each requested member's
                                // parent type. If two requested members share a parent, that node
                                // is added twice, which still makes the list length equal
                                // value.Count, so the search can end early.
                                var treeNodeList = new List<TreeNode>();
                                foreach (TreeNode node in CurrentTree.Nodes)
                                {
                                    foreach (var var in value)
                                    {
                                        var dataType = node.Tag as DataTypeViewModel;
                                        // Every entry in value is cast to DataTypeMember here, so
                                        // this setter expects member objects only.
                                        if (dataType != null && dataType.DataType == (var as DataTypeMember).DataType)
                                        {
                                            CurrentTree.ScrollIntoView(node);
                                            node.IsExpanded = true;
                                            treeNodeList.Add(node);

                                            if (treeNodeList.Count == value.Count)
                                                break;
                                        }
                                    }

                                    if (treeNodeList.Count == value.Count)
                                        break;
                                }

                                // Second pass: walk the direct child nodes of each parent found
                                // and select the nodes that match requested members. A running
                                // count across all three loops stops the walk once value.Count
                                // selections have been made.
                                if (treeNodeList.Any())
                                {
                                    var count = 0;
                                    foreach (var treeNode in treeNodeList)
                                    {
                                        foreach (var node in treeNode.Nodes)
                                        {
                                            foreach (var var in value)
                                            {
                                                // if the member isnt the one that was searched for, check if in the treenode there are other members with the same name
                                                if (node.Tag != var)
                                                {
                                                    // Do the check only on sequential data types 
                                                    if (!(treeNode.Tag is DataTypeSequential parent) || parent.HasMemberWithSameName(var.Name, null, false))
                                                        continue;
                                                    // Only compare direct childern of structure and union
                                                    if (!(var is DataTypeStructureMember requestedMember))
                                                        continue;
                                                    // A child that is not the requested object itself is
                                                    // still selected in one case. The parent node's Tag
                                                    // must be a DataTypeSequential that reports no
                                                    // member with the requested name, the requested item
                                                    // must be a DataTypeStructureMember, and the child
                                                    // must be a DataTypeStructureMember whose DataType
                                                    // is the same parent.
                                                    if (!(node.Tag is DataTypeStructureMember member) || member.DataType != requestedMember.DataType)
                                                        continue;
                                                }

                                                CurrentTree.ScrollIntoView(node);
                                                node.IsExpanded = true;
                                                CurrentTree.SelectedItems.Add(node);
                                                count++;
                                                if (count == value.Count)
                                                    break;
                                            }

                                            if (count == value.Count)
                                                break;
                                        }

                                        if (count == value.Count)
                                            break;
                                    }
                                }

                                // Refreshes the layout so the expanded parents and the newly
                                // selected member rows are realized.
                                _control.UpdateLayout();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used to validate name of a type or a member
        /// </summary>
        /// <param name="nameToCheck"></param>
        /// <param name="globalItem"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool ValidateName(string nameToCheck, IGlobalItem globalItem, out string error)
        {
            // The presence of a member decides which check runs. Member names are checked locally
            // in this model; type names are passed on to GlobalDataManager.ValidateNewTypeName.
            var member = globalItem as DataTypeMember;

            // Name is a member
            if (member != null)
            {
                // Each check below assigns error without stopping, so the last failing check sets
                // the message. The length check beats the pattern check, which beats the empty
                // check, which beats the duplicate check. Example: a 70-character name that is
                // also a duplicate reports only the length message.
                error = null;
                if (member != null && CheckMemberNameForDuplicates(nameToCheck, member))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameIsAlreadyInUse_;
                }

                // Bit field members may have empty names, so the bit field model skips this check.
                if (!(this is DataModelBitField) && string.IsNullOrEmpty(nameToCheck))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameCanNotBeEmpty_;
                }

                // In the bit field model the naming pattern is checked only for non-empty names.
                // All other models check the pattern for every name, empty ones included.
                if ((this is DataModelBitField && !string.IsNullOrEmpty(nameToCheck) && !ProjectItemNameChecker.IsNameOK(nameToCheck, false)) || (!(this is DataModelBitField) && !ProjectItemNameChecker.IsNameOK(nameToCheck, false)))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
                }

                // Members are limited to 64 characters; the same number is passed into the
                // localized message.
                if (nameToCheck.Length > 64)
                {
                    // This checks should be, duplicate, description then name pattern
                    error = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrVariableNameIsLongerThan_0_Chars, 64);
                }

                if (!string.IsNullOrEmpty(error))
                    return false;
                return true;
            }
            else  // Name is for a type
            {
                // When an existing type is renamed, it leaves itself out of the comparison list by
                // its current name, so keeping its own name is not a clash. The name comparison
                // here is ordinal and case-sensitive.
                var global = new List<DataType>();
                foreach (DataType data in GlobalDataManager?.Types)
                {
                    if (data.Name != globalItem?.Name)
                        global.Add(data);
                }
                // A null globalItem means a new type. The manager then gets null instead of the
                // filtered list and applies its own comparison set.
                return GlobalDataManager.ValidateNewTypeName(nameToCheck, globalItem != null ? global : null, GlobalDataManager.Project, false, out error);
            }
        }

        public override void OnPreviewDrop(DragEventArgs e)
        {
            // Only drags that carry a DataTypeMember are handled here. Any other drag leaves
            // e.Handled unchanged, so it can be processed elsewhere.
            DataTypeMember member = e.Data.GetData(typeof(DataTypeMember)) as DataTypeMember;
            if (member == null)
                return;

            // Get the UI control element that is in the TabContainer.
            FrameworkElement elemUnderMouse = e.OriginalSource as FrameworkElement;
            if (elemUnderMouse == null)
                return;

            // Get the stack panels (In in MultiColumnTreeView it other control) data context which is a
            // TreeNode, which is the target objects element in the TabContainer
            // (e.g. GlobalVariableDataType)
            DataType parentDataType = null;
            // The drop target is found through the DataContext of the element under the mouse. On
            // a type row, the target parent is that row's wrapped DataType. On a member row, it is
            // the parent type of the member under the mouse.
            DataTypeViewModel parentDataTypeViewModel = elemUnderMouse.DataContext as DataTypeViewModel;

            if (parentDataTypeViewModel != null)
            {
                parentDataType = parentDataTypeViewModel.DataType;
            }
            else
            {
                DataTypeMember parentDataTypeMember = elemUnderMouse.DataContext as DataTypeMember;

                if (parentDataTypeMember != null)
                {
                    parentDataType = parentDataTypeMember.DataType;
                }
            }

            // Dropping on a member row gives that member's index, so the dragged member takes that
            // slot. Dropping on a type row gives -1, which is passed unchanged to the editor's
            // MoveMember.
            var destinationIndex = GetDestinationIndexForDrop(elemUnderMouse.DataContext);

            if (parentDataType != null)
            {
                // MoveMember still checks that the model kind and the target type agree, so a drop
                // can be handled without moving anything.
                MoveMember(member, parentDataType, destinationIndex);
            }

            e.Handled = true;
        }


        /// <summary>
        /// Uses the parent's own IndexOfMember, the same index used when members are written to
        /// XML. Any context other than a member gives -1.
        /// </summary>
        private int GetDestinationIndexForDrop(object dataContext)
        {
            if (dataContext is DataTypeMember member)
            {
                return member.DataType.IndexOfMember(member);
            }
            return -1;
        }

        public override void ReinitializeInitialValueColumn()
        {
        }

        public override void DeleteAddGlobalItem(object sender)
        {
            // The sender is a button inside a row, and its data context decides the operation. For
            // a type row it is a DataType; otherwise it is treated as a member. A Name of null
            // marks the placeholder row, so the button adds an item; any other name means delete.
            var globalData = sender.GetDataContext<DataType>();
            if (globalData == null)
            {
                var member = sender.GetDataContext<DataTypeMember>();
                if (member.Name == null)
                {
                    // The placeholder itself is passed on as the anchor. AddMember_Action replaces
                    // a DataTypeVariableNewItemPlaceHolder anchor with null, so the new member
                    // goes to the default position.
                    AddMember(member);
                }
                else
                {
                    // Deleting needs a Yes answer in the warning dialog. Any other answer returns
                    // with no action.
                    if (MessageBox.Show(MessageBox.Outlook.Warning, sender, Jalvador.SharedLibrary.Properties.Localizable.StrDelete, Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDeleteSelectedItems, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                        return;

                    DeleteMember(member);
                }

                return;
            }

            // its a add value to type popup
            if (globalData.Name == null)
            {
                AddDataType();
            }
            else
            {
                if (MessageBox.Show(MessageBox.Outlook.Warning, sender, Jalvador.SharedLibrary.Properties.Localizable.StrDelete, Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDeleteSelectedItems, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                    return;
                // A type delete has a second confirmation step: GlobalDataManager.ConfirmDelete
                // must also approve before the removal action runs. A null deleteDependsOn is
                // passed on.
                if (GlobalDataManager.ConfirmDelete(new List<DataType> { globalData }))
                    DeleteDataType(globalData, null);
            }
        }

        public override void ClearInitialValue(object dataContext)
        {
            // Only structure members have an initial value; any other context is ignored. The
            // property is set directly rather than through ExecuteAction, so no action object is
            // created for this change.
            var member = dataContext as DataTypeStructureMember;
            if (member != null)
                member.InitialValue = null;
        }

        public override void ImportGlobalItems(object sender)
        {
            // Opens the import wizard as a child dialog of the main window, built from the manager
            // and this model's data type editor.
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ImportTypesWizard.CreateImportWizard(GlobalDataManager, DataTypeEditor), true, WindowLocation.CenterScreen);
        }

        public override void ExportGlobalItems(object sender)
        {
            // The export wizard is given the name of the first selected type as its starting
            // selection, or null when no type row is selected.
            string selectedItemString = null;
            if (SelectedItems != null && SelectedItems.Any())
            {
                selectedItemString = SelectedItems.First().Name;
            }
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ExportTypesWizard.CreateExportWizard(GlobalDataManager, selectedItemString), true, WindowLocation.CenterScreen);
        }

        public override IList<IDataTypeSelectableItem> GetDataTypeSelectables(IGlobalItemWithTypeAndDimensions member)
        {
            var selectableItems = new List<IDataTypeSelectableItem>();
            // Builds one selectable entry per supported type name, in the order the member lists
            // them, using GetItemByName.
            foreach (string s in member.SupportedTypes)
            {
                selectableItems.Add(GetItemByName(s));
            }

            return selectableItems;
        }

        public override IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                // A null parent means the root. The root view holds the filtered type rows
                // followed by the add placeholder.
                return _dataTypesCVS.View;
            }

            if (parent is DataTypeViewModel dataTypeViewModel)
            {
                // A type row returns its own view, which holds the wrapped type's members plus its
                // member placeholder (bit fields have no placeholder; see DataTypeViewModel).
                return dataTypeViewModel.Members;
            }

            if (parent is DataTypeMember member)
            {
                return member.Members;
            }

            return null;
        }

        public override bool HasChildren(object parent)
        {
            if (parent == null)
            {
                // The root reports children whenever the view exists, even if it holds only the
                // placeholder.
                return _dataTypesCVS.View != null;
            }

            if (parent is DataTypeViewModel dataTypeViewModel)
            {
                return dataTypeViewModel.HasMembers;
            }

            if (parent is DataTypeMember member)
            {
                return member.HasMembers;
            }

            return false;
        }

        /// <summary>
        /// Rename needs an editable manager (a null manager counts as editable) and a selection of
        /// exactly one real item. That item is either one type row with no members selected, or one
        /// member that is a direct child of a type row with no types selected. Example: selecting a
        /// structure together with one of its members disables rename. CanInsert, CanCut and
        /// CanCopy use the same rule.
        /// </summary>
        public override bool CanRename => !(GlobalDataManager?.IsReadOnly ?? false) && (
               (SelectedItems?.Count == 1 && !(SelectedItems.FirstOrDefault() is INewItemPlaceHolder)
               && (SelectedMembers == null || !SelectedMembers.Any()))
               || (SelectedMembers?.Count == 1 && !(SelectedMembers.FirstOrDefault() is INewItemPlaceHolder) && IsDirectChild(SelectedMembers.FirstOrDefault() as DataTypeMember)
               && (SelectedItems == null || !SelectedItems.Any())));

        public void AddDataType()
        {
            // A null anchor leaves the action's insert position at -1, so it is passed on as is to
            // DoAddDataType.
            ExecuteAction(new AddDataType_Action(null));
        }

        public override void Add(object sender)
        {
            AddDataType();
        }

        public void DeleteDataType(DataType dataTypeToDelete, bool? deleteDependsOn)
        {
            // The argument is expected to be a type row's view model. It is unwrapped so that the
            // removal action snapshots and deletes the underlying DataType.
            var dataTypeViewModel = dataTypeToDelete as DataTypeViewModel;
            ExecuteAction(new RemoveItems_Action(new List<DataType>() { dataTypeViewModel.DataType }, deleteDependsOn, null));
        }

        /// <summary>
        /// Insert is enabled under the same single-selection rule as CanRename.
        /// </summary>
        public override bool CanInsert => !(GlobalDataManager?.IsReadOnly ?? false) && (
               (SelectedItems?.Count == 1 && !(SelectedItems.FirstOrDefault() is INewItemPlaceHolder)
               && (SelectedMembers == null || !SelectedMembers.Any()))
               || (SelectedMembers?.Count == 1 && !(SelectedMembers.FirstOrDefault() is INewItemPlaceHolder) && IsDirectChild(SelectedMembers.FirstOrDefault() as DataTypeMember)
               && (SelectedItems == null || !SelectedItems.Any())));

        public override void Insert()
        {
            // A selected member has priority. The new member is added right after it, because
            // AddMember_Action records the anchor's position plus one.
            if (SelectedMembers != null)
            {
                if (SelectedMembers.Any() && SelectedMembers.FirstOrDefault() is DataTypeMember member)
                {
                    ExecuteAction(new AddMember_Action(member, GlobalDataManager.Project));
                    return;
                }
            }

            if (SelectedItems != null)
            {
                // With a type row selected, the new type is inserted right after that type.
                if (SelectedItems.Any() && SelectedItems.FirstOrDefault() is DataTypeViewModel dataType && dataType.DataType != null)
                {
                    ExecuteAction(new AddDataType_Action(dataType.DataType));
                    return;
                }
            }
        }

        public override void RenameGlobalItem(IGlobalItem globalItem, string oldValue, string newValue)
        {
            // The same rename action serves type rows and members; the action checks which one it
            // was given.
            ExecuteAction(new RenameDataType_Action(globalItem, oldValue, newValue));
        }

        /// <summary>
        /// Cut is enabled under the same single-selection rule as CanRename.
        /// </summary>
        public override bool CanCut => !(GlobalDataManager?.IsReadOnly ?? false) && (
               (SelectedItems?.Count == 1 && !(SelectedItems.FirstOrDefault() is INewItemPlaceHolder)
               && (SelectedMembers == null || !SelectedMembers.Any()))
               || (SelectedMembers?.Count == 1 && !(SelectedMembers.FirstOrDefault() is INewItemPlaceHolder) && IsDirectChild(SelectedMembers.FirstOrDefault() as DataTypeMember)
               && (SelectedItems == null || !SelectedItems.Any())));

        public override bool CanCopy => !(GlobalDataManager?.IsReadOnly ?? false) && (
               (SelectedItems?.Count == 1 && !(SelectedItems.FirstOrDefault() is INewItemPlaceHolder)
               && (SelectedMembers == null || !SelectedMembers.Any()))
               || (SelectedMembers?.Count == 1 && !(SelectedMembers.FirstOrDefault() is INewItemPlaceHolder) && IsDirectChild(SelectedMembers.FirstOrDefault() as DataTypeMember)
               && (SelectedItems == null || !SelectedItems.Any())));

        public override bool CanPaste
        {
            get
            {
                var ret = false;

                // The clipboard type snapshot counts only when its definition kind matches the
                // open tab. The tab is identified by comparing the Name of the tree's DataContext
                // with the localized tab titles; for example, a union_t definition is accepted
                // only on the union tab.
                if (Clipboard.ContainsData(DATATYPE_CLIPBOARD_DATA))
                {
                    var clipboardXml = Clipboard.GetData(DATATYPE_CLIPBOARD_DATA) as type_t;
                    var currentName = ((FrameworkElement)((FrameworkElement)CurrentTree).DataContext).Name;
                    if ((currentName.Equals(LocalResources.StringTable.StrStructure) && clipboardXml.Definition is structure_t) ||
                        (currentName.Equals(LocalResources.StringTable.StrUnion) && clipboardXml.Definition is union_t) ||
                        (currentName.Equals(LocalResources.StringTable.StrEnum) && clipboardXml.Definition is enumerated_t) ||
                        (currentName.Equals(LocalResources.StringTable.StrBitField) && clipboardXml.Definition is bitField_t))
                    {
                        ret = true;
                    }
                }

                // Any plain or Unicode text on the clipboard also makes this true, whatever the
                // snapshot check found.
                return ret || Clipboard.ContainsText(TextDataFormat.Text) || Clipboard.ContainsText(TextDataFormat.UnicodeText);
            }
        }

        /// <summary>
        /// Adding depends only on whether the manager is editable, not on the selection.
        /// </summary>
        public override bool CanAdd => !(GlobalDataManager?.IsReadOnly ?? false);

        /// <summary>
        /// Delete needs at least one selected type or member. When members are selected,
        /// CanDeleteMembers must also allow them; selected type rows alone need nothing more.
        /// </summary>
        public override bool CanDelete => !(GlobalDataManager?.IsReadOnly ?? false) && (
               (SelectedItems != null && SelectedItems.Any() || SelectedMembers != null && SelectedMembers.Any())
               && (SelectedMembers == null || !SelectedMembers.Any() || RemoveItems_Action.CanDeleteMembers(SelectedItems, SelectedMembers))
        );

        public override void Cut()
        {
            // A selected member has priority over a selected type. Only the first selection of
            // either kind is cut.
            if (SelectedMembers != null)
            {
                if (SelectedMembers.Any() && SelectedMembers.FirstOrDefault() is DataTypeMember member)
                {
                    ExecuteAction(new CutMember_Action(member));
                    return;
                }
            }

            if (SelectedItems != null)
            {
                if (SelectedItems.Any() && SelectedItems.FirstOrDefault() is DataTypeViewModel dataType && dataType != null)
                {
                    var dataTypeToDelete = dataType.DataType;
                    // Cutting a type deletes it, so GlobalDataManager.ConfirmDelete must approve
                    // first. Dependents are handled with a null deleteDependsOn.
                    if (GlobalDataManager.ConfirmDelete(new List<DataType>() { dataTypeToDelete }))
                    {
                        ExecuteAction(new CutDataType_Action(dataTypeToDelete, null));
                        return;
                    }
                }
            }
        }

        public override void Copy()
        {
            // Only the first selected member is copied, and a member selection has priority over a
            // type. The XML object from ToGlobalData is stored under the member clipboard format.
            if (SelectedMembers != null)
            {
                if (SelectedMembers.Any() && SelectedMembers.FirstOrDefault() is DataTypeMember member)
                {
                    baseMember_t memberXml = member.ToGlobalData();
                    ClipboardHelper.SafeSetData(MEMBER_CLIPBOARD_DATA, memberXml);
                    return;
                }
            }

            if (SelectedItems != null)
            {
                // With no member selected, the first selected type is copied as its type_t under
                // the type clipboard format.
                if (SelectedItems.Any() && SelectedItems.FirstOrDefault() is DataType dataType)
                {
                    var dataTypeXml = dataType.ToGlobalData();
                    ClipboardHelper.SafeSetData(DATATYPE_CLIPBOARD_DATA, dataTypeXml);
                    return;
                }
            }
        }

        public override void Paste()
        {
            // The member format is tested first, so a member snapshot is used whenever one is
            // present. Paste handles only the two custom formats; plain text that enables CanPaste
            // is not read here.
            if (Clipboard.ContainsData(MEMBER_CLIPBOARD_DATA))
            {
                if (SelectedMembers != null)
                {
                    if (SelectedMembers.Any() && SelectedMembers.FirstOrDefault() is DataTypeMember member)
                    {
                        // Pasting onto the member placeholder passes a null anchor, which leaves
                        // the paste position at -1. Pasting onto a real member puts the new member
                        // after it.
                        if (member is DataTypeVariableNewItemPlaceHolder)
                            ExecuteAction(new PasteMember_Action(member.DataType, null, GlobalDataManager.Project));
                        else
                            ExecuteAction(new PasteMember_Action(member.DataType, member, GlobalDataManager.Project));
                        return;
                    }
                }

                if (SelectedItems != null)
                {
                    // With only a type row selected, the member is pasted into that type with a
                    // null anchor.
                    if (SelectedItems.Any() && SelectedItems.FirstOrDefault() is DataTypeViewModel dataTypeViewModel)
                    {
                        var dataType = dataTypeViewModel.DataType;
                        ExecuteAction(new PasteMember_Action(dataType, null, GlobalDataManager.Project));
                    }
                }
            }
            else if (Clipboard.ContainsData(DATATYPE_CLIPBOARD_DATA))
            {
                if (SelectedItems != null)
                {
                    // A type is pasted only when a type row is selected, and it goes right after
                    // that type.
                    if (SelectedItems.Any() && SelectedItems.FirstOrDefault() is DataTypeViewModel dataType1)
                    {
                        var dataType = dataType1.DataType;
                        ExecuteAction(new PasteDataType_Action(null, dataType));
                    }
                }
            }
        }

        public override void Delete(object sender)
        {
            // Re-checks the same conditions as CanDelete before asking the user, so the command is
            // safe to call directly.
            if (((SelectedItems != null) && (SelectedItems.Any())) || ((SelectedMembers != null) && SelectedMembers.Any() && RemoveItems_Action.CanDeleteMembers(this.SelectedItems, this.SelectedMembers)))
            {
                if (MessageBox.Show(MessageBox.Outlook.Warning, sender, Jalvador.SharedLibrary.Properties.Localizable.StrDelete, Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDeleteSelectedItems, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
                    return;

                var selectedTypes = new List<DataType>();
                var selectedMembers = new List<DataTypeMember>();

                if (SelectedItems != null)
                {
                    // Each selected type is cast to DataTypeViewModel in the foreach, and the
                    // wrapped DataType is what gets deleted.
                    foreach (DataTypeViewModel dataTypeViewModel in SelectedItems)
                    {
                        selectedTypes.Add(dataTypeViewModel.DataType);
                    }
                }

                if (SelectedMembers != null)
                {
                    foreach (var selectedMember in SelectedMembers)
                    {
                        DataTypeMember member = (DataTypeMember)selectedMember;

                        // A member is skipped when its parent type is being deleted anyway, or
                        // when it is not a direct child of a type row. Example: selecting
                        // structure A and its member A.x deletes only A.
                        if (!selectedTypes.Where((item) => item == member.DataType).Any() && IsDirectChild(member))
                        {
                            selectedMembers.Add(member);
                        }
                    }
                }

                if (selectedTypes.Any() || selectedMembers.Any())
                {
                    // ConfirmDelete receives the list of types to delete, which is empty when only
                    // members are selected.
                    if (GlobalDataManager.ConfirmDelete(selectedTypes))
                    {
                        ExecuteAction(new RemoveItems_Action(selectedTypes, null, selectedMembers));
                    }
                }
            }
        }

        public void ChangeBitFieldBase(DataType dataTypeViewModel, string newBase)
        {
            // The argument is a type row's view model. The action is created only when the wrapped
            // type is a bit field and the base actually changes, so choosing the same base again
            // adds no undo step.
            var dataTypeViewModelClone = dataTypeViewModel as DataTypeViewModel;
            if ((dataTypeViewModelClone.DataType as DataTypeBitField) is DataTypeBitField bitField && bitField.Base != newBase)
            {
                ExecuteAction(new ChangeBase_Action(dataTypeViewModelClone.DataType as DataTypeBitField, newBase));
            }
        }

        public void MoveMember(DataTypeMember dataTypeMemberToMove, DataType newParent, int newIndex)
        {
            // An enum model moves members only into enum types. Structure and union models move
            // only structure members, and only into sequential types. Any other combination,
            // including every move in the bit field model, is ignored.
            if ((this is DataModelEnum && newParent is DataTypeEnum) ||
                        ((this is DataModelStructure || this is DataModelUnion) && (newParent is DataTypeSequential && dataTypeMemberToMove is DataTypeStructureMember)))
            {
                ExecuteAction(new MoveMember_Action(dataTypeMemberToMove, newParent, newIndex));
            }
        }

        /// <summary>
        /// Data types have no attributes to change here; the call does nothing.
        /// </summary>
        public override void ChangeAttribute(IGlobalItemWithTypeAndDimensionsAndAttribute item)
        {

        }

        public override void ChangeDimensions(IGlobalItemWithTypeAndDimensions dataMember, string newValue)
        {
            ExecuteAction(new ChangeDimensions_Action(dataMember, newValue));
        }

        public override void ChangeComment(IGlobalItem dataMember, string oldValue, string newValue)
        {
            ExecuteAction(new ChangeComment_Action(dataMember, oldValue, newValue));
        }

        public override void ChangeBinding(IBindingTarget variable, VariableBinding oldBinding)
        {
            // Data types have no binding, retain flag or unified API access. These three overrides
            // throw NotImplementedException, so callers must not send those commands to this
            // model.
            throw new NotImplementedException("No binding for data types");
        }

        public override void ChangeIsRetain(object sender)
        {
            throw new NotImplementedException("No is retain for data types");
        }

        public override void ChangeUnifiedAPIAccess(IBindingTarget globalItem, apiaccess_t unifiedApiAccess)
        {
            throw new NotImplementedException("No unified API Access for data types");
        }

        public override bool CanPasteMember
        {
            get
            {
                var ret = false;
                // Checks that the clipboard member snapshot suits the open tab. Structure and
                // union tabs accept baseVariable_t, the enum tab accepts enumValue_t, and the bit
                // field tab accepts bit_t.
                if (Clipboard.ContainsData(MEMBER_CLIPBOARD_DATA))
                {
                    var clipboardXml = Clipboard.GetData(MEMBER_CLIPBOARD_DATA) as baseMember_t;
                    var currentName = ((FrameworkElement)((FrameworkElement)CurrentTree).DataContext).Name;
                    if (((currentName.Equals(LocalResources.StringTable.StrStructure) || currentName.Equals(LocalResources.StringTable.StrUnion)) && clipboardXml is baseVariable_t) ||
                        (currentName.Equals(LocalResources.StringTable.StrEnum) && clipboardXml is enumValue_t) ||
                        (currentName.Equals(LocalResources.StringTable.StrBitField) && clipboardXml is bit_t))
                    {
                        ret = true;
                    }
                }

                // As in CanPaste, any text on the clipboard makes this true, whatever the format
                // check found.
                return ret || Clipboard.ContainsText(TextDataFormat.Text) || Clipboard.ContainsText(TextDataFormat.UnicodeText);
            }
        }

        /// <summary>
        /// The argument is the anchor, not the new member. The new member goes after it, or at the
        /// default position when the anchor is the member placeholder.
        /// </summary>
        public void AddMember(DataTypeMember dataTypeMember)
        {
            ExecuteAction(new AddMember_Action(dataTypeMember, GlobalDataManager.Project));
        }

        public void DeleteMember(DataTypeMember dataMember)
        {
            // Removes one member with no type deletion, through the same removal action that
            // Delete uses.
            ExecuteAction(new RemoveItems_Action(null, null, new List<DataTypeMember>() { dataMember }));
        }

        public override void ChangeType(IGlobalItemWithTypeAndDimensions dataMember, string newValue, string newSize)
        {
            ExecuteAction(new ChangeType_Action(dataMember, newValue, newSize));
        }

        /// <summary>
        /// Goes through an undoable action, unlike ClearInitialValue, which sets the property
        /// directly.
        /// </summary>
        public void ChangeInitialValue(DataTypeStructureMember dataMember, string oldValue, string newValue)
        {
            ExecuteAction(new ChangeInitialValue_Action(dataMember, oldValue, newValue));
        }

        internal override void ExecuteRename()
        {
            // Ensure that the selected item is as expected
            var selectedItem = SelectedItems?.FirstOrDefault() as DataType;

            var selectedMember = SelectedMembers?.FirstOrDefault() as DataTypeMember;
            if (selectedItem == null && selectedMember == null)
                return;

            // Forces a layout pass so that the row containers exist before ContainerFromItem looks
            // them up.
            _control.UpdateLayout();
            DependencyObject row = null;
            object item = null;

            // Member needs to be handled as it needs to find the treenode that the member is under before finding the actual member's treenode
            if (selectedMember != null)
            {
                TreeNode parentTreeNode = null;
                // Go over all the nodes until the parent treenode is found
                foreach (TreeNode treeNode in _tree.Nodes)
                {
                    var dataType = treeNode.Tag as DataTypeViewModel;

                    if (dataType != null &&
                        dataType.DataType == selectedMember.DataType)
                    {
                        parentTreeNode = treeNode;
                        break;
                    }
                }

                if (parentTreeNode != null)
                {
                    // Over the nodes inside the parent node to find the member
                    foreach (TreeNode treeNode in parentTreeNode.Nodes)
                    {
                        if (treeNode.Tag == selectedMember)
                        {
                            // ContainerFromItem gives null for a row that has not been generated.
                            // In that case row stays null and the rename is not started.
                            row = _tree.ItemContainerGenerator.ContainerFromItem(treeNode);
                            item = treeNode.Tag;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Go over all the nodes in the tree to find the one to edit
                foreach (TreeNode treeNode in _tree.Nodes)
                {
                    if (treeNode.Tag == selectedItem)
                    {
                        row = _tree.ItemContainerGenerator.ContainerFromItem(treeNode);
                        item = treeNode.Tag;
                        break;
                    }
                }
            }

            if (item != null && row != null)
            {
                // only get it from the first column
                var element = row.FindVisualChildByType<CellContentControl>(true);
                if (element != null)
                {
                    element.BeginEdit(string.Empty);
                }
                else
                {
                    // Set the object to property, cant be done with the Cmd on the MultiColumnTreeView 
                    // not allowing selection of content on first row
                    PushObjectForRename(item);
                }
            }
        }

        // Called when tab is selected and context needed
        protected virtual IEnumerable<DataGridTemplateColumn> CreateColumns()
        {
            // The base model shows only the comment and error columns. The method is virtual so
            // derived models can supply other columns.
            return new[]
            {
                (__columnComment = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrComment,
                    CellTemplateSelector = _control.Resources[COMMENT_CELL_TEMPLATE] as VariableEditorCellTemplateSelector,
                }),
                (__columnError = new DataGridTemplateColumn { Header = Jalvador.SharedLibrary.Properties.Localizable.StrError, CellTemplateSelector = _control.Resources[ERROR_CELL_TEMPLATE] as VariableEditorCellTemplateSelector })
            };
        }

        public bool CheckMemberNameForDuplicates(string nameToCheck, DataTypeMember member)
        {
            // Returns false when there is no manager to check against.
            if (GlobalDataManager == null)
                return false;

            // Member names must not equal any type name, compared case-insensitively. Example: a
            // member called "motor" clashes with a type called "Motor".
            if (GlobalDataManager.Types.Any(dt => String.Compare(dt.Name, nameToCheck, true) == 0))
                return true;

            // Then checks the member's own parent type, with true passed so that the member itself
            // is left out of the comparison.
            if (member.DataType.HasMemberWithSameName(nameToCheck, member, true))
                return true;

            return false;

        }

        public void ImportDataTypes()
        {
            // Forwards to the data type editor's import handling.
            this._dataTypeEditor.ImportExecuted();
        }

        private void DataModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors GlobalDataManager.Types into _dataViewModel. Added types are passed to the
            // derived model, which decides how to wrap and place them.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newDataType in e.NewItems)
                {
                    AddedNewDataType(newDataType as DataType);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldDataType in e.OldItems)
                {
                    var aDataType = oldDataType as DataType;
                    if (aDataType != null)
                    {
                        // Rows are matched to removed types by Name, so the row with the same name
                        // as the removed type is the one taken out.
                        var modelToRemove = _dataViewModel.FirstOrDefault((dt) => dt.Name == aDataType.Name);
                        if (modelToRemove != null)
                        {
                            _dataViewModel.Remove(modelToRemove);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset only clears the rows and does not reload them; a replace clears the rows
                // and rebuilds them all through ReloadData. Other actions, such as Move, change
                // nothing here.
                _dataViewModel.Clear();
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                _dataViewModel.Clear();
                ReloadData();
            }
        }

        protected abstract void AddedNewDataType(DataType dataType);

        private DataType AddDataTypeFromXml(type_t dataTypeXml, int position)
        {
            // The XML name is passed through GenerateUniqueName against the current types and
            // project before the type is created. A re-added or pasted type can therefore get a
            // different name from its snapshot. position is passed unchanged, including -1.
            return _dataTypeEditor.CreateType(GlobalDataManager.GenerateUniqueName(dataTypeXml.Definition.name, GlobalDataManager.Types, GlobalDataManager.Project), dataTypeXml, position);
        }

        protected abstract DataType DoAddDataType(int index);

        protected abstract DataTypeMember GetMember(DataType parent, baseMember_t xmlData);

        /// <summary>
        /// Returns true only when the member's parent type has a top-level node and the member is
        /// one of that node's direct child nodes. For a member of a member, no direct child
        /// matches, so it returns false.
        /// </summary>
        private bool IsDirectChild(DataTypeMember dataTypeMember)
        {
            TreeNode parentTreeNode = null;
            // Go over all the nodes until the parent treenode is found
            foreach (TreeNode treeNode in _tree.Nodes)
            {
                var dataType = treeNode.Tag as DataTypeViewModel;

                if (dataType != null &&
                    dataType.DataType == dataTypeMember.DataType)
                {
                    parentTreeNode = treeNode;
                    break;
                }
            }

            if (parentTreeNode != null)
            {
                // Over the nodes inside the parent node to find the member
                foreach (TreeNode treeNode in parentTreeNode.Nodes)
                {
                    if (treeNode.Tag == dataTypeMember)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal override void UpdateVisibilityFilter(string quickFindTextUpperCase)
        {
            try
            {
                // The text is stored before the filter is assigned, so VisibilityFilter sees the
                // new text as soon as it runs. Any exception is swallowed and the old filter stays
                // in place.
                _quickFindTextUpperCase = quickFindTextUpperCase;
                this._dataTypeMyCC.MyFilter = VisibilityFilter;
            }
            catch
            {
            }
        }

        protected override bool QuickFilter(IGlobalItem globalItem)
        {
            try
            {
                // A null search text means no filtering: every item is visible.
                if (_quickFindTextUpperCase == null)
                {
                    return true;
                }

                // Besides the base name and comment match, a type also matches when any of its
                // structure members has an initial value containing the text, case-insensitively.
                var matches = base.QuickFilter(globalItem) ||
                           globalItem.Members.OfType<DataTypeStructureMember>().Any((m) => m.InitialValue != null && m.InitialValue.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1 );

                // Only the first type whose name contains the text is used. Any type that
                // DependsOn that type is shown as well. Example: searching "Axis" finds a type
                // named AxisCfg and also shows a structure whose DependsOn reports AxisCfg.
                var type = GlobalDataManager.Types.FirstOrDefault((t) => t.Name.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1);
                if (type != null)
                {
                    DataType dependentType = globalItem as DataType;
                    if (dependentType != null)
                    {
                        matches = matches || dependentType.DependsOn(type);
                    }
                }

                return matches;
            }
            catch
            {
                // If an exception occurs while matching, the item is treated as not matching and
                // hidden.
                return false;
            }
        }

        public override bool IsMenuItemsForValuePresentersEnabled => true;

        public override void Dispose()
        {
            // The event handler is removed first, so type changes that happen during disposal no
            // longer reach this model. Then the two owned editors are disposed and set to null,
            // and the base is disposed last.
            if (GlobalDataManager != null && GlobalDataManager.Types != null)
            {
                (GlobalDataManager.Types as INotifyCollectionChanged).CollectionChanged -= DataModel_CollectionChanged;
            }

            if (_dataTypeEditor != null)
            {
                ((IDisposable)_dataTypeEditor).Dispose();
                _dataTypeEditor = null;
            }

            if (_variableEditor != null)
            {
                ((IDisposable)_variableEditor).Dispose();
                _variableEditor = null;
            }

            base.Dispose();
        }

        #region Actions
        /// <summary>
        /// Base action for the undoable data type editor actions
        /// </summary>
        private abstract class BaseAction : IUndoableAction<BaseViewDataModel>
        {
            /// <summary>
            /// Each action returns whether it changed something. Do and Undo below cast the shared
            /// context to this model so that actions can use its private editors and helpers.
            /// </summary>
            public abstract bool ActionDo(DataTypeDataModel dataModel);

            public abstract bool ActionUndo(DataTypeDataModel dataModel);

            public bool Do(BaseViewDataModel context)
            {
                return ActionDo(context as DataTypeDataModel);
            }

            public bool Undo(BaseViewDataModel context)
            {
                return ActionUndo(context as DataTypeDataModel);
            }

            /// <summary>
            /// Picks the member class from the XML kind: baseVariable_t gives a structure member,
            /// enumValue_t an enum member, bit_t a bit field member. Any other kind gives null, and
            /// callers skip the add.
            /// </summary>
            protected DataTypeMember MemberFromGlobalData(DataType parent, baseMember_t memberXml)
            {
                if (memberXml is baseVariable_t)
                {
                    return DataTypeStructureMember.FromGlobalData(parent, memberXml);
                }

                if (memberXml is enumValue_t)
                {
                    return DataTypeEnumMember.FromGlobalData(parent, memberXml);
                }

                if (memberXml is bit_t)
                {
                    return DataTypeBitFieldMember.FromGlobalData(parent, memberXml);
                }

                return null;
            }

            /// <summary>
            /// Keeps the held type unless it is null or disposed. In that case it looks the type up
            /// by name, and it skips the lookup when the name is empty. Undo and redo recreate
            /// types from XML, which makes older references stale; this is why actions also keep
            /// names.
            /// </summary>
            protected DataType ReloadType(DataTypeDataModel context, DataType type, string typeName)
            {
                if (type == null || type.IsDisposed)
                {
                    if (!string.IsNullOrEmpty(typeName))
                        type = context._dataTypeEditor.FindTypeByName(typeName);
                }

                return type;
            }

            /// <summary>
            /// Always looks up by name, so members recreated by undo or redo are found again.
            /// </summary>
            protected DataTypeMember ReloadMember(DataTypeDataModel context, DataType parent, string memberName)
            {
                return context._dataTypeEditor.FindMemberByName(parent, memberName);
            }
        }

        /// <summary>
        /// A group action that will contain many actions to performance
        /// </summary>
        private class BaseAction_Group : BaseAction
        {
            private List<BaseAction> _actions = new List<BaseAction>();

            public void PushAction(BaseAction action)
            {
                _actions.Add(action);
            }

            public bool HasActions
            {
                get
                {
                    return _actions.Count > 0;
                }
            }
            /// <summary>
            /// Undoes the sub-actions in reverse order, so each one sees the state that followed
            /// its own Do. The result is true if any sub-action reported a change.
            /// </summary>
            public override bool ActionUndo(DataTypeDataModel dataModel)
            {
                bool ret = false;

                foreach (BaseAction action in Enumerable.Reverse(_actions))
                {
                    ret |= action.ActionUndo(dataModel);
                }
                return ret;
            }

            public override bool ActionDo(DataTypeDataModel dataModel)
            {
                var ret = false;

                // Runs the sub-actions in the order they were pushed; the result is true if any
                // one reported a change.
                foreach (BaseAction action in _actions)
                {
                    ret |= action.ActionDo(dataModel);
                }
                return ret;
            }
        }

        /// <summary>
        /// Enables adding a new type
        /// </summary>
        private class AddDataType_Action : BaseAction
        {
            private DataType _addedType = null;
            private type_t _addedTypeXml = null;
            /// <summary>
            /// Filled by Undo from the editor's DeleteDataType. It maps each type that referred to
            /// the added type, as an XML snapshot, to the affected members or variables, so redo
            /// can point them at the type again.
            /// </summary>
            private IDictionary<type_t, List<baseMember_t>> _changedMembers = null;
            private readonly DataType _typeToInsertTo = null;
            /// <summary>
            /// -1 until the first Do records a position. It is then reused, so redo puts the type
            /// back in the same slot even if the anchor has moved.
            /// </summary>
            private int _refOrder = -1;
            public AddDataType_Action(DataType typeToInsertTo)
            {
                _typeToInsertTo = typeToInsertTo;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                if ((_typeToInsertTo != null) && (_refOrder < 0))
                {
                    // The new type goes right after the anchor. Example: an anchor at position 3
                    // gives position 4.
                    _refOrder = context.GlobalDataManager.GetTypePosition(_typeToInsertTo) + 1;
                }
                // The first Do creates the type through the derived DoAddDataType and snapshots
                // it. Later Do calls rebuild it from that snapshot.
                if (_addedTypeXml != null)
                {
                    _addedType = context.AddDataTypeFromXml(_addedTypeXml, _refOrder);
                    if (_addedType != null && _changedMembers != null)
                    {
                        foreach (var typeMembers in _changedMembers)
                        {
                            foreach (var member in typeMembers.Value)
                            {
                                // Variables are found by name through the variable editor.
                                // Anything else is treated as a structure member of the key type,
                                // and that type is looked up by the name in its XML snapshot.
                                var variable = member as variable_t;
                                if (variable != null)
                                {
                                    var var = context._variableEditor.FindVariableByName(variable.name);
                                    context._variableEditor.ChangeType(var, _addedType.Name, string.Empty);
                                }
                                else
                                {
                                    var dataType = ReloadType(context, null, typeMembers.Key.Definition.name);
                                    var structureMember = ReloadMember(context, dataType, member.name) as DataTypeStructureMember;
                                    if (structureMember != null)
                                    {
                                        context._dataTypeEditor.ChangeType(structureMember, _addedType.Name, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    _addedType = context.DoAddDataType(_refOrder);
                    _addedTypeXml = _addedType.ToGlobalData();
                }

                // Selects the new type. The SelectedItems setter matches it against each row's
                // wrapped DataType.
                context.SelectedItems = new List<IGlobalItem>() { _addedType };
                    
                return _addedType != null;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                if (context._dataTypeEditor != null && _addedType != null)
                {
                    _addedType = ReloadType(context, _addedType, _addedTypeXml.Definition.name);

                    // The editor reports the members and variables it changed while deleting. They
                    // are kept so that redo can restore their type.
                    _changedMembers = context._dataTypeEditor.DeleteDataType(_addedType, false);

                    // Selects the first remaining row. When there are no rows, the list holds only
                    // null and the setter leaves the selection as it is.
                    context.SelectedItems = new List<IGlobalItem>() { context._dataViewModel.FirstOrDefault() };

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Enables adding a new member
        /// </summary>
        private class AddMember_Action : BaseAction
        {
            private DataType _dataTypeParent;
            /// <summary>
            /// Redo and undo find the parent again by this name, because the held parent can be
            /// recreated by other actions.
            /// </summary>
            private readonly string _parentName;
            private DataTypeMember _dataTypeMember;
            private baseMember_t _dataTypeMemberXml = null;
            private readonly DataTypeMember _dataTypeMemberToAddTo = null;
            private int _refOrder = -1;
            private bool _isFirstExecute = true;
            private string _memberName;
            private readonly IProject _project = null;

            public AddMember_Action(DataTypeMember dataTypeMemberToAddTo, IProject project)
            {
                _dataTypeParent = dataTypeMemberToAddTo.DataType;
                _parentName = _dataTypeParent.Name;
                // A placeholder anchor becomes null, so no position is recorded and the member
                // goes to the default position (-1).
                if (dataTypeMemberToAddTo is DataTypeVariableNewItemPlaceHolder)
                    _dataTypeMemberToAddTo = null;
                else
                    _dataTypeMemberToAddTo = dataTypeMemberToAddTo;
                // Base name for new members; GenerateUniqueName turns it into a unique name
                // against the project's type list.
                _memberName = "Member";
                _project = project;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                // If empty copy the position from the next member in case it does not exist in the type anymore
                if ((_dataTypeMemberToAddTo != null) && (_refOrder < 0))
                {
                    _refOrder = context._dataTypeEditor.GetMemberPosition(_dataTypeParent, _dataTypeMemberToAddTo) + 1;
                }
                // The first Do creates the member through the editor and snapshots it. Later Do
                // calls rebuild it from the snapshot, using the parent found again by name.
                if (_dataTypeMemberXml != null)
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);

                    _dataTypeMember = MemberFromGlobalData(_dataTypeParent, _dataTypeMemberXml);
                    if (_dataTypeMember != null)
                        context._dataTypeEditor.AddMember(_dataTypeParent, _dataTypeMember, _refOrder);
                }
                else
                {
                    var uniqueName = GlobalDataManager.GenerateUniqueName(_memberName, context.GlobalDataManager.Types, this._project);
                    _dataTypeMember = context._dataTypeEditor.AddMember(_dataTypeParent, uniqueName, _refOrder);
                    _dataTypeMemberXml = _dataTypeMember.ToGlobalData();
                }

                context.SelectedMembers = new List<IGlobalItem>() { _dataTypeMember };

                // Only the first Do queues the rename command, through BeginInvoke, so it runs
                // after the selection and layout changes have been processed. Redo does not reopen
                // the inline editor.
                if (_isFirstExecute)
                {
                    context._control.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GlobalItemDataGridTree.Cmd_Rename.Execute(null, context._control);
                    }));
                    _isFirstExecute = false;
                }

                return _dataTypeMember != null;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                if (_dataTypeParent != null)
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);

                    // The member is found by the name in its snapshot, because the object created
                    // on Do may have been replaced.
                    _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberXml.name);

                    context._dataTypeEditor.RemoveMember(_dataTypeParent, _dataTypeMember);

                    // After removal, the parent's first remaining member is selected.
                    context.SelectedMembers = new List<IGlobalItem>() { _dataTypeParent.Members.OfType<DataTypeMember>().FirstOrDefault() };

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Enables removing of items and members from the data collection, but not multiple members of different types.
        /// because you cant remove enum members if you have structure members too.
        /// 
        /// </summary>
        private class RemoveItems_Action : BaseAction
        {
            /// <summary>
            /// One entry per Do of a deleted type, in the order the types were deleted, each
            /// mapping referring types to the members and variables the editor changed. This field
            /// is null when no types were given.
            /// </summary>
            private readonly IList<IDictionary<type_t, List<baseMember_t>>> _changedMembers = null;
            private readonly bool? _deleteDependOn = null;
            /// <summary>
            /// Each position starts at -1 and is recorded once, on the first Do, just before its
            /// item is removed.
            /// </summary>
            private readonly int[] _refOrdersDataTypes = null;
            private readonly int[] _refOrdersMembers = null;
           
            /// <summary>
            /// Decides whether the selected members can be removed. Members of a selected type are
            /// skipped, any bit field bit blocks the whole delete, and each enum must keep at least
            /// two values. Example: an enum with four values allows two to be deleted (two are
            /// left) but not three (one is left). Structure members have no limit here.
            /// </summary>
            public static bool CanDeleteMembers(IList<IGlobalItem> items, IList<IGlobalItem> members)
            {
                if (members == null)
                    return false;

                if (!members.Any())
                    return false;
                var countForDictionary = new Dictionary<DataType, int>();
                foreach (var selectedMember in members)
                {
                    if (selectedMember is DataTypeMember member)
                    {
                        // Because this skip comes first, bits of a bit field type that is itself
                        // selected do not block the delete.
                        if (items != null && items.Any((item) => string.Equals(item.Name, member.DataType.Name, StringComparison.OrdinalIgnoreCase)))
                            continue;

                        if (selectedMember is DataTypeEnumMember enumMember)
                        {
                            if (countForDictionary.ContainsKey(((DataTypeMember)enumMember).DataType))
                                countForDictionary[((DataTypeMember)enumMember).DataType]++;
                            else
                                countForDictionary[((DataTypeMember)enumMember).DataType] = 1;
                        }

                        // You cant delete bitfield bits
                        if (selectedMember is DataTypeBitFieldMember)
                            return false;
                    }
                }

                // Check that the number of items to delete is smaller that the number in the data type for every data type in the dictionary or is zero 
                foreach (var dataTypeMemberCountEntry in countForDictionary)
                {
                    // Check how many members are in the tree if less than 2 then deletion wont be available
                    var count = 0;
                    // Members is a plain IEnumerable, so it is counted by enumerating it.
                    foreach (var member in dataTypeMemberCountEntry.Key.Members)
                    {
                        count++;
                    }

                    // you are left with one value so deletion wont be possible 
                    if (count - dataTypeMemberCountEntry.Value < 2)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Snapshots of the types to delete, at the same indexes as _dataTypesToDelete. Undo
            /// recreates the types from them.
            /// </summary>
            readonly IList<type_t> _typesToDelete = new List<type_t>();

            readonly IList<DataType> _dataTypesToDelete = new List<DataType>();

            /// <summary>
            /// These member lists are parallel by index: snapshot, parent, parent name, live member
            /// and position all belong to the same member.
            /// </summary>
            readonly IList<baseMember_t> _baseMember = new List<baseMember_t>();

            readonly IList<DataType> _dataTypeParents = new List<DataType>();

            readonly IList<string> _parentNames = new List<string>();

            readonly IList<DataTypeMember> _membersToDelete = new List<DataTypeMember>();

            /// <summary>
            /// On the first Do the members passed in are still live. After that, each Do finds them
            /// again by snapshot name.
            /// </summary>
            private bool _isFirstExecuteDataTypeMember = true;

            /// <summary>
            /// Everything is snapshotted here, before any change, so a later Undo does not depend
            /// on the live objects. When null or empty lists are passed, the empty field defaults
            /// stay in place and the Do and Undo loops do nothing.
            /// </summary>
            public RemoveItems_Action(IList<DataType> dataTypesToDelete, bool? deleteDependOn, IList<DataTypeMember> membersToDelete)
            {
                _deleteDependOn = deleteDependOn;
                if (dataTypesToDelete != null && dataTypesToDelete.Any())
                {
                    _refOrdersDataTypes = new int[dataTypesToDelete.Count];
                    _changedMembers = new List<IDictionary<type_t, List<baseMember_t>>>();
                    _dataTypesToDelete = dataTypesToDelete;
                    for (var i = 0; i < dataTypesToDelete.Count; i++)
                    {
                        _typesToDelete.Add(_dataTypesToDelete[i].ToGlobalData());

                        _refOrdersDataTypes[i] = -1;
                    }
                }
                if (membersToDelete != null && membersToDelete.Any())
                {
                    _refOrdersMembers = new int[membersToDelete.Count];
                    _membersToDelete = membersToDelete;
                    for (var i = 0; i < membersToDelete.Count; i++)
                    {
                        _dataTypeParents.Add(_membersToDelete[i].DataType);
                        _parentNames.Add(_membersToDelete[i].DataType.Name);
                        _baseMember.Add(_membersToDelete[i].ToGlobalData());

                        _refOrdersMembers[i] = -1;
                    }
                }
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                var ret = false;

                for (var i = 0; i < _dataTypesToDelete.Count; i++)
                {
                    // Finds each type again by its snapshot name in case an earlier undo recreated
                    // it, then records its position the first time only.
                    _dataTypesToDelete[i] = ReloadType(context, _dataTypesToDelete[i], _typesToDelete[i].Definition.name);
                    if ((_dataTypesToDelete[i] != null) && (_refOrdersDataTypes[i] < 0))
                    {
                        _refOrdersDataTypes[i] = context.GlobalDataManager.GetTypePosition(_dataTypesToDelete[i]);
                    }
                    if (context._dataTypeEditor != null && _dataTypesToDelete[i] != null)
                    {
                        // The editor handles dependent items according to _deleteDependOn and
                        // returns what it changed. That return value is kept for Undo.
                        _changedMembers.Add(context._dataTypeEditor.DeleteDataType(_dataTypesToDelete[i], _deleteDependOn));
                        ret = true;
                    }
                }

                for (var i = 0; i < _membersToDelete.Count; i++)
                {
                    _dataTypeParents[i] = ReloadType(context, _dataTypeParents[i], _parentNames[i]);

                    if (!_isFirstExecuteDataTypeMember)
                        _membersToDelete[i] = ReloadMember(context, _dataTypeParents[i], _baseMember[i].name);
                    if ((_membersToDelete[i] != null) && (_refOrdersMembers[i] < 0))
                    {
                        _refOrdersMembers[i] = context._dataTypeEditor.GetMemberPosition(_dataTypeParents[i], _membersToDelete[i]);
                    }

                    // Positions are recorded in the same loop as the removals, so each one is
                    // measured after the earlier members were removed. Undo relies on this order.
                    context._dataTypeEditor.RemoveMember(_dataTypeParents[i], _membersToDelete[i]);
                    ret = true;
                }

                if (_membersToDelete.Any())
                    _isFirstExecuteDataTypeMember = false;

                // After deletion, the first remaining row is selected.
                context.SelectedItems = new List<IGlobalItem>() { context._dataViewModel.FirstOrDefault() };
                    
                return ret;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                var ret = false;

                var typesToSelect = new List<IGlobalItem>();
                var membersToSelect = new List<IGlobalItem>();

                // Members are restored in reverse order so that each recorded position is valid
                // again. Example: members [a,b,c,d] with b then d deleted record positions 1 and
                // 2; undo inserts d at 2, giving [a,c,d], then b at 1, giving [a,b,c,d].
                for (var i = _membersToDelete.Count - 1; i >= 0; i--)
                {
                    _membersToDelete[i] = null;
                    _dataTypeParents[i] = ReloadType(context, _dataTypeParents[i], _parentNames[i]);
                    _membersToDelete[i] = MemberFromGlobalData(_dataTypeParents[i], _baseMember[i]);
                    if (_membersToDelete[i] != null)
                    {
                        // ret holds the result of the last AddMember in this loop; restoring a
                        // type below sets it to true.
                        ret = context._dataTypeEditor.AddMember(_dataTypeParents[i], _membersToDelete[i], _refOrdersMembers[i]);
                        membersToSelect.Add(_membersToDelete[i]);
                    }
                }

                context.SelectedMembers = membersToSelect;

                for (var i = _dataTypesToDelete.Count - 1; i >= 0; i--)
                {
                    _dataTypesToDelete[i] = context.AddDataTypeFromXml(_typesToDelete[i], _refOrdersDataTypes[i]);
                    typesToSelect.Add(_dataTypesToDelete[i]);
                    ret = true;
                    // When _deleteDependOn is true, Undo recreates the dependents, as variables
                    // with their original type or as structure members added at the end. When it
                    // is false, Undo points the dependents at the restored type by name. When it
                    // is null, nothing is restored.
                    if (_deleteDependOn != null)
                    {
                        foreach (var typeMembers in _changedMembers[i])
                        {
                            foreach (var member in typeMembers.Value)
                            {
                                var variable = member as variable_t;
                                if (variable != null)
                                {
                                    if (_deleteDependOn.Value)
                                    {
                                        context._variableEditor.CreateVariable(variable.name, variable.type);
                                    }
                                    else
                                    {
                                        var var = context._variableEditor.FindVariableByName(variable.name);
                                        context._variableEditor.ChangeType(var, _dataTypesToDelete[i].Name, string.Empty);
                                    }
                                }
                                else
                                {
                                    if (_deleteDependOn.Value)
                                    {
                                        var dataType = ReloadType(context, null, typeMembers.Key.Definition.name);
                                        var structureMember = MemberFromGlobalData(dataType, member) as DataTypeStructureMember;
                                        if (structureMember != null)
                                        {
                                            context._dataTypeEditor.AddMember(dataType, structureMember, -1);
                                        }
                                    }
                                    else
                                    {
                                        var dataType = ReloadType(context, null, typeMembers.Key.Definition.name);
                                        var structureMember = ReloadMember(context, dataType, member.name) as DataTypeStructureMember;
                                        if (structureMember != null)
                                        {
                                            context._dataTypeEditor.ChangeType(structureMember, _dataTypesToDelete[i].Name, string.Empty);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                context.SelectedItems = typesToSelect;
                    
                return ret;
            }
        }

        /// <summary>
        /// Enables Cut of a data type. 
        /// </summary>
        private class CutDataType_Action : BaseAction
        {
            /// <summary>
            /// The type is snapshotted in the constructor. The same snapshot is put on the
            /// clipboard and is used by Undo to recreate the type.
            /// </summary>
            private type_t _typeToCut = null;
            private DataType _dataTypeToCut = null;
            private IDictionary<type_t, List<baseMember_t>> _changedMembers = null;
            private bool? _deleteDependsOn = null;
            private int _refOrder = -1;

            public CutDataType_Action(DataType dataTypeToCut, bool? deleteDependsOn)
            {
                _typeToCut = dataTypeToCut.ToGlobalData();
                _dataTypeToCut = dataTypeToCut;

                _deleteDependsOn = deleteDependsOn;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                try
                {
                    if ((_dataTypeToCut != null) && (_refOrder < 0))
                    {
                        // Records the type's position once, before deletion, so Undo can put it
                        // back in the same slot.
                        _refOrder = context.GlobalDataManager.GetTypePosition(_dataTypeToCut);
                    }

                    if (context._dataTypeEditor != null && _dataTypeToCut != null)
                    {
                        // The clipboard is set before the type is deleted, so the cut content is
                        // available even if the delete then fails.
                        ClipboardHelper.SafeSetData(DATATYPE_CLIPBOARD_DATA, _typeToCut);

                        _dataTypeToCut = ReloadType(context, _dataTypeToCut, _typeToCut.Definition.name);

                        _changedMembers = context._dataTypeEditor.DeleteDataType(_dataTypeToCut, _deleteDependsOn);

                        context.SelectedItems = new List<IGlobalItem>() { context._dataViewModel.FirstOrDefault() };
                            
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged, and the action reports no change.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, LogMessageSystemInfo.None);
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                // Recreates the type through AddDataTypeFromXml, so the restored type can get a
                // different name if its old name is now taken.
                _dataTypeToCut = context.AddDataTypeFromXml(_typeToCut, _refOrder);

                // Dependents are restored only when deleteDependsOn was given, and only structure
                // members; variables are not handled here. Cut passes null, so a normal cut
                // restores no dependents.
                if (_changedMembers != null && _deleteDependsOn != null)
                {
                    foreach (var typeMembers in _changedMembers)
                    {
                        foreach (var member in typeMembers.Value)
                        {
                            var variable = member as variable_t;
                            if (variable == null)
                            {
                                if (_deleteDependsOn.Value)
                                {
                                    var dataType = ReloadType(context, null, typeMembers.Key.Definition.name);
                                    var structureMember = MemberFromGlobalData(dataType, member) as DataTypeStructureMember;
                                    if (structureMember != null)
                                    {
                                        context._dataTypeEditor.AddMember(dataType, structureMember, -1);
                                    }
                                }
                                else
                                {
                                    var dataType = ReloadType(context, null, typeMembers.Key.Definition.name);
                                    var structureMember = ReloadMember(context, dataType, member.name) as DataTypeStructureMember;
                                    if (structureMember != null)
                                    {
                                        context._dataTypeEditor.ChangeType(structureMember, _dataTypeToCut.Name, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                }

                context.SelectedItems = new List<IGlobalItem>() { _dataTypeToCut };
                    
                return true;
            }
        }

        /// <summary>
        /// Enables Cut of a Member
        /// </summary>
        private class CutMember_Action : BaseAction
        {
            private readonly baseMember_t _baseMember = null;
            private DataType _dataTypeParent = null;
            private readonly string _parentName = null;
            private DataTypeMember _memberToDelete;
            private int _refOrder = -1;

            public CutMember_Action(DataTypeMember memberToDelete)
            {
                // Snapshots the member and its parent's name at construction, for the clipboard
                // and for Undo.
                _baseMember = memberToDelete.ToGlobalData();
                _dataTypeParent = memberToDelete.DataType;
                _parentName = _dataTypeParent.Name;

                _memberToDelete = memberToDelete;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                if ((_memberToDelete != null) && (_refOrder < 0))
                {
                    // Records the member's position once, before its first removal.
                    _refOrder = context._dataTypeEditor.GetMemberPosition(_dataTypeParent, _memberToDelete);
                }

                ClipboardHelper.SafeSetData(MEMBER_CLIPBOARD_DATA, _baseMember);

                _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);

                // On redo, _memberToDelete is the instance rebuilt by the previous Undo, so the
                // current member object is removed.
                context._dataTypeEditor.RemoveMember(_dataTypeParent, _memberToDelete);

                context.SelectedMembers = new List<IGlobalItem>() { _memberToDelete.DataType.Members.OfType<DataTypeMember>().FirstOrDefault() };

                return true;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                _memberToDelete = null;
                _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);

                // Rebuilds the member from the snapshot at its recorded position and selects it.
                _memberToDelete = MemberFromGlobalData(_dataTypeParent, _baseMember);
                if (_memberToDelete != null)
                {
                    var ret = context._dataTypeEditor.AddMember(_dataTypeParent, _memberToDelete, _refOrder);

                    context.SelectedMembers = new List<IGlobalItem>() { _memberToDelete };

                    return ret;
                }

                return false;
            }
        }

        /// <summary>
        /// Enables pasting of a data type after another
        /// </summary>
        private class PasteDataType_Action : BaseAction
        {
            private DataType _addedType;
            private type_t _addedTypeXml = null;
            private readonly bool? _deleteDependsOn = null;
            private readonly DataType _typeToPasteTo = null;
            private int _refOrder = -1;
            public PasteDataType_Action(bool? deleteDependOn, DataType typeToPasteTo)
            {
                _deleteDependsOn = deleteDependOn;
                _typeToPasteTo = typeToPasteTo;
            }
            public override bool ActionDo(DataTypeDataModel context)
            {
                if ((_typeToPasteTo != null) && (_refOrder < 0))
                {
                    _refOrder = context.GlobalDataManager.GetTypePosition(_typeToPasteTo) + 1;
                }

                // The first Do reads the clipboard as it is then. It snapshots the added type
                // after its name has been made unique, so redo uses that snapshot and does not
                // depend on later clipboard contents.
                if (_addedTypeXml != null)
                {
                    _addedType = context.AddDataTypeFromXml(_addedTypeXml, _refOrder);
                    return true;
                }
                else
                {
                    if (Clipboard.ContainsData(DATATYPE_CLIPBOARD_DATA))
                    {
                        var xml = Clipboard.GetData(DATATYPE_CLIPBOARD_DATA) as type_t;
                        _addedType = context.AddDataTypeFromXml(xml, _refOrder);
                        _addedTypeXml = _addedType.ToGlobalData();
                        context.SelectedItems = new List<IGlobalItem>() { _addedType };
                        return true;
                    }
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                if (context._dataTypeEditor != null && _addedType != null)
                {
                    _addedType = ReloadType(context, _addedType, _addedTypeXml.Definition.name);
                    // Undoing a paste deletes the type, so ConfirmDelete is asked again. If the
                    // user declines, the type stays and Undo reports no change.
                    if (context.GlobalDataManager.ConfirmDelete(new List<DataType> { _addedType }))
                    {
                        context._dataTypeEditor.DeleteDataType(_addedType, _deleteDependsOn);
                        context.SelectedItems = new List<IGlobalItem>() { context._dataViewModel.FirstOrDefault() };
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Enables pasting of a Member after another
        /// </summary>
        private class PasteMember_Action : BaseAction
        {
            private DataType _memberToPasteParent = null;
            private readonly string _parentName = null;
            private DataTypeMember _memberToPaste;
            private baseMember_t _memberToPasteXml = null;
            private readonly DataTypeMember _memberToPasteTo = null;
            private int _refOrder = -1;
            private readonly IProject _project = null;

            public PasteMember_Action(DataType parentToPasteTo, DataTypeMember memberToPasteTo, IProject project)
            {
                _memberToPasteTo = memberToPasteTo;
                _memberToPasteParent = parentToPasteTo;
                _project = project;
                _parentName = parentToPasteTo.Name;
            }
            public override bool ActionDo(DataTypeDataModel context)
            {
                if ((_memberToPasteTo != null) && (_refOrder < 0))
                {
                    _refOrder = context._dataTypeEditor.GetMemberPosition(_memberToPasteTo.DataType, _memberToPasteTo) + 1;
                }

                // Redo rebuilds the member from the snapshot taken on the first Do and adds it at
                // the recorded position.
                if (_memberToPasteXml != null)
                {
                    _memberToPasteParent = ReloadType(context, _memberToPasteParent, _parentName);

                    _memberToPaste = MemberFromGlobalData(_memberToPasteParent, _memberToPasteXml);
                    if (_memberToPaste != null)
                        context._dataTypeEditor.AddMember(_memberToPasteParent, _memberToPaste, _refOrder);
                    return true;
                }
                else
                {
                    var memberXml = Clipboard.GetData(MEMBER_CLIPBOARD_DATA) as baseMember_t;

                    // The first Do reads the member from the clipboard through the derived
                    // GetMember, so each model builds members of its own kind.
                    _memberToPaste = context.GetMember(_memberToPasteParent, memberXml);
                    if (_memberToPaste != null)
                    {
                        // A pasted member whose name is already used in the target type gets a new
                        // name, made unique among that type's members from the base "Member".
                        if (_memberToPaste.DataType.HasMemberWithSameName(_memberToPaste.Name, _memberToPaste, false))
                        {
                            _memberToPaste.Name = GlobalDataManager.GenerateUniqueName("Member", _memberToPaste.DataType.Members.OfType<IGlobalItem>(), _project);
                        }
                        context._dataTypeEditor.AddMember(_memberToPasteParent, _memberToPaste, _refOrder);
                        // The snapshot is taken after any rename, so Undo and redo use the name
                        // the member actually has.
                        _memberToPasteXml = _memberToPaste.ToGlobalData();

                        context.SelectedMembers = new List<IGlobalItem>() { _memberToPaste };
                        return true;
                    }
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                _memberToPasteParent = ReloadType(context, _memberToPasteParent, _parentName);

                // Finds the pasted member by its snapshot name before removing it, then selects
                // the parent's first remaining member.
                _memberToPaste = ReloadMember(context, _memberToPasteParent, _memberToPasteXml.name);

                context._dataTypeEditor.RemoveMember(_memberToPasteParent, _memberToPaste);

                context.SelectedMembers = new List<IGlobalItem>() { _memberToPaste.DataType.Members.OfType<DataTypeMember>().FirstOrDefault() };

                return true;
            }
        }

        /// <summary>
        /// Enables renaming of a DataTypeModel in the data grid. Inline editing,
        /// </summary>
        private class RenameDataType_Action : BaseAction
        {
            private DataType _dataTypeParent = null;
            private IGlobalItem _dataType;
            private readonly string _previousValue;
            private readonly string _newValue;
            /// <summary>
            /// Empty until the first successful Do on a member. After that, Do and Undo find the
            /// parent and member again by name instead of using the held objects.
            /// </summary>
            private string _parentName = string.Empty;

            public RenameDataType_Action(IGlobalItem dataType, string previousValue, string newValue)
            {
                _dataType = dataType;
                _previousValue = previousValue;
                _newValue = newValue;
                var member = _dataType as DataTypeMember;
                if (member != null)
                {
                    _dataTypeParent = member.DataType;
                }
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                // A type row arrives as its view model. The editor is given the wrapped type,
                // found again under the name it had before the rename.
                var viewModel = _dataType as DataTypeViewModel;
                if (viewModel != null)
                {
                    var dataType = viewModel.DataType;

                    // Find the same data type from the editor to ensure the type is the corrent one.
                    dataType = ReloadType(context, dataType, _previousValue);

                    if (dataType != null)
                        return context._dataTypeEditor.RenameType(dataType, _previousValue, _newValue);
                }
                else
                {
                    var member = _dataType as DataTypeMember;
                    if (member != null)
                    {
                        // On the first Do the held member is used. On redo it is found again by
                        // its old name, because Undo renamed it back.
                        if (!string.IsNullOrEmpty(_parentName))
                        {
                            _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);
                            member = (DataTypeMember)ReloadMember(context, _dataTypeParent, _previousValue);
                        }

                        if (member != null)
                        {
                            _parentName = _dataTypeParent.Name;
                            return context._dataTypeEditor.RenameMember(member, _newValue);
                        }
                    }
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                var viewModel = _dataType as DataTypeViewModel;
                if (viewModel != null)
                {
                    var dataType = viewModel.DataType;

                    // Find the same data type from the editor to ensure the type is the corrent one.
                    dataType = ReloadType(context, dataType, _newValue);

                    if (dataType != null)
                        return context._dataTypeEditor.RenameType(dataType, _newValue, _previousValue);
                }
                else
                {
                    var member = _dataType as DataTypeMember;
                    if (member != null)
                    {
                        // Undo finds the member under its new name and renames it back to the
                        // previous value.
                        _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);

                        member = ReloadMember(context, _dataTypeParent, _newValue) ;
                        if(member != null)
                            return context._dataTypeEditor.RenameMember(member, _previousValue);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Enables change type of a DataTypeModel in the data grid. Inline editing,
        /// </summary>
        private class ChangeType_Action : BaseAction
        {
            private DataType _dataTypeParent = null;
            private readonly string _parentName = null;
            private DataTypeStructureMember _dataTypeMember;
            private readonly string _previousValue;
            private readonly string _previousSize;
            private readonly string _newValue;
            private readonly string _newSize;
            private string _dataTypeMemberName = string.Empty;
            /// <summary>
            /// The previous type and string length are taken from the member when the action is
            /// built, so Undo can restore both. Items that are not structure members leave
            /// _dataTypeMember null, and Do then reports no change.
            /// </summary>
            public ChangeType_Action(IGlobalItemWithTypeAndDimensions dataTypeMember, string newValue, string newSize)
            {
                _dataTypeMember = dataTypeMember as DataTypeStructureMember;
                if (_dataTypeMember != null)
                {
                    _dataTypeParent = _dataTypeMember.DataType;
                    _parentName = _dataTypeParent.Name;
                }

                _previousValue = dataTypeMember.Type;
                _previousSize = dataTypeMember.StringLength;
                _newValue = newValue;
                _newSize = newSize;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                // The name is recorded on the first successful Do. Later runs find the member
                // again by that name in its parent.
                if (!string.IsNullOrEmpty(_dataTypeMemberName))
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);
                    _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember;
                }

                if (_dataTypeMember != null)
                {
                    _dataTypeMemberName = _dataTypeMember.Name;
                    return context._dataTypeEditor.ChangeType(_dataTypeMember, _newValue, _newSize);
                }
                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                _dataTypeParent = ReloadType(context, _dataTypeParent, _parentName);
                _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember; 

                return (_dataTypeMember != null) && context._dataTypeEditor.ChangeType(_dataTypeMember, _previousValue, _previousSize);
            }
        }

        /// <summary>
        /// Enables change comment of a DataTypeModel in the data grid. Inline editing,
        /// </summary>
        private class ChangeComment_Action : BaseAction
        {
            private IGlobalItem _dataTypeMember = null;
            private DataType _dataTypeParent = null;
            private string _previousValue = null;
            private string _newValue = null;
            private string _dataTypeParentName = string.Empty;
            private string _dataTypeMemberName = string.Empty;

            /// <summary>
            /// Enables change comment of a DataTypeModel in the data grid. Inline editing,
            /// </summary>
            public ChangeComment_Action(IGlobalItem dataTypeMember, string oldValue, string newValue)
            {
                // A type row's view model is unwrapped to its DataType. A member also keeps its
                // parent, so both can be found again by name later.
                var viewModel = dataTypeMember as DataTypeViewModel;
                if (viewModel != null)
                {
                    _dataTypeMember = viewModel.DataType;
                }
                else
                {
                    var member = dataTypeMember as DataTypeMember;
                    if (member != null)
                    {
                        _dataTypeMember = member;
                        _dataTypeParent = member.DataType;
                    }
                }

                _previousValue = oldValue;
                _newValue = newValue;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                // The first Do uses the objects held since construction. Once names are recorded,
                // each run finds the item again: members through their parent, types directly by
                // name.
                if (!string.IsNullOrEmpty(_dataTypeMemberName))
                {
                    if (_dataTypeMember is DataTypeMember)
                    {
                        _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);

                        _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName);
                    }
                    else
                    {
                        _dataTypeMember = ReloadType(context, _dataTypeMember as DataType, _dataTypeMemberName) ;
                    }
                }
                
                if (_dataTypeMember != null)
                {
                    _dataTypeMemberName = _dataTypeMember.Name;
                    if (_dataTypeMember is DataTypeMember && _dataTypeParent != null)
                        _dataTypeParentName = _dataTypeParent.Name;
                    return context._dataTypeEditor.ChangeComment(_dataTypeMember, _newValue);
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                // Undo chooses how to find the item from the kind it already holds, then sets the
                // comment back to its previous value.
                if (_dataTypeMember is DataTypeMember)
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);

                    _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName);
                }
                else
                {
                    _dataTypeMember = ReloadType(context, _dataTypeMember as DataType, _dataTypeMemberName);
                }

                return context._dataTypeEditor.ChangeComment(_dataTypeMember, _previousValue);
            }
        }

        /// <summary>
        /// Enables changing the order of STRUCT, UNION, ENUM and BITFIELD members (changing names is done in other actions)
        /// Use dragging and dropping
        /// </summary>
        private class MoveMember_Action : BaseAction
        {
            private DataType _newParent = null;
            private DataType _oldParent = null;
            private DataTypeMember _dataTypeMember;
            private readonly int _oldIndex;
            private readonly int _newIndex;
            private string _newParentName = string.Empty;
            private string _oldParentName = string.Empty;
            private string _dataTypeMemberName = string.Empty;

            public MoveMember_Action(DataTypeMember dataTypeMember, DataType newParent, int newIndex)
            {
                _dataTypeMember = dataTypeMember;
                _oldParent = dataTypeMember.DataType;
                _newParent = newParent;
                // The old index is the member's position among the DataTypeMember entries of its
                // parent, taken when the action is built. Undo moves the member back to this
                // index.
                _oldIndex = dataTypeMember.DataType.Members.OfType<DataTypeMember>().ToList().IndexOf(dataTypeMember);
                _newIndex = newIndex;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                try
                {
                    // Redo finds the member in the old parent, where Undo put it back. Undo finds
                    // it in the new parent.
                    if (!string.IsNullOrEmpty(_dataTypeMemberName))
                    {
                        _newParent = ReloadType(context, _newParent, _newParentName);
                        _oldParent = ReloadType(context, _oldParent, _oldParentName);
                        _dataTypeMember = ReloadMember(context, _oldParent, _dataTypeMemberName);
                    }

                    if (_dataTypeMember != null && _oldParent != null && _newParent != null)
                    {
                        _newParentName = _newParent.Name;
                        _oldParentName = _oldParent.Name;
                        _dataTypeMemberName = _dataTypeMember.Name;
                        return context._dataTypeEditor.MoveMember(_oldParent, _newParent, _dataTypeMember, _newIndex);
                    }

                    return false;

                }
                catch
                {
                    return false;
                }
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                try
                {
                    _newParent = ReloadType(context, _newParent, _newParentName);
                    _oldParent = ReloadType(context, _oldParent, _oldParentName);

                    _dataTypeMember = ReloadMember(context, _newParent, _dataTypeMemberName);

                    if (_newParent != null && _oldParent != null && _dataTypeMember != null)
                    {
                        return context._dataTypeEditor.MoveMember(_newParent, _oldParent, _dataTypeMember, _oldIndex);
                    }

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Enables change dimnensions of a DataTypeModel in the data grid. Command,
        /// </summary>
        private class ChangeDimensions_Action : BaseAction
        {
            private DataTypeStructureMember _dataTypeMember;
            private DataType _dataTypeParent = null;
            private string _previousValue;
            private string _newValue;
            private string _dataTypeParentName = string.Empty;
            private string _dataTypeMemberName = string.Empty;

            public ChangeDimensions_Action(IGlobalItemWithTypeAndDimensions dataTypeMember, string newValue)
            {
                // The previous dimensions are read from the member passed in, before any change,
                // so Undo can restore them.
                _dataTypeMember = dataTypeMember as DataTypeStructureMember; 
                _dataTypeParent = _dataTypeMember.DataType;
                _previousValue = dataTypeMember.Dimensions;
                _newValue = newValue;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                // Like the other member actions: held objects on the first Do, then a lookup by
                // the recorded parent and member names.
                if (!string.IsNullOrEmpty(_dataTypeMemberName))
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);
                    _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember; 
                }

                if (_dataTypeMember != null)
                {
                    _dataTypeMemberName = _dataTypeMember.Name;
                    _dataTypeParentName = _dataTypeParent.Name;
                    return context._dataTypeEditor.ChangeDimensionsMember(_dataTypeMember, _newValue);
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);

                _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember;

                return context._dataTypeEditor.ChangeDimensionsMember(_dataTypeMember, _previousValue);
            }
        }

        /// <summary>
        /// Enables change InitialValue of a DataTypeModel in the data grid. Inline editting,
        /// </summary>
        private class ChangeInitialValue_Action : BaseAction
        {
            private DataTypeStructureMember _dataTypeMember;
            private DataType _dataTypeParent = null;
            private string _previousValue;
            private string _newValue;
            private string _dataTypeParentName = string.Empty;
            private string _dataTypeMemberName = string.Empty;

            /// <summary>
            /// Enables change InitialValue member properties of a DataTypeModel in the type editor panel
            /// </summary>
            /// <param name="dataTypeMember"></param>
            public ChangeInitialValue_Action(DataTypeStructureMember dataTypeMember, string oldValue, string newValue)
            {
                // The old value comes from the caller rather than from the member, so it must be
                // the value from before the edit.
                _dataTypeMember = dataTypeMember; 
                _dataTypeParent = _dataTypeMember.DataType;
                _previousValue = oldValue;
                _newValue = newValue;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                if (!string.IsNullOrEmpty(_dataTypeMemberName))
                {
                    _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);
                    _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember; 
                }

                if (_dataTypeMember != null)
                {
                    _dataTypeMemberName = _dataTypeMember.Name;
                    _dataTypeParentName = _dataTypeParent.Name;
                    return context._dataTypeEditor.ChangeInitialValueMember(_dataTypeMember, _newValue);
                }

                return false;
            }

            public override bool ActionUndo(DataTypeDataModel context)
            {
                _dataTypeParent = ReloadType(context, _dataTypeParent, _dataTypeParentName);

                _dataTypeMember = ReloadMember(context, _dataTypeParent, _dataTypeMemberName) as DataTypeStructureMember; 

                return context._dataTypeEditor.ChangeInitialValueMember(_dataTypeMember, _previousValue);
            }
        }

        /// <summary>
        /// Enables changing the base of a bit field
        /// </summary>
        private class ChangeBase_Action : BaseAction
        {
            /// <summary>
            /// Despite its name, this field holds the bit field type itself, whose base is changed;
            /// it does not hold a member.
            /// </summary>
            private DataTypeBitField _dataTypeMember;
            private string _previousValue;
            private string _newValue;
            private string _dataTypeName = string.Empty;

            public ChangeBase_Action(DataTypeBitField dataTypeMember, string newValue)
            {
                _dataTypeMember = dataTypeMember; 
                // The current base is captured before any change, so Undo can restore it.
                _previousValue = dataTypeMember.Base;
                _newValue = newValue;
            }

            public override bool ActionDo(DataTypeDataModel context)
            {
                if (_dataTypeName != null)
                {
                    // ReloadType keeps the held type unless it is disposed, and looks it up by
                    // name only when a name is set. The name is recorded after the first
                    // successful Do.
                    _dataTypeMember = ReloadType(context, _dataTypeMember, _dataTypeName) as DataTypeBitField; 
                }
                    
                if (_dataTypeMember != null)
                {
                    _dataTypeName = _dataTypeMember.Name;
                    return context._dataTypeEditor.ChangeBitFieldBaseMember(_dataTypeMember, _newValue);
                }

                return false;
            }


            public override bool ActionUndo(DataTypeDataModel context)
            {
                _dataTypeMember = ReloadType(context, _dataTypeMember, _dataTypeName) as DataTypeBitField; 

                return context._dataTypeEditor.ChangeBitFieldBaseMember(_dataTypeMember, _previousValue);
            }
        }
        #endregion Actions

        #region NotifyPropertyChangedBase
        /// <summary>
        /// A view model for a data type, which has bindable properties for the name and comment.
        /// </summary>
        protected class DataTypeViewModel : DataType
        {
            #region Private Fields

            /// <summary>
            /// Each type row has its own member placeholder, which shows the add row under that
            /// type.
            /// </summary>
            private DataTypeMember _dataTypeVaraibleNewItemPlaceHolder;

            private CompositeCollection _dataTypesCC;
            private CollectionViewSource _dataTypesCVS;

            #endregion Private Fields

            #region Public Properties

            public DataType DataType { get; set; }

            /// <summary>
            /// Name and Comment read and write the wrapped type, and raise a change notification
            /// only when the value actually changes.
            /// </summary>
            public override string Name
            {
                get
                {
                    return DataType.Name;
                }
                set
                {
                    if (DataType.Name != value)
                    {
                        DataType.Name = value;
                        NotifyPropertyChanged("Name");
                    }
                }
            }

            public override string Comment
            {
                get
                {
                    return DataType.Comment;
                }
                set
                {
                    if (DataType.Comment != value)
                    {
                        DataType.Comment = value;
                        NotifyPropertyChanged("Comment");
                    }
                }
            }

            public override bool IsInError
            {
                get { return DataType.IsInError; }
            }

            public override bool HasWarning
            {
                get { return DataType.HasWarning; }
            }

            public override IEnumerable<ErrorEntry> ErrorLog
            {
                get { return DataType.ErrorLog; }
            }

            /// <summary>
            /// HasMembers is answered by the wrapped type, while Members returns this row's own
            /// view, which can also contain the placeholder.
            /// </summary>
            public override bool HasMembers
            {
                get { return DataType.HasMembers; }
            }

            public override IEnumerable Members
            {
                get
                {
                    return _dataTypesCVS.View;
                }
            }

            public override IEnumerable<string> SupportedTypes
            {
                get { return DataType.SupportedTypes; }
            }

            public override int Size
            {
                get { return DataType.Size; }
            }

            #endregion Public Properties

            #region Constructors
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            public DataTypeViewModel(GlobalDataManager manager, DataType dataType, bool isBitField)
                : base(manager, false)
            {
                DataType = dataType;
                // The placeholder is created for every type, but it is added to the member list
                // only when the type is not a bit field.
                _dataTypeVaraibleNewItemPlaceHolder = new DataTypeVariableNewItemPlaceHolder(dataType);

                this._dataTypesCC = new CompositeCollection();
                // The container wraps the wrapped type's own Members collection, so member changes
                // made through the editor show up under this row.
                _dataTypesCC.Add(new CollectionContainer { Collection = DataType.Members });
                // Add the new item placeholder if its not bitfield
                if (!isBitField)
                    _dataTypesCC.Add(_dataTypeVaraibleNewItemPlaceHolder);

                _dataTypesCVS = new CollectionViewSource { Source = _dataTypesCC };

                // Register for type changes
                // DataGrid not implementing INotifyCollectionChanged on observableCollection resulting in collection not updating. Need custom binding as a result
                (Manager.Types as INotifyCollectionChanged).CollectionChanged += Types_CollectionChanged;
                // Relays some property changes from the wrapped type, so that the row updates when
                // the editor changes the type directly.
                dataType.PropertyChanged += DataType_PropertyChanged;
            }
            #endregion Constuctors

            public override void Dispose()
            {
                // DataGrid not implementing INotifyCollectionChanged on observableCollection resulting in collection not updating. Need custom binding as a result
                (Manager.Types as INotifyCollectionChanged).CollectionChanged -= Types_CollectionChanged;
                base.Dispose();
            }
            /// <summary>
            /// Gets the global contained in this view model.
            /// </summary>
            /// <returns>Global data type_t (struct, union, enum or bitField)</returns>
            public override type_t ToGlobalData()
            {
                // Serialization and most member operations below are passed directly to the
                // wrapped type; the view model adds only binding and change notification.
                return DataType.ToGlobalData();
            }

            /// <summary>
            /// Sets the data type using a xml 
            /// </summary>
            /// <param name="type">xml file</param>
            public override void FromGlobalData(type_t type)
            {
                DataType.FromGlobalData(type);
            }

            /// <summary>
            /// Add a member to the data type. 
            /// </summary>
            /// <param name="member">to be added</param>
            /// <param name="index">to be added at</param>
            public override void AddMember(DataTypeMember member, int index)
            {
                DataType.AddMember(member, index);
            }

            /// <summary>
            /// Add a member without checks for different types etc.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="index"></param>
            /// <returns>the DataTypeMember that was created</returns>
            public override DataTypeMember AddMember(string name, int index)
            {
                return DataType.AddMember(name, index);
            }

            /// <summary>
            /// Move a member
            /// </summary>
            /// <param name="newDataType"></param>
            /// <param name="memberToMove"></param>
            /// <param name="index"></param>
            public override void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index)
            {
                DataType.MoveMember(newDataType, memberToMove, index);
            }

            /// <summary>
            /// Remove a member from the dat atype
            /// </summary>
            /// <param name="memberToRemove"></param>
            public override void RemoveMember(DataTypeMember memberToRemove)
            {
                DataType.RemoveMember(memberToRemove);
            }

            private void Types_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Only SupportedTypes is renotified, because the list of types a member can use
                // depends on the manager's type list.
                NotifyPropertyChanged("SupportedTypes");
            }

            private void DataType_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only these four property names are relayed. Other changes on the wrapped type
                // raise no notification from the view model.
                if (e.PropertyName == "IsInError")
                    NotifyPropertyChanged("IsInError");

                if (e.PropertyName == "HasWarning")
                    NotifyPropertyChanged("HasWarning");

                if (e.PropertyName == "ErrorLog")
                    NotifyPropertyChanged("ErrorLog");

                if (e.PropertyName == "Name")
                    NotifyPropertyChanged("Name");
            }

            public override bool DependsOn(DataType other)
            {
                return DataType.DependsOn(other);
            }

            /// <summary>
            /// Gets the index of member that will be used when writing to XML (bitfield/structs/etc.)
            /// </summary>
            /// <param name="member"></param>
            /// <returns></returns>
            public override int IndexOfMember(DataTypeMember member)
            {
                return DataType.IndexOfMember(member);
            }
            public override bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem)
            {
                return DataType.HasMemberWithSameName(memberName, globalItem, exludeGlobalItem);
            }

            /// <summary>
            /// The view model has nothing to update. Its members come directly from the wrapped
            /// type's collection.
            /// </summary>
            public override void UpdateMembers()
            {
            }

            /// <summary>
            /// Count the dependency count and recursively changes the dependency loop count  
            /// </summary>
            /// <param name="dependencyStack"></param>
            public override int CalculateDependencyCount(Stack<DataType> dependencyStack)
            {
                // The calculation runs on the wrapped type, so the dependency stack contains the
                // real types and not view models.
                return DataType.CalculateDependencyCount(dependencyStack);
            }

            public override void DoDragOver(DragEventArgs e)
            {
                // Drag-over and drop on a type row are handled by the wrapped type.
                DataType.DoDragOver(e);
            }

            public override void DoDrop(DragEventArgs e)
            {
                DataType.DoDrop(e);
            }
        }
        #endregion NotifyPropertyChangedBase
    }
}
