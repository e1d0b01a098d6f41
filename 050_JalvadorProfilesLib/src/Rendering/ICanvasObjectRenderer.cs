/*
 * Contract for drawing an object on a GDI+ Graphics surface through a local-to-screen transform.
 */
using System.Drawing;

namespace Jalvador.ProfilesLib.Rendering
{
    public interface ICanvasObjectRenderer
    {
        #region [methods]

        void Render(ICoordTransform localToScreenTransform, Graphics g);

        #endregion
    }
}
