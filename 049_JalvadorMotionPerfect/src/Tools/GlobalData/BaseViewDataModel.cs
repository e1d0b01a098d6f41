/*
 * Base view model for a global-data tree grid. It holds the grid control, its tree, the global
 * data manager and an undo manager, and leaves loading, editing, clipboard work and child lookup
 * to subclasses. Edits are recorded only through ExecuteAction, which drops them while the manager
 * is read-only, and CanUndo and CanRedo also report false in that state. A quick-find string kept
 * by subclasses drives QuickFilter, which MyCollectionContainer can attach to a collection's
 * default view. Find-all-references searches the project for the first selected item or member and
 * shows the hits in a results tool window.
 */
using Aga.Controls.Tree;
using AvalonDock;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Model of the DataGrid's data.
    /// </summary>
    public abstract class BaseViewDataModel : ITreeModel, IHelp, IDisposable
    {
        private GlobalItemDataGridTree _control;
        private DataGridTree _tree;
        /// <summary>
        /// Created in the constructor with this model as its target, and set to null by Dispose.
        /// </summary>
        private UndoManager<BaseViewDataModel> _undoManager;

        /// <summary>
        /// A null value means no quick-find filter is active. Matching against it ignores case, so
        /// the text does not need to be upper case to match.
        /// </summary>
        protected string _quickFindTextUpperCase;
        /// <summary>
        /// Set by PushObjectForRename and cleared only when PopObjectForRename receives the same
        /// reference.
        /// </summary>
        private object _objectForRenaming;

        public GlobalDataManager GlobalDataManager { get; private set; }

        public DataGridTree CurrentTree
        {
            get { return _tree; }
        }

        public BaseViewDataModel(GlobalDataManager globalDataManager, GlobalItemDataGridTree control)
        {
            _undoManager = new UndoManager<BaseViewDataModel>(this);
            _control = control;
            // The tree is read from the control once, so the control's tree must already exist
            // when the model is built.
            _tree = control.__tree;
            this.GlobalDataManager = globalDataManager;
        }

        public abstract string HelpKeyword { get; }

        public abstract IEnumerable<DataGridTemplateColumn> Columns { get; }

        public abstract IList<IGlobalItem> SelectedItems { get; set; }

        public abstract IList<IGlobalItem> SelectedMembers { get; set; }

        /// <summary>
        /// An object that is not an IGlobalItem arrives in QuickFilter as null. It passes while no
        /// filter is set; otherwise reading its Name throws, the catch runs, and the object is
        /// hidden.
        /// </summary>
        protected bool VisibilityFilter(object obj)
        {
            IGlobalItem currentGlobalItem = obj as IGlobalItem;
            return QuickFilter(currentGlobalItem);
        }

        /// <summary>
        /// An item passes when its name, its comment, or the name or comment of any DataTypeMember
        /// among its members contains the quick-find text, ignoring case. For example, "mot"
        /// matches an item named "Motor1". An item with a blank name never passes while a filter is
        /// set, even if its comment matches.
        /// </summary>
        protected virtual bool QuickFilter(IGlobalItem globalItem)
        {
            try
            {
                if (_quickFindTextUpperCase == null)
                {
                    return true;
                }

                return !string.IsNullOrWhiteSpace(globalItem.Name)
                    && (globalItem.Name.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1
                    || (globalItem.Comment != null && globalItem.Comment.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1)
                    || globalItem.Members.OfType<DataTypeMember>().Any(m => m.Name != null && m.Name.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1)
                    || globalItem.Members.OfType<DataTypeMember>().Any(m => m.Comment != null && m.Comment.IndexOf(_quickFindTextUpperCase, StringComparison.CurrentCultureIgnoreCase) != -1));
            }
            catch
            {
                // Any exception during matching hides the item rather than breaking the view's
                // filtering.
                return false;
            }
        }

        protected abstract void ReloadData();

        /// <summary>
        /// A missing manager counts as writable here, because only an IsReadOnly value of true
        /// blocks undo.
        /// </summary>
        public bool CanUndo =>
            GlobalDataManager?.IsReadOnly != true
            && _undoManager.CanUndo;

        public bool CanRedo =>
            GlobalDataManager?.IsReadOnly != true
            && _undoManager.CanRedo;

        public abstract bool ValidateName(string nameToCheck, IGlobalItem globalItem, out string error);

        public void ExecuteUndo()
        {
            _undoManager.ExecuteUndo();
        }

        public void ExecuteRedo()
        {
            _undoManager.ExecuteRedo();
        }

        protected void ExecuteAction(IUndoableAction<BaseViewDataModel> action)
        {
            // While read-only, the action is neither executed nor recorded, so the undo history
            // stays unchanged.
            if (GlobalDataManager.IsReadOnly)
            {
                // This shouldn't happen as the menu command should be disabled
                return;
            }

            _undoManager.ExecuteAction(action);
        }

        public bool CanFindAllReferences
        {
            get
            {
                // The property is true in exactly two cases: one selected item that is not a
                // placeholder with no selected members, or one selected member that is not a
                // placeholder with no selected items. Selecting one item and one member together
                // gives false.
                if (
                    (SelectedMembers != null && SelectedMembers.Any())
                    || !(SelectedItems != null
                    && SelectedItems.Count == 1
                    && SelectedItems.FirstOrDefault() is not INewItemPlaceHolder))
                {
                    if (!(SelectedItems != null && SelectedItems.Any())
                        && SelectedMembers != null && SelectedMembers.Count == 1)
                    {
                        return SelectedMembers.FirstOrDefault() is not INewItemPlaceHolder;
                    }

                    return false;
                }

                return true;
            }
        }

        public void FindAllReference(IToolWithSearch toolWithSearch)
        {
            string searchString = "";
            // A selected item's name takes precedence over a member's name, and only the first of
            // each list is used. When neither yields a non-empty name, no search starts.
            if (SelectedItems != null && SelectedItems.Any())
            {
                searchString = SelectedItems.First().Name;
            }
            else if (SelectedMembers != null && SelectedMembers.Any())
            {
                searchString = SelectedMembers.First().Name;
            }
            if (!string.IsNullOrEmpty(searchString))
            {   
                // may throw the CancelableOperationException
                try
                {
                    // If the operation is cancelled, the exception is swallowed, so the search
                    // simply ends without results and without an error.
                    CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        // The search ignores case, matches whole words, covers code across the
                        // entire project, and is limited to descriptor items tagged IEC_61131_3 or
                        // GLOBAL_DATA.
                        SearchParams searchParams = new SearchParams()
                        {
                            MatchCase = false,
                            MatchWholeWord = true,
                            Scope = ProjectFindReplaceScopeEntry.EntireProject,
                            ContentScope = FindReplaceContentScopeEntry.Code,
                            SearchString = searchString,
                            TargetItemTypes = FindReplaceTextParams.DescriptorItems.
                                            Where(item => Enumerable.Contains(item.Descriptor.Tags, "IEC_61131_3") || Enumerable.Contains(item.Descriptor.Tags, "GLOBAL_DATA")).
                                            Select(item => item.Descriptor),
                        };

                        // The search runs only when the tool is an ITool whose controller is
                        // synchronized and the parameters are valid. Otherwise nothing happens and
                        // no window opens.
                        if (searchParams != null && (toolWithSearch as ITool) is ITool { Controller.IsSynchronized: true } tool && searchParams.IsValid)
                        {
                            // The hits are handed to the results tool window, which is opened
                            // through its factory if needed.
                            List<IFindReplaceResult> searchResults = FindAndReplaceManager.FindAllInProject(searchParams, (Project)tool.Controller?.MainWindow?.Project, oc);
                            (MPSingletons.MainWindow.OpenToolWindow(FindInProjectResultsControl.Factory, true) as FindInProjectResultsControl)
                                .SetSearchResults(searchResults);
                        }
                    },
                    200);
                }
                catch (CancelableOperationException)
                {
                }
            }
        }

        public abstract void OnPreviewDrop(DragEventArgs e);

        public abstract void ReinitializeInitialValueColumn();

        public abstract void ImportGlobalItems(object sender);

        public abstract void ExportGlobalItems(object sender);

        /// <summary>
        /// A name is resolved in this order: a system data type, then a project type compared
        /// ignoring case, and otherwise an item of unknown type group. For example, "mystruct"
        /// resolves to a project type named "MyStruct" only when no system type answers to that
        /// name.
        /// </summary>
        protected IDataTypeSelectableItem GetItemByName(string name)
        {
            ISystemDataType dataType = SystemDataTypes.GetTypeByName(name);
            if (dataType != null)
            {
                return DataTypeSelectableItem.FromSystemDataType(dataType);
            }

            DataType item = GlobalDataManager.Types.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                return DataTypeSelectableItem.FromDataType(item);
            }

            return DataTypeSelectableItem.FromName(name, TypeGroup.Unknown);
        }

        public abstract IList<IDataTypeSelectableItem> GetDataTypeSelectables(IGlobalItemWithTypeAndDimensions member);

        public abstract bool CanRename { get; }

        public abstract void DeleteAddGlobalItem(object sender);

        public abstract bool CanInsert { get; }

        public abstract void Insert();

        public abstract void ChangeType(IGlobalItemWithTypeAndDimensions dataMember, string newValue, string newSize);

        public abstract void ChangeDimensions(IGlobalItemWithTypeAndDimensions globalItem, string newValue);

        public abstract void ChangeBinding(IBindingTarget target, VariableBinding oldBinding);

        public abstract void ChangeAttribute(IGlobalItemWithTypeAndDimensionsAndAttribute globalItem);

        public abstract void ChangeComment(IGlobalItem globalItem, string oldValue, string newValue);

        public abstract void RenameGlobalItem(IGlobalItem globalItem, string oldName, string newName);

        internal abstract void ExecuteRename();

        /// <summary>
        /// The abstract SelectedItems and SelectedMembers setters are called with null here. After
        /// Dispose, members that use the undo manager or the global data manager no longer have
        /// them.
        /// </summary>
        public virtual void Dispose()
        {
            _quickFindTextUpperCase = null;
            SelectedItems = null;
            SelectedMembers = null;
            _tree = null;
            _control = null;
            _undoManager = null;
            GlobalDataManager = null;
        }

        public abstract void ClearInitialValue(object dataContext);

        public abstract void ChangeIsRetain(object sender);

        public abstract void ChangeUnifiedAPIAccess(IBindingTarget globalItem, apiaccess_t selectedValue);

        /// <summary>
        /// Only one object is remembered at a time, and a new push replaces the previous one.
        /// </summary>
        protected void PushObjectForRename(object dataContext)
        {
            this._objectForRenaming = dataContext;
        }

        /// <summary>
        /// The comparison is by reference, so only the exact pushed object returns true, and it
        /// does so once, because a match clears the stored object.
        /// </summary>
        internal bool PopObjectForRename(object dataContext)
        {
            if (dataContext == this._objectForRenaming)
            {
                this._objectForRenaming = null;
                return true;
            }
            return false;
        }

        public abstract bool HasChildren(object parent);

        public abstract IEnumerable GetChildren(object parent);
        
        internal abstract void UpdateVisibilityFilter(string quickFindTextUpperCase);

        public abstract bool CanCut { get; }

        public abstract bool CanCopy { get; }

        public abstract bool CanPaste { get; }

        public abstract bool CanPasteMember { get; }

        public abstract bool CanAdd { get; }

        public abstract bool CanDelete { get; }

        public abstract void Copy();

        public abstract void Cut();

        public abstract void Paste();

        public abstract void Add(object sender);

        public abstract void Delete(object sender);

        public abstract bool IsMenuItemsForValuePresentersEnabled { get; }

        /// <summary>
        /// A CollectionContainer that applies MyFilter to the default view of its Collection.
        /// </summary>
        public class MyCollectionContainer : CollectionContainer
        {
            private ICollectionView _view;
            private Predicate<object> _myFilter;

            public ICollectionView View
            {
                get
                {
                    return _view;
                }
            }

            public MyCollectionContainer()
                : base()
            {
                this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(MyCollectionContainer_CollectionChanged);
            }

            /// <summary>
            /// Assigning a filter discards the cached view so that FilterView builds a new one.
            /// </summary>
            public Predicate<object> MyFilter
            {
                get { return _myFilter; }
                set
                {
                    _myFilter = value;
                    _view = null;
                    this.FilterView();
                }
            }

            /// <summary>
            /// This runs on every collection change, but FilterView does nothing once a view
            /// exists.
            /// </summary>
            private void MyCollectionContainer_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                this.FilterView();
            }

            /// <summary>
            /// The view is built only when both Collection and MyFilter are set. Until then, each
            /// call tries again.
            /// </summary>
            private void FilterView()
            {
                if (_view == null)
                {
                    if (this.Collection != null && MyFilter != null)
                    {
                        // The default view is shared by all bindings to the same collection, so
                        // the filter also applies to those bindings.
                        _view = CollectionViewSource.GetDefaultView(this.Collection);
                        // MyFilter is combined with whatever filter the default view already has,
                        // rather than replacing it.
                        _view.Filter = (Predicate<object>)Delegate.Combine(_view.Filter, MyFilter);
                    }
                }
            }
        }
    }
}
