/*
 * Mode that zooms to a rectangle dragged with the tracking button. While zooming, mouse moves only
 * record the current corner and redraw, and Render draws the rectangle between _anchorPos and that
 * corner. Ending the tracking with apply zooms the viewport to the rectangle; ending it without
 * apply drops it. It reuses ViewMode_Zoom's flag and begin and end steps but replaces its move
 * handler, so the stepwise zoom never runs.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_ZoomRect : ViewMode_Zoom
    {
        public ViewMode_ZoomRect(CamGenViewNavigator nav, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, ViewCursors.ZoomRect, defaultTrackBtn, autoEnd)
        {
            LMBHint = Localizable.StrZoomToRect;
            RMBHint = null;
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (_isZooming)
            {
                _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                _view.Invalidate();
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        /// <summary>
        /// The viewport zooms before EndZooming clears the flag. The cancel key in ViewMode_Base
        /// calls EndTracking(false), so Escape leaves the view unchanged.
        /// </summary>
        protected override void EndTracking(bool apply)
        {
            if (_isZooming)
            {
                if (apply)
                {
                    _view.Root.Viewport.ZoomToRect(_anchorPos.X, _anchorPos.Y, _lastMousePos.X, _lastMousePos.Y);
                    _view.Invalidate();
                }

                EndZooming();
            }
            base.EndTracking(apply);
        }

        /// <summary>
        /// The corners are normalised and cast to int, which truncates fractions, e.g. anchor
        /// (50,40) and mouse (20,90) give x=20, y=40, w=30, h=50. The outline is dark blue and the
        /// fill light blue at alpha 128; the corners are drawn as given, and the transform argument
        /// goes unused here.
        /// </summary>
        public override void Render(ICoordTransform transform, Graphics g)
        {
            if (_isZooming)
            {
                int x = (int)System.Math.Min(_anchorPos.X, _lastMousePos.X);
                int y = (int)System.Math.Min(_anchorPos.Y, _lastMousePos.Y);
                int w = (int)System.Math.Abs(_lastMousePos.X - _anchorPos.X);
                int h = (int)System.Math.Abs(_lastMousePos.Y - _anchorPos.Y);

                using (var brush = new SolidBrush(Color.DarkBlue))
                using (var pen = new Pen(brush))
                {
                    g.DrawRectangle(pen, x, y, w, h);
                }

                using (Brush b = new SolidBrush(Color.FromArgb(128, Color.LightBlue.R, Color.LightBlue.G, Color.LightBlue.B)))
                {
                    g.FillRectangle(b, x, y, w, h);
                }

            }

            base.Render(transform, g);
        }
    }
}
