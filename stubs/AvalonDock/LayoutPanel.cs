// Stands in for AvalonDock's LayoutPanel (AvalonDock.Layout): a row or column of panes and panels.
using System.Windows.Controls;

namespace AvalonDock.Layout
{
    public class LayoutPanel : LayoutPositionableGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
        public LayoutPanel()
        {
        }

        public LayoutPanel(ILayoutPanelElement firstChild)
        {
            Children.Add(firstChild);
        }

        public Orientation Orientation { get; set; }
    }
}
