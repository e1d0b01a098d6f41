/*
 * Builds a three-state checkbox tree with the design at the root, its pages under it, each page's
 * components listed flat under the page, and each component's properties and variables under that
 * component. Checkboxes start from the objects in the incoming selection set. When OK is clicked,
 * that same set is cleared and refilled with the content chains of every checked or partly checked
 * item. Changing a child's check state recomputes every ancestor's state. Context-menu handlers
 * copy or bulk-set selections and expand or collapse subtrees, and QuickFind hides items whose
 * names don't match.
 */
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Jalvador.BaseLib;
using System.Windows;
using System.Windows.Controls;
using Jalvador.TGDLib;
using System.Windows.Markup;
using System.ComponentModel;
using Jalvador.HMIComponents;
using System.Reflection;
using System.Collections;
using System.Windows.Input;
using System.Resources;
using System.Diagnostics;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class HMIExposedElementsWindow : TWindow, IQuickFindTarget, IHelp
    {
        /// <summary>
        /// A tree node whose IsSelected is three-state: true is checked, false is unchecked, and
        /// null is partly checked because its children are mixed.
        /// </summary>
        [DebuggerDisplay("Name={Name}, IsSelected={IsSelected}")]
        internal class Item : NotifyPropertyChangedBase
        {
            private bool? _isSelected = false;
            private bool _isExpanded = false, _isVisible = true;

            public bool? IsSelected
            {
                get => _isSelected;
                set => SetSelected(value, true);
            }

            /// <summary>
            /// Change notification fires only on an actual change. With updateParent true, the
            /// parent is recomputed from its children. That recomputation assigns through
            /// IsSelected, which again passes true, so it climbs all the way to the root.
            /// </summary>
            public void SetSelected(bool? selected, bool updateParent)
            {
                if (_isSelected != selected)
                {
                    _isSelected = selected;
                    NotifyPropertyChanged(nameof(IsSelected));

                    if (updateParent)
                        UpdateStateFromChildren(_parent, false);
                }
            }

            public bool IsExpanded
            {
                get => _isExpanded;
                set
                {
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;
                        NotifyPropertyChanged(nameof(IsExpanded));
                    }
                }
            }

            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        NotifyPropertyChanged(nameof(IsVisible));
                    }
                }
            }

            /// <summary>
            /// The node adds itself to the parent's Children here, so callers must not add it
            /// again.
            /// </summary>
            public Item(Item parent, object[] contentChain, ResourceKey iconKey, String name)
            {
                _parent = parent;
                _contentChain = contentChain;
                _iconKey = iconKey;
                _name = name;

                if (_parent != null)
                    _parent.Children.Add(this);
            }


            public ResourceKey IconKey => _iconKey;
            public List<Item> Children => _children;
            /// <summary>
            /// For example, a chain of {page data, component, property} gives the property as
            /// Content.
            /// </summary>
            public object Content => _contentChain != null ? _contentChain[_contentChain.Length - 1] : null;
            public object[] ContentChain => _contentChain;
            public Item Parent => _parent;
            public string Name => _name;

            private Item _parent;

            private List<Item> _children = new List<Item>();
            private object[] _contentChain;
            private ResourceKey _iconKey;
            private string _name;

            /// <summary>
            /// Derives a node's state from its direct children: 2 of 2 true gives true, 0 of 2
            /// gives false, and 1 of 2 gives null. With recursive set to true, each child is
            /// recomputed from its own children first.
            /// </summary>
            public static void UpdateStateFromChildren(Item item, bool recursive)
            {
                if (item == null)
                    return;

                int trueCount = 0, falseCount = 0;

                foreach (Item i in item._children)
                {
                    if (recursive)
                        UpdateStateFromChildren(i, recursive);

                    // In non-recursive mode a partly checked child settles the answer at once.
                    // Breaking before the counts leaves trueCount plus falseCount below
                    // Children.Count, so the final branch also yields null.
                    if (i.IsSelected == null)
                    {
                        item.IsSelected = null;
                        if (!recursive)
                            break;
                    }

                    if (i.IsSelected == true)
                        trueCount++;
                    else
                        falseCount++;
                }

                // A node with no children matches the first test (0 == 0) and becomes true.
                if (trueCount == item._children.Count)
                    item.IsSelected = true;
                else if (falseCount == item._children.Count)
                    item.IsSelected = false;
                else
                    item.IsSelected = null;


            }

            /// <summary>
            /// Copies this node's state down the tree. updateParent is false so ancestors are not
            /// recomputed while the subtree is only half updated. A child that already matches is
            /// skipped along with its whole subtree.
            /// </summary>
            public void PropagateStateToChildren()
            {
                foreach (var item in Children)
                {
                    if (item.IsSelected != IsSelected)
                    {
                        item.SetSelected(IsSelected, false);
                        item.PropagateStateToChildren();
                    }
                }
            }

            public void ExpandAll()
            {
                IsExpanded = true;
                foreach (var item in _children)
                    item.ExpandAll();
            }

            public void CollapseAll()
            {
                IsExpanded = false;
                foreach (var item in _children)
                    item.CollapseAll();
            }
        }

        /// <summary>
        /// For a component item, lists the other components on the same page, excluding the item
        /// itself and virtual keyboard controls. Any other value yields null.
        /// </summary>
        private class ControlsListConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var item = value as Item;
                if (item == null)
                    return null;

                // Returns a lazy query over the parent's live Children list, so it is evaluated
                // whenever the binding enumerates it.
                if (item.Parent != null && item.Content is ComponentDescriptor)
                    return item.Parent.Children.Where(x => x.Content is ComponentDescriptor && x != item && (x.Content as ComponentDescriptor).ControlType != "Jalvador.HMI.Controls.TVBVirtKeyBoard");

                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        public static readonly DependencyProperty LicenceTypeProperty = DependencyProperty.Register("LicenceType", typeof(DesignItem.LicenceType), typeof(HMIExposedElementsWindow), new PropertyMetadata(DesignItem.LicenceType.SimulatorOnly));

        public static IValueConverter ControlListConverter = new ControlsListConverter();

        public string HelpKeyword => "HMI";
        
        public DesignItem.LicenceType LicenceType
        {
            get => (DesignItem.LicenceType)GetValue(LicenceTypeProperty);
            set => SetValue(LicenceTypeProperty, value);
        }

        private Dictionary<Object, Item> _result = new Dictionary<object, Item>();
        private List<Item> _items = new List<Item>();

        /// <summary>
        /// Holds the caller's set by reference rather than a copy. The OK handler clears and
        /// refills this same instance, so the caller sees the result there or through Selected.
        /// </summary>
        HashSet<object> _selected;

        /// <summary>
        /// Only the design item goes into ItemsSource. Pages and their contents hang below it
        /// through Children.
        /// </summary>
        public HMIExposedElementsWindow(DesignItem design, IEnumerable<KeyValuePair<PageItem, TGDData>> data, HashSet<object> selected)
        {
            _selected = selected;
            if (_selected == null)
                _selected = new HashSet<object>();

            InitializeComponent();

            var designName = design.DisplayName;

            Item designItem = new Item(null, new object[] { design }, DesignItemIconConverter.DesignToIcon(design), designName) { IsExpanded = true };
            _items.Add(designItem);

            foreach (var page in data)
            {
                SearchPath searchPath = new SearchPath();
                // A page's content chain holds only its TGDData and not the design. Descendants'
                // chains therefore start at the page.
                Item pageItem = new Item(designItem, new object[] { page.Value }, RootItem.PageIconKey, page.Key.ItemName) { IsExpanded = false };
                
                SelectedChildren sc = new SelectedChildren();
                // The original selected argument is passed on, and it may be null, which is why
                // TraverseTree checks it. Each page gets a fresh search path and fresh counters.
                TraverseTree(page.Value, searchPath, pageItem, pageItem, selected, sc);
            }
            
            __view.ItemsSource = _items;
        }

        /// <summary>
        /// Returns a new array and leaves chain untouched, so siblings can share their parent's
        /// chain: {page} plus a component gives {page, component}.
        /// </summary>
        private object[] Append(object[] chain, object last)
        {
            object[] result = new object[chain.Length + 1];
            Array.Copy(chain, result, chain.Length);
            result[chain.Length] = last;
            return result;
        }

        /// <summary>
        /// Counters for one traversal level. Controls counts component items that ended checked or
        /// partly checked, and Other counts selected properties and variables.
        /// </summary>
        class SelectedChildren
        {
           public int Controls, Other;
            public void Reset()
            {
                Controls = Other = 0;
            }        
        }


        private void TraverseTree(IPathNode rootNode, SearchPath sp, Item component, Item page, HashSet<object> selected, SelectedChildren selectedChildren)
        {
            // Clears the counters for this level. Callers save any outer counts before they
            // recurse.
            selectedChildren.Reset();
            rootNode.WalkChildren((node, location) =>        
            {
               
                if (node is ComponentDescriptor)
                {
                    if ((node as ComponentDescriptor).ControlType != "Jalvador.HMI.Controls.TVBVirtKeyBoard")
                    {
                        // Every component, however deeply nested, is parented to the page item.
                        // Its content chain still extends the enclosing component's chain. The
                        // icon comes from the last search-path node's name and the display name
                        // from that node's Selected value.
                        var child = new Item(page, Append(component.ContentChain, node), SearchPathPresentation.SearchKeyToIconConverter.KeyToImage(location.ValuePath.Last().NodeName), location.ValuePath.Last().Selected.ToString());

                        // Saves the outer level's counts, because the recursive call resets them
                        // and uses them for this component's own members.
                        var scBefore = selectedChildren.Controls;
                       
                        var oSelected = selectedChildren.Other;
                        selectedChildren.Reset();
                        TraverseTree((IPathNode)node, location, child, page, selected, selectedChildren);

                        // A component that is itself in the set is partly checked if any of its
                        // members were selected, and fully checked otherwise. If it is not in the
                        // set, it keeps the state that its members' assignments already derived.
                        if (selected != null && selected.Contains(node))
                        {
                            if (selectedChildren.Other > 0)
                                child.IsSelected = null;
                            else
                                child.IsSelected = true;
                        }

                        // Restores the outer counts and adds this component. For example, an outer
                        // {Controls=2, Other=1} with a checked child becomes {3, 1}.
                        selectedChildren.Controls = scBefore + (child.IsSelected != false ? 1 : 0);
                        selectedChildren.Other = oSelected;
                    }
                    // Stops WalkChildren from descending, because the recursive call above has
                    // already walked this component's subtree with its own search path.
                    return TraverseResult.SkipChildren;
                }
                else if (node is ComponentDescriptor.Property || node is ComponentDescriptor.Variable)
                {

                    var item = new Item(component, Append(component.ContentChain, node), SearchPathPresentation.SearchKeyToIconConverter.KeyToImage(location.ValuePath.Last().NodeName), location.ValuePath.Last().Selected.ToString());
                    bool isSelected = selected != null && selected.Contains(node);
                    if (isSelected)
                        selectedChildren.Other++;
                    // Assigning true recomputes the component's, page's and design's states as a
                    // side effect. Assigning false changes nothing, since items start unchecked.
                    item.IsSelected = isSelected;
                   
                    return TraverseResult.Continue;
                }

                return TraverseResult.Continue;
            },
            sp);
        }

        internal HashSet<object> Selected => _selected;

        /// <summary>
        /// Adds the full content chain of each item that is not unchecked, then recurses into its
        /// children. An unchecked item's subtree is skipped. Chains overlap, so shared prefixes
        /// such as the page data are stored once in the set.
        /// </summary>
        private void AddResultNode(Item item, HashSet<object> result)
        {
            if (item.IsSelected != false)
            {
                foreach (var i in item.ContentChain)
                    result.Add(i);
                foreach (var child in item.Children)
                    AddResultNode(child, result);
            }
        }

        /// <summary>
        /// The set is cleared first, so only what is checked now survives, and setting DialogResult
        /// closes the window.
        /// </summary>
        private void OnButtonOk_Click(object sender, RoutedEventArgs e)
        {
            _selected.Clear();

            foreach (var item in _items)
                AddResultNode(item, _selected);

            DialogResult = true;
        }

        private void OnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var ctx = sender.GetDataContext<Item>();
            if (ctx != null)
            {
                SelectSimilar(ctx, true);
             }
        }

        /// <summary>
        /// Sets every sibling of the clicked item, or every root item when it has no parent, whose
        /// Content has exactly the same runtime type; a subclass does not count. Only those items
        /// change and their children keep their states, but each assignment recomputes the
        /// ancestors.
        /// </summary>
        internal void SelectSimilar(Item to, bool select)
        {
            var type = to.Content.GetType();
            var parent = to.Parent;
            foreach (var item in parent == null ? _items : parent.Children)
            {
                if (item.Content.GetType() == type)
                    item.IsSelected = select;
            }
        }

        private void OnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            var ctx = sender.GetDataContext<Item>();
            if (ctx != null)
            {
                SelectSimilar(ctx, false);
            }
        }

        /// <summary>
        /// Only unchecking cascades to descendants. Checking or moving to the partly checked state
        /// leaves children as they are.
        /// </summary>
        private void OnItemCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null && cb.IsChecked == false)
            {
                var dataContext = sender.GetDataContext<Item>();
                dataContext?.PropagateStateToChildren();
            }
        }

        private void OnPreviewMouseDown_SameAs(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnContextMenu_Closed(object sender, RoutedEventArgs e)
        {
        }

        private void OnSameAsControl_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies check states from the clicked menu entry's item to the item that owns the
        /// handler. Children are matched by their Name property value, and the runtime type must
        /// also match.
        /// </summary>
        private void OnSameAs_Click(object sender, RoutedEventArgs e)
        {
            var fromSource = e.OriginalSource.GetDataContext<Item>();
            var to = sender.GetDataContext<Item>();
            if (fromSource != null && to != null && fromSource != to)
            {
                Dictionary<string, Tuple<Type, bool>> element2Selected = new Dictionary<string, Tuple<Type, bool>>();

                foreach (var child in fromSource.Children)
                {
                    // Content without a public Name property is skipped. If two source children
                    // share a name, the later one wins. A partly checked source child is recorded
                    // as false.
                    var pname = child.Content.GetType().GetProperty("Name");
                    if (pname != null)
                    {
                        element2Selected[(string)pname.GetValue(child.Content)] = new Tuple<Type, bool>(child.Content.GetType(), child.IsSelected.GetValueOrDefault());
                    }
                }


                foreach (var child in to.Children)
                {
                    var pname = child.Content.GetType().GetProperty("Name");
                    if (pname != null)
                    {
                        Tuple<Type, bool> control;

                        // Target children with no match keep their current state.
                        if (element2Selected.TryGetValue((string)pname.GetValue(child.Content), out control) && control.Item1 == child.Content.GetType())
                        {
                            child.IsSelected = control.Item2;
                        }
                    }
                }     
            }
        }

        private void OnContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        private void OnExpandAll_Click(object sender, RoutedEventArgs e)
        {
            var item = sender.GetDataContext<Item>();
            if (item != null)
                item.ExpandAll();
        }

        private void OnCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            var item = sender.GetDataContext<Item>();
            if (item != null)
                item.CollapseAll();
        }
        /// <summary>
        /// A null params object clears the filter and shows every item.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams prms)
        {
            foreach (Item item in _items)
                UpdateVisibilityRecursive(item, prms == null ? null : prms.SearchString);
        }

        /// <summary>
        /// Makes an item visible when the pattern is empty or the name contains it, ignoring case;
        /// "temp" matches "Temperature". An empty pattern shows everything and leaves expansion
        /// unchanged.
        /// </summary>
        void UpdateVisibilityRecursive(Item item, string pattern)
        {
            bool isEmpty = string.IsNullOrEmpty(pattern);
            bool shouldShow = isEmpty || item.Name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
            item.IsVisible = shouldShow;

            // A match forces every ancestor visible and expanded, even one that hid itself earlier
            // for not matching.
            if (shouldShow && !isEmpty)
            {
                Item parent = item.Parent;
                while (parent != null)
                {
                    parent.IsVisible = true;
                    parent.IsExpanded = true; 
                    parent = parent.Parent;
                }
            }

            // Parents are visited before their children, so a descendant's match comes later and
            // undoes an ancestor's hiding rather than being overwritten by it.
            foreach (var child in item.Children)
                UpdateVisibilityRecursive(child, pattern);
        }
    }
}
