/*
 * Base for viewer modes that drag a control point with a preview. While _dragObject is set, each
 * mouse move converts the pointer from pixels to curve coordinates, snaps it, moves the point,
 * rebuilds the preview polylines from _previewCurveSource and refreshes a coordinate label beside
 * it. With no drag object, moves go to the snapping base class. IsPreviewObject lets that base
 * tell the preview objects apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal abstract class ViewMode_WithPreview<TView> : ViewMode_WithSnapping<TView> where TView : ICurvesView
    {
        protected const uint PREVIEW_CURVE_ID_OFFSET = 1000u;

        protected CanvasObjectLabel _dragLabel;
        protected CanvasObjectControlPoint _dragObject;
        protected Models.Curve _previewProfile;
        protected ICurveSource _previewCurveSource;
        protected List<CanvasObjectPolyline> _dragPolylines = new List<CanvasObjectPolyline>();

        protected ViewMode_WithPreview(CurveViewNavigator<TView> nav, ComponentResourceKey cursorKey, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorKey, defaultTrackBtn, autoEnd)
        {
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragObject != null)
            {
                // Snap info from the previous move is cleared before the new position is snapped.
                ClearSnapInfo();

                var position = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = position.X;
                double y = position.Y;
                // The pixel position is converted to curve coordinates before snapping, so
                // snapping works in curve units.
                _view.Root.Transform.ConvertBack(ref x, ref y);
                Snap(ref x, ref y);

                _dragObject.MoveTo(x, y);
                UpdatePreviewPolylines();
                UpdateLabel();

                _view.Invalidate(false);
                // Marking the event handled and returning keeps the base mode's own move handling
                // from running during a drag.
                e.Handled = true;
                return;
            }

            base.OnMouseMove(e);
        }

        protected void UpdateLabel()
        {
            if (_view != null)
            {
                double x, y, labelX, labelY;
                x = labelX = _dragObject.X;
                y = labelY = _dragObject.Y;

                _view.Root.Transform.Convert(ref labelX, ref labelY);
                // Places the label 20 pixels right of the point by converting to pixels, shifting,
                // and converting back; a point at pixel (100, 50) puts the label at pixel (120,
                // 50).
                labelX += 20;
                _view.Root.Transform.ConvertBack(ref labelX, ref labelY);

                // The text values pass through the label's own transform rather than the view's.
                _dragLabel.Transform.ConvertBack(ref x, ref y);

                _dragLabel.Left = labelX;
                _dragLabel.Top = labelY;
                // Magnitudes above 1 show 4 decimals, others 10: 2.5 shows as 2.5000 and 0.001 as
                // 0.0010000000; exactly 1 gets 10 decimals because the test is strict.
                _dragLabel.Text = string.Format("X : {0}\r\nY : {1}",
                    x.ToString(Math.Abs(x) > 1 ? "F4" : "F10"),
                    y.ToString(Math.Abs(y) > 1 ? "F4" : "F10"));
                _dragLabel.BackgroundColor = _dragObject.ForegroundColor;
            }
        }

        protected void MakeTransparentPreview(ICanvasObject obj)
        {
            // Keeps RGB, sets alpha to 96, then recurses so every child is faded too.
            obj.ForegroundColor = System.Drawing.Color.FromArgb(96, obj.ForegroundColor.R, obj.ForegroundColor.G, obj.ForegroundColor.B);

            foreach (ICanvasObject child in obj.Children)
            {
                MakeTransparentPreview(child);
            }
        }

        protected override bool IsPreviewObject(ICanvasObject root)
        {
            // Compares by reference, so only these exact polyline and control-point instances
            // count as preview objects.
            return _dragPolylines.FirstOrDefault(d => (object)d == (object)root) != null || (object)root == (object)_dragObject;
        }

        protected virtual void UpdatePreviewPolylines()
        {
            // Does nothing without polylines or a preview source. Each polyline is rebuilt from
            // the preview curve whose Id equals its ID; polylines with no matching curve are left
            // unchanged, and the graphics object is disposed after the loop.
            if (_dragPolylines.Any() && _previewCurveSource != null)
            {
                using (var graphics = _view.RequestGraphics())
                {
                    foreach (var polyline in _dragPolylines)
                    {
                        var curve = _previewCurveSource.Curves.FirstOrDefault(c => c.Id == polyline.ID);
                        if (curve != null)
                            curve.BuildPolyline(polyline, null, _view.ViewSettings, graphics);
                    }
                }
            }
        }
    }
}
