/*
 * Mode that drags a profile control point on a copy of the profile and writes the result back only
 * when the drag is applied. Tracking starts by hit-testing the anchor position for a control
 * point; the profile is then copied and a drag marker is bound to the control point at the same
 * index in the copy. Mouse moves, handled in ViewMode_WithPreview, move only that marker and the
 * preview curves. Ending the tracking calls EndDrag, which removes the preview objects, restores
 * the hidden curves, and, unless cancelled, moves the picked point to the marker's position.
 */
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_MovePoint : ViewMode_WithPreview
    {
        /// <summary>
        /// The point picked on the real profile; it receives the final MoveTo when a drag is
        /// committed, while _dragObject moves only the copy.
        /// </summary>
        protected CanvasObjectControlPoint _pickObject;
        public const string MOVE_CURSOR_NAME = "Hand";

        public ViewMode_MovePoint(CamGenViewNavigator nav, MouseButton defaultTrackBtn)
            : base(nav, MOVE_CURSOR_NAME, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrMovePoint;
        }

        /// <summary>
        /// Begins dragging the given point at once; autoEnd is true, so EndDrag ends the whole mode
        /// after this one drag. If the point is not found in the profile's control points no drag
        /// starts.
        /// </summary>
        public ViewMode_MovePoint(CamGenViewNavigator nav, MouseButton defaultTrackBtn, CanvasObjectControlPoint selectedPoint)
            : base(nav, MOVE_CURSOR_NAME, defaultTrackBtn, true)
        {
            LMBHint = Localizable.StrMovePoint;
            BeginDrag(selectedPoint);
        }


        /// <summary>
        /// A drag already started by the constructor, or a control point hit at _anchorPos, turns
        /// tracking on; otherwise the base decides.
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
            // apply is inverted into EndDrag's cancel flag, and the view is redrawn only when a
            // drag was actually ended.
            if (EndDrag(!apply))
                _view.Invalidate();

            base.EndTracking(apply);
        }

        /// <summary>
        /// _view.Profile and its Interpolator are dereferenced without checks, so both must exist.
        /// Returns false and changes nothing when the point or its ControlPoint is null, the
        /// control point list is null, or the point is not in that list.
        /// </summary>
        private bool BeginDrag(CanvasObjectControlPoint controlPoint)
        {
            if (controlPoint != null && controlPoint.ControlPoint != null && _view.Profile.Interpolator.ControlPoints != null)
            {
                // The index is what links the real point to its counterpart in the copy made
                // below, so the copy must keep the control point order of the source.
                int controlPointIndex = _view.Profile.Interpolator.ControlPoints.ToList().IndexOf(controlPoint.ControlPoint);
                if (controlPointIndex != -1)
                {
                    _pickObject = controlPoint;
                    _previewProfile = CurveFactory.CreateSector(_view.Profile.ProfileClass.ToString(),_view.Profile.Container); //To get the independant profile visiability by copying the profile
                    _view.Profile.CopyTo(_previewProfile);
                    var previewControlPoint = _previewProfile.Interpolator.ControlPoints.ElementAt(controlPointIndex);

                    // The marker starts at the picked point's position and takes over its source
                    // element, lock flags, transform and colours; it is marked not hit-test
                    // visible and shown selected.
                    _dragObject = new CanvasObjectControlPoint(controlPoint.X, controlPoint.Y, previewControlPoint,
                        _pickObject.SourceElement, _pickObject.IsXLocked, _pickObject.IsYLocked, null, _pickObject.Transform);
                    _dragObject.IsHitTestVisible = false;
                    _dragObject.ForegroundColor = controlPoint.ForegroundColor;
                    _dragObject.SelectedColor = controlPoint.SelectedColor;
                    _dragObject.IsSelected = true;

                    // The label starts empty at (0,0); UpdateLabel positions it and fills in the
                    // coordinates.
                    _dragLabel = new CanvasObjectLabel(0, 0, string.Empty, string.Empty, _pickObject.Transform);
                    _dragObject.AddChild(_dragLabel);

                    _view.Root.AddChild(_dragObject);

                    // With preview enabled, polylines with ids 1001, 1002 and 1003 show the copy's
                    // position, speed and acceleration curves, each visible according to its view
                    // setting, and the children with ids 101, 102 and 104 are hidden until EndDrag
                    // restores them.
                    if (Properties.ViewSettings.Default.PreviewMoveEnabled)
                    {
                        // Create polyline objects to display curves
                        _dragPositionPolyline = new CanvasObjectPolyline(1001, "PositionCurveColor",_view.Root.PositionTransform);
                        _dragPositionPolyline.IsHitTestVisible = false;
                        _dragPositionPolyline.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;

                        _dragSpeedPolyline = new CanvasObjectPolyline(1002, "SpeedCurveColor",_view.Root.SpeedTransform);
                        _dragSpeedPolyline.IsHitTestVisible = false;
                        _dragSpeedPolyline.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;

                        _dragAccelerationPolyline = new CanvasObjectPolyline(1003, "AccelerationCurveColor", _view.Root.AccelerationTransform);
                        _dragAccelerationPolyline.IsHitTestVisible = false;
                        _dragAccelerationPolyline.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                        _view.Root.AddChild(_dragPositionPolyline);
                        _view.Root.AddChild(_dragSpeedPolyline);
                        _view.Root.AddChild(_dragAccelerationPolyline);

                        var curveObject = _view.Root.FindChild(101);
                        if (curveObject != null)
                            curveObject.IsVisible = false;
                        curveObject = _view.Root.FindChild(102);
                        if (curveObject != null)
                            curveObject.IsVisible = false;
                        curveObject = _view.Root.FindChild(104);
                        if (curveObject != null)
                            curveObject.IsVisible = false;
                    }

                    // Called in both cases; UpdatePreviewPolylines does nothing unless all three
                    // polylines exist.
                    UpdatePreviewPolylines();

                    UpdateLabel();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only one drag at a time: returns false while a marker exists. Otherwise the root is
        /// hit-tested at the given position, and a drag starts only if the hit object is a
        /// CanvasObjectControlPoint.
        /// </summary>
        private bool BeginDrag(Point point)
        {
            if (_dragObject != null)
                return false;

            EndDrag(true);

            double hitX;
            double hitY;
            CanvasObjectControlPoint controlPoint = _view.Root.HitTest(_view.Root.Transform, point.X, point.Y, out hitX, out hitY) as CanvasObjectControlPoint;

            return BeginDrag(controlPoint);
        }

        /// <summary>
        /// Snap highlights and the preview polylines are removed first. The real point is moved
        /// only when not cancelled, inside the same suppressed-events and edit scope used for
        /// inserting points. The curves with ids 101, 102 and 104 get their visibility back from
        /// the position, speed and acceleration settings. Returns true when a drag existed.
        /// </summary>
        private bool EndDrag(bool cancel)
        {
            if (_dragObject != null)
            {
                try
                {
                    ClearSnapInfo();
                    if (_dragPositionPolyline != null)
                        _view.Root.RemoveChild(_dragPositionPolyline);

                   if (_dragSpeedPolyline != null)
                        _view.Root.RemoveChild(_dragSpeedPolyline);

                    if (_dragAccelerationPolyline != null)
                        _view.Root.RemoveChild(_dragAccelerationPolyline);
                    _dragAccelerationPolyline = _dragPositionPolyline = _dragSpeedPolyline = null;
                    if (!cancel)
                    {
                        using (_view.Profile.SuppressEvents(true))
                        using (new EditableObjectScopeHelper(_view.Profile))
                        {
                            _pickObject.MoveTo(_dragObject.X, _dragObject.Y);
                        }
                    }
                    var previewPostion = _view.Root.FindChild(101);
                    if (previewPostion != null)
                    previewPostion.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;
                    var previewSpeed = _view.Root.FindChild(102);
                    if (previewSpeed != null)
                    previewSpeed.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;
                    var previewAcceleration = _view.Root.FindChild(104);
                    if (previewAcceleration != null)
                    previewAcceleration.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                }
                finally
                {
                    // Cleared in finally, so even a failing commit leaves no marker in the view
                    // and no drag active.
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = _pickObject = null;
                    _dragLabel = null;
                    _previewProfile = null;
                }

                // In the single-drag mode the mode ends as soon as the drag does, whether it was
                // applied or cancelled.
                if (AutoEnd)
                    End(false);

                return true;
            }

            return false;
        }
    }
}
