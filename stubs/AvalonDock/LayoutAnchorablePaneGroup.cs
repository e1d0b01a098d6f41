// Stands in for AvalonDock's LayoutAnchorablePaneGroup (AvalonDock.Layout): anchorable panes side by side.
using System.Windows.Controls;

namespace AvalonDock.Layout
{
    public class LayoutAnchorablePaneGroup : LayoutPositionableGroup<ILayoutAnchorablePane>, ILayoutAnchorablePane
    {
        public LayoutAnchorablePaneGroup()
        {
        }

        public LayoutAnchorablePaneGroup(LayoutAnchorablePane firstChild)
        {
            Children.Add(firstChild);
        }

        public Orientation Orientation { get; set; }
    }
}
