/*
 * Converts between visual coordinates and pixels, singly or as points. It also reads the mouse
 * position as a logical or pixel point, either from the current pointer or from a given mouse
 * event.
 */
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public interface IPixelTransform
    {
        Point GetMouseLogicalPosition();
        Point GetMousePixelPosition();
        Point GetMouseLogicalPosition(MouseEventArgs e);
        Point GetMousePixelPosition(MouseEventArgs e);
        double VisualToPixels(double visualCoordinate);
        Point VisualToPixels(Point visualCoordinates);
        Point VisualToPixels(double visualX, double visualY);
        Point PixelsToVisual(double pixelX, double pixelY);
    }
}
