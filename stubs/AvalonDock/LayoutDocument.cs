// Stands in for AvalonDock's LayoutDocument (AvalonDock.Layout): a document of the layout.
namespace AvalonDock.Layout
{
    public class LayoutDocument : LayoutContent
    {
    }
}
