// Stands in for AvalonDock's AnchorSide (AvalonDock.Layout): the side of the layout an element is docked to.
namespace AvalonDock.Layout
{
    public enum AnchorSide
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
