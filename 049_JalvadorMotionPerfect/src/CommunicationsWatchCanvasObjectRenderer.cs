/*
 * Draws a communications-watch curve as a connected polyline on a GDI+ canvas. BeginRender settles
 * the pen and brush on the first pass, taking the parent renderer's or building a 3-wide pen in
 * the target's foreground colour. Render then reconfigures one reusable PointRenderer and lets the
 * curve enumerate its points into it, each point being converted to screen space and joined to the
 * previous one.
 */
using System;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.MotionPerfect
{
  // =========================================================================
  internal class CommunicationsWatchCanvasObjectRenderer : RendererBase<CommunicationsWatchCurveCanvasObject>
  {
    private Brush _brush;
    private Pen _pen;

    private const float LINE_WIDTH = 3f;

    private PointRenderer _pointRenderer;

    public CommunicationsWatchCanvasObjectRenderer(CommunicationsWatchCurveCanvasObject target) : base(target)
    {
    }

    // ---------------------------------------------------------------------
    public override void BeginRender(ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
    {
      if (firstPass)
      {
        if (_renderTarget.IsVisible)
        {
          var pen = parentRenderer.CurrentPen;
          var brush = parentRenderer.CurrentBrush;

          // With no parent pen, one is built from the parent's brush or, failing that, from a new
          // solid brush in the target colour; both are kept in the fields.
          if (pen == null)
          {
            if (brush == null)
              _brush = brush = new SolidBrush(_renderTarget.ForegroundColor);

            _pen = pen = new Pen(brush, LINE_WIDTH);
          }
          CurrentBrush = brush;
          CurrentPen = pen;
        }
      }

      base.BeginRender(parentRenderer, localToScreenTransform, g, firstPass);
    }

    // ---------------------------------------------------------------------
    public override void Render(ICoordTransform localToScreenTransform, Graphics g)
    {
      if (_renderTarget.IsVisible)
      {
        if (_pointRenderer == null) _pointRenderer = new PointRenderer();
        // Reset every frame so this pass starts a new line instead of joining the last point of
        // the previous pass.
        _pointRenderer.isFirstPoint = true;
        _pointRenderer.logicalToNormalizedTransform = _renderTarget.Transform;
        _pointRenderer.localToScreenTransform = localToScreenTransform;
        _pointRenderer.g = g;
        _pointRenderer.CurrentPen = CurrentPen;
        _pointRenderer.CurrentBrush = CurrentBrush;
        _pointRenderer.renderBigPoint = false;

        if (_renderTarget.Curve is CommunicationsWatchCurve curve)
        {
          curve.EnumPoints(_pointRenderer.DoRenderPoints, false);
        }

        base.Render(localToScreenTransform, g);
      }
    }

    #region Implementation
    private class PointRenderer
    {
      public Graphics g;
      public ICoordTransform logicalToNormalizedTransform;
      public ICoordTransform localToScreenTransform;
      public bool isFirstPoint;

      public Pen CurrentPen;
      public Brush CurrentBrush;
      public bool renderBigPoint;

      private double start_x;
      private double start_y;

      public PointRenderer()
      {
      }

      public bool DoRenderPoints(double x, double y, bool isControlPoint)
      {
        // The curve's transform maps logical to normalised coordinates, then the view transform
        // maps those to screen pixels.
        logicalToNormalizedTransform.Convert(ref x, ref y);	// logical to norm

        double screen_x = x;
        double screen_y = y;
        localToScreenTransform.Convert(ref screen_x, ref screen_y);	// norm to screen

        // Each point after the first draws a segment from the previous screen position; the curve
        // skips null samples, so segments bridge gaps.
        if (isFirstPoint == false)
        {
          // Drawing exceptions are swallowed so one failed segment does not stop the rest of the
          // curve.
          try
          {
            g.DrawLine(CurrentPen, (float)start_x, (float)start_y, (float)screen_x, (float)screen_y);

            if (renderBigPoint)
              DrawPoint(g, screen_x, screen_y);
          }
          catch (Exception)
          {
          }
        }
        else
        {
          if (renderBigPoint)
          {
            try
            {
              DrawPoint(g, screen_x, screen_y);
            }
            catch (Exception)
            {
            }
          }
        }

        isFirstPoint = false;
        start_x = screen_x;
        start_y = screen_y;

        // The curve's EnumPoints ignores this returned value.
        return true;
      }

      /// <summary>
      /// Fills then outlines the circle whose bounding box starts at x-radius, y-radius with side
      /// 2*radius; x=10, radius=2 gives a box from 8, 4 wide. A null brush or pen skips its step.
      /// </summary>
      public static void DrawPoint(Graphics g, Brush brush, Pen pen,
        double x, double y, double radius)
      {
        if (brush != null)
        {
          g.FillEllipse(brush, (float)(x - radius), (float)(y - radius), 2.0f * (float)radius, 2.0f * (float)radius);
        }

        if (pen != null)
        {
          g.DrawEllipse(pen, (float)(x - radius), (float)(y - radius), 2.0f * (float)radius, 2.0f * (float)radius);
        }
      }

      private void DrawPoint(Graphics g, double x, double y)
      {
        double radius = 0 / 2.0;

        DrawPoint(g, CurrentBrush, CurrentPen, x, y, radius);
      }
    }
    #endregion
  }
}
