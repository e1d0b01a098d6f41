/*
 * Renders the canvas by clearing the whole drawing surface to the canvas background color, then
 * drawing through the base renderer.
 */
using System.Drawing;

namespace Jalvador.ProfilesLib.Rendering
{
	internal class CanvasRenderer : RendererBase<Canvas>
	{
		public CanvasRenderer(Canvas canvas)
			: base(canvas)
		{

		}

		public override void Render(ICoordTransform localToScreenTransform, Graphics g)
		{
			g.Clear(_renderTarget.BackgroundColor);
			base.Render(localToScreenTransform, g);
		}
	}
}
