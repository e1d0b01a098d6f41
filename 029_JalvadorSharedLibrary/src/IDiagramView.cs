namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A view that draws a module diagram.
    /// </summary>
    public interface IDiagramView : IView
    {
    }
}
