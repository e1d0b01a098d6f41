/*
 * Draws a label's text at its Left/Top position after converting it to screen coordinates, using
 * the label's foreground color, font and format. Invisible labels are skipped, and vertical labels
 * are drawn rotated about their anchor point.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// a renderer for text labels
    /// </summary>
    internal class LabelRenderer : RendererBase<CanvasObjectLabel>
    {
        public LabelRenderer(CanvasObjectLabel label)
            : base(label)
        {
        }

        public override void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            // don't render if not visible
            if (!this._renderTarget.IsVisible)
                return;

            // transform the position
            double left = this._renderTarget.Left;
            double top = this._renderTarget.Top;
            localToScreenTransform.Convert(ref left, ref top);

            try
            {
                // The brush is created for each draw and disposed when the using block ends.
                using (Brush brush = new SolidBrush(this._renderTarget.ForegroundColor))
                {
                    if (this._renderTarget.OrientationHorizontal)
                    {
                        g.DrawString(this._renderTarget.Text, this._renderTarget.Font, brush, new PointF((float)left, (float)top), this._renderTarget.Format);
                    }
                    else
                    {
                        // draw the text rotated to vertical
                        using (Matrix oldTransform = g.Transform)
                        {
                            // Moving the origin to the anchor and rotating 270 degrees makes the
                            // text run upward from that point.
                            g.TranslateTransform((float)left, (float)top);
                            g.RotateTransform(270.0f);
                            g.DrawString(this._renderTarget.Text, this._renderTarget.Font, brush, new PointF(0.0f, 0.0f));
                            g.ResetTransform();
                            // The saved matrix restores whatever transform the caller had, and
                            // disposing it afterwards frees that copy.
                            g.Transform = oldTransform;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // call the base method
            base.Render(localToScreenTransform, g);
        }
    }
}
