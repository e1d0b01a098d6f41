/*
 * Base for view modes that drag a control point while showing a preview of the curves. It owns the
 * drag state that subclasses fill in: the point copy and its label, the preview polylines, and the
 * preview profile with its curve source. During a drag, each mouse move snaps the position, moves
 * the point copy, rebuilds the previews from the preview curve source and updates the label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal abstract class ViewMode_WithPreview : ViewMode_WithSnapping<MotionProfileView>
    {
        /// <summary>
        /// Added to a real curve ID to get the ID of its preview curve and preview polyline.
        /// </summary>
        protected const uint PREVIEW_CURVE_ID_OFFSET = 1000u;

        protected CanvasObjectLabel _dragLabel;
        protected CanvasObjectControlPoint _dragObject;
        protected List<CanvasObjectPolyline> _dragPolylines = new List<CanvasObjectPolyline>();

        protected Curve _previewProfile;
        protected ICurveSource _previewCurveSource;

        protected ViewMode_WithPreview(CurveViewNavigator<MotionProfileView> nav, ComponentResourceKey cursorKey, MouseButton defaultTrackBtn, bool autoEnd)
            : base (nav, cursorKey, defaultTrackBtn, autoEnd)
        {
        }

        /// <summary>
        /// The pixel position is turned into root coordinates with ConvertBack before snapping, so
        /// snapping works in model space; the event is marked handled so the base mode does not
        /// also act on the move.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragObject != null)
            {
                ClearSnapInfo();

                var mousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = mousePos.X;
                double y = mousePos.Y;

                _view.Root.Transform.ConvertBack(ref x, ref y);
                Snap(ref x, ref y);
                _dragObject.MoveTo(x, y);

                UpdatePreviewPolylines();
                UpdateLabel();
                _view.Invalidate(false);
                e.Handled = true;

                return;
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Requires an active drag, since _dragObject and _dragLabel are used without a null check.
        /// The label is put 20 screen pixels to the right of the point: the position goes to screen
        /// space, is shifted, and goes back, so the gap stays the same at any zoom. The text shows
        /// the point through the label's transform with three decimals, e.g. 1.23456 shows as
        /// 1.235.
        /// </summary>
        protected void UpdateLabel()
        {
            if (_view != null)
            {
                double xReal, yReal, xScreen, yScreen;
                xScreen = xReal = _dragObject.X;
                yScreen = yReal = _dragObject.Y;

                _view.Root.Transform.Convert(ref xScreen, ref yScreen);
                xScreen += 20;
                _view.Root.Transform.ConvertBack(ref xScreen, ref yScreen);

                _dragLabel.Transform.ConvertBack(ref xReal, ref yReal);

                _dragLabel.Left = xScreen;
                _dragLabel.Top = yScreen;
                _dragLabel.Text = string.Format("X : {0}\r\nY : {1}", xReal.ToString("F3"), yReal.ToString("F3"));
                _dragLabel.BackgroundColor = _dragObject.ForegroundColor;
            }
        }

        protected void MakeTransparentPreview(ICanvasObject obj)
        {
            // Keeps the RGB values and sets alpha to 96 of 255, for this object and all its
            // descendants.
            obj.ForegroundColor = Color.FromArgb(96, obj.ForegroundColor.R, obj.ForegroundColor.G, obj.ForegroundColor.B);
            foreach (var child in obj.Children) 
                MakeTransparentPreview(child);
        }

        protected override bool IsPreviewObject(ICanvasObject root)
        {
            // Matches by reference against the preview polylines and the drag copy.
            return _dragPolylines.FirstOrDefault(d => d == root) != null || root == _dragObject;
        }

        /// <summary>
        /// Does nothing when there are no preview polylines (preview turned off) or no preview
        /// source. Each line is matched to the preview curve with the same ID and rebuilt with a
        /// Graphics object from the view, which is disposed afterwards. Lines with no matching
        /// curve are left unchanged.
        /// </summary>
        protected virtual void UpdatePreviewPolylines()
        {
            if (_dragPolylines.Any() && _previewCurveSource != null)
            {
                using (Graphics fakeGraphics = _view.RequestGraphics())
                {
                    foreach (CanvasObjectPolyline line in _dragPolylines)
                    {
                        var curve = _previewCurveSource.Curves.FirstOrDefault(c => c.Id == line.ID);
                        if (curve != null)
                            curve.BuildPolyline(line, null, _view.ViewSettings, fakeGraphics);
                    }
                }
            }
        }
    }
}
