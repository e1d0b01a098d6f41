/*
 * Declares viewport navigation. Every method except GetVisibleExtents returns an ICoordTransform,
 * so callers switch to the returned transform after each fit, resize, pan or zoom.
 */
using System.Windows;
using System.Windows.Controls;
namespace Jalvador.ProfilesLib.Rendering 
{
    public interface IViewport
    {
        ICoordTransform FixViewport();
        ICoordTransform UpdateCanvasSize(int width, int height);
        void GetVisibleExtents(out double left, out double top, out double right, out double bottom);
        ICoordTransform ZoomAll();
        ICoordTransform ZoomToRect(double left, double top, double right, double bottom);
        ICoordTransform Pan(double screenDeltaX, double screenDeltaY);
        /// <summary>
        /// The pivot is nullable, so a zoom can be requested without one.
        /// </summary>
        ICoordTransform Zoom(double amount, Point? pivot);
    }
}
