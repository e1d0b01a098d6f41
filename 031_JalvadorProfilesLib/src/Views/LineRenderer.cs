using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

using Jalvador.ProfilesLib.Logic;


namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// a line glyph
    /// </summary>
    public class LineRenderer : RendererBase<CanvasObjectLine>
    {
        #region data
        private Brush _glowBrush;
        private Brush _brush;
        private Pen _glowPen;
        private Pen _pen;

        #endregion data

        #region ctor

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="line">the line to render</param>
        public LineRenderer(CanvasObjectLine line)
            : base(line)
        {

        }


        #endregion 

        #region GlyphRenderer implementation

        /// <summary>
        /// Resources are set up only on the first pass and only for visible targets; later passes
        /// reuse the cached ones.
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
                    // A glow pen from the parent is reused as it is. Its brush is then ignored,
                    // and nothing is created here.
                    Pen glowPen = parentRenderer.CurrentGlowPen;
                    Brush glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowPen == null)
                    {
                        // create a new glow brush if neccessary
                        if (glowBrush == null)
                        {
                            // glow brush
                            Color glowColor = Color.FromArgb(32, this._renderTarget.ForegroundColor.R, this._renderTarget.ForegroundColor.G, this._renderTarget.ForegroundColor.B);
                            // The glow colour is the foreground RGB at alpha 32, about 12%
                            // opacity, so the halo stays faint.
                            glowBrush = _glowBrush = new SolidBrush(glowColor);
                        }

                        // create a new glow pen
                        glowPen = _glowPen = new Pen(glowBrush, this._renderTarget.LineWidth * 4.0f);
                        // The glow copies the dash style of the line, so a dashed line gets a
                        // dashed halo.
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
                // Objects borrowed from the parent are kept only in locals and the Current
                // properties, never in the owned fields, so FinishRender does not dispose them.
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
        /// Disposes only the resources created by this renderer and clears the fields. The Current
        /// properties may still refer to them, so nothing may draw after this call.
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

        /// <summary>
        /// called to render the line
        /// </summary>
        /// <param name="localToScreenTransform">the logical to screen transform</param>
        /// <param name="g">the graphics to render to</param>
        public override void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            // don't render if not visible
            if (!this._renderTarget.IsVisible)
                return;

            // calculate the logical endpoints
            double startX = this._renderTarget.Start.X;
            double startY = this._renderTarget.Start.Y;
            double endX = this._renderTarget.End.X;
            double endY = this._renderTarget.End.Y;

            // transform the endpoints
            localToScreenTransform.Convert(ref startX, ref startY);
            localToScreenTransform.Convert(ref endX, ref endY);

            try
            {
                // render the highlight first
                if (this._renderTarget.IsHighlighted)
                    g.DrawLine(this.CurrentGlowPen, (float)startX, (float)startY, (float)endX, (float)endY);

                // render the line
                g.DrawLine(this.CurrentPen, (float)startX, (float)startY, (float)endX, (float)endY);



            }
            catch (Exception ex)
            {
                // Drawing errors are only written to debug output; base.Render still runs for the
                // children.
                Debug.WriteLine(ex.Message);
            }

            // call the base method
            base.Render(localToScreenTransform, g);
        }
        #endregion GlyphRenderer implementation

    }//end class
}//end namespace
