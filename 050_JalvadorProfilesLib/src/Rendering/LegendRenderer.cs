/*
 * Draws a legend object by first having the legend update itself with the current transform and
 * graphics, then running the shared base rendering.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Profile;
using Jalvador.ProfilesLib.Features;

namespace Jalvador.ProfilesLib.Rendering
{
    // legend renderer
    internal class LegendRenderer : RendererBase<CanvasObjectLegend>
    {
        public LegendRenderer(CanvasObjectLegend legend)
            : base(legend)
        {
        }

        public override void Render(ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            // The update must come before base.Render within the same pass.
            _renderTarget.UpdateLegend(localToScreenTransform, g);
            base.Render(localToScreenTransform, g);
        }
    }
}
