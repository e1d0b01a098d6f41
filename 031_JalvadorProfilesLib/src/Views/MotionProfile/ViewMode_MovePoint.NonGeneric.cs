/*
 * Drags one control point of a motion profile and shows the result live before it is applied. When
 * a drag starts, the profile is copied into a preview curve. A non-hit-testable copy of the point,
 * with a coordinate label, is added to the canvas. If preview is on, each real curve is hidden and
 * a preview polyline is added in its place. Mouse moves, handled in ViewMode_WithPreview, move the
 * copy and rebuild the previews. Ending the drag removes the preview objects, shows the curves
 * again and, unless cancelled, moves the real point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal class ViewMode_MovePoint : ViewMode_WithPreview
    {
        public static readonly ComponentResourceKey MoveCursorResourceKey = new ComponentResourceKey(typeof(ViewMode_MovePoint), "Hand");

        protected CanvasObjectControlPoint _pickObject;

        public ViewMode_MovePoint(CurveViewNavigator<MotionProfileView> nav, MouseButton defaultTrackBtn)
            : base(nav, MoveCursorResourceKey, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrMovePoint;
        }

        /// <summary>
        /// Starts dragging at once with AutoEnd set, so the mode ends itself when that drag ends.
        /// </summary>
        public ViewMode_MovePoint(CurveViewNavigator<MotionProfileView> nav, MouseButton defaultTrackBtn, CanvasObjectControlPoint selectedPoint)
            : base(nav, MoveCursorResourceKey, defaultTrackBtn, true)
        {
            LMBHint = Localizable.StrMovePoint;
            BeginDrag(selectedPoint);
        }

        /// <summary>
        /// A drag started by the constructor is already active here; otherwise the anchor position
        /// must hit a control point, and if neither holds the base tracking behavior runs.
        /// </summary>
        protected override bool StartTracking()
        {
            if (_dragObject != null || BeginDrag(_anchorPos))
            {
                _isTrackingMouse = true;
                return true;
            }
            else
                return base.StartTracking();
        }

        protected override void EndTracking(bool apply)
        {
            // A true apply commits the move, anything else cancels it; the view is redrawn only if
            // a drag was actually active.
            if (EndDrag(!apply)) _view.Invalidate(false);
            base.EndTracking(apply);
        }

        /// <summary>
        /// The point's position in the profile's control point list is used to find the matching
        /// point in the copied preview profile, so the drag copy is bound to the preview rather
        /// than the real model. A point not found in the list (index -1) starts no drag.
        /// </summary>
        private bool BeginDrag(CanvasObjectControlPoint controlPoint)
        {
            if (controlPoint != null && controlPoint.ControlPoint != null && _view.Profile.Interpolator.ControlPoints != null)
            {
                int index = _view.Profile.Interpolator.ControlPoints.ToList().IndexOf(controlPoint.ControlPoint);
                if (index != -1)
                {
                    _pickObject = controlPoint;
                    _previewProfile = CurveFactory.CreateSector(_view.Profile.ProfileClass.ToString(), _view.Profile.Container);
                    _view.Profile.CopyTo(_previewProfile);
                    // Curve IDs in this source are shifted by PREVIEW_CURVE_ID_OFFSET; the preview
                    // polylines below use the same shift so UpdatePreviewPolylines can pair them
                    // by ID.
                    _previewCurveSource = _view.CreateCurvesSource(null, _previewProfile, PREVIEW_CURVE_ID_OFFSET);
                    var previewPoint = _previewProfile.Interpolator.ControlPoints.ElementAt(index);

                    _dragObject = new CanvasObjectControlPoint(controlPoint.X, controlPoint.Y, previewPoint, _pickObject.SourceElement, 
                        _pickObject.IsXLocked, _pickObject.IsYLocked, null, _pickObject.Transform, _view.ViewSettings);

                    // Not hit-testable, so hit tests made while dragging do not land on the
                    // dragged copy itself.
                    _dragObject.IsHitTestVisible = false;
                    _dragObject.ForegroundColor = controlPoint.ForegroundColor;
                    _dragObject.SelectedColor = controlPoint.SelectedColor;
                    _dragObject.IsSelected = true;

                    _dragLabel = new CanvasObjectLabel(0, 0, string.Empty, string.Empty, _pickObject.Transform, _view.ViewSettings);
                    _dragObject.AddChild(_dragLabel);
                    _view.Root.AddChild(_dragObject);

                    if (ViewSettings.Default.PreviewMoveEnabled)
                    {
                        foreach (var curve in _view.CurvesSource.Curves)
                        {
                            // For example, curve 3 gets preview polyline 1003, and the real curve
                            // object 3 is hidden until EndDrag restores it.
                            var previewLine = new CanvasObjectPolyline(curve.Id + PREVIEW_CURVE_ID_OFFSET, curve.DisplayColorName, curve.CoordTransform, _view.ViewSettings);
                            previewLine.IsHitTestVisible = false;
                            previewLine.IsVisible = curve.IsVisible;
                            _dragPolylines.Add(previewLine);
                            _view.Root.AddChild(previewLine);
                            var obj = _view.Root.FindChild(curve.Id);
                            if (obj != null) obj.IsVisible = false;
                        }
                    }

                    UpdatePreviewPolylines();
                    UpdateLabel();
                    return true;
                }
            }
            return false;
        }

        private bool BeginDrag(Point point)
        {
            if (_dragObject != null)
                return false;

            EndDrag(true);
            double x, y;
            // The polyline hit test returns the control point object itself, so this cast succeeds
            // for point hits; a hit on anything else gives null and BeginDrag returns false.
            CanvasObjectControlPoint controlPoint = _view.Root.HitTest(_view.Root.Transform, point.X, point.Y, out x, out y) as CanvasObjectControlPoint;
            return BeginDrag(controlPoint);
        }

        private bool EndDrag(bool cancel)
        {
            if (_dragObject != null)
            {
                try
                {
                    ClearSnapInfo();
                    foreach (var line in _dragPolylines)
                        _view.Root.RemoveChild(line);
                    _dragPolylines.Clear();

                    // Events are suppressed and the edit is scoped while the real point moves, so
                    // the model gets one edit for the whole drag.
                    if (!cancel)
                    {
                        using (_view.Profile.SuppressEvents(true))
                        using (new EditableObjectScopeHelper(_view.Profile))
                            _pickObject.MoveTo(_dragObject.X, _dragObject.Y);
                    }
                    // Visibility is restored from each curve's own IsVisible flag, not simply set
                    // to true.
                    foreach (var curve in _view.CurvesSource.Curves)
                    {
                        var obj = _view.Root.FindChild(curve.Id);
                        if (obj != null) obj.IsVisible = curve.IsVisible;
                    }
                }
                finally
                {
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = _pickObject = null;
                    _dragLabel = null;
                    _previewProfile = null;
                    _previewCurveSource = null;
                }

                if (AutoEnd) End(false);
                return true;
            }
            return false;
        }
    }
}
