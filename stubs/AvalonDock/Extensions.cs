// Stands in for AvalonDock's layout extensions (AvalonDock.Layout): walking the layout tree.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace AvalonDock.Layout
{
    public static class Extensions
    {
        /// <summary>
        /// Every element below this one, depth first.
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            var container = element as ILayoutContainer;
            if (container == null)
            {
                yield break;
            }
            foreach (ILayoutElement child in container.Children.ToList())
            {
                yield return child;
                foreach (ILayoutElement descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>
        /// The nearest container above the element that is a T, or null.
        /// </summary>
        public static T FindParent<T>(this ILayoutElement element) where T : class
        {
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }
            return parent as T;
        }

        /// <summary>
        /// The side of its panel the element lies on: in a horizontal panel the first half of the
        /// children is Left and the rest Right, in a vertical panel Top and Bottom.
        /// </summary>
        public static AnchorSide GetSide(this ILayoutElement element)
        {
            ILayoutElement child = element;
            ILayoutContainer parent = element.Parent;
            while (parent != null)
            {
                var panel = parent as LayoutPanel;
                if (panel != null)
                {
                    int index = panel.Children.IndexOf(child as ILayoutPanelElement);
                    bool firstHalf = index < (panel.ChildrenCount + 1) / 2;
                    if (panel.Orientation == Orientation.Horizontal)
                    {
                        return firstHalf ? AnchorSide.Left : AnchorSide.Right;
                    }
                    return firstHalf ? AnchorSide.Top : AnchorSide.Bottom;
                }
                child = parent;
                parent = parent.Parent;
            }
            return AnchorSide.Right;
        }
    }
}
