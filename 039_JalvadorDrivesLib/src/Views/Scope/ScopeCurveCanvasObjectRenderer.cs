/*
 * Renders a ScopeCurveCanvasObject as a polyline through its curve's points, with optional dots at
 * each point and a glow disk over the point last hit by the mouse. BeginRender picks the pen,
 * brush and glow brush, preferring the parent renderer's and creating its own only when those are
 * missing; FinishRender disposes just the ones it created. Render then enumerates the curve's
 * points through a reused PointRenderer, which converts each point to screen coordinates and joins
 * it to the previous one.
 */
using System;
using System.Drawing;
using Jalvador.DrivesLib.Properties;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.DrivesLib.Views.Scope
{
    internal class ScopeCurveCanvasObjectRenderer : RendererBase<ScopeCurveCanvasObject>
    {
        #region Private Fields
        /// <summary>
        /// These three are set only when this renderer created the object, so FinishRender never
        /// disposes the parent's pen or brushes.
        /// </summary>
        private Brush _glowBrush;
        private Brush _brush;
        private Pen _pen;
        private const float LINE_WIDTH = 3.0f;
        #endregion

        #region Constructors
        public ScopeCurveCanvasObjectRenderer(ScopeCurveCanvasObject target)
            : base(target)
        {
        }
        #endregion

        #region ICanvasObjectRenderer Implementation
        private PointRenderer _pointRenderer;

		public override void BeginRender(ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
		{
            // Pens are chosen on the first pass only. Without a parent pen, a 3-wide pen is built
            // from the parent brush or, failing that, from a new solid brush in the selected or
            // foreground colour. A glow brush is prepared only while highlighted, using alpha 64
            // over the foreground colour.
            if (firstPass && _renderTarget.IsVisible)
            {
                // We presume the expectation is that the parent namely the curves view can set these attributes
                // but we should be prepared ourselves for if it doesn't use lines/polygons the line will not be rendered
                Pen pen = parentRenderer.CurrentPen;
                Brush brush = parentRenderer.CurrentBrush;
                if (pen == null)
                {
                    if (brush == null)
                    {
                        _brush = brush = new SolidBrush(_renderTarget.IsSelected ? _renderTarget.SelectedColor : _renderTarget.ForegroundColor);
                    }
                    _pen = pen = new Pen(brush, LINE_WIDTH);
                }

                CurrentBrush = brush;
                CurrentPen = pen;

                if (_renderTarget.IsHighlighted)
                {	
                    Brush glowBrush = parentRenderer.CurrentGlowBrush;
                    if (glowBrush == null)
                    {
                        Color glow = Color.FromArgb(64, _renderTarget.ForegroundColor.R, _renderTarget.ForegroundColor.G, _renderTarget.ForegroundColor.B);
                        _glowBrush = glowBrush = new SolidBrush(glow);
                    }
                    CurrentGlowBrush = glowBrush;
                }
            }

            base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
        }

        /// <summary>
        /// Disposes and clears only the objects created in BeginRender, so the next first pass
        /// builds fresh ones with the current colours.
        /// </summary>
        public override void FinishRender()
        {
            base.FinishRender();

            if (_glowBrush != null)
            {
                _glowBrush.Dispose();
                _glowBrush = null;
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

        /// <summary>
        /// One PointRenderer is kept across frames. isFirstPoint is reset so a new polyline does
        /// not join the previous frame's last point, and the pen, brush, transforms and Graphics
        /// are refreshed each time.
        /// </summary>
        public override void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            if (_renderTarget.IsVisible)
            {
                // Performance optimizations
                //
                if (_pointRenderer == null)
                    _pointRenderer = new PointRenderer();

                _pointRenderer.isFirstPoint = true;
                _pointRenderer.logicalToNormalizedTransform = _renderTarget.Transform;
                _pointRenderer.localToScreenTransform = localToScreenTransform;
                _pointRenderer.g = g;
                _pointRenderer.CurrentPen = this.CurrentPen;
                _pointRenderer.CurrentBrush = this.CurrentBrush;
                // Dots at every point follow the scope DrawPoints setting.
                _pointRenderer.renderBigPoint = ElbeNor_ScopeSettings.Default.DrawPoints;

                if (_renderTarget.Curve != null)
                {
                    this._renderTarget.Curve.EnumPoints(_pointRenderer.DoRenderPoints, false);
                }
                
                // Are we hovering over a point to display its value
                //
                if (this._renderTarget.IsHighlighted)
                {
                    // The glow needs both cached hit coordinates from HitTest and one of the two
                    // scope display settings; it is mapped through the same two transforms as the
                    // polyline.
                    if (_renderTarget.LastHitX.HasValue)
                    {
                        if (_renderTarget.LastHitY.HasValue)
                        {
                            if (ElbeNor_ScopeSettings.Default.DrawPoints || ElbeNor_ScopeSettings.Default.ShowValues)
                            {
                                double hx = _renderTarget.LastHitX.Value;
                                double hy = _renderTarget.LastHitY.Value;

                                _renderTarget.Transform.Convert(ref hx, ref hy);
                                localToScreenTransform.Convert(ref hx, ref hy);

                                // 24/2 is integer division, giving a 12 pixel radius and a 24
                                // pixel disk; the glow is only filled, since no pen is passed.
                                double pointRadius = 24/2;
                                PointRenderer.DrawPoint(g, CurrentGlowBrush, null, hx, hy, pointRadius);
                            }
                        }
                    }
                }

                base.Render(localToScreenTransform, g);
            }
        }

        class PointRenderer
        {
            public Graphics g;
            public ICoordTransform logicalToNormalizedTransform;
            public ICoordTransform localToScreenTransform;
            public bool isFirstPoint;
            public Pen CurrentPen;
            public Brush CurrentBrush;
            public bool renderBigPoint;

            double start_x;
            double start_y;

            /// <summary>
            /// Converts the point to screen space, draws a segment from the previous screen point
            /// when one exists, and optionally a dot. A drawing exception is caught per point, so
            /// the rest of the curve is still drawn. The screen point is saved as the start of the
            /// next segment, and returning true keeps enumeration going.
            /// </summary>
            public bool DoRenderPoints(double x, double y, bool isControlPoint)
            {
                // Get point in normalized coord space
                //
                this.logicalToNormalizedTransform.Convert(ref x, ref y);

                // Draw line segment if not first
                //
                double sx = x;
                double sy = y;
                this.localToScreenTransform.Convert(ref sx, ref sy);

                if (!isFirstPoint)
                {
                    try
                    {
                        this.g.DrawLine(this.CurrentPen, (float)start_x, (float)start_y, (float)sx, (float)sy);

                        if (renderBigPoint)
                            this.DrawPoint(this.g, sx, sy);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                    if (renderBigPoint)
                    {
                        try
                        {
                            this.DrawPoint(this.g, sx, sy);
                        }
                        catch (Exception)
                        {
                        }
                    }

                // Save point for next iteration
                //
                isFirstPoint = false;
                start_x = sx;
                start_y = sy;

                // Continue enumerating
                //
                return true;
            }

            void DrawPoint(Graphics g, double x, double y)
            {
                // Integer 6/2 gives radius 3: a 6 pixel dot filled and outlined with the curve's
                // brush and pen.
                double pointRadius = 6/2;
                PointRenderer.DrawPoint(g, this.CurrentBrush, this.CurrentPen, x, y, pointRadius);
            }

            /// <summary>
            /// Fills, then outlines, a circle of the given radius centred on x, y; either step is
            /// skipped when its brush or pen is null.
            /// </summary>
            public static void DrawPoint(Graphics g, Brush brush, Pen pen, double x, double y, double radius)
            {
                if (brush != null)
                    g.FillEllipse(brush, (float)(x-radius), (float)(y-radius), (float)radius*2, (float)radius*2);

                if (pen != null)
                    g.DrawEllipse(pen, (float)(x-radius), (float)(y-radius), (float)radius*2, (float)radius*2);
            }
        }
        #endregion
    }
}
