using System.Drawing;
using System.Windows;
using System.Windows.Input;

using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// A view mode that snaps a dragged position to the points, control point axes and lines of
    /// the view, highlights the object snapped to and draws guide lines across the visible area.
    /// Objects of the mode's own preview are left out of the search.
    /// </summary>
    public abstract class ViewMode_WithSnapping<TView> : ViewMode_Base<TView> where TView : ICurvesView
    {
        protected CanvasObjectLine _horizontalSnapLine;
        protected CanvasObjectLine _verticalSnapLine;
        protected Color _previousSnapForeground;
        protected ICanvasObject _currentSnapToObject;

        protected ViewMode_WithSnapping(CurveViewNavigator<TView> nav, ComponentResourceKey cursorKey, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorKey, defaultTrackBtn, autoEnd)
        {
        }

        /// <summary>
        /// Restores the colour of the object that was snapped to and removes both guide lines; does
        /// nothing when no snap is active.
        /// </summary>
        protected void ClearSnapInfo()
        {
            if (_currentSnapToObject != null)
            {
                _currentSnapToObject.IsHighlighted = false;
                _currentSnapToObject.ForegroundColor = _previousSnapForeground;
                _currentSnapToObject.ApplyColorScheme();
                _currentSnapToObject = null;

                if (_horizontalSnapLine != null)
                    _view.Root.RemoveChild(_horizontalSnapLine);
                _horizontalSnapLine = null;

                if (_verticalSnapLine != null)
                    _view.Root.RemoveChild(_verticalSnapLine);
                _verticalSnapLine = null;
            }
        }

        /// <summary>
        /// Changes x and y (canvas coordinates) to the snap target. Hit-testing is done in screen
        /// pixels, so the tolerance does not change with zoom. The "SnapEnabled" view setting turns
        /// snapping off.
        /// </summary>
        protected void Snap(ref double x, ref double y)
        {
            var viewSettings = _view.ViewSettings;
            if (!viewSettings.GetVisibility("SnapEnabled"))
            {
                ClearSnapInfo();
                return;
            }

            double screenX = x;
            double screenY = y;
            _view.Root.Transform.Convert(ref screenX, ref screenY);

            double hitX, hitY;
            bool horzSnap, vertSnap;
            ICanvasObject hitObject = SnapHitTest(_view.Root, _view.Root.Transform, screenX, screenY, out hitX, out hitY, out horzSnap, out vertSnap);
            if (hitObject == null)
            {
                ClearSnapInfo();
                return;
            }

            _view.Root.Transform.ConvertBack(ref hitX, ref hitY);
            x = hitX;
            y = hitY;

            // Change highlight color of snap object; a new target drops the old guide lines
            if (_currentSnapToObject != hitObject)
            {
                ClearSnapInfo();
                _currentSnapToObject = hitObject;
                _previousSnapForeground = hitObject.ForegroundColor;
                _currentSnapToObject.ForegroundColor = viewSettings.GetColor("SnapLineForegroundColor");
                _currentSnapToObject.IsHighlighted = true;
            }

            double viewMinX, viewMinY, viewMaxX, viewMaxY;
            _view.Root.Viewport.GetVisibleExtents(null, out viewMinX, out viewMinY, out viewMaxX, out viewMaxY);

            // Each guide line is created once, then stretched across the visible area on every move.
            if (horzSnap)
            {
                if (_horizontalSnapLine == null)
                    _horizontalSnapLine = AddSnapLine(x, y, viewSettings);
                _horizontalSnapLine.Start.Y = _horizontalSnapLine.End.Y = y;
                _horizontalSnapLine.Start.X = viewMinX;
                _horizontalSnapLine.End.X = viewMaxX;
            }

            if (vertSnap)
            {
                if (_verticalSnapLine == null)
                    _verticalSnapLine = AddSnapLine(x, y, viewSettings);
                _verticalSnapLine.Start.X = _verticalSnapLine.End.X = x;
                _verticalSnapLine.Start.Y = viewMinY;
                _verticalSnapLine.End.Y = viewMaxY;
            }
        }

        private CanvasObjectLine AddSnapLine(double x, double y, IViewSettings viewSettings)
        {
            var transform = _view.Root.Transform;
            var line = new CanvasObjectLine(new CanvasObjectPoint(x, y, transform, viewSettings), new CanvasObjectPoint(x, y, transform, viewSettings),
                transform, System.Drawing.Drawing2D.DashStyle.Solid, null, viewSettings);
            line.ForegroundColor = viewSettings.GetColor("SnapLineForegroundColor");
            line.IsHighlighted = true;
            line.IsHitTestVisible = false;
            _view.Root.AddChild(line);
            return line;
        }

        /// <summary>
        /// Objects of the mode's own preview, which are never snapped to.
        /// </summary>
        protected virtual bool IsPreviewObject(ICanvasObject root)
        {
            return root == _horizontalSnapLine || root == _verticalSnapLine;
        }

        /// <summary>
        /// Depth-first search over visible objects that are not preview objects. The first match
        /// wins: point within 5 pixels, then control point aligned on X or Y, then line within 5
        /// pixels.
        /// </summary>
        protected ICanvasObject SnapHitTest(ICanvasObject root, ICoordTransform localToScreenTransform,
            double screenX, double screenY, out double hitX, out double hitY, out bool horizontalSnap, out bool verticalSnap)
        {
            horizontalSnap = verticalSnap = false;
            hitX = hitY = 0;

            if (IsPreviewObject(root) || !root.IsVisible || root == _horizontalSnapLine || root == _verticalSnapLine)
                return null;

            foreach (ICanvasObject child in root.Children)
            {
                if (!child.IsVisible || IsPreviewObject(child) || child == _horizontalSnapLine || child == _verticalSnapLine)
                    continue;

                ICanvasObject hitObj = SnapHitTest(child, localToScreenTransform, screenX, screenY, out hitX, out hitY, out horizontalSnap, out verticalSnap);
                if (hitObj != null)
                {
                    // A hit inside a polyline is reported as the polyline itself, so that object is
                    // the one highlighted.
                    if (child is MotionProfile.CanvasObjectPolyline || child is CanvasObjectPolyline)
                        hitObj = child;
                    return hitObj;
                }

                var point = child as CanvasObjectPoint;
                if (point != null)
                {
                    double pointX = point.X;
                    double pointY = point.Y;
                    localToScreenTransform.Convert(ref pointX, ref pointY);

                    // The distance is squared, so 25 means a radius of 5 pixels.
                    if (System.Math.Abs(MathLib.GeomIntersections.PointToPointDistanceSqr(pointX, pointY, screenX, screenY)) < 25)
                    {
                        hitX = pointX;
                        hitY = pointY;
                        return point;
                    }

                    if (child is MotionProfile.CanvasObjectControlPoint)
                    {
                        // X is checked before Y, so a point aligned on both axes gives only a
                        // vertical snap.
                        if (System.Math.Abs(pointX - screenX) < 5)
                        {
                            verticalSnap = true;
                            hitX = pointX;
                            hitY = screenY;
                            return point;
                        }

                        if (System.Math.Abs(pointY - screenY) < 5)
                        {
                            horizontalSnap = true;
                            hitX = screenX;
                            hitY = pointY;
                            return point;
                        }
                    }
                }

                var line = child as CanvasObjectLine;
                if (line != null)
                {
                    double x1 = line.Start.X;
                    double y1 = line.Start.Y;
                    double x2 = line.End.X;
                    double y2 = line.End.Y;
                    localToScreenTransform.Convert(ref x1, ref y1);
                    localToScreenTransform.Convert(ref x2, ref y2);

                    double d = MathLib.GeomIntersections.MinimumDistance_PointToLineSegment(x1, y1, x2, y2, screenX, screenY, ref hitX, ref hitY);
                    if (System.Math.Abs(d) < 5)
                        return line;
                }
            }

            hitX = hitY = 0;
            return null;
        }
    }
}
