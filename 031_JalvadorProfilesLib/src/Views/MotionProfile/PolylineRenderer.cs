/*
 * Builds the pens and brushes for drawing a polyline and its children, and releases the ones it
 * created. On the first pass it sets a glow pen, but only when the curve is highlighted, and a
 * main pen. Both are passed down from the parent renderer when it already has one, or else created
 * here. Only objects created here are kept in fields, so FinishRender disposes those and never the
 * parent's.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal class PolylineRenderer: RendererBase<CanvasObjectPolyline>
    {
        Brush _glowBrush, _brush;
        Pen _glowPen, _pen;

        public PolylineRenderer(CanvasObjectPolyline polyline)
            : base(polyline)
        {
        }

        /// <summary>
        /// If the parent has a glow brush but no glow pen, a pen is built from the parent's brush
        /// and _glowBrush stays null, so that brush is not disposed here. The glow is four times
        /// the line width, e.g. 1.5 gives 6, and is 32 of 255 opaque. The main pen uses the
        /// selected color while the curve is selected. A dash pattern is copied only for
        /// DashStyle.Custom. The Current* values are set before base.BeginRender, so children see
        /// them.
        /// </summary>
        public override void BeginRender(ICanvasObjectRenderer parentRenderer, Jalvador.ProfilesLib.Logic.ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
        {
            if (firstPass && _renderTarget.IsVisible)
            {
                if (_renderTarget.IsHighlighted)
                {
                    var glowPen = parentRenderer.CurrentGlowPen;
                    var glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowPen == null)
                    {
                        if (glowBrush == null)
                        {
                            Color glowColor = Color.FromArgb(32, _renderTarget.ForegroundColor.R, _renderTarget.ForegroundColor.G, _renderTarget.ForegroundColor.B);
                            glowBrush = _glowBrush = new SolidBrush(glowColor);
                        }
                        glowPen = _glowPen = new Pen(glowBrush, _renderTarget.LineWidth * 4);
                        glowPen.DashStyle = _renderTarget.DashStyle;
                        if (_renderTarget.DashStyle == DashStyle.Custom) glowPen.DashPattern = _renderTarget.DashPattern;
                    }
                    CurrentGlowBrush = glowBrush;
                    CurrentGlowPen = glowPen;
                }

                var pen = parentRenderer.CurrentPen;
                var brush = parentRenderer.CurrentBrush;
                if (pen == null)
                {
                    if (brush == null)
                    {
                        brush = _brush = new SolidBrush(_renderTarget.IsSelected ? _renderTarget.SelectedColor : _renderTarget.ForegroundColor);
                    }
                    pen = _pen = new Pen(brush, _renderTarget.LineWidth);
                    pen.DashStyle = _renderTarget.DashStyle;
                    if (_renderTarget.DashStyle == DashStyle.Custom) pen.DashPattern = _renderTarget.DashPattern;
                }
                CurrentBrush = brush;
                CurrentPen = pen;
            }
            base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
        }

        public override void FinishRender()
        {
            base.FinishRender();
            if (_glowPen != null) { _glowPen.Dispose(); _glowPen = null; }
            if (_pen != null) { _pen.Dispose(); _pen = null; }
            if (_glowBrush != null) { _glowBrush.Dispose(); _glowBrush = null; }
            if (_brush != null) { _brush.Dispose(); _brush = null; }
        }
    }
}
