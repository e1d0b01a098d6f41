using System.Drawing;
using System.Drawing.Drawing2D;

using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Mirrors LineRenderer. Brushes and pens come from the parent renderer when it provides them,
    /// and are created and owned here only otherwise.
    /// </summary>
    internal class PolylineRenderer : RendererBase<CanvasObjectPolyline>
    {
        private Brush _glowBrush;
        private Brush _brush;
        private Pen _glowPen;
        private Pen _pen;

        public PolylineRenderer(CanvasObjectPolyline polyline)
            : base(polyline)
        {
        }

        /// <summary>
        /// Resources are set up only on the first pass and only for visible targets; later passes
        /// keep the cached ones.
        /// </summary>
        public override void BeginRender(ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
        {
            // if the parent renderer has no pen setup, we must
            if (firstPass && this._renderTarget.IsVisible)
            {
                // setup the brushes/pen

                // if highlighted, we will set up the "glow" pen and brush
                if (this._renderTarget.IsHighlighted)
                {
                    Pen glowPen = parentRenderer.CurrentGlowPen;
                    Brush glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowPen == null)
                    {
                        // create a new glow brush if neccessary
                        if (glowBrush == null)
                        {
                            // glow brush
                            Color glowColor = Color.FromArgb(32, this._renderTarget.ForegroundColor.R, this._renderTarget.ForegroundColor.G, this._renderTarget.ForegroundColor.B);
                            // The glow uses the foreground colour at alpha 32 of 255, about 12%
                            // opacity.
                            glowBrush = _glowBrush = new SolidBrush(glowColor);
                        }

                        // create a new glow pen
                        glowPen = _glowPen = new Pen(glowBrush, this._renderTarget.LineWidth * 4.0f);
                        // The glow pen is four times the line width; a width of 1.5 gives a glow
                        // of 6.
                        glowPen.DashStyle = this._renderTarget.DashStyle;
                        if (this._renderTarget.DashStyle == DashStyle.Custom)
                            glowPen.DashPattern = this._renderTarget.DashPattern;
                    }

                    // cache the glow brush/pens
                    this.CurrentGlowBrush = glowBrush;
                    this.CurrentGlowPen = glowPen;
                }

                // try to grab the parent renderer's brush/pen first
                Pen pen = parentRenderer.CurrentPen;
                // Pens and brushes borrowed from the parent are never stored in the owned fields,
                // so FinishRender never disposes them.
                Brush brush = parentRenderer.CurrentBrush;

                // if one of the brush/pens is not specified, then we have to create the other
                if (pen == null)
                {
                    if (brush == null)
                        brush = _brush = new SolidBrush(this._renderTarget.IsSelected ? this._renderTarget.SelectedColor : this._renderTarget.ForegroundColor);
                    pen = _pen = new Pen(brush, this._renderTarget.LineWidth);
                    pen.DashStyle = this._renderTarget.DashStyle;
                    if (this._renderTarget.DashStyle == DashStyle.Custom)
                        pen.DashPattern = this._renderTarget.DashPattern;
                }

                // cache the brush/pen
                this.CurrentBrush = brush;
                this.CurrentPen = pen;
            }

            // call base implementation
            base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
        }

        /// <summary>
        /// Disposes only the resources this renderer created, then clears the fields so nothing is
        /// disposed twice.
        /// </summary>
        public override void FinishRender()
        {
            base.FinishRender();

            // match any pens
            if (_glowPen != null)
            {
                _glowPen.Dispose();
                _glowPen = null;
            }
            // match any pens
            if (_pen != null)
            {
                _pen.Dispose();
                _pen = null;
            }

            // match any brushes
            if (_glowBrush != null)
            {
                _glowBrush.Dispose();
                _glowBrush = null;
            }
            // match any brushes
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }

        }
    }
}
