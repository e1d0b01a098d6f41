/*
 * Inserts a line segment into the profile with two clicks. The first click copies the profile into
 * a preview profile and inserts a LineStart and a LineEnd at the clicked data position there. It
 * also adds a selected drag marker for the end point and, with preview enabled, preview polylines
 * that hide the real curves, then turns on mouse tracking. The second click ends tracking, and
 * EndLine inserts the ordered start and end into the real profile inside a suppressed-events edit
 * scope, removes the preview objects, restores visibility and rebuilds the curves. A cancel takes
 * the same path without changing the profile.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    /// <summary>
    /// Represents the mode for profile line insertion.
    /// </summary>
    internal class ViewMode_InsertLine : ViewMode_WithPreview<MotionProfileView>
    {
        #region Fields

        /// <summary>
        /// Cross is shown where a line start may be inserted and No elsewhere; ViewMode_InsertPoint
        /// uses the same keys.
        /// </summary>
        private static readonly ComponentResourceKey InsertCursorKey = new ComponentResourceKey(typeof(ViewMode_InsertLine), "Cross");
        private static readonly ComponentResourceKey NoInsertCursorKey = new ComponentResourceKey(typeof(ViewMode_InsertLine), "No");

        /// <summary>
        /// 0 before the first click and 1 once the line start is placed; EndLine resets it to 0.
        /// </summary>
        private int _pointCount = 0;
        /// <summary>
        /// These points belong to the preview profile, not the real one; EndLine only reads their
        /// coordinates to insert new points into the real profile.
        /// </summary>
        private ProfileControlPoint _lineStart;
        private ProfileControlPoint _lineEnd;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewMode_InsertLine"/> class.
        /// </summary>
        /// <param name="nav">Deatiled description/definition of parameter.</param>
        public ViewMode_InsertLine(CurveViewNavigator<MotionProfileView> nav, MouseButton defaultTrackBtn)
            : base(nav, InsertCursorKey, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrInsertLineStart;
        }

        #endregion

        #region Overrides

        public override void OnMouseMove(MouseEventArgs e)
        {
            // Cursor feedback is given only while no drag marker exists, i.e. before the first
            // click. The pixel position goes back through the root transform, then the unpicked
            // transform, into data coordinates, and the interpolator decides whether a line start
            // fits there.
            if (_dragObject == null && _view.Profile != null && _view.Profile.Interpolator != null)
            {
                Point pos = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = pos.X, y = pos.Y;
                _view.Root.Transform.ConvertBack(ref x, ref y);
                _view.Root.PickTransform(null).ConvertBack(ref x, ref y);
                ComponentResourceKey cursor = null;
                if (_view.Profile.Interpolator.CanInsertControlPoint(x, y, ProfilePointType.LineStart))
                {
                    cursor = InsertCursorKey;
                }
                else
                {
                    cursor = NoInsertCursorKey;
                }
                _cursor = _nav.LoadCursor(cursor);
                UpdateMouseCursor();
            }
            base.OnMouseMove(e);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == _defaultTrackBtn)
            {
                try
                {
                    // The first click places the line and starts tracking, and the second records
                    // its position and applies. Any other count does nothing.
                    switch (_pointCount)
                    {
                        case 0:
                            BeginLine(_nav.PixelTransform.GetMousePixelPosition(e));
                            _isTrackingMouse = true;
                            break;

                        case 1:
                            _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                            EndTracking(true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in BeginLine, such as a refused insertion, stops tracking and is
                    // reported to the user, but the click still counts as handled.
                    _isTrackingMouse = false;
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrCanNotCreateNewLine_, ex);
                }
                e.Handled = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == _defaultTrackBtn)
            {
                // The release of the tracking button is swallowed, so press and release make one
                // click and only a second press finishes the line.
                e.Handled = true;
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        protected override void EndTracking(bool apply)
        {
            // Applying passes the last mouse position so EndLine commits, and cancelling passes
            // null; the tracking flag is cleared after the base call.
            EndLine(apply ? _lastMousePos : (Point?)null);
            base.EndTracking(apply);
            _isTrackingMouse = false;
            _view.Invalidate();
        }

        #endregion

        #region Private Methods

        private bool BeginLine(Point point)
        {
            // Discards any unfinished line first so at most one preview exists at a time.
            EndLine(null);

            // All edits go to a copy, so the real profile is unchanged until EndLine commits.
            // Preview curve ids are shifted by PREVIEW_CURVE_ID_OFFSET so FindChild on a real id
            // does not return a preview object.
            _previewProfile = CurveFactory.CreateSector(_view.Profile.ProfileClass.ToString(), _view.Profile.Container);
            _view.Profile.CopyTo(_previewProfile);
            _previewCurveSource = _view.CreateCurvesSource(null, new[] { _previewProfile }, PREVIEW_CURVE_ID_OFFSET);
            double x = point.X, y = point.Y;
            _view.Root.Transform.ConvertBack(ref x, ref y);
            _view.Root.PickTransform(null).ConvertBack(ref x, ref y);

            ProfileControlPoint point1 = null;
            // Both ends start at the clicked point; a null result means the interpolator refused,
            // and the exception is reported by OnMouseDown.
            point1 = _previewProfile.Interpolator.InsertControlPoint(x, y, ProfilePointType.LineStart);
            if (point1 == null)
                throw new ApplicationException(Localizable.StrFailedToCreateStartPoint);

            _lineStart = point1;

            point1 = _previewProfile.Interpolator.InsertControlPoint(x, y, ProfilePointType.LineEnd);
            if (point1 == null)
                throw new ApplicationException(Localizable.StrFailedToCreateEndPoint);

            _lineEnd = point1;

            // The drag marker wraps the preview line end with a position-based point model and no
            // view, so it gets no name label; it is kept out of hit testing.
            _dragObject = new CanvasObjectControlPoint(_lineEnd.X, _lineEnd.Position, _lineEnd,
                PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>()),
                false, false, null, _view.Root.PickTransform(null), _view.ViewSettings, _previewProfile);
            _dragObject.IsSelected = true;
            _dragObject.IsHitTestVisible = false;

            _dragLabel = new CanvasObjectLabel(0, 0, string.Empty, string.Empty, _view.Root.PickTransform(null), _view.ViewSettings);
            _dragObject.AddChild(_dragLabel);

            _view.Root.AddChild(_dragObject);

            // With move preview enabled, each real curve gets a non-hit-testable preview polyline
            // under the offset id, and the real curve's object is hidden until EndLine restores
            // it.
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

            _pointCount++;
            LMBHint = Localizable.StrInsertLineEnd;
            return true;
        }

        /// <summary>
        /// Returns false when no line is in progress; a null point means cancel. Otherwise the
        /// preview polylines and drag marker are removed and the mode returns to the first-click
        /// state, whether or not anything was committed.
        /// </summary>
        private bool EndLine(Point? point)
        {
            var cancel = !point.HasValue;
            if (_dragObject != null)
            {
                ClearSnapInfo();
                foreach (CanvasObjectPolyline p in _dragPolylines)
                {
                    _view.Root.RemoveChild(p);
                }
                _dragPolylines.Clear();

                if (!cancel)
                {
                    // Both insertions run with profile events suppressed and inside one edit scope
                    // on the profile.
                    using (_view.Profile.SuppressEvents())
                    {
                        using (new EditableObjectScopeHelper(_view.Profile))
                        {
                            ProfileControlPoint p0 = null, p1 = null;
                            // The point with the smaller X becomes LineStart whatever the click
                            // order. Example: start at X=5 and end at X=2 insert LineStart at 2
                            // and LineEnd at 5.
                            if (_lineStart.X < _lineEnd.X)
                            {
                                p0 = _lineStart;
                                p1 = _lineEnd;
                            }
                            else
                            {
                                p0 = _lineEnd;
                                p1 = _lineStart;
                            }

                            _view.Profile.Interpolator.InsertControlPoint(p0.X, p0.Position, ProfilePointType.LineStart);
                            _view.Profile.Interpolator.InsertControlPoint(p1.X, p1.Position, ProfilePointType.LineEnd);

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

                // Real curves get their visibility back. After a commit each valid curve's
                // existing polyline is rebuilt with a null view, so no name labels are added
                // during this rebuild.
                using (var g = _view.RequestGraphics())
                {
                    foreach (ICurve curve in _view.CurvesSource.Curves)
                    {
                        ICanvasObject o = _view.Root.FindChild(curve.Id);
                        if (o != null)
                            o.IsVisible = curve.IsVisible;
                        if (o != null && !cancel && curve.IsValid)
                        {
                            curve.BuildPolyline(o, null, _view.ViewSettings, g);
                        }
                    }
                }

                _lineStart = _lineEnd = null;
                _previewProfile = null;
                _previewCurveSource = null;

                _pointCount = 0;
                LMBHint = Localizable.StrInsertLineStart;
                return true;
            }
            return false;
        }
        #endregion
    }
}
