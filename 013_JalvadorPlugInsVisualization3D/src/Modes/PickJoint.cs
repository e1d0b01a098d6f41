/*
 * Lets the user pick a Joint by clicking in the 3D view, and shows the result in a PickJointWindow
 * docked at the top of the view. A click with the tracking button hit-tests the closest object and
 * resolves a Joint from the hit's parent or from the object's render path. It then sets
 * SelectedJoint, which may be null when nothing suitable was hit, and raises DataReady. The
 * panel's OK button ends the mode, and Escape ends it as well.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Themes;
using System.Windows;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PickJoint : ViewModeBase<ViewNavigator3D>
    {
        private PickJointWindow _panel;
        /// <summary>
        /// Objects whose combined custom state shares any bit with this mask are made Inactive in
        /// the hit test, so they cannot be picked.
        /// </summary>
        private long _visibilityMask = 0;
        private Joint _joint;
        private const int hitArea = 10;
        public PickJoint(ViewNavigator3D nav,  MouseButton defaultTrackBtn, long visibilityMask)
            : base(nav, IconSet.Cursor_FineCross, defaultTrackBtn)
        {
            _panel = new PickJointWindow(this);
            _visibilityMask = visibilityMask;
            EndOnCompletion = true;

        }
        #region ViewMode Members
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            DockPanel.SetDock(_panel, Dock.Top);
            _nav.UIHolder.Children.Add(_panel);
        }
        public override void End(bool cancel)
        {
            if (_panel != null) _nav.UIHolder.Children.Remove(_panel);
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            
            if (MouseHelpers.IsPressed(e, _trackBtn))
            {
                Joint joint = null;
                
          
                Point p = _nav.PixelTransform.GetMousePixelPosition(e);
                Engine engine = _nav.Engine;
                // Filter per object: a mask match makes it Inactive; otherwise, if its combined
                // state has the 16L bit, it is SelectedSkip; otherwise it is Active.
                var state = engine.HitTest(HitMode.Closest, (float)p.X, (float)p.Y,hitArea, 
                        c => (c.CombinedCustomState & _visibilityMask) == 0? 
                            (c.CombinedCustomState & 16L) != 0? TraverseState.SelectedSkip: TraverseState.Active
                            : TraverseState.Inactive);
                if (state != null && state.Parent != null)
                {
                    // The quick case uses the hit object's direct parent when that parent's data
                    // origin is itself a Joint.
                    if (state.Parent.DataOrigin is Joint)
                    {
                        joint = (Joint)state.Parent.DataOrigin;
                    }
                    else
                    {
                        // Otherwise the engine's path to the hit object is searched, popping
                        // entries until the top one has a Joint as its data origin; an empty stack
                        // means no Joint, so the result is null.
                        Stack<IRenderTarget> path = engine.FindPath(state.Object);
                        if (path != null)
                        {
                            while (path.Count > 0 && !(path.Peek().DataOrigin is Joint)) path.Pop();
                            joint = path.Count > 0 ? path.Peek().DataOrigin as Joint : null;
                        }
                    }
                }
                // Each picking click replaces the selection, including with null on a miss, and
                // notifies listeners even when the value did not change.
                SelectedJoint = joint;
                FireDataReady();

                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }
        
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                EndTracking(false);
                FireEnded();
            }
            base.OnKeyDown(e);
        }
        #endregion


        /// <summary>
        /// True exactly when a joint is selected.
        /// </summary>
        public bool HasValidData { get { return _joint != null; } }

        public Joint SelectedJoint
        {
            get { return _joint; }
            set
            {
                // Only a real change raises notifications, and HasValidData is announced with it
                // because it is derived from the joint.
                if (_joint != value)
                {
                    _joint = value;
                    NotifyPropertyChanged("SelectedJoint");
                    NotifyPropertyChanged("HasValidData");
                }
            }
        }


        public event EventHandler DataReady;
        private void FireDataReady() { if (DataReady != null) DataReady(this, EventArgs.Empty); }


        public override void Dispose()
        {
            base.Dispose();
        }

    }

    internal partial class PickJointWindow : UserControl
    {
        private PickJoint _mode;
        public PickJoint Mode{
            get { return _mode; }
        }
        public PickJointWindow(PickJoint mode)
        {
            // Unlike the other pick panels, this one binds directly to the mode, so XAML sees
            // SelectedJoint and HasValidData.
            DataContext = mode;
            _mode = mode;
            InitializeComponent();
        }

        private void OnOk_Clicked(object sender, RoutedEventArgs e)
        {
            _mode.End(false);
        }
    }
}
