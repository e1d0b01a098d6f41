/*
 * Docking placement hints: the four edges, a tabbed document, or floating.
 */
namespace Jalvador.SharedLibrary
{
    public enum DockHint
    {
        Top,
        Left,
        Bottom,
        Right,
        TabbedDocument,
        Floating
    }
}
