// Stands in for AvalonDock's LayoutFloatingWindow and LayoutAnchorableFloatingWindow (AvalonDock.Layout): a
// floating window of the layout and the one that holds anchorable panes.
using System.Collections.Generic;
using System.Linq;

namespace AvalonDock.Layout
{
    public abstract class LayoutFloatingWindow : LayoutElement, ILayoutContainer
    {
        public abstract IEnumerable<ILayoutElement> Children { get; }

        public int ChildrenCount
        {
            get { return Children.Count(); }
        }

        public abstract void RemoveChild(ILayoutElement element);

        public abstract void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
    }

    public class LayoutAnchorableFloatingWindow : LayoutFloatingWindow
    {
        private LayoutAnchorablePaneGroup _rootPanel;

        public LayoutAnchorablePaneGroup RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel != null && _rootPanel.Parent == this)
                {
                    _rootPanel.Parent = null;
                }
                _rootPanel = value;
                if (_rootPanel != null)
                {
                    _rootPanel.Parent = this;
                }
                RaisePropertyChanged(nameof(RootPanel));
            }
        }

        /// <summary>
        /// True when the window holds a single pane.
        /// </summary>
        public bool IsSinglePane
        {
            get { return _rootPanel != null && _rootPanel.Descendents().OfType<LayoutAnchorablePane>().Count() == 1; }
        }

        public override IEnumerable<ILayoutElement> Children
        {
            get
            {
                if (_rootPanel != null)
                {
                    yield return _rootPanel;
                }
            }
        }

        public override void RemoveChild(ILayoutElement element)
        {
            if (element == _rootPanel)
            {
                RootPanel = null;
            }
        }

        public override void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == _rootPanel)
            {
                RootPanel = (LayoutAnchorablePaneGroup)newElement;
            }
        }
    }
}
