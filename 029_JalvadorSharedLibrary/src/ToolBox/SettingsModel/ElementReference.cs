/*
 * Base for the nodes of the toolbox settings tree, in which a tab holds categories and a category
 * holds components; each node carries a display name, UI flags for expand and active state, and a
 * back link to its parent. Setting a node modified pushes the flag up the Parent chain, and
 * selection changes of components bubble up the same chain via NotifyComponentSelectedChanged. The
 * protected DropCategory and DropComponent helpers carry out the moves that subclasses request
 * from their DoDrop overrides, first turning a drop position relative to a sibling into an
 * absolute index and then moving or re-parenting the node.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ToolBox.SettingsModel
{
    /// <summary>
    ///     abstract base class <b>ElementReference</b> - introduces functionallity for modify detection, expand/collapse and a
    ///     general set of dragdrop operations.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public abstract class ElementReference : NotifyPropertyChangedBase, IModified, IDragDropSource, IDragDropDataSource
    {
        /// <summary>
        /// Custom name; while null, Name falls back to the referenced item's name.
        /// </summary>
        private string _name;
        private bool _isModified;
        private bool _isExpanded;
        private bool _isActive;
        private ElementReference _parent;

        public abstract void DoDrop(ElementReference obj, VerticalAlignment landSide, FrameworkElement uiPlacement);
        public abstract ElementReference Clone();

        public IToolBoxItem Reference { get; private set; }

        #region DRAG & DROP

        public static readonly string DragTypeFormat = "ToolBox.Tuning.Element.Item";

        #endregion


        #region PROPERTIES

        /// <summary>
        ///     name to be used in ui - a customized name may be set in settings file by user!
        /// </summary>
        public string Name
        {
            // Returns null when neither a custom name nor a Reference exists.
            get { return _name ?? (Reference != null ? Reference.Name : null); }
            set
            {
                // Compares against the effective name, so assigning the inherited name to a node
                // without a custom name stores nothing and raises no notification.
                if (Name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        ///     modification status of this element or one of its children
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                    // Only a change to true propagates upward; clearing a node leaves its parents
                    // untouched, so clearing has to be done top-down by the ClearIsModified
                    // methods.
                    if (_isModified)
                        SetParentModified();
                }
            }
        }

        /// <summary>
        ///     propagate modification flag towards parent in tree - default implementation sets modifications flag of direct
        ///     parent element.
        /// </summary>
        protected virtual void SetParentModified()
        {
            if (Parent != null)
                Parent.IsModified = true;
        }

        /// <summary>
        ///     indicates expand status of element in ui control - if this element is hidden, children are saved anyway - but may
        ///     not populated in view yet.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        ///     indicates active status of element in ui control - active item does not indicate selection, because single mouse
        ///     click activates element.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Default just forwards to the parent, so a component's notification climbs until a node
        /// overrides this, such as Tab, which keeps the count.
        /// </summary>
        public virtual void NotifyComponentSelectedChanged(ElementReference item, bool selected)
        {
            if (Parent != null)
                Parent.NotifyComponentSelectedChanged(item, selected);
        }

        /// <summary>
        ///     back link to parent element
        /// </summary>
        public ElementReference Parent
        {
            get { return _parent; }
            set
            {
                // Both the old and the new parent are flagged as modified, so one re-parenting
                // marks the source and target containers dirty without further calls.
                if (_parent != value)
                {
                    if (_parent != null)
                        _parent.IsModified = true;
                    _parent = value;
                    NotifyPropertyChanged("Parent");
                    if (_parent != null)
                        _parent.IsModified = true;
                }
            }
        }

        #endregion

        /// <summary>
        ///     runs up to owning <see cref="Tab" />
        /// </summary>
        /// <returns></returns>
        public Tab MyTab()
        {
            // Returns null for a node that has no Tab anywhere above it.
            if (this as Tab != null)
                return (Tab)this;
            if (Parent as Tab != null)
                return (Tab)Parent;
            return Parent != null ? Parent.MyTab() : null;
        }

        /// <summary>
        ///     inits a new instance of class <see cref="ElementReference" />
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="parent"></param>
        public ElementReference(IToolBoxItem dataObject, ElementReference parent)
        {
            Reference = dataObject;
            // Assigned to the field rather than the property, so constructing a node does not flag
            // its parent as modified.
            _parent = parent;
        }

        /// <summary>
        /// Walks up from the node itself to the first Tab and uses that tab's CanReorderItems; a
        /// chain with no Tab gives false.
        /// </summary>
        public static bool CanReorder(ElementReference data)
        {
            var parent = data;
            while (parent != null)
            {
                if (parent is Tab)
                    return ((Tab)parent).CanReorderItems;

                parent = parent.Parent;
            }

            return false;
        }

        #region IDragDropSource MEMBERS

        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            dataObject.SetData(DragTypeFormat, this);
            // Reports Copy when the owning tab allows reordering and Move otherwise.
            return CanReorder(this) ? DragDropEffects.Copy : DragDropEffects.Move;
        }

        public void DoDragDrop(DependencyObject source)
        {
            var dataObject = new DataObject(DragTypeFormat, this);
            var allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            DragDrop.DoDragDrop(source, dataObject, allowedEffects);
        }

        /// <summary>
        ///     dragdrop helper - orders <see cref="Category" /> objects
        /// </summary>
        protected void DropCategory(Category dragCategory, Tab targetTab, int atIndex, 
            FrameworkElement uiPlacement)
        {
            // A negative index is clamped to the front.
            int insAt = atIndex < 0 ? 0 : atIndex;
            // Found in this tab means a reorder within the same collection, so only a Move is
            // needed and no name check.
            int swapPos = targetTab.Categories.IndexOf(dragCategory);
            if (swapPos >= 0)
            {
                targetTab.Categories.Move(swapPos, insAt);
                targetTab.IsModified = true;
            }
            else
            {
                var newName = dragCategory.Name;
                // Category names must be unique within a tab; on a clash the user is asked for
                // another name, and cancelling (null) aborts the whole drop with nothing changed.
                if (targetTab.Categories.Any(x => x.Name == dragCategory.Name))
                {
                    // name is already assigned to other item, abort operation or ask for other name!
                    newName = Category.ChooseCategoryName(targetTab, null, dragCategory.Name,
                        Localizable.StrRenameCategory,
                        Localizable.StrNewName, Window.GetWindow(uiPlacement), uiPlacement);
                    if (newName == null)
                        return;
                }

                dragCategory.Name = newName;
                var orgTab = dragCategory.MyTab();
                if (orgTab != null)
                {
                    // Removing before inserting keeps the category in exactly one tab.
                    orgTab.Categories.Remove(dragCategory);
                    orgTab.IsModified = true;
                }

                targetTab.Categories.Insert(insAt, dragCategory);
                // Setting Parent also flags the target tab modified (and the old parent, if the
                // back link still pointed there).
                dragCategory.Parent = targetTab;
            }

            dragCategory.IsActive = true;
        }

        /// <summary>
        /// Turns "above or below relativeTo" into an index for the index-based overload.
        /// </summary>
        protected void DropCategory(Category dragCategory, Category relativeTo, VerticalAlignment side,
            FrameworkElement uiPlacement)
        {
            if (dragCategory == relativeTo)
                return;
            // Bottom means after relativeTo, hence the increment; when the dragged category sits
            // earlier in the same tab, removing it shifts later items down by one, hence the
            // decrement. Example: tab [A,B,C], drag A below C: index 2, then 3, then 2, and
            // Move(0,2) gives [B,C,A].
            var targetIndex = relativeTo.MyTab().Categories.IndexOf(relativeTo);
            if (side == VerticalAlignment.Bottom)
                ++targetIndex;
            if (dragCategory.MyTab() == relativeTo.MyTab() && dragCategory.MyTab().Categories.IndexOf(dragCategory) < targetIndex)
                --targetIndex;
            DropCategory(dragCategory, relativeTo.MyTab(), targetIndex, uiPlacement);
        }

        /// <summary>
        ///     dragdrop helper - orders <see cref="Component" /> objects
        /// </summary>
        protected void DropComponent(Component dragComponent, Category targetCategory, int atIndex,
            FrameworkElement uiPlacement)
        {
            // Same shape as the index-based DropCategory, but without a rename prompt.
            int insAt = atIndex < 0 ? 0 : atIndex;
            int swapPos = targetCategory.Components.IndexOf(dragComponent);
            if (swapPos >= 0)                   // That is unlikely to happen!
            {
                targetCategory.Components.Move(swapPos, insAt);
                targetCategory.IsModified = true;
            }
            else
            {
                // A category never holds two components with the same Reference; such a drop is
                // ignored without any change.
                if (targetCategory.Components.Any(x => x.Reference == dragComponent.Reference))
                    return;                     // REFUSE
                var orgCategory = dragComponent.MyCategory();
                if (orgCategory != null)
                    orgCategory.Components.Remove(dragComponent);
                targetCategory.Components.Insert(insAt, dragComponent);
                // Setting Parent flags both the original and the target category modified, which
                // is why this branch sets no IsModified itself.
                dragComponent.Parent = targetCategory;
            }

            // Expanding the target and activating the moved component leave the drop visible in
            // the view.
            targetCategory.IsExpanded = true;
            dragComponent.IsActive = true;
        }

        protected void DropComponent(Component dragComponent, ElementReference relativeTo, VerticalAlignment side,
            FrameworkElement uiPlacement)
        {
            if (dragComponent == relativeTo)
                return;

            var cat = relativeTo as Category;
            if (cat != null)
            {
                // Dropping onto a category header puts the component first in that category.
                DropComponent(dragComponent, cat, 0, uiPlacement);
            }
            else
            {
                var com = relativeTo as Component;
                if (com != null)
                {
                    // ndx is the dragged component's current index in the shared category, or
                    // int.MaxValue when it comes from another category, so the adjustments below
                    // then always count it as "before".
                    var ndx = com.MyCategory() == dragComponent.MyCategory() ?
                        dragComponent.MyCategory().Components.IndexOf(dragComponent) : int.MaxValue;

                    // Example in [A,B,C]: A to top of C gives target 2 > ndx 0, so 1, and
                    // Move(0,1) yields [B,A,C]; C to top of A gives 0, and Move(2,0) yields
                    // [C,A,B]. From another category, a drop on the bottom side always adds one
                    // and a drop on the top side never subtracts.
                    var targetIndex = com.MyCategory().Components.IndexOf(com);
                    if (side == VerticalAlignment.Bottom && targetIndex < ndx)
                        ++targetIndex;
                    if (side == VerticalAlignment.Top && targetIndex > ndx)
                        --targetIndex;
                    DropComponent(dragComponent, com.MyCategory(), targetIndex, uiPlacement);
                }
            }
        }

        #endregion
    }
}
