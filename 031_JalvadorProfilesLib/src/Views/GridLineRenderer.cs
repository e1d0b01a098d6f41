namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Draws a grid line of the plot (with its tick labels as children) like any other line, in
    /// the grid colour and dash style that the grid line carries.
    /// </summary>
    internal class GridLineRenderer : LineRenderer
    {
        public GridLineRenderer(CanvasObjectGridLine line)
            : base(line)
        {
        }
    }
}
