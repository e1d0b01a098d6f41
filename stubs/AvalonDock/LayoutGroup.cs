// Stands in for AvalonDock's LayoutGroup<T> and LayoutPositionableGroup<T> (AvalonDock.Layout): containers
// whose children are kept in order, with the docked and floating size of the group.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace AvalonDock.Layout
{
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        private readonly ObservableCollection<T> _children = new ObservableCollection<T>();

        protected LayoutGroup()
        {
            _children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public ObservableCollection<T> Children
        {
            get { return _children; }
        }

        IEnumerable<ILayoutElement> ILayoutContainer.Children
        {
            get { return _children.Cast<ILayoutElement>(); }
        }

        public int ChildrenCount
        {
            get { return _children.Count; }
        }

        public void InsertChildAt(int index, T element)
        {
            _children.Insert(index, element);
        }

        public void RemoveChild(ILayoutElement element)
        {
            _children.Remove(element as T);
        }

        /// <summary>
        /// Puts the new element where the old one was; the old one leaves the group.
        /// </summary>
        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            int index = _children.IndexOf(oldElement as T);
            if (index < 0)
            {
                return;
            }
            _children.RemoveAt(index);
            _children.Insert(index, (T)newElement);
        }

        /// <summary>
        /// A child taken from another container leaves it first, so an element is never in two
        /// places of the tree.
        /// </summary>
        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement element in e.OldItems.OfType<LayoutElement>())
                {
                    if (element.Parent == this)
                    {
                        element.Parent = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (LayoutElement element in e.NewItems.OfType<LayoutElement>())
                {
                    if (element.Parent != null && element.Parent != this)
                    {
                        element.Parent.RemoveChild(element);
                    }
                    element.Parent = this;
                }
            }
            RaisePropertyChanged(nameof(ChildrenCount));
        }
    }

    public abstract class LayoutPositionableGroup<T> : LayoutGroup<T> where T : class, ILayoutElement
    {
        public GridLength DockWidth { get; set; } = new GridLength(1.0, GridUnitType.Star);
        public GridLength DockHeight { get; set; } = new GridLength(1.0, GridUnitType.Star);
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }
        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }
    }
}
