/*
 * Dashed line in the grid-line colour from ViewSettings that carries optional label objects as
 * children and never answers hit tests, so neither the line, its endpoints nor its labels can be
 * hit through it.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Rendering
{
    /// <summary>
    /// An object that represents a grid line within the main view.
    /// </summary>
    internal class CanvasObjectGridLine : CanvasObjectLine
    {
        public CanvasObjectGridLine(CanvasObjectPoint start, CanvasObjectPoint end, IEnumerable<ICanvasObject> labels, ICoordTransform transform) : base(start, end, transform)
        {
            // Runs after the base constructor has added the endpoints, so the ForegroundColor
            // setter passes the grid colour on to them.
            ApplyColorScheme();
            DashStyle = DashStyle.Dash;

            // A null label sequence is allowed and adds nothing.
            if (labels != null)
            {
                foreach (ICanvasObject label in labels)
                {
                    AddChild(label);
                }
            }
        }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            ForegroundColor = Jalvador.ProfilesLib.Properties.ViewSettings.GetColor("GridLinesForegroundColor");
        }

        public override Jalvador.ProfilesLib.Rendering.ICanvasObject HitTest(Jalvador.ProfilesLib.Rendering.ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0;
            return null; //grid lines are not supposed to be hit test visible!
        }
    }
}
