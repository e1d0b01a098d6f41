/*
 * Shared machinery for modes that drag a point over a preview copy of the profile. While a drag
 * object exists, each mouse move converts the pixel position to canvas coordinates, snaps it,
 * moves the drag object and redraws the preview curves and the coordinate label. Subclasses create
 * the drag object, label, polylines and _previewProfile, and remove them when they finish.
 * Snapping searches the visible canvas tree, skipping preview objects, for points, control-point
 * alignments and lines within 5 pixels. It highlights the target and draws guide lines across the
 * visible area, and ClearSnapInfo undoes all of it.
 */
using System;
using System.Linq;

using Jalvador.MathLib;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering {
    /// <summary>
    /// Base class for view modes that show a preview of changes (like point moving, new profile creation).
    /// Dragging, snaping, preview construction.
    /// </summary>
    internal abstract class ViewMode_WithPreview : ViewMode_Base {
        // Dragging
        protected CanvasObjectLine _horizontalSnapLine;
        /// <summary>
        /// The horizontal and vertical guide lines exist only while a snap target is set;
        /// ClearSnapInfo removes them and sets them to null.
        /// </summary>
        protected CanvasObjectLine _verticalSnapLine;
        protected CanvasObjectLabel _dragLabel;
        protected CanvasObjectControlPoint _dragObject;
        protected CanvasObjectPolyline _dragPositionPolyline;
        protected CanvasObjectPolyline _dragSpeedPolyline;
        protected CanvasObjectPolyline _dragAccelerationPolyline;

        /// <summary>
        /// The target's color before it was recolored for snapping; ClearSnapInfo puts it back.
        /// </summary>
        protected System.Drawing.Color _previousSnapForeground;
        protected ICanvasObject _currentSnapToObject;


        /// <summary>
        /// The copy that a drag edits; when it is null, UpdatePreviewPolylines builds the preview
        /// curves from a null generator.
        /// </summary>
        protected Sector _previewProfile;

        protected ViewMode_WithPreview(CamGenViewNavigator nav, string cursorName, System.Windows.Input.MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorName, defaultTrackBtn, autoEnd) {
        }

        #region Mouse Handling & Tracing

        /// <summary>
        /// Snap info is cleared first, which also removes the guide lines, so the old lines are not
        /// themselves found by the snap search.
        /// </summary>
        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            if (_dragObject != null) {
                ClearSnapInfo();

                System.Windows.Point p = _nav.PixelTransform.GetMousePixelPosition(e);
                double x = p.X;
                double y = p.Y;
                _view.Root.Transform.ConvertBack(ref x, ref y);
                Snap(ref x, ref y);
                _dragObject.MoveTo(x, y);

                UpdatePreviewPolylines();

                UpdateLabel();

                _view.Invalidate();

                e.Handled = true;
                return;
            }

            base.OnMouseMove(e);
        }

        #endregion

        /// <summary>
        /// Expects _dragObject and _dragLabel to have been created. The label is placed 20 pixels
        /// to the right of the drag point by converting to screen, adding 20 and converting back.
        /// Its text shows the point in the label's own coordinates with three decimals, so 1.5
        /// reads "1.500".
        /// </summary>
        protected void UpdateLabel() {
            if (_view != null) {
                double x, y, secX, secY;
                x = secX = _dragObject.X;
                y = secY = _dragObject.Y;
                _view.Root.Transform.Convert(ref secX, ref secY);
                secX += 20.0;
                _view.Root.Transform.ConvertBack(ref secX, ref secY);

                _dragLabel.Transform.ConvertBack(ref x, ref y);

                _dragLabel.Left = secX;
                _dragLabel.Top = secY;
                _dragLabel.Text = string.Format("X : {0}\r\nY : {1}", x.ToString("F3"), y.ToString("F3"));
                _dragLabel.BackgroundColor = _dragObject.ForegroundColor;
            }
        }

        protected void MakeTransparentPreview(ICanvasObject obj) {
            // Alpha 96 of 255 keeps the RGB values, so opaque red (255,0,0) becomes (96,255,0,0);
            // children are changed the same way, recursively.
            obj.ForegroundColor = System.Drawing.Color.FromArgb(96, obj.ForegroundColor.R, obj.ForegroundColor.G, obj.ForegroundColor.B);

            foreach (ICanvasObject child in obj.Children) {
                MakeTransparentPreview(child);
            }
        }

        /// <summary>
        /// Does nothing unless a snap target is set; otherwise it restores the target's color and
        /// highlight, reapplies its color scheme and removes both guide lines.
        /// </summary>
        protected void ClearSnapInfo() {
            if (_currentSnapToObject != null) {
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
        /// x and y are canvas coordinates on entry and exit; with snapping off they stay unchanged
        /// and any old snap state is cleared.
        /// </summary>
        protected void Snap(ref double x, ref double y) {
            if (!Properties.ViewSettings.Default.SnapEnabled) {
                ClearSnapInfo();
                return;
            }

            // Convert from local position transform coordinates into screen coordinates.
            double screenX = x, screenY = y;
            _view.Root.Transform.Convert(ref screenX, ref screenY);

            double destX, destY;
            bool horSnap = false, vertSnap = false;

            ICanvasObject snapObj = SnapHitTest(_view.Root, _view.Root.Transform, screenX, screenY, out destX, out destY, out horSnap, out vertSnap);

            if (snapObj != null) {
                // SnapHitTest reports screen coordinates, so they are converted back before
                // overwriting x and y.
                _view.Root.Transform.ConvertBack(ref destX, ref destY);
                x = destX;
                y = destY;

                double minX, minY, maxX, maxY;
                _view.Root.Viewport.GetVisibleExtents(out minX, out minY, out maxX, out maxY);

                // A horizontal guide spans the visible X extent at the snapped y, and a vertical
                // one spans the visible Y extent at the snapped x; both use identity transforms,
                // so their ends are given in the same coordinates as x and y.
                if (horSnap) {
                    if (_horizontalSnapLine == null) {
                        _horizontalSnapLine = new CanvasObjectLine(new CanvasObjectPoint(x, y, CoordTransform.Identity),
                                                                   new CanvasObjectPoint(x, y, CoordTransform.Identity), CoordTransform.Identity);
                        _horizontalSnapLine.ForegroundColor = Properties.ViewSettings.Default.SnapLineForegroundColor;
                        _horizontalSnapLine.IsHighlighted = true;
                        _view.Root.AddChild(_horizontalSnapLine);
                    }

                    _horizontalSnapLine.Start.Y = _horizontalSnapLine.End.Y = y;
                    _horizontalSnapLine.Start.X = minX;
                    _horizontalSnapLine.End.X = maxX;
                }

                if (vertSnap) {
                    if (_verticalSnapLine == null) {
                        _verticalSnapLine = new CanvasObjectLine(new CanvasObjectPoint(x, y, CoordTransform.Identity),
                                                                 new CanvasObjectPoint(x, y, CoordTransform.Identity), CoordTransform.Identity);
                        _verticalSnapLine.ForegroundColor = Properties.ViewSettings.Default.SnapLineForegroundColor;
                        _verticalSnapLine.IsHighlighted = true;
                        _view.Root.AddChild(_verticalSnapLine);
                    }

                    _verticalSnapLine.Start.X = _verticalSnapLine.End.X = x;
                    _verticalSnapLine.Start.Y = minY;
                    _verticalSnapLine.End.Y = maxY;
                }

                // For a new target the previous one is restored first, then the new target's color
                // is saved and replaced by the snap color.
                if (_currentSnapToObject != snapObj) {
                    ClearSnapInfo();
                    _currentSnapToObject = snapObj;
                    _previousSnapForeground = snapObj.ForegroundColor;
                    _currentSnapToObject.ForegroundColor = Properties.ViewSettings.Default.SnapLineForegroundColor;
                    _currentSnapToObject.IsHighlighted = true;
                }
            }
            else {
                ClearSnapInfo();
            }
        }

        /// <summary>
        /// Keeps the drag point and its preview curves out of the snap search, so a drag cannot
        /// snap to itself.
        /// </summary>
        private bool IsPreviewObject(ICanvasObject root) {
            return root == _dragPositionPolyline
                || root == _dragSpeedPolyline
                || root == _dragAccelerationPolyline
                || root == _dragObject;
        }

        /// <summary>
        /// A depth-first search in child order in which the first match wins; invisible objects and
        /// their subtrees are skipped. For a point, a match means being within 5 pixels, because
        /// the squared distance must be below 25. Control points also match when only X or only Y
        /// is within 5 pixels, which sets the vertical or horizontal flag. Lines match when the
        /// segment lies within 5 pixels. Results are in screen coordinates, with zeros and null
        /// when nothing matches.
        /// </summary>
        protected ICanvasObject SnapHitTest(ICanvasObject root, ICoordTransform localToScreenTransform,
            double screenX, double screenY,
            out double hitX, out double hitY, out bool horizontalSnap, out bool verticalSnap) {
            horizontalSnap = false;
            verticalSnap = false;

            // If an object is one of preview objects, skip it.
            if (IsPreviewObject(root)) {
                hitX = hitY = 0.0;
                return null;
            }

            if (root.IsVisible) {
                foreach (ICanvasObject child in root.Children) {
                    if (child.IsVisible) {
                        if (!IsPreviewObject(child)) {
                            // Search hit child first
                            ICanvasObject hitChild = SnapHitTest(child, localToScreenTransform, screenX, screenY, out hitX, out hitY, out horizontalSnap, out verticalSnap);
                            if (hitChild != null) {
                                // A hit inside a polyline reports the polyline itself as the
                                // target.
                                if (child is CanvasObjectPolyline) {
                                    hitChild = child;
                                }

                                return hitChild;
                            }
                            else {
                                // Search the child
                                if (child is CanvasObjectPoint) {
                                    CanvasObjectPoint pt = child as CanvasObjectPoint;
                                    double hitX0 = pt.X, hitY0 = pt.Y;
                                    localToScreenTransform.Convert(ref hitX0, ref hitY0);
                                    double d2 = GeomIntersections.PointToPointDistanceSqr(hitX0, hitY0, screenX, screenY);
                                    // For example, a point at (100,100) with the cursor at
                                    // (103,104) gives 25, which is not below 25; the control-point
                                    // check then finds 3 pixels in X and returns a vertical snap
                                    // at (100,104).
                                    if (Math.Abs(d2) < 25.0) {
                                        hitX = hitX0;
                                        hitY = hitY0;
                                        return pt;
                                    }
                                    else {
                                        // For control points allow for a bit weaker horizontal and vertical alignmnet.
                                        if (child is CanvasObjectControlPoint) {
                                            if (Math.Abs(hitX0 - screenX) < 5.0) {
                                                verticalSnap = true;
                                                hitX = hitX0;
                                                hitY = screenY;
                                                return pt;
                                            }
                                            else if (Math.Abs(hitY0 - screenY) < 5.0) {
                                                horizontalSnap = true;
                                                hitX = screenX;
                                                hitY = hitY0;
                                                return pt;
                                            }
                                        }
                                    }
                                }
                                else {
                                    if (child is CanvasObjectLine) {
                                        CanvasObjectLine ln = child as CanvasObjectLine;
                                        double hitX0 = ln.Start.X, hitY0 = ln.Start.Y;
                                        localToScreenTransform.Convert(ref hitX0, ref hitY0);
                                        double destX0 = ln.End.X, destY0 = ln.End.Y;
                                        localToScreenTransform.Convert(ref destX0, ref destY0);
                                        double d3 = GeomIntersections.MinimumDistance_PointToLineSegment(hitX0, hitY0, destX0, destY0, screenX, screenY, out hitX, out hitY);
                                        if (Math.Abs(d3) < 5.0) {
                                            return child;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            hitX = hitY = 0.0;
            return null;
        }

        /// <summary>
        /// Nothing is built unless all three preview polylines exist; indexes 0, 1 and 2 give the
        /// position, speed and acceleration curves.
        /// </summary>
        protected virtual void UpdatePreviewPolylines() {
            // Update preview lines.
            if (_dragPositionPolyline != null && _dragSpeedPolyline != null && _dragAccelerationPolyline != null) {
                IOutputGenerator gen = _previewProfile != null ? _previewProfile.OutputGenerator : null;
                _dragPositionPolyline.BuildPolylineFrom(gen, 0, true);
                _dragSpeedPolyline.BuildPolylineFrom(gen, 1, true);
                _dragAccelerationPolyline.BuildPolylineFrom(gen, 2, true);
            }
        }
    }
}
