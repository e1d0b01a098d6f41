using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// a glyph renderer for rendering CanvasObjectPoints for a curves view
    /// </summary>
    public class PointRenderer : RendererBase<CanvasObjectPoint>
    {
        #region data
        private Brush _glowBrush;
        private Brush _brush;

        #endregion 

        #region ctor

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="point">the point to render</param>
        public PointRenderer(CanvasObjectPoint point)
            : base(point)
        {

        }


        #endregion 

        #region GlyphRenderer implementations

        /// <summary>
        /// Points need brushes only. A highlighted point reuses the parent's glow brush when one
        /// exists.
        /// </summary>
        public override void BeginRender(ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
        {
            // if the parent renderer has no brush setup, we must
            if (firstPass && this._renderTarget.IsVisible)
            {
                // BEGIN GLYPH SPECIFIC CODE - setup the parent renderer's drawing resources
                // if highlighted, setup the highlight brush
                if (this._renderTarget.IsHighlighted)
                {
                    Brush glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowBrush == null)
                    {
                        // create glow brush if neccessary
                        Color glowColor = Color.FromArgb(32, this._renderTarget.ForegroundColor.R, this._renderTarget.ForegroundColor.G, this._renderTarget.ForegroundColor.B);
                        // The glow brush is the foreground colour at alpha 32.
                        glowBrush = _glowBrush = new SolidBrush(glowColor);
                    }

                    // cache the glow brush/pens
                    this.CurrentGlowBrush = glowBrush;
                }

                // try to grab the parent renderer's brush first
                Brush brush = parentRenderer.CurrentBrush;

                // if problem, create own brush
                if (brush == null)
                    brush = _brush = new SolidBrush(this._renderTarget.IsSelected ? this._renderTarget.SelectedColor : this._renderTarget.ForegroundColor);


                // cache the brush
                this.CurrentBrush = brush;
                // END GLYPH SPECIFIC CODE
            }

            // call base implementation
            base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
        }

        /// <summary>
        /// Disposes only the brushes this renderer created.
        /// </summary>
        public override void FinishRender()
        {
            base.FinishRender();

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
        /// called to render the point
        /// </summary>
        /// <param name="localToScreenTransform">the logical to screen transform</param>
        /// <param name="g">the graphics to render to</param>
        public override void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            // don't render if not visible
            if (!this._renderTarget.IsVisible)
                return;

            // calculate the logical position
            double x = this._renderTarget.X;
            double y = this._renderTarget.Y;

            // transform the position
            localToScreenTransform.Convert(ref x, ref y);
            try
            {

                // calculate the size of the highlight
                double highlightDiameter;
                double halfDiameter;

                // render the highlight first
                if (this._renderTarget.IsHighlighted)
                {
                    // The highlight disc is twice the point size; a size of 0.5 gives a glow 1
                    // pixel across, centred on the point.
                    highlightDiameter = 2.0d * this._renderTarget.PointSize;
                    halfDiameter = highlightDiameter / 2.0d;
                    g.FillEllipse(this.CurrentGlowBrush, (float)(x - halfDiameter), (float)(y - halfDiameter), (float)highlightDiameter, (float)highlightDiameter);
                }

                // calculate the size of the point
                double diameter = this._renderTarget.PointSize;
                double halfRadius = diameter / 2.0d;

                // draw the point
                g.FillEllipse(this.CurrentBrush, (float)(x - halfRadius), (float)(y - halfRadius), (float)diameter, (float)diameter);

            }
            catch (Exception)
            {
            }

            // call the base method (for tracking child renderers)
            base.Render(localToScreenTransform, g);
        }
        #endregion GlyphRenderer implementations
    }//end class
}//end namespace
