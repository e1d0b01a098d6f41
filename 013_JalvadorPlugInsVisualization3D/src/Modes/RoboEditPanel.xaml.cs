using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    using BaseLib;
    using SharedLibrary;
    using CommunicationsLibrary;

    /// <summary>
    /// Interaction logic for RoboEditPanel.xaml
    /// </summary>
    internal partial class RoboEditPanel : ModePanel
	{
		private static Type MyType = typeof(RoboEditPanel);

		public static readonly DependencyProperty JointListVisibleProperty = DependencyProperty.Register(
			"JointListVisible", typeof(bool), MyType, new PropertyMetadata(BoxedBool.True));

		private RoboEdit _mode;
		/// <summary>
		/// Gets the mode associated with the panel
		/// </summary>
		public RoboEdit Mode { get { return _mode; } }

        /// <summary>
        /// Constructor of RoboEdit panel
        /// </summary>
        /// <param name="mode"></param>
        public RoboEditPanel(RoboEdit mode)
		{
			// DataContext is set before InitializeComponent so bindings created from the XAML
			// resolve against the mode on first load.
			DataContext = mode;
			_mode = mode;

			InitializeComponent();
		}

		/// <summary>
		/// Close panel
		/// </summary>
		public void Close()
		{
			// Clearing DataContext detaches the panel's bindings from the mode; the mode itself is
			// not ended here.
			DataContext = null;
		}

		#region ModePanel Implementation

		/// <summary>
		/// Apply changes and wait for any more. Raised by "apply" button
		/// Check validation and complete if valid
		/// </summary>
		/// <returns></returns>
		protected override bool OnApply()
		{
			//Want to find the invalid joint and show the tooltip
			foreach (JointModifier joint in _mode.AllJoints)
			{
				// A null message means the joint is valid. The loop stops at the first invalid
				// joint in AllJoints order, so only that joint is reported.
				string message = joint.Validate();
				if (message != null)
				{
					// The tooltip is shown only if the template has a PART_BtnApply element.
					// Either way false is returned and the mode is not ended.
					if (Template.FindName("PART_BtnApply", this) is UIElement btn)
						ShowErrorTooltipFor(btn, string.Format(Properties.Localizable.StrJoint_X_, joint.JointName) + "\r\n" + message, 0);
					return false;
				}
			}
			_mode.End(false);

			return true;
		}

		/// <summary>
		/// Discard changes and wait for any more. Raised by "discard" button
		/// </summary>
		/// <returns></returns>
		protected override bool OnDiscard()
		{
			// The question is only asked when something was modified; unmodified edits end right
			// away.
			if (_mode.GetModifiedState())
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.YesNo, Window.GetWindow(this), Properties.Localizable.StrDiscardChanges,
					Properties.Localizable.StrDiscardChangesMsg, new string[] { Properties.Localizable.StrDiscardChanges, SharedLibrary.Properties.Localizable.StrCancel },
					Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) != Pelrorix.Windows.Controls.TaskDialogResult.Custom1)
					return false;
			}

			// Passed true here and false in OnApply.
			_mode.End(true);

			return true;
		}

		#endregion ModePanel Implementation

		private void OnShowHideAll_Click(object sender, RoutedEventArgs e)
		{
			// Will show all unless all joints are set to visible, then hide all
			bool visible = Mode.AllJoints.Count(j => j.IsVisible) < Mode.AllJoints.Count;
			foreach (JointModifier joint in Mode.AllJoints)
			{
				joint.IsVisible = visible;
			}
		}


		private void OnSelectEnvMapImage_Click(object sender, RoutedEventArgs e)
		{
			_mode.SelectEnvironmentImage();
		}

	}

	/// <summary>
	/// Interaction logic for RoboEditJointLabel.xaml
	/// </summary>
	internal partial class RoboEditJointLabel : UserControl, INotifyPropertyChanged, IScreenLabel
	{
		private bool _isPinned;
		private JointModifier _joint;
		private bool _isJogVisible;
		#region INotifyPropertyChanged

		/// <summary>
		/// Event indicating that a property has changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public RoboEditJointLabel()
		{
			// _joint follows DataContext, so setting DataContext from outside also changes the
			// joint. Subscribing before InitializeComponent catches a DataContext set during it.
			DataContextChanged += (s, e) =>
			{
				_joint = DataContext as JointModifier;
				NotifyPropertyChanged(nameof(DataSource));
			};
			InitializeComponent();
		}

		/// <summary>
		/// Constructor by joint
		/// </summary>
		public RoboEditJointLabel(JointModifier joint) : this()
		{
			if (joint == null)
				throw new ArgumentNullException(nameof(joint));
			DataContext = joint;
		}

		private SharpDX.Vector3 _lastScreenPos = SharpDX.Vector3.Zero;
		/// <summary>
		/// Gets a cached value of the last screen point calculated
		/// </summary>
		public SharpDX.Vector3 LastScreenPos { get { return _lastScreenPos; } }

		/// <summary>
		/// Event fired when the label decides a new screen position is needed
		/// </summary>
		public event EventHandler RequestUpdatePos;

		private void FireRequestUpdatePos()
		{
			if (RequestUpdatePos != null)
				RequestUpdatePos(this, EventArgs.Empty);
		}

		/// <summary>
		/// Determines if the joint of this label is a direct child of the joint shown by the given label
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public bool IsChildOf(IScreenLabel parent)
		{
            if (parent == null)
                return false;
            // This label must have a joint. DataSource is typed object, so the comparison is by
            // reference.
            return (_joint.Parent == parent.DataSource);
        }

        private SharpDX.Vector3 _lastCachedPos = SharpDX.Vector3.Zero;
        /// <summary>
        /// Update the label's screen position given the provided camera
        /// </summary>
        /// <param name="nav"></param>
        /// <returns>true if the screen position has changed; false if otherwise</returns>
        public bool UpdateScreenPos(ViewNavigator3D nav)
        {
            // Without a joint the label is left where it is and false is returned.
            if (_joint != null)
            {
                var renderPos = _joint.LastRenderPos;
                var screenPos = nav.Camera.WorldToScreen(renderPos);

                // Only X and Y of the projection are compared, so a depth-only change does not
                // move the label.
                if (screenPos.X != _lastCachedPos.X || screenPos.Y != _lastCachedPos.Y)
                {
                    var screenPixelPos = nav.PixelTransform.PixelsToVisual(screenPos.X, screenPos.Y);

                    Canvas.SetLeft(this, screenPixelPos.X);
                    Canvas.SetTop(this, screenPixelPos.Y);

                    _lastCachedPos = screenPos;
                    // Caches pixel coordinates. Z of LastScreenPos is never written here.
                    _lastScreenPos.X = (float)screenPixelPos.X;
                    _lastScreenPos.Y = (float)screenPixelPos.Y;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the object that this label is a view for
        /// </summary>
        public object DataSource { get { return _joint; } }

        private Point _posOffset = new Point(8, 8);
        /// <summary>
        /// Determines if the label is dynamic (false, meaning repositioned with the screen
        /// projection). This can be pinned to a specific position (true) and will not
        /// respond to positioning events.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned != value)
                {
                    _isPinned = value;
                    if (!_isPinned)
                    {
                        // When unpinned, the label returns to the last projected pixel position
                        // plus the offset. Example: (100, 50) becomes (108, 58).
                        Canvas.SetLeft(this, LastScreenPos.X + _posOffset.X);
                        Canvas.SetTop(this, LastScreenPos.Y + _posOffset.Y);
                    }
                    NotifyPropertyChanged(nameof(IsPinned));
                }
            }
        }

        /// <summary>
        /// Gets the joint represented by this label
        /// </summary>
        public JointModifier Joint
        {
            get { return _joint; }
            set
            {
                // The DataContextChanged handler then sets _joint again to the same value and
                // raises DataSource.
                if (_joint != value)
                    DataContext = _joint = value;
            }
        }

        /// <summary>
        /// True if this label should be jog enabled, otherwise false
        /// </summary>
        public bool IsJogVisible
        {
            get => _isJogVisible;
            set
            {
                if (_isJogVisible != value)
                {
                    _isJogVisible = value;
                    NotifyPropertyChanged(nameof(IsJogVisible));
                }
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            // Forward wheel events to the parent control, the viewport, so we can use the wheel for zoom in and out
            var d3DControl = Jalvador.SharedLibrary.UIExtensions.TryFindParent<Visualization3DToolControl>(e.Source as DependencyObject);

            // Marking the event handled stops the label from consuming it. A fresh MouseWheelEvent
            // with the original Source is raised on the viewport so zoom applies there.
            if (!e.Handled && d3DControl != null)
            {
                e.Handled = true;
                var ev = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                ev.RoutedEvent = UIElement.MouseWheelEvent;
                ev.Source = e.Source;
                d3DControl.__D3DControl.RaiseEvent(ev);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Toggles on any button press while the left button is down. This runs before base, so
            // handlers see the new selection state.
            if (_joint != null && e.LeftButton == MouseButtonState.Pressed)
                _joint.IsSelected = !_joint.IsSelected;
            base.OnMouseDown(e);
        }

        private void OnJointContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (Joint != null)
            {
                Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "JointModifierContextMenu", Joint, (UIElement)sender, null);
            }
        }
    }
}
