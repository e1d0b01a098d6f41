using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// The caption of the plot's horizontal axis. The plot renderer draws it in its own pass,
    /// outside the clipped plot area, like the grid labels.
    /// </summary>
    internal class CanvasObjectCoordinateLabel : CanvasObjectLabel
    {
        public CanvasObjectCoordinateLabel(double left, double top, string text, string sourceColorPropertyName, ICoordTransform transform, IViewSettings viewSettings)
            : base(left, top, text, sourceColorPropertyName, transform, viewSettings)
        {
        }
    }
}
