/*
 * Draws the cursor label as a rounded, semi-transparent box behind its text, and lays the box out
 * on every pass. On the first pass, BeginRender takes the pen, brush and glow brush from the
 * parent renderer where they exist and creates its own otherwise. It then publishes them as
 * current so the text child draws in the same colors; FinishRender disposes only the ones it
 * created. Layout measures the text, stacks automatically placed labels below visible labels of
 * lower channel index, and stores the frame on the label through SetPosition. Render reads the
 * frame back through GetPosition and draws it before handing on to the base renderer.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.DrivesLib.Views.Scope
{
    internal class ScopeCursorLabelCanvasObjectRenderer : RendererBase<ScopeCursorLabelCanvasObject>
    {
        public ScopeCursorLabelCanvasObjectRenderer(ScopeCursorLabelCanvasObject target)
            : base(target)
        {
        }


        /// <summary>
        /// Builds four corner arcs, each sweeping 90 degrees in a square of side 2 × radius; AddArc
        /// joins them with straight edges and CloseFigure adds the left side. Example: a 100×40 box
        /// at the origin with radius 5 places arcs at (0,0), (90,0), (90,30) and (0,30). A radius
        /// of 0 gives a plain rectangle.
        /// </summary>
        private static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            System.Drawing.Size size = new System.Drawing.Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc  
            path.AddArc(arc, 180, 90);

            // top right arc  
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc  
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Graphics and pen are required and brush is optional. The fill is painted after the
        /// outline, so it lies over the inner half of the border.
        /// </summary>
        private static void DrawRoundedRectangle(Graphics graphics, Pen pen, Brush brush, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new System.ArgumentNullException("graphics");
            }

            if (pen == null)
            {
                throw new System.ArgumentNullException("pen");
            }

            using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                if (pen != null)
                {
                    graphics.DrawPath(pen, path);
                }

                if (brush != null)
                {
                    graphics.FillPath(brush, path);
                }
            }
        }

        public override void BeginRender(Jalvador.ProfilesLib.Views.ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, System.Drawing.Graphics g, bool firstPass)
        {
            // Colors are chosen only on the first pass, while Layout below runs on every pass.
            if (firstPass)
            {
                if (_renderTarget.IsVisible)
                {
                    System.Drawing.Pen pen = parentRenderer.CurrentPen;
                    System.Drawing.Brush brush = parentRenderer.CurrentBrush;
                    if (pen == null)
                    {
                        if (brush == null)
                        {
                            // A brush is created from ForegroundColor only when the parent
                            // supplies neither a pen nor a brush; the _brush, _pen and _bkBrush
                            // fields record what FinishRender must dispose.
                            brush = _brush = new SolidBrush(_renderTarget.ForegroundColor);
                        }

                        // Built from brush, so a parent brush with no parent pen is reused for
                        // the border.
                        pen = _pen = new System.Drawing.Pen(brush, BORDER_THICKNESS);
                    }

                    // pass down our colors to our 'children' since we are not really one...
                    CurrentBrush = brush;
                    CurrentPen = pen;

                    System.Drawing.Brush glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowBrush == null)
                    {
                        // The glow is the foreground color at alpha 64 of 255, about a quarter
                        // opacity; red (255,0,0) becomes (64,255,0,0).
                        System.Drawing.Color c = System.Drawing.Color.FromArgb(64, _renderTarget.ForegroundColor.R, _renderTarget.ForegroundColor.G, _renderTarget.ForegroundColor.B);
                        glowBrush = _bkBrush = new SolidBrush(c);
                    }

                    CurrentGlowBrush = glowBrush;
                }
            }

            // Runs before the base call so the frame and text position match the current text and
            // viewport.
            Layout(localToScreenTransform, g);

            base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
        }

        /// <summary>
        /// Only resources this renderer created are disposed, and those from the parent renderer
        /// are left alone. The fields are reset to null so the next first pass creates them again.
        /// </summary>
        public override void FinishRender()
        {
            base.FinishRender();

            if (_bkBrush != null)
            {
                _bkBrush.Dispose();
                _bkBrush = null;
            }

            if (_pen != null)
            {
                _pen.Dispose();
                _pen = null;
            }

            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
        }

        private void Layout(Jalvador.ProfilesLib.Logic.ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            // Make sure we're visible
            if (_renderTarget.IsVisible)
            {
                double screenLeft = 0;
                double screenTop = 0;
                double width = 0;
                double height = 0;

                {
                    // The measured size is grown by PADDING on each side; text of 120×60 gives a
                    // 126×66 frame.
                    System.Drawing.SizeF size = g.MeasureString(_renderTarget.Text, _renderTarget.Font);
                    width = size.Width;
                    height = size.Height;
                }

                width += ScopeCursorLabelCanvasObject.PADDING * 2;
                height += ScopeCursorLabelCanvasObject.PADDING * 2;

                // Automatically place the cursor labels in the upper-left of the screen (inset by MARGIN units from the left and top of the viewport...)
                {
                    double viewLeft = 0;
                    double viewTop = 0;
                    double viewRight = 0;
                    double viewBottom = 0;
                    // Extents are in local units. AdjustPosition then moves viewTop below earlier
                    // labels, still in local units, and only afterwards are both corners converted
                    // to screen pixels.
                    _renderTarget.Parent.Viewport.GetVisibleExtents(null, out viewLeft, out viewTop, out viewRight, out viewBottom);
                    AdjustPosition(localToScreenTransform, ref viewTop, ref width);
                    localToScreenTransform.Convert(ref viewLeft, ref viewTop);
                    localToScreenTransform.Convert(ref viewRight, ref viewBottom);
                    // Continuing the stacking example, a previous label ending at 74 px gives this
                    // one a top of 74 + 5 = 79 px, leaving a MARGIN gap.
                    screenLeft = viewLeft + ScopeCursorLabelCanvasObject.MARGIN;
                    screenTop = viewTop + ScopeCursorLabelCanvasObject.MARGIN;
                    // With manual placement, the stored curve position is used directly as screen
                    // pixels. With automatic placement, the computed position is saved so that a
                    // later Move starts from where the label sits.
                    if (!_renderTarget.Parent.Curve.AutoLabelPosition)
                    {
                        screenLeft = _renderTarget.Parent.Curve.LabelPosX;
                        screenTop = _renderTarget.Parent.Curve.LabelPosY;
                    }
                    else
                    {
                        // persist current position for future use
                        double x = screenLeft;
                        double y = screenTop;
                        _renderTarget.Parent.Curve.LabelPosX = x;
                        _renderTarget.Parent.Curve.LabelPosY = y;
                    }

                }

                // Frame size is truncated to whole pixels and passed height first, matching
                // SetPosition's order.
                _renderTarget.SetPosition(localToScreenTransform, screenLeft, screenTop, (int)height, (int)width);
            }
        }

        /// <summary>
        /// Walks every label under the root. The callback returns true for hidden labels and for
        /// labels on a lower ChannelIndex, and false for the first visible label whose index is not
        /// lower.
        /// </summary>
        private void AdjustPosition(ICoordTransform localToScreenTransform, ref double normalizedTop, ref double widthPixels)
        {
            double newTop = normalizedTop;
            double newWidth = widthPixels;

            ScopeCursorLabelCanvasObject.EnumObjectsOfType(_renderTarget.Parent.Root, delegate (ScopeCursorLabelCanvasObject label)
            {
                if (!label.IsVisible || !label.Parent.IsVisible || !label.Parent.Curve.IsVisible)
                {
                    return true;  // keep looking
                }

                // skip here if this entry is after us in the sequence
                if (label.Parent.Curve.ChannelIndex >= _renderTarget.Parent.Curve.ChannelIndex)
                {
                    return false;
                }

                double otherLeftPixels = 0;
                double otherTopPixels = 0;
                double otherWidthPixels = 0;
                double otherHeightPixels = 0;
                label.GetPosition(localToScreenTransform, out otherLeftPixels, out otherTopPixels, out otherWidthPixels, out otherHeightPixels);

                // move down past the other label
                if (label.Parent.Curve.AutoLabelPosition)
                {
                    // The bottom edge of the earlier label, in screen pixels, is converted back to
                    // local units; only the y value is kept. With several earlier labels, the last
                    // one visited sets the top.
                    newTop = otherTopPixels + otherHeightPixels;
                    double ignored = 0;
                    localToScreenTransform.ConvertBack(ref ignored, ref newTop);
                }

                // Keeps the widest width seen so far. An earlier label that is not wider is
                // stretched to that width, so stacked labels tend toward one common width.
                if (otherWidthPixels > newWidth)
                {
                    // record new width
                    newWidth = otherWidthPixels;
                }
                else
                {
                    // update size of this label if necessary
                    label.FrameWidthPixels = (int)newWidth;
                }

                return true;  // continue looking for all labels
            });

            normalizedTop = newTop;
            widthPixels = newWidth;
        }

        public override void Render(Jalvador.ProfilesLib.Logic.ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            if (_renderTarget.IsVisible)
            {
                double left = 0;
                double top = 0;
                double width = 0;
                double height = 0;
                _renderTarget.GetPosition(localToScreenTransform, out left, out top, out width, out height);
                // The frame is drawn with a fixed corner radius of 5 pixels, using the pen and
                // glow brush chosen in BeginRender, before base.Render is called.
                DrawRoundedRectangle(g, CurrentPen, CurrentGlowBrush, new Rectangle((int)left, (int)top, (int)width, (int)height), 5);
            }

            base.Render(localToScreenTransform, g);
        }

        /// <summary>
        /// Border width in pixels; it applies only to a pen this renderer creates itself.
        /// </summary>
        private const float BORDER_THICKNESS = 2.0f;

        private System.Drawing.Brush _bkBrush = null;
        private System.Drawing.Brush _brush = null;
        private System.Drawing.Pen _pen = null;
    }
}
