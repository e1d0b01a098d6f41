/*
 * Lets the user define a 3D axis as a start point and an end point, shown in the scene by an
 * AxisMarker and edited through a PickAxisWindow panel. Each endpoint is picked by starting a
 * child PickPoint mode. That child's DataReady events preview the point live, and its Ended event
 * either commits the picked point or restores the point and marker parent saved before the child
 * started. Only one child picker runs at a time, because _pickPointMode is non-null while one is
 * active. Apply or discard on the panel ends this mode, which removes the panel and disposes the
 * marker.
 */
using SharpDX;
using System;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.Lib3D;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.MathLib;
using System.Windows;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PickAxis : ViewModeBase3D
    {
        /// <summary>
        /// Fallback visual parent for the marker when no other parent is known; it is also passed
        /// as the root to every child PickPoint mode.
        /// </summary>
        IRenderTarget _defaultRoot = null;
        AxisMarker _marker;
        PickAxisWindow _panel;
        long _visibilityMask;
        /// <summary>
        /// Both endpoints start at zero, so HasValidData stays false until they differ and the
        /// marker is active.
        /// </summary>
        private Vector3 _axisStart = Vector3.Zero;
        private Vector3 _axisEnd = Vector3.Zero;
        string _title;
        /// <summary>
        /// Non-null only while a child point picker is running; StartPickOrigin and StartPickTip do
        /// nothing while it is set.
        /// </summary>
        PickPoint _pickPointMode = null;
        /// <summary>
        /// Snapshot taken just before a child picker starts, so a canceled or empty pick can put
        /// the endpoint and marker parent back.
        /// </summary>
        Vector3 _originalPoint = Vector3.Zero;
        IRenderTarget _originalParent = null;
        

        public PickAxis(ViewNavigator3D nav, MouseButton defaultTrackBtn, long visibilityMask, IRenderTarget defaultRoot) 
            : base(nav,null, defaultTrackBtn)
        {
            nav.ThrowOnNull("defaultRoot");
            

            _defaultRoot = defaultRoot;
            
            this.LMBHint = string.Empty;
            _panel = new PickAxisWindow(this);
            _visibilityMask = visibilityMask;
            EndOnCompletion = true;
        }
    #region ViewMode
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            // The panel is attached here and detached again in End, so it is visible only while
            // the mode runs.
            _nav.UIHolder.Children.Add(_panel);
        }
        public override void End(bool cancel)
        {
            if (_panel != null) _nav.UIHolder.Children.Remove(_panel);
            // The marker is nulled after disposal so a later Dispose does not dispose it a second
            // time; the next SetAxis or pick creates a fresh one.
            if (_marker != null)
            {
                _marker.Dispose();
                _marker = null;
            }
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            
        }
        public override void OnKeyUp(KeyEventArgs e)
        {
            // Key-up is forwarded to the base key-up handler.
            base.OnKeyUp(e);
        }

        public override void Dispose()
        {
            if (_marker != null)
            {
                _marker.Dispose();
                _marker = null;
            }
            base.Dispose();
       }
        #endregion


  
        /// <summary>
        /// Gets the defined Axis
        /// start contains the Origin of the Axis
        /// end contains a position in direction of the axis
        /// 
        /// Orientation = (end -start)
        /// </summary>
        public bool GetAxis(out Vector3 start, out Vector3 end)
        {
            // Without valid data both outputs are zero vectors and the caller gets false, so
            // callers must check the return value.
            if (!HasValidData)
            {
                start = Vector3.Zero;
                end = Vector3.Zero;
                return false;
            }
            start = AxisStart;
            end = AxisEnd;
            return true;
        }
        /// <summary>
        /// Sets both endpoints at once, creates the marker if needed, and activates it with the
        /// navigator's engine, which HasValidData requires before it can report true.
        /// </summary>
        public void SetAxis(Vector3 start, Vector3 end)
        {
            AxisStart = start;
            AxisEnd = end;
            if (_marker == null)
            {
                _marker = new AxisMarker();
            }
            // An existing parent is kept; only a marker without one is placed under the default
            // root.
            if(_marker.VisualParent == null)
            {
                _marker.VisualParent = _defaultRoot;
            }
            
            _marker.Activate(true, _nav.Engine);
            
            NotifyPropertyChanged("HasValidData");
        }
        public bool HasValidData { 
            get
            {
                if (_marker != null && _marker.IsActive)
                {
                    // Valid only for a non-degenerate axis: start (1,2,3) and end (1,2,3) give
                    // length 0 and return false, while end (1,2,4) gives length 1 and returns
                    // true.
                    return (_axisEnd - _axisStart).Length() > float.Epsilon;
                }
                return false;
            }
        }

        public  Vector3 AxisStart { get { return _axisStart; }
            set
            {
                // Equal values raise no notifications; AxisOrientation is derived from both
                // endpoints, so it is announced together with each endpoint change.
                if (_axisStart != value)
                {
                    _axisStart = value;
                    NotifyPropertyChanged("AxisStart");
                    NotifyPropertyChanged("AxisOrientation");
                        
                        
                }
            }
        
        }
        public Vector3 AxisEnd { get { return _axisEnd; }
        set
            {
                if (_axisEnd != value)
                {
                    _axisEnd = value;
                    NotifyPropertyChanged("AxisEnd");
                    NotifyPropertyChanged("AxisOrientation");
                }
            }
        }
        public Vector3 AxisOrientation
        {
            // Not normalized, so its length is the distance between the two picked points.
            get { return _axisEnd - _axisStart; }
        }


        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public event EventHandler DataReady;
        private void FireDataReady() { if (DataReady != null) DataReady(this, EventArgs.Empty); }

        #region PickPoint
        /// <summary>
        /// Stores the new start and moves the marker's base there under the given parent, creating
        /// the marker first if none exists.
        /// </summary>
        private void SetPickOrigin(Vector3 point, IRenderTarget visualParent)
        {
            if (_marker == null)
            {
                _marker = new AxisMarker();
            }
            AxisStart = point;
            _marker.SetBase(AxisStart, visualParent);

        }
        private void SetPickTip(Vector3 point, IRenderTarget visualParent)
        {
            if (_marker == null)
            {
                _marker = new AxisMarker();
            }
            AxisEnd = point;
            _marker.SetTip(AxisEnd);
            // The parent is assigned only when the marker has none, so picking a tip never moves
            // an existing marker to another parent.
            if(_marker.VisualParent == null) _marker.VisualParent = visualParent;


        }


        /// <summary>
        /// Starts a transient child PickPoint seeded with the current start, so the picker opens at
        /// the existing origin.
        /// </summary>
        internal void StartPickOrigin()
        {
            if (_pickPointMode == null)
            {
                PickPoint child = new PickPoint(_nav, MouseButton.Left, 4, _defaultRoot);
                child.Title = Localizable.StrPickAxisOrigin;
                child.Point = AxisStart;
                child.Behaviour = ViewModeBehaviour.ModeStartTransient | ViewModeBehaviour.ModeEndTransient;
                // Ended commits or restores the origin; DataReady previews each intermediate pick.
                child.Ended += OnPickStartPointModeEnded;
                child.DataReady += OnPickStartPointPreview;
                _originalPoint = AxisStart;
                if (_marker != null) _originalParent = _marker.VisualParent;
                // The panel is collapsed directly here, while StartPickTip goes through
                // OnChildModeStarting for the same effect.
                _panel.IsExpanded = false;
                _nav.ModeManager.StartMode(child);
                this._pickPointMode = child;
            }
        }
        private void OnPickStartPointPreview(object sender, EventArgs e)
        {
            // Each preview from the child moves the origin immediately, so the marker follows the
            // picker before it ends.
            var pickMode = (PickPoint)sender;
            SetPickOrigin(pickMode.Point, pickMode.PointParent);
        }
        private void OnPickStartPointModeEnded(object sender, EventArgs e)
        {

            PickPoint mode = sender as PickPoint;
            // The preview handler is detached first, so a late DataReady from the finished child
            // cannot move the origin after this decision.
            mode.DataReady -= OnPickStartPointPreview;

            // A pick that was not canceled and holds valid data is committed; otherwise the saved
            // point is restored, under the saved parent or the default root if none was saved.
            if (!mode.IsCanceled && mode.HasValidData)
            {
                SetPickOrigin(mode.Point, mode.PointParent);
            }
            else
            {
                SetPickOrigin(_originalPoint, _originalParent ?? _defaultRoot);
            }
            _pickPointMode = null;
            // The guard is cleared and the panel reopened, so another endpoint can be picked.
            _panel.IsExpanded = true;
        }
        #endregion
        #region PickTip
        internal void StartPickTip()
        {
            if (_pickPointMode == null)
            {
                // Same setup as StartPickOrigin, but seeded with the current end point and wired
                // to the tip handlers.
                PickPoint child = new PickPoint(_nav, MouseButton.Left, 4, _defaultRoot);
                child.Title = Localizable.StrPickAxisEnd;
                child.Point = AxisEnd;
                child.Behaviour = ViewModeBehaviour.ModeStartTransient | ViewModeBehaviour.ModeEndTransient;
                child.Ended += OnPickTipPointModeEnded;
                child.DataReady += OnPickTipPointPreview;
                _originalPoint = AxisEnd;
                if (_marker != null) _originalParent = _marker.VisualParent;
                // The guard is set before the child starts, unlike the origin path, which sets it
                // afterwards.
                _pickPointMode = child;

                OnChildModeStarting(_pickPointMode);
                _nav.ModeManager.StartMode(child);
                
            }
        }
        private void OnPickTipPointPreview(object sender, EventArgs e)
        {
            var pickMode = (PickPoint)sender;
            // Prefers the marker's current parent over the picker's point parent, so the tip stays
            // in the same parent as the base.
            SetPickTip(pickMode.Point, _marker != null && _marker.VisualParent != null ? _marker.VisualParent : pickMode.PointParent);
        }
        private void OnPickTipPointModeEnded(object sender, EventArgs e)
        {

            PickPoint mode = sender as PickPoint;
            mode.DataReady -= OnPickTipPointPreview;

            if (!mode.IsCanceled && mode.HasValidData)
            {
                SetPickTip(mode.Point, _marker != null && _marker.VisualParent != null ? _marker.VisualParent : mode.PointParent);
            }
            else
            {
                // Restores the tip saved at StartPickTip when the child was canceled or produced
                // no valid point.
                SetPickTip(_originalPoint, _originalParent ?? _defaultRoot);
            }
            _pickPointMode = null;
            OnChildModeEnded(mode);
        }

        #endregion
        /// <summary>
        /// called when a child mode is terminated
        /// </summary>
        private void OnChildModeEnded(IViewMode childMode)
        {
            _panel.IsExpanded = true;
        }
        /// <summary>
        /// called when a child mode is started
        /// </summary>
        private void OnChildModeStarting(IViewMode childMode)
        {
            // Collapses the panel only for children flagged ModeEndTransient; the tip picker
            // always sets that flag.
            if (childMode.Behaviour.HasFlag(ViewModeBehaviour.ModeEndTransient))
                _panel.IsExpanded = false;


        }
    }

    internal partial class PickAxisWindow : ModePanel
    {
        private PickAxis _mode;
        public PickAxis Mode { get { return _mode; } }
        public PickAxisWindow(PickAxis mode)
        {

            DataContext = this;
            _mode = mode;
            InitializeComponent();
        }

        protected override bool OnApply()
        {
            // Apply ends the mode without canceling and reports success to the panel.
            _mode.End(false);
            return true;
        }
        protected override bool OnDiscard()
        {
            // Discard ends the mode as canceled.
            _mode.End(true);
            return true;
        }



        private void OnPickOriginMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.StartPickOrigin();
        }
        private void OnPickTipMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.StartPickTip();
        }
    }
}
