/*
 * Root node of one settings tree: it holds ordered categories, counts the selected components
 * beneath it and forwards modification to the owning TabCollection instead of to a parent.
 * Component selection changes arrive through NotifyComponentSelectedChanged and adjust the count
 * step by step, while UpdateSelectedComponentsCount recounts from the categories. SyncTarget
 * writes the settings order and content back onto a toolbox tab, creating, moving and trimming
 * categories there.
 */
using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ToolBox.SettingsModel
{
    /// <summary>
    ///     class <b>Tab</b> - used as base for toolbox settings and tabs within notebook control.
    /// </summary>
    public class Tab : ElementReference
    {
        /// <summary>
        /// Counter kept both by full recount and by the increments and decrements reported by
        /// components.
        /// </summary>
        private int _selectedComponents;

        /// <summary>
        ///     inits a new instance of class <see cref="Tab" />
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <param name="canReorderItems"></param>
        public Tab(ToolBoxContentControlEx.TabBase dataObject, string name, TabCollection root, bool canReorderItems) : base(dataObject, null)
        {
            Root = root;
            CanReorderItems = canReorderItems;
            Name = name;
        }

        public TabCollection Root { get; set;}

        public bool CanReorderItems { get; private set; }

        /// <summary>
        /// Sums the values each category's UpdateIsSelected returns and stores the total, replacing
        /// any drift from incremental updates.
        /// </summary>
        public int UpdateSelectedComponentsCount()
        {
            int res = 0;
            foreach (var cat in this.Categories)
                res += cat.UpdateIsSelected();
            SetSelectedComponentsCount(res);
            return res;
        }

        public bool HasSelectedComponents { get { return _selectedComponents > 0; } }

        public int SelectedComponentCount 
        { 
            get { return _selectedComponents; }
            private set
            {
                if (_selectedComponents != value)
                {
                    _selectedComponents = value;
                    NotifyPropertyChanged("SelectedComponentCount");
                }
            }
        }

        private void SetSelectedComponentsCount(int count)
        {
            var newVal = count;
            var oldVal = SelectedComponentCount;
            SelectedComponentCount = newVal;
            // HasSelectedComponents depends only on whether the count is zero, so it is announced
            // only when the old or the new value is zero.
            if (oldVal == 0 || SelectedComponentCount == 0)
                NotifyPropertyChanged("HasSelectedComponents");
        }

        /// <summary>
        /// Ends the upward bubbling started by a component; it does not forward to any parent.
        /// </summary>
        public override void NotifyComponentSelectedChanged(ElementReference item, bool selected)
        {
            if (selected)
                SetSelectedComponentsCount(SelectedComponentCount + 1);
            else
                SetSelectedComponentsCount(SelectedComponentCount - 1);
        }

        public ObservableCollectionEx<Category> Categories { get; } = new ObservableCollectionEx<Category>();

        /// <summary>
        /// A tab has no Parent, so the flag goes to the collection that holds it.
        /// </summary>
        protected override void SetParentModified()
        {
            if (Root != null)
                Root.IsModified = true;
        }

        #region DRAG DROP


        public override void DoDrop(ElementReference obj, VerticalAlignment landSide, FrameworkElement uiPlacement)
        {
            if (obj as Category != null)
            {
                var cat = (Category)obj;
                // Appends at the end; if the category is already in this tab, the last valid Move
                // index is Count - 1.
                var dNdx = Categories.Count;
                if (cat.MyTab() == this)
                    --dNdx;
                DropCategory(cat, this, dNdx, uiPlacement);
            }
            else
            {
                if (obj as Component != null)
                {
                    var comp = (Component)obj;
                    // A component dropped on a tab goes into a newly named category; cancelling
                    // the name prompt leaves everything as it was.
                    var cat = CreateNewCategory(uiPlacement);
                    if (cat != null)
                    {
                        var orgCat = comp.MyCategory();
                        if (orgCat != null)
                            orgCat.Components.Remove(comp);
                        cat.Components.Add(comp);
                        comp.Parent = cat;
                        // A move between tabs changes both counts, so the source tab is recounted
                        // too.
                        if (orgCat != cat && orgCat != null && cat.MyTab() != orgCat.MyTab())
                            orgCat.MyTab().UpdateSelectedComponentsCount();
                        cat.MyTab().UpdateSelectedComponentsCount();
                    }
                }
            }
        }

        #endregion

        public override ElementReference Clone()
        {
            // The clone has no toolbox reference and always allows reordering.
            var clone = new Tab(null, Name, Root, true);
            foreach (var cat in Categories)
                clone.Categories.Add(new Category(cat, clone));
            return clone;
        }

        internal void RemoveSelected()
        {
            bool changed = false;
            int i = 0;
            // i advances only when nothing is removed, since RemoveAt shifts the next category
            // into slot i.
            while (i < Categories.Count)
            {
                var cat = Categories[i];
                if (cat.IsSelected == true)
                {
                    Categories.RemoveAt(i);
                    changed = true;
                }
                else
                {
                    // Null here is treated as partly selected: only the selected components are
                    // removed from that category, and it stays in the tab.
                    if (cat.IsSelected == null)
                    {
                        cat.RemoveSelected();
                        changed = true;
                    }
                    ++i;
                }
            }
            UpdateSelectedComponentsCount();
            // Sets the flag to whether anything was removed.
            IsModified = changed;
        }

        public Category CreateNewCategory(FrameworkElement uiPlacement)
        {
            string suggestion = Localizable.StrNewCategory;
            suggestion = Category.ChooseCategoryName(this, null, suggestion, Localizable.StrNewCategory, Localizable.StrName,
                Window.GetWindow(uiPlacement), uiPlacement);
            if (suggestion == null)
                return null;

            var cat = new Category((IToolBoxItem)null, this) { Name = suggestion };
            Categories.Add(cat);
            return cat;
        }

        #region SELECT

        public void SelectAll(bool select)
        {
            foreach (var cat in Categories)
                cat.SelectAll(select);
        }

        #endregion

        internal void ClearIsModified()
        {
            foreach (var cat in Categories)
                cat.ClearIsModified();
            IsModified = false;
        }

        /// <summary>
        /// pos is the next target slot; categories without components are skipped and take no slot.
        /// </summary>
        public void SyncTarget(ToolBoxContentControlEx.TabBase target, Func<string, 
            System.Collections.Generic.IEnumerable<IToolBoxComponent>, Category, ToolBoxCategory> categoryFactory)
        {
            int pos = 0;
            foreach (var cat in Categories)
            {
                if (cat.Components.Count == 0)
                    continue;           // SKIP THIS!

                var doUpdate = cat.IsModified;
                if (cat.Reference != null)
                {
                    var catPos = target.Categories.IndexOf(cat.Reference as ToolBoxCategory);
                    // An existing target category is moved into place; a new one is created by
                    // categoryFactory and is always synchronised, while existing ones only when
                    // modified.
                    if (catPos != pos)
                    {
                        target.Categories.Move(catPos, pos);
                    }
                }
                else
                {
                    // insert new category
                    target.Categories.Insert(pos, categoryFactory(cat.Name, null, cat));
                    doUpdate = true;
                }

                if (doUpdate)
                    cat.SyncTarget(target.Categories[pos]);
                ++pos;
            }

            // Trims what is left behind the last written slot. Example: settings [X empty, Y, Z
            // new] and target [Y', Q] give [Y', Z'] after Q is trimmed.
            while (pos < target.Categories.Count)
                target.Categories.RemoveAt(target.Categories.Count - 1);
        }
    }
}
