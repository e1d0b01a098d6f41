/*
 * Inserts a new line into the profile with two presses of the tracking button. The first press
 * copies the profile into a preview sector and puts a LineStart and a LineEnd point there at the
 * pressed spot. It then attaches a drag point that wraps the end point, and the inherited
 * OnMouseMove moves that drag point with the mouse. It can also show preview curves in place of
 * the main ones. The second press calls EndTracking(true), and EndLine then inserts both points
 * into the real profile in X order and rebuilds the main curves; cancelling tears the preview down
 * and leaves the profile unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering {
    /// <summary>
    /// Inserts a new line into profile curve.
    /// </summary>
    internal class ViewMode_InsertLine : ViewMode_WithPreview {
        /// <summary>
        /// Loaded through _nav.LoadCursor in OnMouseMove; "Cross" is shown where a line start may
        /// be inserted and "No" where it may not.
        /// </summary>
        private const string InsertCursorName = "Cross";
        private const string NoInsertCursorName = "No";

        /// <summary>
        /// 0 before the first press and 1 once BeginLine has placed the preview points; EndLine
        /// sets it back to 0.
        /// </summary>
        private int _pointCount = 0;
        /// <summary>
        /// Points of the preview sector, not of the real profile; they are null whenever no line is
        /// in progress.
        /// </summary>
        private ProfileControlPoint _lineStart, _lineEnd;

        public ViewMode_InsertLine(CamGenViewNavigator nav, System.Windows.Input.MouseButton defaultTrackBtn)
            : base(nav, InsertCursorName, defaultTrackBtn, false) {
            LMBHint = Properties.Localizable.StrInsertLineStart;
        }

        #region Mouse Handling & Tracing

        /// <summary>
        /// The cursor check runs only while no line is being placed. It converts the pixel position
        /// through Root.Transform and then PositionTransform, and asks the real profile's manager
        /// whether a LineStart fits there. All three profile references must be non-null for it to
        /// run; once a line is in progress the inherited handler does the dragging.
        /// </summary>
        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            if (_dragObject == null) {
                if ((_view.Profile != null) && (_view.Profile.OutputGenerator != null) && (_view.Profile.OutputGenerator.ControlPointsManager != null)) {
                    System.Windows.Point p = _nav.PixelTransform.GetMousePixelPosition(e);

                    double x = p.X;
                    double y = p.Y;
                    _view.Root.Transform.ConvertBack(ref x, ref y);
                    _view.Root.PositionTransform.ConvertBack(ref x, ref y);
                    
                    string cursorName = string.Empty;
                    // Can insert is checking if a specified time value is in some range of the first control point and the last one.
                    if (_view.Profile.OutputGenerator.ControlPointsManager.CanInsertControlPoint(x, y, ProfilePointType.LineStart)) {
                        cursorName = InsertCursorName;
                    }
                    else {
                        cursorName = NoInsertCursorName;
                    }

                    _cursor = _nav.LoadCursor(cursorName);
                    UpdateMouseCursor();
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// A press with _pointCount 0 starts the line and a press with 1 commits it. Any exception,
        /// including the ApplicationException thrown by BeginLine when a point is rejected, is
        /// reported in a dialog and clears the tracking flag. The press is marked handled in every
        /// case.
        /// </summary>
        public override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ChangedButton == _defaultTrackBtn) {
                try {
                    switch (_pointCount) {
                        case 0:
                            BeginLine(_nav.PixelTransform.GetMousePixelPosition(e));
                            _isTrackingMouse = true;
                            break;

                        case 1:
                            // Only whether EndLine gets a point matters; setting _lastMousePos
                            // here makes EndTracking(true) pass a non-null value, so the line is
                            // committed.
                            _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                            EndTracking(true);
                            break;
                    }
                }
                catch (Exception ex) {
                    _isTrackingMouse = false;
                    SharedLibrary.MPErrorReport.ReportError(SharedLibrary.MPSingletons.MainWindow.Window, "Can not create new line.", ex);
                }

                e.Handled = true;
                return;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Releases of the tracking button are swallowed, because the line is finished by the
        /// second press and not by a release.
        /// </summary>
        public override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ChangedButton == _defaultTrackBtn) {
                e.Handled = true;
                return;
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Also reached from ViewMode_Base.End and from Escape while tracking. Passing null to
        /// EndLine discards the preview, and a value commits it; afterwards tracking is cleared and
        /// the view repainted.
        /// </summary>
        protected override void EndTracking(bool apply) {
            EndLine(apply ? (System.Windows.Point?)_lastMousePos : null);
            base.EndTracking(apply);
            _isTrackingMouse = false;
            _view.Invalidate();
        }

        #endregion

        private bool BeginLine(System.Windows.Point point) {
            // An unfinished earlier line is thrown away before a new preview sector is made.
            EndLine(null);

            // Create a copy of a profile that can be manipulated at will.
            _previewProfile = Sector.Factory.CreateSector(_view.Profile.ProfileClass.ToString(), false);
            _view.Profile.CopyTo(_previewProfile);

            // Transform from pixel coordinates to position transform local coordinates.
            double x = point.X; double y = point.Y;
            _view.Root.Transform.ConvertBack(ref x, ref y);
            _view.Root.PositionTransform.ConvertBack(ref x, ref y);

            ProfileControlPoint pt = null;

            // It is important to create a start point first, because the end one may appear of the left side of start one,
            // which would prevent from finalizing the object later when end point is chosen before start one!

            // Create start point.
            pt = _previewProfile.OutputGenerator.ControlPointsManager.InsertControlPoint(x, y, ProfilePointType.LineStart);
            // A null result means the manager refused the point; the exception ends up in
            // OnMouseDown's catch.
            if (pt == null) {
                throw new System.ApplicationException(Properties.Localizable.StrFailedToCreateStartPoint);
            }
            else {
                _lineStart = pt;
            }


            // Create end point.
            pt = _previewProfile.OutputGenerator.ControlPointsManager.InsertControlPoint(x, y, ProfilePointType.LineEnd);
            if (pt == null) {
                throw new System.ApplicationException(Properties.Localizable.StrFailedToCreateEndPoint);
            }
            else {
                _lineEnd = pt;
            }
            
            // Create drag object.
            _dragObject = new CanvasObjectControlPoint(_lineEnd.X, _lineEnd.Position, _lineEnd, true, false, false, false, false,
                                                       null, _view.Root.PositionTransform);
            _dragObject.IsSelected = true;
            // Kept out of hit tests; the snap search also skips it as a preview object, so the
            // point cannot snap to itself.
            _dragObject.IsHitTestVisible = false;
            // Create drag label.
            _dragLabel = new CanvasObjectLabel(0.0, 0.0, string.Empty, string.Empty, _view.Root.PositionTransform);
            _dragObject.AddChild(_dragLabel);
            _view.Root.AddChild(_dragObject);

            // With PreviewMoveEnabled off the three preview polylines stay null and
            // UpdatePreviewPolylines does nothing, so only the drag point moves.
            if (Properties.ViewSettings.Default.PreviewMoveEnabled) {
                _dragPositionPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.PositionCurve, "PositionCurveColor", _view.Root.PositionTransform);
                _dragPositionPolyline.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;
                _dragPositionPolyline.IsHitTestVisible = false;
                _dragSpeedPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.SpeedCurve, "SpeedCurveColor", _view.Root.SpeedTransform);
                _dragSpeedPolyline.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;
                _dragSpeedPolyline.IsHitTestVisible = false;
                _dragAccelerationPolyline = new CanvasObjectPolyline((uint)PreviewProfileObjectIDs.AccelCurve, "AccelerationCurveColor", _view.Root.AccelerationTransform);
                _dragAccelerationPolyline.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                _dragAccelerationPolyline.IsHitTestVisible = false;
                _view.Root.AddChild(_dragPositionPolyline);
                _view.Root.AddChild(_dragSpeedPolyline);
                _view.Root.AddChild(_dragAccelerationPolyline);

                // Make original polylines invisible.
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

            // The next tracking press now commits the line.
            _pointCount++;
            LMBHint = Properties.Localizable.StrInsertLineEnd;
            return true;
        }

        /// <summary>
        /// Returns false when no line is in progress (no drag object); otherwise it tears down the
        /// preview and returns true, whether it committed or cancelled.
        /// </summary>
        private bool EndLine(System.Windows.Point? point) {
            bool cancel = !point.HasValue;

            if (_dragObject != null) {
                // Restores any highlighted snap target and removes the snap guide lines.
                ClearSnapInfo();

                // Remove polylines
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
                    // Both inserts into the real profile run inside these two scopes, which are
                    // disposed together after the second insert.
                    using (_view.Profile.SuppressEvents(true))
                    using (EditableObjectScopeHelper eosh = new EditableObjectScopeHelper(_view.Profile)) {
                        // Insert line start.
                        ProfileControlPoint start = null, end = null;
                        // The point with the smaller X becomes the LineStart. For example, a start
                        // placed at X 5 with the end dragged back to X 2 inserts LineStart at 2
                        // and LineEnd at 5; equal X values take the else branch.
                        if (_lineStart.X < _lineEnd.X) {
                            start = _lineStart;
                            end = _lineEnd;
                        }
                        else {
                            start = _lineEnd;
                            end = _lineStart;
                        }

                        // Each inserted point uses the preview point's X and Position values.
                        _view.Profile.OutputGenerator.ControlPointsManager.InsertControlPoint(start.X, start.Position, ProfilePointType.LineStart);

                        // Insert line end.
                        _view.Profile.OutputGenerator.ControlPointsManager.InsertControlPoint(end.X, end.Position, ProfilePointType.LineEnd);

                        // Remove drag object
                        _view.Root.RemoveChild(_dragObject);
                        _dragObject = null;
                        _dragLabel = null;
                    }
                }
                else {
                    _view.Root.RemoveChild(_dragObject);
                    _dragObject = null;
                    _dragLabel = null;
                }

                // On commit the main curves are rebuilt from the real profile with indexes 0, 1
                // and 2 for position, speed and acceleration, as in UpdatePreviewPolylines; on
                // cancel only their visibility is restored.
                CanvasObjectPolyline po = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.PositionCurve) as CanvasObjectPolyline;
                if (po != null) {
                    if (!cancel) {
                        po.BuildPolylineFrom(_view.Profile.OutputGenerator, 0, true);
                    }
                    po.IsVisible = Properties.ViewSettings.Default.IsPositionVisible;
                }

                po = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.SpeedCurve) as CanvasObjectPolyline;
                if (po != null) {
                    if (!cancel) {
                        po.BuildPolylineFrom(_view.Profile.OutputGenerator, 1, true);
                    }
                    po.IsVisible = Properties.ViewSettings.Default.IsSpeedVisible;
                }

                po = _view.Root.FindChild((uint)NoPreviewProfileObjectIDs.AccelCurve) as CanvasObjectPolyline;
                if (po != null) {
                    if (!cancel) {
                        po.BuildPolylineFrom(_view.Profile.OutputGenerator, 2, true);
                    }
                    po.IsVisible = Properties.ViewSettings.Default.IsAccelerationVisible;
                }

                // Back to the state before the first press, so the next press starts a new line.
                _lineStart = _lineEnd = null;
                _previewProfile = null;
                _pointCount = 0;
                LMBHint = Properties.Localizable.StrInsertLineStart;
                return true;
            }

            return false;
        }
    }
}
