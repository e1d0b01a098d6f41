/*
 * Lets the user drag an existing control point to a new place. A drag starts either from the
 * constructor with a given point, which sets autoEnd so that the mode ends after one drag, or from
 * StartTracking when a control point is hit at the anchor position. BeginDrag copies the profile
 * into a preview sector and makes a drag object on the matching point of the copy. The inherited
 * OnMouseMove then moves that drag object with snapping and redraws the preview. EndTracking calls
 * EndDrag, which on apply moves the real point to the drag object's final place, restores the main
 * curves and clears all drag state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.MathLib;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering {
    /// <summary>
    /// View mode that allows for moving of control points.
    /// </summary>
    internal class ViewMode_MovePoint : ViewMode_WithPreview {
        public const string MOVE_CURSOR_NAME = "Hand";

        /// <summary>
        /// The canvas point of the real profile that is being moved; it is null when no drag is
        /// running.
        /// </summary>
        protected CanvasObjectControlPoint _pickObject;

        public ViewMode_MovePoint(CamGenViewNavigator nav, System.Windows.Input.MouseButton defaultTrackBtn)
            : base(nav, MOVE_CURSOR_NAME, defaultTrackBtn, false) {
            LMBHint = Properties.Localizable.StrMovePoint;
        }

        /// <summary>
        /// The drag begins at once on the given point; if BeginDrag refuses it, no drag object
        /// exists and the mode waits for a press like the other constructor.
        /// </summary>
        public ViewMode_MovePoint(CamGenViewNavigator nav, System.Windows.Input.MouseButton defaultTrackBtn, CanvasObjectControlPoint selectedPoint)
            : base(nav, MOVE_CURSOR_NAME, defaultTrackBtn, true) {
            LMBHint = Properties.Localizable.StrMovePoint;
            BeginDrag(selectedPoint);
        }

        protected override bool StartTracking() {
            // A drag object already made by the constructor counts as a started drag; otherwise
            // the point under the anchor position is tried, and only when neither applies does the
            // inherited tracking run.
            if ((_dragObject != null) || (BeginDrag(_anchorPos))) {
                _isTrackingMouse = true;
                return true;
            }

            return base.StartTracking();
        }

        protected override void EndTracking(bool apply) {
            // EndDrag takes a cancel flag, so apply is inverted; the view is repainted only if a
            // drag was actually ended.
            if (EndDrag(!apply)) {
                _view.Invalidate();
            }

            base.EndTracking(apply);
        }

        /// <summary>
        /// The point must be in the real manager's list; its index there picks the matching point
        /// in the copy. For example, index 3 gives ElementAt(3) of the preview sector, while -1, or
        /// a null point or list, returns false with nothing created.
        /// </summary>
        private bool BeginDrag(CanvasObjectControlPoint controlPoint) {
            if ((controlPoint != null) && (controlPoint.ControlPoint != null) && (_view.Profile.OutputGenerator.ControlPointsManager.ControlPoints != null)) {
                int index = _view.Profile.OutputGenerator.ControlPointsManager.ControlPoints.ToList().IndexOf(controlPoint.ControlPoint);
                if (index != -1) {
                    _pickObject = controlPoint;

                    // Make backup of profile.
                    _previewProfile = Sector.Factory.CreateSector(_view.Profile.ProfileClass.ToString(), false);
                    _view.Profile.CopyTo(_previewProfile);

                    ProfileControlPoint ctrlPoint = _previewProfile.OutputGenerator.ControlPointsManager.ControlPoints.ElementAt(index);

                    // Create drag object
                    _dragObject = new CanvasObjectControlPoint(controlPoint.X, controlPoint.Y, ctrlPoint, _pickObject.IsPosition, _pickObject.IsSpeed, _pickObject.IsAcceleration, _pickObject.IsXLocked, _pickObject.IsYLocked,
                        null, _pickObject.Transform);
                    _dragObject.IsHitTestVisible = false;
                    _dragObject.ForegroundColor = controlPoint.ForegroundColor;
                    _dragObject.SelectedColor = controlPoint.SelectedColor;
                    _dragObject.IsSelected = true;
                    // Create drag label.
                    _dragLabel = new CanvasObjectLabel(0.0, 0.0, string.Empty, string.Empty, _pickObject.Transform);
                    _dragObject.AddChild(_dragLabel);
                    // Add to view.
                    _view.Root.AddChild(_dragObject);

                    if (Properties.ViewSettings.Default.PreviewMoveEnabled) {
                        _dragPositionPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.PositionCurve, "PositionCurveColor", _view.Root.PositionTransform);
                        _dragPositionPolyline.IsHitTestVisible = false;
                        _dragPositionPolyline.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;
                        _dragSpeedPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.SpeedCurve, "SpeedCurveColor", _view.Root.SpeedTransform);
                        _dragSpeedPolyline.IsHitTestVisible = false;
                        _dragSpeedPolyline.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;
                        _dragAccelerationPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.AccelCurve, "AccelerationCurveColor", _view.Root.AccelerationTransform);
                        _dragAccelerationPolyline.IsHitTestVisible = false;
                        _dragAccelerationPolyline.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                        _view.Root.AddChild(_dragPositionPolyline);
                        _view.Root.AddChild(_dragSpeedPolyline);
                        _view.Root.AddChild(_dragAccelerationPolyline);

                        // Make main displayed polylines invisible.

                        ICanvasObject c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.PositionCurve);
                        if (c != null) {
                            c.IsVisible = false;
                        }
                        c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.SpeedCurve);
                        if (c != null) {
                            c.IsVisible = false;
                        }
                        c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.AccelCurve);
                        if (c != null) {
                            c.IsVisible = false;
                        }
                    }

                    UpdatePreviewPolylines();
                    UpdateLabel();

                    return true;
                }
            }

            return false;
        }

        private bool BeginDrag(System.Windows.Point point) {
            // Refuses to start a second drag while one is running.
            if (_dragObject != null) {
                return false;
            }

            EndDrag(true);

            double x, y;
            // The press is hit-tested in screen coordinates through Root.Transform; only a
            // CanvasObjectControlPoint starts a drag, and any other hit becomes null and gives
            // false.
            ICanvasObject hit = _view.Root.HitTest(_view.Root.Transform, point.X, point.Y, out x, out y);
            CanvasObjectControlPoint controlPoint = hit as CanvasObjectControlPoint;
            return BeginDrag(controlPoint);
        }

        /// <summary>
        /// Returns true only if a drag was running. The finally block removes the drag object and
        /// clears all drag state even if MoveTo throws. With AutoEnd, End(false) re-enters
        /// EndTracking, and this method then finds no drag object and returns false.
        /// </summary>
        private bool EndDrag(bool cancel) {
            if (_dragObject != null) {
                try {
                    ClearSnapInfo();

                    if (_dragPositionPolyline != null) {
                        _view.Root.RemoveChild(_dragPositionPolyline);
                    }

                    if (_dragSpeedPolyline != null) {
                        _view.Root.RemoveChild(_dragSpeedPolyline);
                    }

                    if (_dragAccelerationPolyline != null) {
                        _view.Root.RemoveChild(_dragAccelerationPolyline);
                    }
                    _dragPositionPolyline = _dragAccelerationPolyline = _dragSpeedPolyline = null;

                    if (!cancel) {
                        using (_view.Profile.SuppressEvents(true))
                        using (EditableObjectScopeHelper eosh = new EditableObjectScopeHelper(_view.Profile)) {
                            // The real point is moved to the drag object's final, snapped
                            // coordinates; the preview sector is then dropped.
                            _pickObject.MoveTo(_dragObject.X, _dragObject.Y);
                        }
                    }

                    // The main curves are only shown again here, not rebuilt.
                    ICanvasObject c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.PositionCurve);
                    if (c != null) {
                        c.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;
                    }
                    c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.SpeedCurve);
                    if (c != null) {
                        c.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;
                    }
                    c = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.AccelCurve);
                    if (c != null) {
                        c.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                    }
                }
                finally {
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = _pickObject = null;
                    _dragLabel = null;
                    _previewProfile = null;
                }

                if (AutoEnd) {
                    End(false);
                }

                return true;
            }

            return false;
        }

    }
}
