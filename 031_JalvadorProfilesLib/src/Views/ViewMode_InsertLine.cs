/*
 * Lets the user add a straight line segment to a profile with two clicks of the tracking button.
 * The first click copies the profile into a sector preview, inserts a LineStart and a LineEnd
 * point there at the clicked spot, and adds a draggable end-point marker with a label. When
 * enabled, preview curves replace the normal curves on screen. The second click stores the mouse
 * position and ends tracking, which inserts both points into the real profile and rebuilds the
 * position, speed and acceleration curves. Cancelled tracking removes the preview instead.
 * _pointCount tells which click comes next, and EndLine resets it.
 */
namespace Jalvador.ProfilesLib.Views
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using Jalvador.ProfilesLib.Factories;
    using Jalvador.ProfilesLib.Logic;
    using Jalvador.ProfilesLib.Models;
    using Jalvador.ProfilesLib.Properties;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Describes the mode in which a line segment of a profile may be inserted.
    /// </summary>
    internal class ViewMode_InsertLine : ViewMode_WithPreview
    {
        /// <summary>
        /// These names are resolved through the navigator's LoadCursor, which matches them against
        /// the WPF Cursors properties.
        /// </summary>
        const string InsertCursorName = "Cross";
        const string NoInsertCursorName = "No";

        #region Fields

        /// <summary>
        /// 0 while waiting for the start click and 1 from BeginLine until EndLine resets it.
        /// _lineStart and _lineEnd live in the preview profile, not the real one.
        /// </summary>
        private int _pointCount;
        private ProfileControlPoint _lineStart;
        private ProfileControlPoint _lineEnd;

        #endregion

        #region c'tors

        public ViewMode_InsertLine(CamGenViewNavigator nav, MouseButton defaultTrackBtn)
            : base(nav, InsertCursorName, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrInsertLineStart;
        }

        #endregion

        #region ViewModeBase overrides

        /// <summary>
        /// Handles MouseMove.
        /// </summary>
        /// <param name="e">In MouseMoveWithTransform mode, this parameter will not be null.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            // Cursor feedback applies only before a line is started and only when a profile with
            // an interpolator exists. The pixel point goes through the root transform and then
            // PickTransform(null), the same chain BeginLine uses, so the No cursor shows wherever
            // CanInsertControlPoint refuses a LineStart.
            if (_dragObject == null && _view.Profile != null && _view.Profile.Interpolator != null)
            {
                var pt = _nav.PixelTransform.GetMousePixelPosition(e);
                var x = pt.X;
                var y = pt.Y;
                _view.Root.Transform.ConvertBack(ref x, ref y);
                _view.Root.PickTransform(null).ConvertBack(ref x, ref y);

                string cursorName = string.Empty;
                if (_view.Profile.Interpolator.CanInsertControlPoint(x, y, ProfilePointType.LineStart) == true)
                    cursorName = InsertCursorName;
                else
                    cursorName = NoInsertCursorName;

                _cursor = _nav.LoadCursor(cursorName);
                UpdateMouseCursor();
            }

            // The base always gets the move, including while a line is being dragged.
            base.OnMouseMove(e);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == _defaultTrackBtn)
            {
                try
                {
                    // Other counts fall through, but the press is still marked handled.
                    switch (_pointCount)
                    {
                        case 0:
                            // create the line segment. Therefore we create a sector profile and insert some points.
                            BeginLine(_nav.PixelTransform.GetMousePixelPosition(e));
                            // Tracking is switched on only after BeginLine returns; if it throws,
                            // the catch clears tracking instead.
                            _isTrackingMouse = true;
                            break;
                        case 1:
                            // The second click's position becomes the committed end of the line
                            // through _lastMousePos.
                            _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                            EndTracking(true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are shown in an error report rather than thrown, and the press is
                    // still marked handled below.
                    _isTrackingMouse = false;
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window,
                                        "Can not create new line.", ex);
                }
                e.Handled = true;
            }
            else
                base.OnMouseDown(e);
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Releases of the tracking button are consumed so the base does not react, because the
            // line is driven by presses only.
            if (e.ChangedButton == _defaultTrackBtn)
            {
                e.Handled = true;
            }
            else
                base.OnMouseUp(e);
        }

        protected override void EndTracking(bool apply)
        {
            // Inside EndLine only whether the position is null matters: null discards the preview
            // and any value commits it.
            System.Windows.Point? newLinePosition;
            if (apply == false)
                newLinePosition = null;
            else
                newLinePosition = _lastMousePos;
            // EndLine runs before base.EndTracking, while the drag objects still exist.
            EndLine(newLinePosition);

            base.EndTracking(apply);

            _isTrackingMouse = false;
            _view.Invalidate();
        }

        #endregion

        private bool BeginLine(System.Windows.Point point)
        {
            // Discards any leftover preview first, so an old drag object never stays on the
            // canvas.
            EndLine(null);

            // The preview is a new sector profile of the same class and container, filled with a
            // copy of the profile. Points are inserted into it, not into the real profile, until
            // EndLine commits them.
            _previewProfile = CurveFactory.CreateSector(_view.Profile.ProfileClass.ToString(), _view.Profile.Container);
            _view.Profile.CopyTo(_previewProfile);

            var x = point.X;
            var y = point.Y;
            _view.Root.Transform.ConvertBack(ref x, ref y);
            _view.Root.PickTransform(null).ConvertBack(ref x, ref y);

            // insert the start point.
            ProfileControlPoint startPoint = null;
            // Both points are inserted at the same clicked coordinates, so the segment starts with
            // zero length. A failed insertion throws, and OnMouseDown catches it.
            startPoint = _previewProfile.Interpolator.InsertControlPoint(x, y, ProfilePointType.LineStart);
            if (startPoint == null)
                throw new ApplicationException(Localizable.StrFailedToCreateStartPoint);
            _lineStart = startPoint;

            // insert the end point.
            ProfileControlPoint endPoint = null;
            endPoint = _previewProfile.Interpolator.InsertControlPoint(x, y, ProfilePointType.LineEnd);
            if (endPoint == null)
                throw new ApplicationException(Localizable.StrFailedToCreateEndPoint);
            _lineEnd = endPoint;


            // create the drag object.
            _dragObject = new CanvasObjectControlPoint(_lineEnd.X, _lineEnd.Position, _lineEnd,
                                               PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>()),
                                               false, false, null, _view.Root.PickTransform(null));
            _dragObject.IsSelected = true;
            // Shown as selected, but kept out of hit testing while it follows the mouse.
            _dragObject.IsHitTestVisible = false;

            // The label starts empty at 0,0 as a child of the marker; UpdateLabel fills it.
            _dragLabel = new CanvasObjectLabel(0, 0,
                                String.Empty,
                                String.Empty,
                                _view.Root.PickTransform(null));
            _dragObject.AddChild(_dragLabel);

            _view.Root.AddChild(_dragObject);

            // Preview curves get their own ids (1001 to 1003) and follow the visibility settings;
            // curves 101, 102 and 104 are then hidden so only the preview shows.
            if (ViewSettings.Default.PreviewMoveEnabled == true)
            {
                _dragPositionPolyline = new CanvasObjectPolyline(1001u, "PositionCurveColor", _view.Root.PositionTransform);
                _dragPositionPolyline.IsVisible = ViewSettings.Default.IsPositionVisible;
                _dragPositionPolyline.IsHitTestVisible = false;

                _dragSpeedPolyline = new CanvasObjectPolyline(1002u, "SpeedCurveColor", _view.Root.SpeedTransform);
                _dragSpeedPolyline.IsVisible = ViewSettings.Default.IsSpeedVisible;
                _dragSpeedPolyline.IsHitTestVisible = false;

                _dragAccelerationPolyline = new CanvasObjectPolyline(1003u, "AccelerationCurveColor", _view.Root.AccelerationTransform);
                _dragAccelerationPolyline.IsVisible = ViewSettings.Default.IsAccelerationVisible;
                _dragAccelerationPolyline.IsHitTestVisible = false;

                _view.Root.AddChild(_dragPositionPolyline);
                _view.Root.AddChild(_dragSpeedPolyline);
                _view.Root.AddChild(_dragAccelerationPolyline);

                // hide old components
                var coCurve = _view.Root.FindChild(101u);
                if (coCurve != null) coCurve.IsVisible = false;
                coCurve = _view.Root.FindChild(102u);
                if (coCurve != null) coCurve.IsVisible = false;
                coCurve = _view.Root.FindChild(104u);
                if (coCurve != null) coCurve.IsVisible = false;
            }

            // Draws the initial preview, moves to the second click and switches the hint to the
            // end prompt.
            UpdatePreviewPolylines();
            UpdateLabel();
            _pointCount++;

            LMBHint = Localizable.StrInsertLineEnd;
            return true;
        }

        private bool EndLine(System.Windows.Point? point)
        {
            bool apply = point == null ? false : true;

            // remove preview polylines
            if (_dragObject != null)
            {
                // clear snap
                ClearSnapInfo();

                // remove preview polylines
                if (_dragPositionPolyline != null)
                    _view.Root.RemoveChild(_dragPositionPolyline);
                if (_dragSpeedPolyline != null)
                    _view.Root.RemoveChild(_dragSpeedPolyline);
                if (_dragAccelerationPolyline != null)
                    _view.Root.RemoveChild(_dragAccelerationPolyline);
                _dragPositionPolyline = _dragSpeedPolyline = _dragAccelerationPolyline = null;

                if (apply == true)
                {
                    // Both using blocks dispose their scope at the end, even if an insertion
                    // throws.
                    using (_view.Profile.SuppressEvents(true))   // avoid that new points are reset, because ValueSelectorViewModel will be created
                    {
                        using (new EditableObjectScopeHelper(_view.Profile))
                        {
                            // insert the points in reversed order, avoid that one lineStart point is inserted before the old lineEnd point.
                            ProfileControlPoint startPt = null;
                            ProfileControlPoint endPt = null;

                            // Example: a start at X=40 and an end dragged to X=10 insert LineStart
                            // at 10 and LineEnd at 40, so the start always has the smaller X. With
                            // equal X the else branch uses the end point as the start. Each point
                            // takes its X and Position from the preview point.
                            if (_lineStart.X < _lineEnd.X)
                            {
                                startPt = _lineStart;
                                endPt = _lineEnd;
                            }
                            else
                            {
                                startPt = _lineEnd;
                                endPt = _lineStart;
                            }

                            _view.Profile.Interpolator.InsertControlPoint(startPt.X, startPt.Position,
                                                                          ProfilePointType.LineStart);
                            _view.Profile.Interpolator.InsertControlPoint(endPt.X, endPt.Position,
                                                                          ProfilePointType.LineEnd);

                            // The marker is removed in both branches, and its label is removed
                            // with it as its child.
                            _view.Root.RemoveChild(_dragObject);
                            _dragObject = null;
                            _dragLabel = null;
                        }
                    }
                }
                else
                {
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = null;
                    _dragLabel = null;
                }

                // find old polylines and rebuild them to avoid LineSearch 
                using (var g = _view.RequestGraphics())
                {
                    // Each curve (101 position, 102 speed, 104 acceleration) is rebuilt from the
                    // real interpolator only when the line was applied and the profile marks that
                    // component valid. Its visibility is restored from the settings in both cases,
                    // undoing the hiding done in BeginLine.
                    var co = _view.Root.FindChild(101u) as CanvasObjectPolyline;
                    if (co != null)
                    {
                        if (apply == true &&
                           (_view.Profile.CurveComponents & CurveComponent.PositionValid) == CurveComponent.PositionValid)
                        {
                            Canvas.BuildPolylineFrom(co, _view.Profile.Interpolator,
                                                     PointViewModelFactory.CreatePointViewModel(
                                                             new PositionRequest<PointViewModel>()),
                                                     (_view.Profile.CurveComponents & CurveComponent.PositionControl) ==
                                                     CurveComponent.PositionControl,
                                                     null, g);
                        }
                        co.IsVisible = ViewSettings.Default.IsPositionVisible;
                    }
                    co = _view.Root.FindChild(102u) as CanvasObjectPolyline;
                    if (co != null)
                    {
                        if (apply == true &&
                          (_view.Profile.CurveComponents & CurveComponent.SpeedValid) == CurveComponent.SpeedValid)
                        {
                            Canvas.BuildPolylineFrom(co, _view.Profile.Interpolator,
                                                     PointViewModelFactory.CreatePointViewModel(new SpeedRequest<PointViewModel>()),
                                                     (_view.Profile.CurveComponents & CurveComponent.SpeedControl) == CurveComponent.SpeedControl,
                                                     null, g);
                        }
                        co.IsVisible = ViewSettings.Default.IsSpeedVisible;
                    }
                    co = _view.Root.FindChild(104u) as CanvasObjectPolyline;
                    if (co != null)
                    {
                        if (apply == true &&
                             (_view.Profile.CurveComponents & CurveComponent.AccelerationValid) == CurveComponent.AccelerationValid)
                        {
                            Canvas.BuildPolylineFrom(co, _view.Profile.Interpolator,
                                                     PointViewModelFactory.CreatePointViewModel(new AccelerationRequest<PointViewModel>()),
                                                     (_view.Profile.CurveComponents & CurveComponent.AccelerationControl) == CurveComponent.AccelerationControl,
                                                     null, g);
                        }
                        co.IsVisible = ViewSettings.Default.IsAccelerationVisible;
                    }
                }


                // Clearing this state lets the next click start a new line from a fresh copy of
                // the profile.
                _lineStart = _lineEnd = null;
                _previewProfile = null;
                _pointCount = 0;
                LMBHint = Localizable.StrInsertLineStart;
                return true;
            } // end dragobject != null

            return false;
        }
    }
}
