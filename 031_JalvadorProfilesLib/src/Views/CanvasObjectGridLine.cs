/*
 * A dashed grid line whose color comes from the GridLinesForegroundColor setting. It keeps its
 * value labels as child objects and is drawn by GridLineRenderer. Hit testing never finds it, so
 * clicks pass through to the objects under it.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    internal class CanvasObjectGridLine : CanvasObjectLine
    {
        public CanvasObjectGridLine(CanvasObjectPoint start, CanvasObjectPoint end, IEnumerable<ICanvasObject> labels,
                                    ICoordTransform transform, IViewSettings viewSettings)
            : base (start, end, transform, DashStyle.Dash, null, viewSettings)
        {
            ApplyColorScheme();

            if (labels != null)
            {
                foreach (var item in labels)
                {
                    AddChild(item);
                }
            }
        }

        protected override LineRenderer CreateRenderer()
        {
            return new GridLineRenderer(this);
        }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            // The base scheme is applied first so that this setting replaces only the foreground
            // color it set.
            ForegroundColor = ViewSettings.GetColor("GridLinesForegroundColor");
        }

        /// <summary>
        /// Returning null, with both outputs zeroed, also keeps the label children out of hit
        /// testing.
        /// </summary>
        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = 0;
            hitY = 0;

            return null;
        }
    }
}
