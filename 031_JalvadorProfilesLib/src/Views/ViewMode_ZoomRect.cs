/*
 * A mouse mode that zooms to a dragged rectangle. While a zoom drag is active, mouse moves record
 * the pointer in pixels and repaint, and Render draws the rectangle from the anchor to that point.
 * When applied, EndTracking zooms the root viewport to that rectangle. The zoom state fields and
 * EndZooming come from the base zoom mode.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    public class ViewMode_ZoomRect<TView> : ViewMode_Zoom<TView> where TView : ICurvesView
    {
        public ViewMode_ZoomRect(CurveViewNavigator<TView> nav, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, ViewCursors.ZoomRect, defaultTrackBtn, autoEnd)
        {
            LMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomToRect;
            // This mode shows no hint for the right mouse button.
            RMBHint = null;
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (_isZooming)
            {
                // Marking the event handled and returning keeps the base mouse-move handling out
                // while a drag is active.
                _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                _view.Invalidate();
                e.Handled = true;
                return;
            }

            base.OnMouseMove(e);
        }

        protected override void EndTracking(bool apply)
        {
            if (_isZooming)
            {
                if (apply)
                {
                    _view.Root.Viewport.ZoomToRect(
                        _anchorPos.X, _anchorPos.Y,
                        _lastMousePos.X, _lastMousePos.Y);
                    _view.Invalidate();
                }
                // The zoom state ends whether the zoom was applied or cancelled, and before base
                // tracking ends.
                EndZooming();
            }

            base.EndTracking(apply);
        }

        public override void Render(Logic.ICoordTransform transform, System.Drawing.Graphics g)
        {
            // Render zoom rectangle
            if (_isZooming)
            {
                // Min and Abs make a drag in any direction work. Example: anchor (100, 50) to
                // mouse (40, 80) gives x 40, y 50, width 60, height 30.
                int x1 = (int)Math.Min(_anchorPos.X, _lastMousePos.X);
                int y1 = (int)Math.Min(_anchorPos.Y, _lastMousePos.Y);
                int w = (int)Math.Abs(_lastMousePos.X - _anchorPos.X);
                int h = (int)Math.Abs(_lastMousePos.Y - _anchorPos.Y);
                using (Brush b = new SolidBrush(System.Drawing.Color.DarkBlue))
                using (var p = new Pen(b) )
                {
                    g.DrawRectangle(p, x1, y1, w, h);
                    
                }

                // Alpha 128 makes the light blue fill about half transparent, so the plot shows
                // through. The fill is drawn after the outline.
                var br = new SolidBrush(System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightBlue.R, System.Drawing.Color.LightBlue.G, System.Drawing.Color.LightBlue.B));
                try
                {
                    g.FillRectangle(br, x1, y1, w, h);
                }
                finally
                {
                    br.Dispose();
                }
            }

            base.Render(transform, g);
        } // Render

    }
}
