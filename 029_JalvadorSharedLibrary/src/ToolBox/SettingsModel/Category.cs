using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;
namespace Jalvador.SharedLibrary.ToolBox.SettingsModel
{
    public class Category : ElementReference
    {
        public ObservableCollectionEx<Component> Components { get; } = new ObservableCollectionEx<Component>();

        /// <summary>
        /// Null means only some of the components are selected. Notifications are sent only when
        /// the value becomes true or leaves true. Changing it to or from null raises only the
        /// IsSelected change.
        /// </summary>
        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    bool? oldSelected = _isSelected;
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    if (_isSelected != null)
                    {
                        if (_isSelected == true || oldSelected == true)
                            NotifyComponentSelectedChanged(this, _isSelected == true ? true : false);
                    }
                }
            }
        }
        private bool? _isSelected = false;

        /// <summary>
        /// Creates a category based on the specified tool data object.
        /// </summary>
        /// <param name="dataObject">Tool object to base category on. NULL is allowed.</param>
        /// <param name="parent">Tab to associate with</param>
        public Category(IToolBoxItem dataObject, Tab parent) : base(dataObject, parent) { }

        /// <summary>
        /// Creates a clone of the specified source category.
        /// </summary>
        /// <param name="src">Soure category to clone</param>
        /// <param name="parent">Tab to associate with</param>
        public Category(Category src, Tab parent) : base(null, parent)
        {
            Name = src.Name;
            foreach (Component c in src.Components)
            {
                // The clone holds new Component wrappers around the same references, and its
                // parent is the given tab.
                Components.Add(new Component(c.Reference, this));
            }
        }

        /// <summary>
        /// Derives the three-state flag from the components. For example, 0 of 4 selected gives
        /// false, 4 of 4 gives true, and 2 of 4 gives null. An empty category gives false. Returns
        /// the selected count.
        /// </summary>
        public int UpdateIsSelected()
        {
            int selectCount = 0;
            foreach (Component c in Components)
            {
                if (c.IsSelected)
                    selectCount++;
            }

            if (selectCount == 0)
                IsSelected = false;
            else if (selectCount == Components.Count)
                IsSelected = true;
            else
                IsSelected = null;
            return selectCount;
        }

        public override void DoDrop(ElementReference obj, VerticalAlignment landSide, FrameworkElement uiPlacement)
        {
            Category cat2 = obj as Category;
            if (cat2 != null)
            {
                DropCategory(cat2, this, landSide, uiPlacement);
                return;
            }
            Component cmp2 = obj as Component;
            if (cmp2 != null)
            {
                // A component dropped onto a category header is inserted at position 0.
                DropComponent(cmp2, this, 0, uiPlacement);
                return;
            }
        }

        /// <summary>
        /// Clone the current category
        /// </summary>
        /// <returns>The copy of the current category</returns>
        public override ElementReference Clone()
        {
            return new Category(this, null);
        }
        /// <summary>
        /// Removes the selected components in the category.
        /// </summary>
        internal void RemoveSelected()
        {
            int i = 0;
            // The index advances only when nothing is removed, so items that shift down after a
            // removal are still checked.
            while (i < Components.Count)
            {
                if (Components[i].IsSelected)
                    Components.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Select /unselects all the components depending of the parameter select
        /// </summary>
        /// <param name="select">Selects the components if this param is true else unselect all components</param>
        public void SelectAll(bool select)
        {
            foreach (Component comp in Components)
            {
                comp.IsSelected = select;
            }
            this.IsSelected = select;
        }

        /// <summary>
        /// Clears the IsModified flag of all contained data.
        /// </summary>
        internal void ClearIsModified()
        {
            foreach (Component component in Components)
            {
                component.ClearIsModified();
            }
            IsModified = false;
        }

        /// <summary>
        /// Syncs the content of the category to another instance. Equivalent to replacing the target. The function is used to 
        /// commit changes to a category in the Toolbox settings description.
        /// </summary>
        /// <param name="target">Target to sync the source to.</param>
        public void SyncTarget(ToolBoxCategory target)
        {
            // Walks this list in order, moving or inserting each reference into place at index tmp
            // in the target. Existing target items keep their instances.
            int tmp = 0;
            foreach (Component C2 in this.Components)
            {
                int tmp2 = target.Components.IndexOf(C2.Reference as IToolBoxComponent);

                if (tmp2 >= 0)
                {
                    if (tmp2 != tmp)
                    {
                        target.Components.Move(tmp2, tmp);
                    }
                }
                else
                {
                    target.Components.Insert(tmp, C2.Reference as IToolBoxComponent);
                }
                C2.SyncTarget(target.Components[tmp]);
                tmp++;
            }
            // Whatever remains past the synced prefix is not in this category and is trimmed from
            // the end.
            while (tmp < target.Components.Count)
                target.Components.RemoveAt(target.Components.Count - 1);
        }

        public static string ChooseCategoryName(Tab targetTab, Category target, string suggestedName, string title, string nameHeader, Window owner, FrameworkElement sender)
        {
            NameDialog dlg = new NameDialog(null, (s, name) =>
            {
                // Names are compared after trimming, and the category being renamed is ignored, so
                // keeping its own name is allowed. Returns null when the dialog is cancelled.
                name = name == null ? String.Empty : name.Trim();
                if (name.Length == 0)
                    return Properties.Localizable.ErrEmptyName;
                string name2 = name.Trim();
                if (targetTab.Categories.Any(x => x != target && x.Name == name2))
                    return Properties.Localizable.StrAlreadyInUse;
                return null;
            });
            dlg.Title = title;
            dlg.Owner = owner;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ItemName = suggestedName;
            dlg.CharacterCasing = CharacterCasing.Normal;
            dlg.ItemTitle = nameHeader;
            dlg.ErrorAsToolTip = false;
            if (MPSingletons.MainWindow.ShowChildDialog(sender, dlg, true, WindowLocation.CenterWithSelfAndOwner) != true)
                return null;
            return dlg.ItemName;
        }
    }
}
