/*
 * Lets the user pick up to four points on rendered 3D objects and derives one result point from
 * them: the point itself, the midpoint of two, or the centre of a circle through three or of a
 * sphere through four. Clicks with the tracking button are hit-tested; a hit on an object adds a
 * pick marker and a hit on a pick marker removes it. Every change goes through DisplayResult,
 * which recomputes the result marker, updates Point and HasValidData and raises DataReady. All
 * markers carry a flag bit allocated in the constructor so hits on them can be told apart, and
 * Dispose releases that bit. Start adds the options panel to the navigator's UI; End disposes the
 * markers and removes the panel again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.SharedLibrary;
using SharpDX;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public class PickPoint : ViewModeBase3D
    {
        /// <summary>Selects, how the resulting point is calculated from the picked points</summary>
        public enum Mode
        {
            /// <summary>
            /// Each value equals the number of picked points the mode needs, and the code casts it
            /// straight to a slot count into _pickMarker, so no value may exceed MaxPixPoint.
            /// </summary>
            Single = 1,
            Middle = 2,
            Center3Circle = 3,
            Center4Sphere = 4
        }
        /// <summary>
        /// Shared by all instances: a new PickPoint starts in the mode last chosen anywhere,
        /// because _pickMode is initialised from it and the PickMode setter writes both.
        /// </summary>
        public static Mode LastPickMode { get; set; } = Mode.Single;

        private Mode _pickMode = LastPickMode;

        /// <summary>
        /// Bit taken from EntityFlags and ORed into every marker's CustomState; OnMouseDown tests a
        /// hit object's CombinedCustomState against it to recognise its own markers.
        /// </summary>
        private long _markerFlag;
        private IRenderTarget _defaultRoot;
        private const int MaxPixPoint = 4;
        /// <summary>
        /// Fixed slots for picked points; only the first (int)PickMode slots take part in a result,
        /// while the rest keep their data but stay hidden.
        /// </summary>
        private PointMarker[] _pickMarker = new PointMarker[MaxPixPoint];
        private PointMarker _resultMarker;
        private PickPointWindow _panel;
        private long _visibilityMask;
        private bool _hasValidData;
        /// <summary>
        /// Passed as the area argument of the engine's HitTest around the mouse position.
        /// </summary>
        private const int hitArea = 10;
        private string _title;
        private string _screenTip;
        private Vector3 _point;
        private IRenderTarget _pointParent;

        /// <summary>
        /// Creates all four pick markers and the result marker under defaultRoot up front; the rest
        /// of the class only moves, shows and hides them until End or Dispose frees them.
        /// </summary>
        public PickPoint(ViewNavigator3D nav, MouseButton defaultTrackBtn, long visibilityMask, IRenderTarget defaultRoot) :
            base(nav, IconSet.Cursor_FineCross, defaultTrackBtn)
        {
            defaultRoot.ThrowOnNull(nameof(defaultRoot));
            nav.ThrowOnNull(nameof(nav));
            _defaultRoot = defaultRoot;

            _markerFlag = EntityFlags.AllocFlag();
            for (int i = 0; i < _pickMarker.Length; i++)
            {
                _pickMarker[i] = new PointMarker(nav.Engine, _defaultRoot);
                _pickMarker[i].CustomState |= _markerFlag;
            }

            _resultMarker = new PointMarker(nav.Engine, _defaultRoot);
            _resultMarker.Material = Colors3D.PointTargetMaterial;
            _resultMarker.CustomState |= _markerFlag;

            // The panel is docked at the top; Start adds it to the navigator's UIHolder and End
            // removes it.
            _panel = new PickPointWindow(this);
            DockPanel.SetDock(_panel, Dock.Top);

            _visibilityMask = visibilityMask;

            EndOnCompletion = true;
            LMBHint = Properties.Localizable.StrPickPoint;
        }

        /// <summary>
        /// Only hides markers from fromIndex on; their HasData stays set, so a later PickMode
        /// change can show them again with their old points.
        /// </summary>
        private void HideAllPicked(int fromIndex)
        {
            for (int i = fromIndex; i < _pickMarker.Length; i++)
            {
                _pickMarker[i]?.Hide();
            }
        }

        /// <summary>
        /// The new point goes into the first of the first m slots whose HasData is clear; a filled
        /// slot whose point equals the new one is cleared when the scan reaches it, so that slot
        /// can take the point again.
        /// </summary>
        private void AddNextPoint(Vector3 point, IRenderTarget parent)
        {
            // Slot count for the current mode, e.g. 3 for Center3Circle.
            int m = (int)PickMode;

            //Check if the point is already there, delete if true, add otherwise
            int r = 0;
            for (int i = 0; i < m; i++)
            {
                if (_pickMarker[i].Point == point)
                {
                    //The marker nees removing, as the same point is picked again
                    _pickMarker[i].HasData = false;
                }

                if (!_pickMarker[i].HasData)
                {
                    r = i;      //Should only be index of the first picked marker slot
                    break;
                }
            }
            if (r >= m)
            {
                r = m - 1;      //Replace the last later
            }

            // PointParent follows the object of the latest hit, while DisplayResult attaches the
            // result marker to the parent of slot 0 or slot 1.
            PointParent = parent;
            //Store the point and show it
            _pickMarker[r].SetPoint(point, parent);

            DisplayResult();
        }

        private void RemovePickPoint(ISpatialObject marker)
        {
            // The hit object's DataOrigin is looked up in _pickMarker; the result marker or any
            // other object gives -1 and is ignored.
            int i = Array.IndexOf(_pickMarker, marker);
            if (i >= 0)
            {
                _pickMarker[i].HasData = false;
                _pickMarker[i].Hide();

                DisplayResult();
            }
        }

        /// <summary>
        /// Counts and shows the filled slots among the first m, and computes the result only when
        /// all m are filled; otherwise, or when a construction fails, the result marker is hidden
        /// and HasValidData goes false.
        /// </summary>
        private void DisplayResult()
        {
            DVector3 center;
            DVector3 sphereCenter;
            int data = 0;
            int m = (int)PickMode;

            for(int i = 0; i < m; i++)
            {
                if(_pickMarker[i].HasData)
                {
                    data++;
                    _pickMarker[i].Display();
                }
            }

            bool validData = false;
            if (m == data)
            {
                //We have a result to display, try to calculate it
                switch (PickMode)
                {
                    case Mode.Single:
                        _resultMarker.SetPoint(_pickMarker[0].Point, _pickMarker[0].VisualParent);
                        validData = true;
                        break;
                    case Mode.Middle:
                        // Midpoint of the two picks, e.g. (0,0,0) and (2,4,6) give (1,2,3); the
                        // result is attached to the second point's parent.
                        _resultMarker.SetPoint((_pickMarker[0].Point + _pickMarker[1].Point) / 2f, _pickMarker[1].VisualParent);
                        validData = true;
                        break;
                    case Mode.Center3Circle:
                        // Computed in double precision; when CircleByThreePoints returns false,
                        // validData stays false and the result marker is hidden below.
                        if (Construct.CircleByThreePoints(_pickMarker[0].Point.AsDVector3(), _pickMarker[1].Point.AsDVector3(), _pickMarker[2].Point.AsDVector3(), out center))
                        {
                            _resultMarker.SetPoint(center.AsVector3(), _pickMarker[1].VisualParent);
                            validData = true;
                        }
                        break;
                    case Mode.Center4Sphere:
                        if (Construct.SphereByFourPoints(_pickMarker[0].Point.AsDVector3(), _pickMarker[1].Point.AsDVector3(), _pickMarker[2].Point.AsDVector3(), _pickMarker[3].Point.AsDVector3(), out sphereCenter))
                        {
                            _resultMarker.SetPoint(sphereCenter.AsVector3(), _pickMarker[1].VisualParent);
                            _resultMarker.Display();
                            validData = true;
                        }
                        break;
                }
            }

            if (!validData)
            {
                //We are in an invalid state, remove the result marker
                if (!_resultMarker.Hidden)
                {
                    _resultMarker.Hide();
                }
            }
            else
            {
                _resultMarker.Display();
            }

            // Slots beyond the mode's count are hidden after each recompute, e.g. after switching
            // from Center4Sphere to Middle, slots 2 and 3 stay hidden but keep their data.
            HideAllPicked(m);

            HasValidData = validData;
            if (HasValidData)
            {
                // _point is written directly; going through the Point setter would call
                // HideAllPicked(0) and hide the pick markers just shown.
                _point = _resultMarker.Point;
                NotifyPropertyChanged(nameof(Point));
                // DataReady is raised on every recompute that ends valid, including one caused by
                // a mode change, not only on a new click.
                FireDataReady();
            }

            // Multi-point modes with at least one pick get the hint that clicks can also remove
            // points.
            if (PickMode != Mode.Single && data > 0)
            {
                LMBHint = Properties.Localizable.StrPickOrRemovePoint;
            }
            else
            {
                LMBHint = Properties.Localizable.StrPickPoint;
            }
        }

        public Mode PickMode
        {
            get { return _pickMode; }
            set
            {
                // Hides slots at and beyond the new count and redisplays filled slots below it,
                // before the result is recomputed for the new mode.
                if(_pickMode != value)
                {
                    HideAllPicked((int)value);
                    for(int i = 0; i < (int)value; i++)
                    {
                        if (_pickMarker[i].HasData)
                        {
                            _pickMarker[i].Display();
                        }
                    }

                    // Also stored in the static LastPickMode, so the next PickPoint opens in this
                    // mode.
                    LastPickMode = _pickMode = value;
                    DisplayResult();
                    NotifyPropertyChanged(nameof(PickMode));
                }
            }
        }

        public override void Start(MouseButton? track)
        {
            base.Start(track);
            // The screen message appears only when a ScreenTip has been set.
            if (!string.IsNullOrEmpty(ScreenTip))
            {
                _nav.ShowScreenMessage(ScreenTip, 2, true);
            }
            if (_panel != null)
            {
                _panel.IsExpanded = true;
                _nav.UIHolder.Children.Add(_panel);
            }
        }
        /// <summary>
        /// Disposes and nulls every marker before base.End; Dispose's null checks then skip them,
        /// and the Point setter's null check keeps it off the disposed result marker.
        /// </summary>
        public override void End(bool cancel)
        {
            for (int i = 0; i < _pickMarker.Length; i++)
            {
                if (_pickMarker[i] != null)
                {
                    _pickMarker[i].Dispose();
                    _pickMarker[i] = null;
                }
            }
            if (_resultMarker != null)
            {
                _resultMarker.Dispose();
                _resultMarker = null;
            }
            if (_panel != null)
            {
                _nav.UIHolder.Children.Remove(_panel);
            }
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.IsPressed(_trackBtn))
            {
                //Check, if a point was clicked, if none was clicked, process the picking
                var mp = _nav.PixelTransform.GetMousePixelPosition(e);
                // Hit test at the mouse pixel position; when it returns null nothing changes, but
                // the click is still marked handled below.
                var r = _nav.Engine.HitTest(HitMode.BestHit, (float)mp.X, (float)mp.Y, hitArea);
                if (r != null)
                {
                    // A hit carrying the marker flag is one of this mode's markers: a pick marker
                    // is removed, and a click on the result marker is ignored.
                    if ((r.Object.CombinedCustomState & _markerFlag) != 0)
                    {
                        //A picked marker was clicked, remove it unless it is the result
                        if(_resultMarker != r.Object.DataOrigin)
                        {
                            RemovePickPoint(r.Object.DataOrigin);
                        }
                    }
                    else
                    {
                        // Any other object adds a point at the exact hit position, with the hit
                        // object as its parent.
                        AddNextPoint(r.HitPoint, r.Object);
                    }
                }
                e.Handled = true;
            }
            else
            {
                // Clicks with other buttons go to the base class unchanged.
                base.OnMouseDown(e);
            }
        }
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        public string ScreenTip
        {
            get { return _screenTip; }
            set
            {
                if (_screenTip != value)
                {
                    _screenTip = value;
                    NotifyPropertyChanged(nameof(ScreenTip));
                }
            }
        }

        /// <summary>
        /// Setting Point from outside hides every pick marker and shows only the result marker at
        /// the new position; HasValidData is not changed here.
        /// </summary>
        public Vector3 Point
        {
            get { return _point; }
            set
            {
                if (_point != value)
                {
                    _point = value;
                    HideAllPicked(0);
                    if (_resultMarker != null)
                    {
                        _resultMarker.Point = _point;
                        _resultMarker.HasData = true;
                        _resultMarker.Display();
                    }

                    NotifyPropertyChanged(nameof(Point));
                }
            }
        }

        /// <summary>
        /// Object hit by the most recently added pick, set in AddNextPoint.
        /// </summary>
        public IRenderTarget PointParent
        {
            get { return _pointParent; }
            set
            {
                if (_pointParent != value)
                {
                    _pointParent = value;
                    NotifyPropertyChanged(nameof(PointParent));
                }
            }
        }

        /// <summary>
        /// DisplayResult sets this true only when all slots of the mode are filled and the
        /// construction for the mode succeeded.
        /// </summary>
        public bool HasValidData
        {
            get { return _hasValidData; }
            set
            {
                if (_hasValidData != value)
                {
                    _hasValidData = value;
                    NotifyPropertyChanged(nameof(HasValidData));
                }
            }
        }

        public event EventHandler DataReady;
        private void FireDataReady()
        {
            DataReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes any markers End has not already disposed, then returns the flag bit to
        /// EntityFlags and zeroes the field.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; i < _pickMarker.Length; i++)
            {
                if (_pickMarker[i] != null)
                {
                    _pickMarker[i].Dispose();
                    _pickMarker[i] = null;
                }
            }
            if (_resultMarker != null)
            {
                _resultMarker.Dispose();
                _resultMarker = null;
            }

            EntityFlags.ReleaseFlag(_markerFlag);
            _markerFlag = 0;

            base.Dispose();
        }
    }
}
