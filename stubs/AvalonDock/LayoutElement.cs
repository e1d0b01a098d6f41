// Stands in for AvalonDock's LayoutElement (AvalonDock.Layout): the base of every element of the layout tree.
using System.ComponentModel;
using System.Windows;

namespace AvalonDock.Layout
{
    public abstract class LayoutElement : DependencyObject, ILayoutElement, INotifyPropertyChanged
    {
        private ILayoutContainer _parent;

        /// <summary>
        /// The container that holds this element; setting it does not add the element to the
        /// container's children (the containers set it when they take a child).
        /// </summary>
        public ILayoutContainer Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    RaisePropertyChanged(nameof(Parent));
                    RaisePropertyChanged(nameof(Root));
                }
            }
        }

        public LayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                {
                    element = element.Parent;
                }
                return element as LayoutRoot;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
