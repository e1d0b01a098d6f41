// Stands in for AvalonDock's LayoutRoot (AvalonDock.Layout): the root of the layout tree: its main panel and
// its floating windows.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace AvalonDock.Layout
{
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel _rootPanel;
        private readonly ObservableCollection<LayoutFloatingWindow> _floatingWindows = new ObservableCollection<LayoutFloatingWindow>();

        public LayoutRoot()
        {
            _floatingWindows.CollectionChanged += OnFloatingWindowsChanged;
            RootPanel = new LayoutPanel();
        }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel == value)
                {
                    return;
                }
                if (_rootPanel != null && _rootPanel.Parent == this)
                {
                    _rootPanel.Parent = null;
                }
                _rootPanel = value;
                if (_rootPanel != null)
                {
                    if (_rootPanel.Parent != null && _rootPanel.Parent != this)
                    {
                        _rootPanel.Parent.RemoveChild(_rootPanel);
                    }
                    _rootPanel.Parent = this;
                }
                RaisePropertyChanged(nameof(RootPanel));
            }
        }

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows
        {
            get { return _floatingWindows; }
        }

        public IEnumerable<ILayoutElement> Children
        {
            get
            {
                if (_rootPanel != null)
                {
                    yield return _rootPanel;
                }
                foreach (LayoutFloatingWindow window in _floatingWindows)
                {
                    yield return window;
                }
            }
        }

        public int ChildrenCount
        {
            get { return Children.Count(); }
        }

        public void RemoveChild(ILayoutElement element)
        {
            if (element == _rootPanel)
            {
                RootPanel = null;
            }
            else
            {
                _floatingWindows.Remove(element as LayoutFloatingWindow);
            }
        }

        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == _rootPanel)
            {
                RootPanel = (LayoutPanel)newElement;
                return;
            }
            int index = _floatingWindows.IndexOf(oldElement as LayoutFloatingWindow);
            if (index >= 0)
            {
                _floatingWindows[index] = (LayoutFloatingWindow)newElement;
            }
        }

        /// <summary>
        /// The content of the layout that is active, or null.
        /// </summary>
        public LayoutContent ActiveContent
        {
            get { return this.Descendents().OfType<LayoutContent>().FirstOrDefault(c => c.IsActive); }
        }

        private void OnFloatingWindowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutFloatingWindow window in e.OldItems)
                {
                    window.Parent = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (LayoutFloatingWindow window in e.NewItems)
                {
                    window.Parent = this;
                }
            }
        }
    }
}
