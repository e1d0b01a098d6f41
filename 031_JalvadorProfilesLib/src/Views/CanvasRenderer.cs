/*
 * Renders the canvas by first clearing the whole Graphics to the canvas background color, then
 * letting the base renderer draw on top.
 */
using System.Drawing;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    internal class CanvasRenderer : RendererBase<Canvas>
    {
        public CanvasRenderer(Canvas canvas)
            : base(canvas)
        {
        }

        public override void Render(ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            g.Clear(_renderTarget.BackgroundColor);
            base.Render(localToScreenTransform, g);
        }
    }
}
