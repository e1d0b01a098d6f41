// Stands in for AvalonDock's ILayoutElement, ILayoutContainer and ILayoutPanelElement (AvalonDock.Layout):
// the layout model's element, container and panel-child contracts.
using System.Collections.Generic;

namespace AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
        LayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        int ChildrenCount { get; }
        void RemoveChild(ILayoutElement element);
        void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
    }

    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    public interface ILayoutAnchorablePane : ILayoutPanelElement
    {
    }
}
