/*
 * Renders a legend by first having it update itself from the current transform and Graphics, then
 * drawing through the base renderer. Each frame therefore uses fresh legend state.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    internal class LegendRenderer : RendererBase<CanvasObjectLegend>
    {
        public LegendRenderer(CanvasObjectLegend legend)
            : base(legend)
        {        }

        public override void Render(ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            _renderTarget.UpdateLegend(localToScreenTransform, g);
            base.Render(localToScreenTransform, g);
        }
    }
}
