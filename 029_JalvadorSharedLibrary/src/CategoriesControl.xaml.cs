/*
 * Turns a tree of ICategory objects into a flat, ordered list of FlatCategoryNode wrappers that
 * can be shown as an indented, collapsible tree. Whenever the Categories dependency property
 * changes, the flat list is cleared and rebuilt depth-first, so each parent comes before its
 * descendants. Each wrapper takes its indent from its depth and works out its Visibility from its
 * parent chain. It listens to its parent's change notifications, so collapsing one node updates
 * the whole subtree below it. The Categories_SelectionChanged handler forwards selection changes
 * as the CategoryChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public partial class CategoriesControl : UserControl
    {
        private static System.Type _myType = typeof(CategoriesControl);

        #region Categories

        public static DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(IEnumerable<ICategory>), _myType);
        public IEnumerable<ICategory> Categories
        {
            get { return (IEnumerable<ICategory>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        /// <summary>
        /// The flattened list is an ObservableCollection, so bound views see each clear and add;
        /// FlattenCategories exposes it only as IEnumerable.
        /// </summary>
        private ObservableCollection<FlatCategoryNode> _flattenCategories = new ObservableCollection<FlatCategoryNode>();
        public IEnumerable<FlatCategoryNode> FlattenCategories
        {
            get { return _flattenCategories; }
        }

        public class FlatCategoryNode : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Left indent in device-independent units per depth level; a node at Level 2 gets a
            /// left margin of 12.
            /// </summary>
            private const int _paddingBase = 6; 
            private bool _isExpanded = false;        

            public FlatCategoryNode Parent { get; private set; }
            public ICategory Node { get; private set; }
            public string Name => Node.Name;
            /// <summary>
            /// Level is worked out by walking up the Parent chain on every read: a root is 0, its
            /// child 1, and a grandchild 2.
            /// </summary>
            public int Level => Parent == null ? 0 : Parent.Level + 1;
            public bool HasChildren => Node.SubCategories != null && Node.SubCategories.Any();
            public Thickness Margin { get; private set; }
            public Visibility Visibility
            {
                // A node is visible only when every ancestor is both expanded and visible, checked
                // recursively. If a grandparent is collapsed, its child is collapsed, and so is
                // the grandchild, even when the child's own IsExpanded is true.
                get
                {
                    if (Parent != null)
                    {
                        if (!Parent.IsExpanded || Parent.Visibility != Visibility.Visible)
                        {
                            return Visibility.Collapsed;
                        }
                    }
                    return Visibility.Visible;
                }
            }
            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    // Notifies only on a real change; child nodes react to this notification.
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;
                        NotifyPropertyChanged(nameof(IsExpanded));
                    }
                }
            }
            public FlatCategoryNode(FlatCategoryNode parent, ICategory node)
            {
                Parent = parent;
                Node = node;
                // Margin is set once here, because Parent cannot change after construction and so
                // Level stays fixed.
                Margin = new Thickness(_paddingBase * Level, 0, 0, 0);

                if (parent != null)
                {
                    // This subscription makes changes cascade. When a parent toggles IsExpanded,
                    // the child re-raises Visibility. The child's own children hear that
                    // Visibility change and re-raise in turn, down the whole subtree.
                    parent.PropertyChanged += OnParent_PropertyChanged;
                }
            }

            private void OnParent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Visibility has no setter, so raising its notification is the only way bindings
                // learn of a new value.
                if (e.PropertyName == nameof(Visibility) || e.PropertyName == nameof(IsExpanded))
                {
                    NotifyPropertyChanged(nameof(Visibility));
                }
            }
        }
        #endregion // Categories

        #region SelectedCategory

        public static readonly DependencyProperty SelectedCategoryProperty =
            DependencyProperty.Register(nameof(SelectedCategory), typeof(ICategory), _myType);
        public ICategory SelectedCategory
        {
            get { return (ICategory)GetValue(SelectedCategoryProperty); }
            set { SetValue(SelectedCategoryProperty, value); }
        }

        #endregion // SelectedCategory

        public CategoriesControl()
        {
            InitializeComponent();
            // Bindings inside __cbCategories resolve against this control's own properties, such
            // as FlattenCategories.
            __cbCategories.DataContext = this;
        }

        /// <summary>
        /// Preorder walk: each node is added before its subtree. Roots A (children A1, A2) and B
        /// give A, A1, A2, B. A null or empty list returns at once, which also ends the recursion
        /// at leaves.
        /// </summary>
        private void AddCategoriesToFlattenList(IEnumerable<ICategory> nodes, FlatCategoryNode parent)
        {
            if (nodes == null || nodes.Count() == 0)
                return;

            foreach (var node in nodes)
            {
                var flatNode = new FlatCategoryNode(parent, node);
                _flattenCategories.Add(flatNode);

                AddCategoriesToFlattenList(node.SubCategories, flatNode);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only assigning a new Categories value triggers a rebuild; changes inside the
            // existing enumerable are not observed here. A null value leaves the list empty.
            if (e.Property == CategoriesProperty)
            {
                _flattenCategories.Clear();

                AddCategoriesToFlattenList(Categories, null);
            }
        }

        private void NotifyCategoryChanged()
        {
            // Handlers get EventArgs.Empty, so no selection details are passed with the event.
            if (CategoryChanged != null)
                CategoryChanged(this, EventArgs.Empty);
        }

        public event EventHandler CategoryChanged;

        private void Categories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyCategoryChanged();
        }
    }
}
