/*
 * Abstract base for modes that drag a preview marker over the profile view. It holds the drag
 * marker, its coordinate label, the preview polylines, the copied preview profile and the snapping
 * state; subclasses create and remove these. On every mouse move during a drag the old snap state
 * is cleared, the mouse position is converted to root coordinates and snapped, the marker is
 * moved, and the preview curves and label are rebuilt before a redraw. Snapping hit-tests the
 * canvas tree in screen pixels, skips the preview objects, highlights the target and draws guide
 * lines across the visible area.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal abstract class ViewMode_WithPreview : ViewMode_Base
    {
        protected CanvasObjectLine _horizontalSnapLine;
        protected CanvasObjectLine _verticalSnapLine;
        protected CanvasObjectLabel _dragLabel;
        /// <summary>
        /// The marker being dragged; while it is non-null, mouse moves are treated as drag steps.
        /// </summary>
        protected CanvasObjectControlPoint _dragObject;
        protected CanvasObjectPolyline _dragPositionPolyline;
        protected CanvasObjectPolyline _dragSpeedPolyline;
        protected CanvasObjectPolyline _dragAccelerationPolyline;
        /// <summary>
        /// Colour of the current snap target before it was highlighted, used by ClearSnapInfo to
        /// restore it; meaningful only while _currentSnapToObject is set.
        /// </summary>
        protected Color _previousSnapForeground;
        protected ICanvasObject _currentSnapToObject;
        /// <summary>
        /// Copy of the profile whose interpolator the preview polylines are built from.
        /// </summary>
        protected Curve _previewProfile;

        protected ViewMode_WithPreview(CamGenViewNavigator nav, string cursorName, MouseButton defaultTrackBtn, bool autoEnd) :
            base(nav, cursorName, defaultTrackBtn, autoEnd)
        {
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragObject != null)
            {
                // Clearing before snapping means highlights and guide lines are rebuilt from
                // scratch on each move; Snap adds them again if a target is still in range.
                ClearSnapInfo();

                Point p = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = p.X;
                double y = p.Y;
                // The marker is placed in root coordinates; only Root.Transform is undone here,
                // not PickTransform.
                _view.Root.Transform.ConvertBack(ref x, ref y);

                Snap(ref x, ref y);


                _dragObject.MoveTo(x, y);

                UpdatePreviewPolylines();
                UpdateLabel();

                _view.Invalidate();
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        /// <summary>
        /// The marker's position is converted to screen, shifted 20 pixels right, then converted
        /// back, so the label keeps a fixed pixel offset at any zoom. The displayed values are the
        /// marker position converted back through the label's own transform and shown with three
        /// decimals, e.g. 1.5 and 2 give "X : 1.500" and "Y : 2.000" with the current culture's
        /// decimal separator. _dragLabel and _dragObject must exist when this is called.
        /// </summary>
        protected void UpdateLabel()
        {
            if (_view != null)
            {
                double x, y, screenX, screenY;
                screenX = x = _dragObject.X;
                screenY = y = _dragObject.Y;

                _view.Root.Transform.Convert(ref screenX, ref screenY);
                const double PADDING_X = 20;
                screenX += PADDING_X;
                _view.Root.Transform.ConvertBack(ref screenX, ref screenY);

                _dragLabel.Transform.ConvertBack(ref x, ref y);

                _dragLabel.Left = screenX;
                _dragLabel.Top = screenY;
                _dragLabel.Text = string.Format("X : {0}\r\nY : {1}", x.ToString("F3"), y.ToString("F3"));
                _dragLabel.BackgroundColor = _dragObject.ForegroundColor;
            }
        }

        /// <summary>
        /// Sets alpha 96 of 255 on the object and, recursively, on every child, keeping their RGB
        /// values.
        /// </summary>
        protected void MakeTransparentPreview(ICanvasObject obj)
        {
            obj.ForegroundColor = Color.FromArgb(96, obj.ForegroundColor.R, obj.ForegroundColor.G, obj.ForegroundColor.B);
            foreach (var child in obj.Children)
            {
                MakeTransparentPreview(child);
            }
        }

        /// <summary>
        /// Does nothing without a snap target; otherwise the target's saved colour is restored and
        /// its colour scheme reapplied before both guide lines are removed and forgotten.
        /// </summary>
        protected void ClearSnapInfo()
        {
            if (_currentSnapToObject != null)
            {
                _currentSnapToObject.IsHighlighted = false;
                _currentSnapToObject.ForegroundColor = _previousSnapForeground;
                _currentSnapToObject.ApplyColorScheme();
                _currentSnapToObject = null;

                _view.Root.RemoveChild(_horizontalSnapLine);
                _horizontalSnapLine = null;

                _view.Root.RemoveChild(_verticalSnapLine);
                _verticalSnapLine = null;
            }
        }

        /// <summary>
        /// x and y come in and go out in root coordinates; when a target is hit they are replaced
        /// by the snap position converted back from screen pixels. The snap tolerances are in
        /// screen pixels, so they do not change with zoom. With snapping disabled in settings, any
        /// leftover highlight is cleared and the position is left unchanged.
        /// </summary>
        protected void Snap(ref double x, ref double y)
        {
            if (!ViewSettings.Default.SnapEnabled)
            {
                ClearSnapInfo();
                return;
            }

            double screenX = x;
            double screenY = y;
            _view.Root.Transform.Convert(ref screenX, ref screenY);

            double hitX, hitY;
            bool horzSnap = false;
            bool vertSnap = false;
            ICanvasObject hitObject = SnapHitTest(_view.Root, _view.Root.Transform, screenX, screenY, out hitX, out hitY, out horzSnap, out vertSnap);
            if (hitObject != null)
            {
                _view.Root.Transform.ConvertBack(ref hitX, ref hitY);
                x = hitX;
                y = hitY;

                double viewMinX, viewMinY, viewMaxX, viewMaxY;
                // The guide lines span the viewport's visible extents, e.g. a horizontal snap
                // draws a line at the snapped y from viewMinX to viewMaxX.
                _view.Root.Viewport.GetVisibleExtents(out viewMinX, out viewMinY, out viewMaxX, out viewMaxY);

                // Draw snap to lines
                if (horzSnap)
                {
                    // Each guide line is created only when absent and afterwards just has its
                    // endpoints updated.
                    if (_horizontalSnapLine == null)
                    {
                        _horizontalSnapLine = new CanvasObjectLine(new CanvasObjectPoint(x, y, CoordTransform.Identity), new CanvasObjectPoint(x, y, CoordTransform.Identity),
                            CoordTransform.Identity, System.Drawing.Drawing2D.DashStyle.Solid, null);
                        _horizontalSnapLine.ForegroundColor = ViewSettings.Default.SnapLineForegroundColor;
                        _horizontalSnapLine.IsHighlighted = true;
                        _view.Root.AddChild(_horizontalSnapLine);
                    }

                    _horizontalSnapLine.Start.Y = _horizontalSnapLine.End.Y = y;
                    _horizontalSnapLine.Start.X = viewMinX;
                    _horizontalSnapLine.End.X = viewMaxX;
                }

                if (vertSnap)
                {
                    if (_verticalSnapLine == null)
                    {
                        _verticalSnapLine = new CanvasObjectLine(new CanvasObjectPoint(x, y, CoordTransform.Identity), new CanvasObjectPoint(x, y, CoordTransform.Identity),
                            CoordTransform.Identity, System.Drawing.Drawing2D.DashStyle.Solid, null);
                        _verticalSnapLine.ForegroundColor = ViewSettings.Default.SnapLineForegroundColor;
                        _verticalSnapLine.IsHighlighted = true;
                        _view.Root.AddChild(_verticalSnapLine);
                    }

                    _verticalSnapLine.Start.X = _verticalSnapLine.End.X = x;
                    _verticalSnapLine.Start.Y = viewMinY;
                    _verticalSnapLine.End.Y = viewMaxY;
                }

                // Change highlight color of snap object
                if (_currentSnapToObject != hitObject)
                {
                    ClearSnapInfo();
                    _currentSnapToObject = hitObject;
                    _previousSnapForeground = hitObject.ForegroundColor;
                    _currentSnapToObject.ForegroundColor = ViewSettings.Default.SnapLineForegroundColor;
                    _currentSnapToObject.IsHighlighted = true;
                }
            }
            else
                ClearSnapInfo();
        }

        /// <summary>
        /// The three polylines and the drag marker are never snap targets, so the marker cannot
        /// snap to itself or to its own preview curves.
        /// </summary>
        private bool IsPreviewObject(ICanvasObject root)
        {
            return root == _dragPositionPolyline || root == _dragSpeedPolyline||root==_dragAccelerationPolyline || root == _dragObject;
        }

        /// <summary>
        /// Depth-first search over visible children in order, returning the first hit; the root
        /// itself is never tested as a point or line, only its children. For each child the subtree
        /// is tried first, then closeness to a point, then axis alignment with a control point,
        /// then distance to a line; a hit inside a polyline's subtree is reported as the polyline.
        /// Hit coordinates are in screen pixels, and (0,0) with a null result means no hit.
        /// </summary>
        protected ICanvasObject SnapHitTest(ICanvasObject root, ICoordTransform localToScreenTransform,
            double screenX, double screenY, out double hitX, out double hitY, out bool horizontalSnap, out bool verticalSnap)
        {
            horizontalSnap = verticalSnap = false;

            if (IsPreviewObject(root))
            {
                hitX = hitY = 0;
                return null;
            }

            if (!root.IsVisible)
            {
                hitX = hitY = 0;
                return null;
            }

            foreach (ICanvasObject child in root.Children)
            {
                if (child.IsVisible && !IsPreviewObject(child))
                {
                    ICanvasObject hitObj = SnapHitTest(child, localToScreenTransform, screenX, screenY, out hitX, out hitY, out horizontalSnap, out verticalSnap);
                    
                    if (hitObj != null)
                    {
                        if (child is CanvasObjectPolyline)
                            hitObj = child;
                        return hitObj;
                    }

                    // Closeness to a point is checked before alignment, so a point near the cursor
                    // snaps both coordinates, and PointToPointDistanceSqr is compared with 25
                    // there.
                    if (child is CanvasObjectPoint)
                    {
                        CanvasObjectPoint cpt = (child as CanvasObjectPoint);
                        double pointX, pointY;
                        pointX = cpt.X;
                        pointY = cpt.Y;
                        localToScreenTransform.Convert(ref pointX, ref pointY);

                        if ((System.Math.Abs(MathLib.GeomIntersections.PointToPointDistanceSqr(pointX, pointY, screenX, screenY)) < 25))
                        {
                            hitX = pointX;
                            hitY = pointY;
                            return cpt;
                        }

                        // Only control points allow one-axis snapping, vertical before horizontal:
                        // a control point at screen (200,80) with the mouse at (203,150) differs
                        // by 3 < 5 in x, giving a vertical snap at (200,150) with x taken from the
                        // point and y from the mouse.
                        if (child is CanvasObjectControlPoint)
                        {
                            if (System.Math.Abs(pointX - screenX) < 5)
                            {
                                verticalSnap = true;
                                hitX = pointX;
                                hitY = screenY;
                                return cpt;
                            }

                            if (System.Math.Abs(pointY - screenY) < 5)
                            {
                                horizontalSnap = true;
                                hitX = screenX;
                                hitY = pointY;
                                return cpt;
                            }
                        }
                    }

                    // A line is hit when the distance from the mouse to the segment, both in
                    // screen coordinates, is under 5 pixels; the hit position is the one the
                    // distance function reports.
                    if (child is CanvasObjectLine)
                    {
                        CanvasObjectLine line = child as CanvasObjectLine;
                        double x1 = line.Start.X;
                        double y1 = line.Start.Y;
                        double x2 = line.End.X;
                        double y2 = line.End.Y;

                        localToScreenTransform.Convert(ref x1, ref y1);
                        localToScreenTransform.Convert(ref x2, ref y2);

                        double d = MathLib.GeomIntersections.MinimumDistance_PointToLineSegment(x1, y1, x2, y2, screenX, screenY, out hitX, out hitY);

                        if (System.Math.Abs(d) < 5)
                            return line;
                    }
                }

            }

            hitX = hitY = 0;
            return null;
        }

        /// <summary>
        /// Runs only when all three polylines exist. Each curve is built from the copy's
        /// interpolator, and the bool passed is true only when the copy has the matching
        /// CurveComponent flag, false when there is no copy. The Graphics requested from the view
        /// is disposed after the three builds.
        /// </summary>
        protected virtual void UpdatePreviewPolylines()
        {
           if (_dragPositionPolyline != null && _dragSpeedPolyline != null && _dragAccelerationPolyline != null)
           {
                var interpolator = _previewProfile?.Interpolator;
                using (Graphics g = _view.RequestGraphics())
                {
                    Canvas.BuildPolylineFrom(_dragPositionPolyline, interpolator,
                        PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>() ),
                        _previewProfile != null && (_previewProfile.CurveComponents & CurveComponent.PositionControl) == CurveComponent.PositionControl, null, g);

                    Canvas.BuildPolylineFrom(_dragSpeedPolyline, interpolator,
                        PointViewModelFactory.CreatePointViewModel(new SpeedRequest<PointViewModel>()),
                        _previewProfile != null && (_previewProfile.CurveComponents & CurveComponent.SpeedControl) == CurveComponent.SpeedControl, null, g);

                    Canvas.BuildPolylineFrom(_dragAccelerationPolyline, interpolator,
                        PointViewModelFactory.CreatePointViewModel(new AccelerationRequest<PointViewModel>()),
                        _previewProfile != null && (_previewProfile.CurveComponents & CurveComponent.AccelerationControl) == CurveComponent.AccelerationControl, null, g);
                }
            }

        }

    }
}
