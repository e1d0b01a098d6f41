// Stands in for AvalonDock's LayoutAnchorablePane (AvalonDock.Layout): a pane of tool windows (anchorables).
namespace AvalonDock.Layout
{
    public class LayoutAnchorablePane : LayoutPositionableGroup<LayoutAnchorable>, ILayoutAnchorablePane
    {
        public LayoutAnchorablePane()
        {
        }

        public LayoutAnchorablePane(LayoutAnchorable anchorable)
        {
            Children.Add(anchorable);
        }
    }
}
