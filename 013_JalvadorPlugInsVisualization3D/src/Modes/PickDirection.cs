/*
 * Interactive 3D mode that builds a direction from points clicked on scene geometry. In Vector
 * mode, two points give the origin (the first point) and the direction (second minus first). In
 * PlaneNormal mode, three points give the triangle centroid as origin, and a normal scaled by the
 * mean side length as direction. Pick markers carry an entity flag allocated per instance, so
 * clicking a marker removes that point instead of adding one. Each change runs DisplayResult,
 * which draws an axis marker and raises DataReady once enough points are set. Start adds the
 * companion panel to the UI, and End or Dispose releases the markers.
 */
using System;
using System.Windows.Input;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.PlugIns.Visualization3D.Themes;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public class PickDirection : ViewModeBase3D
    {
        public enum Mode
        {
            /// <summary>
            /// Each mode's numeric value is its point count: Vector needs 2 and PlaneNormal needs
            /// 3. The code casts modes to int as loop bounds.
            /// </summary>
            Vector = 2,
            PlaneNormal,
        }

        /// <summary>
        /// Static, so a new instance starts in whichever mode any instance last switched to.
        /// </summary>
        public static Mode LastPickMode { get; set; } = Mode.Vector;

        private Mode _pickMode = LastPickMode;

        /// <summary>
        /// Bit allocated in the constructor and released in Dispose. Hit-testing compares against
        /// it to tell pick markers from scene geometry.
        /// </summary>
        private long _markerFlag;

        private IRenderTarget _defaultRoot;

        /// <summary>
        /// Equals 3, the largest point count, so the marker array can hold any mode's points.
        /// </summary>
        private const int MaxPixPoint = (int)Mode.PlaneNormal;

        private PointMarker[] _pickMarker = new PointMarker[MaxPixPoint];

        private AxisMarker _resultMarker;

        private PickDirectionWindow _panel;

        public PickDirection(ViewNavigator3D nav, MouseButton defaultTrackBtn, IRenderTarget defaultRoot)
            : base(nav, IconSet.Cursor_FineCross, defaultTrackBtn)
        {
            defaultRoot.ThrowOnNull("defaultRoot");
            nav.ThrowOnNull("nav");
            _defaultRoot = defaultRoot;
            _markerFlag = EntityFlags.AllocFlag();
            for (int index = 0; index < _pickMarker.Length; index++)
            {
                _pickMarker[index] = new PointMarker(nav.Engine, _defaultRoot);
                // OR-ing the flag into each marker's state is what lets OnMouseDown recognise a
                // click on a marker.
                _pickMarker[index].CustomState |= _markerFlag;
            }
            _panel = new PickDirectionWindow(this);
            System.Windows.Controls.DockPanel.SetDock(_panel, System.Windows.Controls.Dock.Top);
            // Starts with the pick-point hint. DisplayResult switches it to pick-or-remove once
            // any point exists.
            EndOnCompletion = true;
            LMBHint = Localizable.StrPickPoint;
        }

        /// <summary>
        /// Only hides the markers. HasData is kept, so slots beyond the current mode can reappear
        /// when switching back.
        /// </summary>
        private void HideAllPicked(int fromIndex)
        {
            for (int index = fromIndex; index < _pickMarker.Length; index++)
                _pickMarker[index].Hide();
        }

        /// <summary>
        /// Fills the first free slot within the current mode's point count. A point exactly equal
        /// to an existing marker frees that slot, so the point is re-placed there. When all slots
        /// are full, the last slot is overwritten. For example, in Vector mode with both points
        /// set, a new click replaces point 1 and moves the tip while the origin stays.
        /// </summary>
        private void AddNextPoint(Vector3 point, IRenderTarget parent)
        {
            int maxPick = (int)PickMode;
            int index = maxPick;
            for (int i = 0; i < maxPick; i++)
            {
                if (_pickMarker[i].Point == point)
                    _pickMarker[i].HasData = false;

                if (!_pickMarker[i].HasData)
                {
                    index = i;
                    break;
                }
            }

            // The search loop leaves index at maxPick when no slot is free, so this check only
            // fires when every slot is full.
            if (index >= maxPick)
                index = (maxPick - 1);

            // DirParent follows the object of the latest pick, whichever slot was filled.
            DirParent = parent;
            _pickMarker[index].SetPoint(point, parent);

            DisplayResult();
        }

        private void RemovePickPoint(ISpatialObject marker)
        {
            // The lookup is by reference. A marker not in the array yields -1 and is ignored.
            int index = Array.IndexOf(_pickMarker, marker);
            if (index >= 0)
            {
                _pickMarker[index].HasData = false;
                _pickMarker[index].Hide();
                DisplayResult();
            }
        }

        /// <summary>
        /// Switching modes hides markers beyond the new count and redisplays retained ones within
        /// it, then recomputes the result. For example, going from PlaneNormal to Vector hides slot
        /// 2 but keeps its point, so switching back restores it.
        /// </summary>
        public Mode PickMode
        {
            get { return _pickMode; }
            set {
                if (_pickMode != value)
                {
                    HideAllPicked((int)value);
                    for (int index = 0; index < (int)value; index++)
                    {
                        if (_pickMarker[index].HasData)
                            _pickMarker[index].Display();
                    }

                    LastPickMode = _pickMode = value;
                    DisplayResult();
                    NotifyPropertyChanged("PickMode");
                }
            }
        }

        private void DisplayResult()
        {
            /*
             * Get the number of valid data
             */
            int dataCount = 0;
            int maxPick = (int)PickMode;
            bool validData = false;
            for (int i = 0; i < maxPick; i++)
            {
                if (_pickMarker[i].HasData)
                {
                    dataCount++;
                    _pickMarker[i].Display();
                }
            }

            // A result is computed only when every slot the mode needs holds data.
            if (dataCount != maxPick)
            {
                // Not collect enough data yet, so hide the marker
                _resultMarker?.Activate(false, _nav.Engine);
            }
            else
            {
                Vector3 dir = new Vector3();
                switch (PickMode)
                {
                    case Mode.Vector:
                        Origin = _pickMarker[0].Point;
                        Direction = _pickMarker[1].Point - _pickMarker[0].Point;
                        // Two coincident points give a zero-length direction, which counts as
                        // invalid.
                        validData = !MathUtil.IsZero(Direction.Length());
                        break;

                    case Mode.PlaneNormal:
                        // The three edges of the triangle p0→p1→p2. If any has zero length, two
                        // points coincide and no result is produced.
                        Vector3 v1 = _pickMarker[0].Point - _pickMarker[1].Point;
                        Vector3 v2 = _pickMarker[1].Point - _pickMarker[2].Point;
                        Vector3 v3 = _pickMarker[2].Point - _pickMarker[0].Point;
                        float v1mag = v1.Length();
                        float v2mag = v2.Length();
                        float v3mag = v3.Length();
                        if (!MathUtil.IsZero(v1mag) && !MathUtil.IsZero(v2mag) && !MathUtil.IsZero(v3mag))
                        {
                            v1.Normalize();
                            v2.Normalize();
                            v3.Normalize();
                            // The absolute dot products of normalized edges measure how far each
                            // pair is from perpendicular. The branches below pick the pair with
                            // the smallest value. For a triangle, all three cross products point
                            // the same way, so the choice only affects precision. For example,
                            // with (0,0,0), (2,0,0) and (0,2,0), the dots are 0.707, 0.707 and 0.
                            // That selects v3×v1 = (0,0,1). Origin becomes (2/3,2/3,0), and
                            // direction becomes (0,0,≈2.276), the mean of sides 2, 2.828 and 2.
                            float[] dots = new float[3] {
                                Math.Abs(Vector3.Dot(v1, v2)),
                                Math.Abs(Vector3.Dot(v2, v3)),
                                Math.Abs(Vector3.Dot(v3, v1)) };

                            if (dots[0] < dots[1])
                            {
                                if (dots[2] < dots[0])
                                    dir = Vector3.Cross(v3, v1);
                                else
                                    dir = Vector3.Cross(v1, v2);
                            }
                            else
                            {
                                if (dots[2] < dots[1])
                                    dir = Vector3.Cross(v3, v1);
                                else
                                    dir = Vector3.Cross(v2, v3);
                            }

                            Origin = (_pickMarker[0].Point + _pickMarker[1].Point + _pickMarker[2].Point) / 3.0f;
                            dir.Normalize();
                            Direction = dir * (v1mag + v2mag + v3mag) / 3.0f;
                            validData = true;
                        }
                        break;
                }
            }

            if (validData)
            {
                // Created lazily on the first valid result. It is drawn from the origin to origin
                // + direction under the default root.
                if (_resultMarker == null)
                    _resultMarker = new AxisMarker();
                _resultMarker.SetBase(_origin, _defaultRoot);
                _resultMarker.SetTip(_origin + _direction);
                _resultMarker.Activate(true, _nav.Engine);
            }
            else
            {
                _resultMarker?.Activate(false, _nav.Engine);
            }

            // Keeps markers beyond the current mode hidden after the display loop above.
            HideAllPicked(maxPick);
            HasValidData = validData;
            if (HasValidData)
            {
                // Raised on every valid recomputation, even when the values are unchanged.
                FireDataReady();
            }

            if (dataCount > 0)
            {
                LMBHint = Localizable.StrPickOrRemovePoint;
            }
            else
                LMBHint = Localizable.StrPickPoint;

        }

        /// <summary>
        /// The screen tip is shown only when non-empty. The panel is expanded and added to the
        /// navigator's UI holder.
        /// </summary>
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            if (!string.IsNullOrEmpty(ScreenTip))
                _nav.ShowScreenMessage(ScreenTip, 2);

            if (_panel != null)
            {
                _panel.IsExpanded = true;
                _nav.UIHolder.Children.Add(_panel);
            }
        }

        /// <summary>
        /// Disposes and nulls every marker and the result marker, then removes the panel. After
        /// End, the marker slots are null.
        /// </summary>
        public override void End(bool cancel)
        {
            for (int index =0; index < _pickMarker.Length; index++)
            {
                if (_pickMarker[index] != null)
                {
                    _pickMarker[index].Dispose();
                    _pickMarker[index] = null;
                }
            }

            if (_resultMarker != null)
            {
                _resultMarker.Dispose();
                _resultMarker = null;
            }

            if (_panel != null)
                _nav.UIHolder.Children.Remove(_panel);

            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        private const int hitArea = 10;

        /// <summary>
        /// Only the tracking button picks. Other buttons go to the base class. A hit within hitArea
        /// around the mouse pixel position either removes a flagged marker (other than the result
        /// marker) or adds the hit point. The event is marked handled even when nothing is hit.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.IsPressed(_trackBtn))
            {
                // Check raytrace for geometry
                System.Windows.Point pt = _nav.PixelTransform.GetMousePixelPosition(e);
                HitResult hit = _nav.Engine.HitTest(HitMode.WithinArea, (float)pt.X, (float)pt.Y, hitArea);
                if (hit != null)
                {
                    if ((hit.Object.CombinedCustomState & _markerFlag) != 0)
                    {
                        if (_resultMarker != hit.Object.DataOrigin)
                            RemovePickPoint(hit.Object.DataOrigin);
                    }
                    else
                    {
                        AddNextPoint(hit.HitPoint, hit.Object);
                    }
                }
                e.Handled = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; NotifyPropertyChanged("Title"); } }
        }

        private string _screenTip;
        public string ScreenTip
        {
            get { return _screenTip; }
            set { if (_screenTip != value) { _screenTip = value; NotifyPropertyChanged("ScreenTip"); } }
        }

        private Vector3 _origin;
        public Vector3 Origin
        {
             get { return _origin; }
            set { if (_origin != value) { _origin = value; NotifyPropertyChanged("Origin"); } }
        }

        private Vector3 _direction;
        public Vector3 Direction
        {
            get { return _direction; }
            set { if (_direction != value) { _direction = value; NotifyPropertyChanged("Direction"); } }
        }

        private IRenderTarget _dirParent;
        public IRenderTarget DirParent
        {
            get { return _dirParent; }
            set { if (_dirParent != value) { _dirParent = value; NotifyPropertyChanged("DirParent"); } }
        }

        private bool _hasValidData;
        public bool HasValidData
        {
            get { return _hasValidData; }
            set { if (_hasValidData != value) { _hasValidData = value; NotifyPropertyChanged("HasValidData"); } }
        }

        public event EventHandler DataReady;
        private void FireDataReady()
        {
            DataReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses null-conditional calls because End may already have disposed and nulled the
        /// markers. The marker flag is released here and reset to 0.
        /// </summary>
        public override void Dispose()
        {
            for (int index = 0; index < _pickMarker.Length; index++)
            {
                _pickMarker[index]?.Dispose();
                _pickMarker[index] = null;
            }

            _resultMarker?.Dispose();
            _resultMarker = null;

            EntityFlags.ReleaseFlag(_markerFlag);
            _markerFlag = 0;

            base.Dispose();
        }
    }
}
