/*
 * Drags an existing control point on a preview copy of its profile, then writes the final position
 * to the real profile. BeginDrag finds the point's index in the real interpolator, copies the
 * profile and wraps the point at that index in the copy in a selected, non-hit-testable drag
 * marker, adding preview polylines that hide the real curves if enabled. EndDrag removes the
 * preview objects, on apply moves the original marker to the drag marker's position inside a
 * suppressed-events edit scope, restores curve visibility and clears preview state. The
 * three-argument constructor starts dragging at once; otherwise the drag begins when tracking
 * starts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal class ViewMode_MovePoint<TView> : ViewMode_WithPreview<TView> where TView : ICurvesView
    {
        #region Fields

        public static readonly ComponentResourceKey MoveCursorResourceKey = new ComponentResourceKey(typeof(ViewMode_MovePoint<TView>), "Hand");
        /// <summary>
        /// The marker on the real curve that was picked; calling MoveTo on it is what commits the
        /// drag.
        /// </summary>
        protected CanvasObjectControlPoint _pickObject;
        #endregion

        #region Constructors

        public ViewMode_MovePoint(CurveViewNavigator<TView> nav, MouseButton defaultTrackBtn)
            : base(nav, MoveCursorResourceKey, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrMovePoint;
        }

        /// <summary>
        /// Starts dragging selectedPoint during construction; if that fails, _dragObject stays null
        /// and StartTracking tries again by hit-testing at the anchor.
        /// </summary>
        public ViewMode_MovePoint(CurveViewNavigator<TView> nav, MouseButton defaultTrackBtn, CanvasObjectControlPoint selectedPoint)
            : base(nav, MoveCursorResourceKey, defaultTrackBtn, true)
        {
            LMBHint = Localizable.StrMovePoint;
            BeginDrag(selectedPoint);
        }
        #endregion

        #region Base Overrides

        protected override bool StartTracking()
        {
            // A drag prepared by the constructor, or a control point hit at the anchor position,
            // starts tracking; otherwise the base decides.
            if (_dragObject != null || BeginDrag(_anchorPos))
            {
                _isTrackingMouse = true;
                return true;
            }
            return base.StartTracking();
        }

        protected override void EndTracking(bool apply)
        {
            // EndDrag takes a cancel flag, the inverse of apply; the view is redrawn only if a
            // drag was actually ended.
            if (EndDrag(!apply))
                _view.Invalidate();
            base.EndTracking(apply);
        }
        #endregion

        #region Private methods

        private bool BeginDrag(CanvasObjectControlPoint controlPoint)
        {
            if (controlPoint != null && controlPoint.ControlPoint != null && controlPoint.Profile != null &&
                controlPoint.Profile.Interpolator.ControlPoints != null)
            {
                // The index links the real point to its copy: the copy's point at the same index
                // is taken as the counterpart, and the count check skips copies with fewer control
                // points.
                var index = controlPoint.Profile.Interpolator.ControlPoints.ToList().IndexOf(controlPoint.ControlPoint);
                if (index != -1)
                {
                    _pickObject = controlPoint;
                    _previewProfile = Factories.CurveFactory.CreateSector(controlPoint.Profile.ProfileClass.ToString(), controlPoint.Profile.Container);
                    controlPoint.Profile.CopyTo(_previewProfile);
                    if (index < _previewProfile.Interpolator.ControlPoints.Count())
                    {
                        _previewCurveSource = _view.CreateCurvesSource(null, new[] { _previewProfile }, PREVIEW_CURVE_ID_OFFSET);

                        ProfileControlPoint point = _previewProfile.Interpolator.ControlPoints.ElementAt(index);

                        // The drag marker starts at the picked marker's X and Y and takes its
                        // point model, lock flags, transform and colours, but points at the
                        // preview copy's control point.
                        _dragObject = new CanvasObjectControlPoint(controlPoint.X, controlPoint.Y, point, _pickObject.SourceElement,
                            _pickObject.IsXLocked, _pickObject.IsYLocked, null, _pickObject.Transform, _view.ViewSettings, _previewProfile);
                        _dragObject.IsHitTestVisible = false;
                        _dragObject.ForegroundColor = controlPoint.ForegroundColor;
                        _dragObject.SelectedColor = controlPoint.SelectedColor;
                        _dragObject.IsSelected = true;

                        _dragLabel = new CanvasObjectLabel(0, 0, string.Empty, string.Empty, _pickObject.Transform, _view.ViewSettings);
                        _dragObject.AddChild(_dragLabel);

                        _view.Root.AddChild(_dragObject);

                        // As in line insertion, each real curve gets a preview polyline under the
                        // offset id and its real object is hidden until EndDrag.
                        if (ViewSettings.Default.PreviewMoveEnabled)
                        {
                            foreach (ICurve curve in _view.CurvesSource.Curves)
                            {
                                var polyline = new CanvasObjectPolyline(curve.Id + PREVIEW_CURVE_ID_OFFSET, curve.DisplayColorName, curve.CoordTransform, _view.ViewSettings);
                                polyline.IsHitTestVisible = false;
                                polyline.IsVisible = curve.IsVisible;
                                _dragPolylines.Add(polyline);
                                _view.Root.AddChild(polyline);
                                ICanvasObject obj = _view.Root.FindChild(curve.Id);
                                if (obj != null)
                                    obj.IsVisible = false;
                            }
                        }
                        UpdatePreviewPolylines();
                        UpdateLabel();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false if a drag is already active or if the hit is not a control point, since
        /// the as-cast then yields null and BeginDrag rejects it.
        /// </summary>
        private bool BeginDrag(Point point)
        {
            if (_dragObject != null)
                return false;
            EndDrag(true);
            double x, y;
            return (BeginDrag(_view.Root.HitTest(_view.Root.Transform, point.X, point.Y, out x, out y) as CanvasObjectControlPoint));
        }

        private bool EndDrag(bool cancel)
        {
            if (_dragObject != null)
            {
                try
                {
                    ClearSnapInfo();
                    foreach (CanvasObjectPolyline p in _dragPolylines)
                    {
                        _view.Root.RemoveChild(p);
                    }
                    _dragPolylines.Clear();

                    if (!cancel)
                    {
                        // Only on apply is the real profile changed, using the drag marker's final
                        // X and Y.
                        using (_pickObject.Profile.SuppressEvents())
                        {
                            using (new EditableObjectScopeHelper(_pickObject.Profile))
                            {
                                _pickObject.MoveTo(_dragObject.X, _dragObject.Y);
                            }
                        }
                    }
                    foreach (ICurve curve in _view.CurvesSource.Curves)
                    {
                        ICanvasObject o = _view.Root.FindChild(curve.Id);
                        if (o != null)
                            o.IsVisible = curve.IsVisible;
                    }
                }
                finally
                {
                    // Cleanup runs in finally, so the drag marker and preview state are removed
                    // even when the commit throws.
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = _pickObject = null;
                    _dragLabel = null;
                    _previewProfile = null;
                    _previewCurveSource = null;
                }
                // With AutoEnd set, the mode ends itself after each drag, whether applied or
                // cancelled.
                if (AutoEnd)
                    End(false);
                return true;
            }
            return false;
        }

        #endregion
    }
}
