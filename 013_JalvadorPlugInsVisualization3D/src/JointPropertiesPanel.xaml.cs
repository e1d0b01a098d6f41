/*
 * Edits the JointModifier set as DataContext. Buttons start picking modes (base point, axis,
 * association editing) on the context's navigator, and each start and end is reported to the
 * context through OnSubModeStart and OnSubModeEnd. The parts list is built lazily as AssocProxy
 * wrappers over every part of the context and filtered by the Bound/UnBound flags. The
 * SelectedPart dependency property keeps the proxies' selection and the list box in step. The
 * proxies subscribe to part change events, so they are disposed whenever the DataContext changes
 * or the panel unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Modes;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Point3D = System.Windows.Media.Media3D.Point3D;
using SVector3 = SharpDX.Vector3;
using Vector3D = System.Windows.Media.Media3D.Vector3D;


namespace Jalvador.PlugIns.Visualization3D
{

    /// <summary>
    /// Interaction logic for JointPropertiesPanel.xaml
    /// </summary>
    public partial class JointPropertiesPanel : UserControl, System.ComponentModel.INotifyPropertyChanged {
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName supplies the calling property's name, so each setter raises the
		/// notification for itself without passing a string.
		/// </summary>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Like the properties below, the setter raises PropertyChanged only when the new value
		/// differs from the stored one.
		/// </summary>
		public string JointName {
			get { return _jointName; }
			set { if (_jointName != value) { _jointName = value; NotifyPropertyChanged(); } }
		}
		private string _jointName;

		public Joint.JointType JointType {
			get { return _jointType; }
			set { if (_jointType != value) { _jointType = value; NotifyPropertyChanged(); } }
		}
		private Joint.JointType _jointType;

		public Point3D JointBase {
			get { return _jointBase; }
			set { if (_jointBase != value) { _jointBase = value; NotifyPropertyChanged(); } }
		}
		private Point3D _jointBase;

		public Vector3D JointOrientation {
			get { return _jointOrientation; }
			set { if (_jointOrientation != value) { _jointOrientation = value; NotifyPropertyChanged(); } }
		}
		private Vector3D _jointOrientation;

		public double ZeroAt {
			get { return _zeroAt; }
			set { if (_zeroAt != value) { _zeroAt = value; NotifyPropertyChanged(); } }
		}
		private double _zeroAt;

		public double MaxMovement {
			get { return _maxMovement; }
			set { if (_maxMovement != value) { _maxMovement = value; NotifyPropertyChanged(); } }
		}
		private double _maxMovement;

		public double MinMovement {
			get { return _minMovement; }
			set { if (_minMovement != value) { _minMovement = value; NotifyPropertyChanged(); } }
		}
		private double _minMovement;

		/// <summary>
		/// Taken from DataContext in the DataContextChanged handler; it is null when the
		/// DataContext is not a JointModifier.
		/// </summary>
		private JointModifier _joint;		
		/// <summary>
		/// Null until the parts list is first expanded; OnPartsExpanded builds it and
		/// DropAssocProxies tears it down.
		/// </summary>
		private List<AssocProxy> _assocProxyList;
		/// <summary>
		/// The filter reads this copy of PartsViewMode; UpdatePartListFiltering sets it before
		/// refreshing the view.
		/// </summary>
		private PartsView _partsViewMode;

        public System.Collections.ObjectModel.ObservableCollection<string> JointVisuals {
			get { return _jointVisuals; }
			set { if (_jointVisuals != value) { _jointVisuals = value; NotifyPropertyChanged(); } }
		}
		private System.Collections.ObjectModel.ObservableCollection<string> _jointVisuals = new System.Collections.ObjectModel.ObservableCollection<string>();


        /// <summary>
        /// True only for an ICadRoboEditContext whose AllJoints, Mode and Navigator are all
        /// non-null; mode starts and most mode-end handlers check it first.
        /// </summary>
        private bool ValidEditContext(object c)
        {
            var e = c as ICadRoboEditContext;
            return e != null && e.AllJoints != null && e.Mode != null && e.Navigator!=null;
        }

		public JointPropertiesPanel() {
			this.DataContextChanged += (s,e) => {
				_joint = this.DataContext as JointModifier;
				// Proxies belong to the previous joint; drop them so the next expansion rebuilds
				// the list for the new one.
				DropAssocProxies();
			};
			this.Unloaded += (s, e) => DropAssocProxies();
			InitializeComponent();
		}

		/// <summary>
		/// Disposing each proxy unhooks it from its part's PropertyChanged. Detaching ItemsSource
		/// stops the list from showing disposed proxies. With no list built this does nothing.
		/// </summary>
		private void DropAssocProxies() {
			if (_assocProxyList != null) {
				foreach (var i in _assocProxyList) {
					i.Dispose();
				}
				_assocProxyList.Clear();
				_assocProxyList = null;
				// Guarded because the named list element may not exist yet when this runs.
				if (__lstAssociation != null) {
					__lstAssociation.ItemsSource = null;
				}
			}
		}

		private void OnVisualsModify_Clicked(object sender, RoutedEventArgs e) {
            if (ValidEditContext(_joint.Context))
            {
                // When the mode ends, the handler below reports the end to the context.
                var mode = new EditAssociations(_joint.Context.Navigator, MouseButton.Left, default(ViewMode), _joint.Context, _joint);
                mode.Ended += this.OnEditAssociationsModeEnded;
                _joint.Context.Navigator.ModeManager.StartMode(mode);
                _joint.Context.OnSubModeStart(mode);
            }
		}

		private void OnEditAssociationsModeEnded(object sender, EventArgs e) {
			var mode = sender as EditAssociations;
            if(ValidEditContext(_joint.Context))
            {
                _joint.Context.OnSubModeEnd(mode);
            }
		}


		private void OnPickBase_Click(object sender, RoutedEventArgs e) {
            if (ValidEditContext(_joint.Context))
            {
                // Seeded with the current base so the pick starts from the existing value;
                // Persistent|Modal keeps the mode active until it is explicitly ended.
                var mode = new PickPoint(_joint.Context.Navigator, MouseButton.Left, ViewMode.Angular, _joint.Context.CadRoboVisual);
                mode.Title = Localizable.StrPickJointBase;
                mode.Point = _joint.JointBase;
                mode.Behaviour = ViewModeBehaviour.Persistent | ViewModeBehaviour.Modal;
                mode.Ended += this.OnPickBasePointModeEnded;
                _joint.Context.Navigator.ModeManager.StartMode(mode);
                _joint.Context.OnSubModeStart(mode);
            }
		}

		private void OnPickBasePointModeEnded(object sender, EventArgs e) {
			var mode = sender as PickPoint;
			if (ValidEditContext(_joint.Context)) {
				// Only a pick that was not canceled and has valid data overwrites JointBase;
				// OnSubModeEnd is called in either case.
				if (!mode.IsCanceled && mode.HasValidData) {
					_joint.JointBase = mode.Point;
				}
				_joint.Context.OnSubModeEnd(mode);
			}
		}

		private void OnPickAxis_Click(object sender, RoutedEventArgs e) {
			if (ValidEditContext(_joint.Context)) {
				var mode = new PickAxis(_joint.Context.Navigator, MouseButton.Left, ViewMode.JointMode, _joint.Context.CadRoboVisual) {
					CancelKey = Key.Escape,
					Title = Localizable.DefineAnAxis,
					Behaviour = ViewModeBehaviour.Persistent | ViewModeBehaviour.Modal,
				};
				// SetAxis takes two points, so the orientation is turned into an end point by
				// adding the base: base (1,0,0) with orientation (0,0,1) gives end (1,0,1).
				mode.SetAxis(_joint.JointBase, _joint.JointOrientation + _joint.JointBase);
				_joint.Context.OnSubModeStart(mode);
				mode.Ended += OnPickAxisModeEnded;
				_joint.Context.Navigator.ModeManager.StartMode(mode);
			}
		}

		private void OnPickAxisModeEnded(object sender, EventArgs e) {
			var mode = sender as PickAxis;
			if(mode!=null) {
				SVector3 base_, end;
				// The reverse of SetAxis: end minus base gives back the direction, so (1,0,1) -
				// (1,0,0) yields (0,0,1).
				if (!mode.IsCanceled && ValidEditContext(_joint.Context) && mode.GetAxis(out base_, out end)) {
					_joint.JointOrientation = (end - base_);
				}
				// Reports the end whenever a context exists, even if the pick was canceled or the
				// context fails ValidEditContext.
				if(_joint.Context!=null) { 
					_joint.Context.OnSubModeEnd(mode);
				}
			}
		}

		private void OnCopyToClipboard_Click(object sender, RoutedEventArgs e) {


		}

		/// <summary>
		/// Parent candidates are other joints. A joint whose target is in the same kinematic group
		/// as this joint's target is rejected only when SpatialObject.IsChild holds for the two
		/// targets. Nothing is accepted once this joint is disposed.
		/// </summary>
		private void JointParentItems_OnFilter(object sender, FilterEventArgs e) {
			var rt = e.Item as JointModifier;
			e.Accepted = rt != null && (!_joint.IsDisposed) && rt != _joint &&
				(_joint.Target.KinematicGroup == null || rt.Target.KinematicGroup != _joint.Target.KinematicGroup || !SpatialObject.IsChild(_joint.Target, rt.Target));
		}

		private void OnParent_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems != null && e.AddedItems.Count > 0) {
				var v = e.AddedItems[0] as IRenderTarget;
				// Any selected item that is not an IRenderTarget makes the context's CadRoboVisual
				// the parent.
				_joint.SetParent(v?? _joint.Context.CadRoboVisual);
			}
		}

		private void OnAlternateAssocVisibility_Click(object sender, RoutedEventArgs e) {
			// The button's data context is the row's proxy; a click flips the part's visibility.
			var asp = sender.GetDataContext<AssocProxy>();
			if (asp != null)
				asp.Assoc.IsVisible = !asp.Assoc.IsVisible;
		}

		private void OnAlternateIsBoundToMe_Click(object sender, RoutedEventArgs e) {
			var asp = sender.GetDataContext<AssocProxy>();
			if (asp != null)
				asp.IsBoundToMe = !asp.IsBoundToMe;
		}

		private void OnJointType_Click(object sender, RoutedEventArgs e) {
			var j = sender.GetDataContext<JointModifier>();
			if(j!=null) { 
				// Opens the menu resource keyed JointTypeContextMenu for this joint, anchored at
				// the clicked button.
				Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "JointTypeContextMenu", j, (UIElement)sender);
			}
		}


		internal void EndChildModes() {
			// Child modes can only be ended when the edit context is itself a view mode; otherwise
			// nothing happens.
			var mode = _joint.Context as IViewMode;
			if (mode != null) {
				_joint.Context.Navigator.ModeManager.EndChildModesOf(mode, true, false);
			}
		}

		private void OnResetSliderTo0_Clicked(object sender, RoutedEventArgs e) {
			_joint.Movement = 0;
		}		

		/// <summary>
		/// Setting this pushes the selection into the proxies and the list box.
		/// </summary>
		internal JointModifier.Assoc SelectedPart {
			get { return (JointModifier.Assoc)GetValue(SelectedPartProperty); }
			set { SetValue(SelectedPartProperty, value); }
		}
		
		private static Type MyType = typeof(JointPropertiesPanel);
		public static readonly DependencyProperty SelectedPartProperty = DependencyProperty.Register("SelectedPart", typeof(JointModifier.Assoc), MyType, new PropertyMetadata(null, OnSelectedPartPropertyChanged));
		/// <summary>
		/// Each proxy's IsSelected is set by reference comparison with the new part. The matching
		/// proxy becomes the list's SelectedItem and is scrolled into view only once a container
		/// has been generated for it. The IsSelected setter returns early when the value is
		/// unchanged, so writing back to the context does not loop.
		/// </summary>
		private static void OnSelectedPartPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var mpp = (JointPropertiesPanel)d;
			if(mpp._joint!=null) { 
				var item = e.NewValue as JointModifier.Assoc;
				if(mpp._assocProxyList!=null) {
					foreach(var asp in mpp._assocProxyList) {
						var sel = object.ReferenceEquals(asp.Assoc, item);
						asp.IsSelected = sel;
						if(sel && mpp.__lstAssociation!=null) {
							mpp.__lstAssociation.SelectedItem = asp;
							var fe = mpp.__lstAssociation.ItemContainerGenerator.ContainerFromItem(asp) as FrameworkElement;
							if(fe != null) {
								mpp.__lstAssociation.ScrollIntoView(asp);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps one part association for a list row, exposing "bound to this joint" and "selected"
		/// as bindable flags. It re-announces IsBoundToMe when the part reports a ParentVisual
		/// change, and must be disposed to drop that subscription.
		/// </summary>
		private class AssocProxy : NotifyPropertyChangedBase, IDisposable {
			public AssocProxy(JointModifier.Assoc assoc, JointModifier joint) {
				assoc.ThrowOnNull("assoc");
				joint.ThrowOnNull("joint");
				_assoc = assoc;
				_joint = joint;
				_assoc.PropertyChanged += OnAssocPropertyChahged;
			}

			public JointModifier.Assoc Assoc { get { return _assoc; } }

			private void OnAssocPropertyChahged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
				if(string.CompareOrdinal(e.PropertyName, nameof(JointModifier.Assoc.ParentVisual)) == 0) {
					NotifyPropertyChanged(nameof(IsBoundToMe));
				}
			}

			/// <summary>
			/// True when the part's ParentVisual is this joint. Setting false re-associates the
			/// part with the context's CadRoboVisual, not with any earlier parent. The setter
			/// raises nothing itself; the change is announced through the part's ParentVisual
			/// notification.
			/// </summary>
			public bool IsBoundToMe {
				get { return _assoc!=null && object.ReferenceEquals(_assoc.ParentVisual,_joint); }
				set {
					if (_assoc != null) {
						if (value) {
							_assoc.AssociateTo(_joint);
						} else {
							_assoc.AssociateTo(_joint.Context.CadRoboVisual);
						}
					}
				}
			}

			/// <summary>
			/// Mirrors Context.SelectedPart. Setting false clears the selection only if this part
			/// holds it, so deselecting one proxy never clears another part's selection.
			/// </summary>
			public bool IsSelected {
                get { return _joint != null && _joint.Context != null && object.ReferenceEquals(_joint.Context.SelectedPart, _assoc); }
                set {
					if (_joint != null && _joint.Context != null) {
						if (value != this.IsSelected) {
							if (value) {
								_joint.Context.SelectedPart = _assoc;
							} else if (object.ReferenceEquals(_joint.Context.SelectedPart, _assoc)) {
								_joint.Context.SelectedPart = null;
							}
						}
					}
				}
			}

			/// <summary>
			/// After disposal, IsBoundToMe and IsSelected read false and their setters do nothing.
			/// </summary>
			public void Dispose() {
				if(_assoc != null) {
						_assoc.PropertyChanged -= OnAssocPropertyChahged;
						_assoc = null;
				}
				_joint = null;
			}
			
			JointModifier _joint;
			JointModifier.Assoc _assoc;
		}		

		/// <summary>
		/// The proxies are built once per joint, one for each part in Context.AllParts, and each
		/// has its change event hooked. The filter goes on the default view, and the current mode
		/// is applied. Every expansion, including later ones, suggests this joint to the context.
		/// </summary>
		private void OnPartsExpanded(object sender, RoutedEventArgs e) {
			if(_assocProxyList==null) {
				_assocProxyList = new List<AssocProxy>(_joint.Context.AllParts.Count());
				foreach(var assoc in _joint.Context.AllParts) {
					var p = new AssocProxy(assoc,_joint);
					p.PropertyChanged += OnAssocProxy_PropertyChanged;
					_assocProxyList.Add(p);
				}
				__lstAssociation.ItemsSource = _assocProxyList;
				CollectionViewSource.GetDefaultView(__lstAssociation.ItemsSource).Filter = this.PartListViewFilter;
				UpdatePartListFiltering(PartsViewMode);
			}
			_joint.Context.SetSuggestedJointModifier(_joint);
		}

		/// <summary>
		/// When a part is bound or unbound while the view is filtered, the refresh moves it into or
		/// out of the visible list.
		/// </summary>
		private void OnAssocProxy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(string.CompareOrdinal(e.PropertyName, nameof(AssocProxy.IsBoundToMe)) == 0) {
				if(_partsViewMode != (PartsView.Bound | PartsView.UnBound)) {
					UpdatePartListFiltering(_partsViewMode);
				}
			}
		}

		/// <summary>
		/// Gaining keyboard focus anywhere inside the panel also marks this joint as the suggested
		/// one.
		/// </summary>
		private void OnKeyboardFocusWithin_Changed(object sender, DependencyPropertyChangedEventArgs e) {
			if(this.IsKeyboardFocusWithin && _joint!=null && _joint.Context!=null) {
				_joint.Context.SetSuggestedJointModifier(_joint);
			}
		}
		
		/// <summary>
		/// Bound|UnBound, the default, shows every part; a single flag limits the list to that
		/// kind.
		/// </summary>
		[Flags]
		public enum PartsView {
			Bound = 0x00000001,
			UnBound = 0x00000002,
		}
		
		public PartsView PartsViewMode {
			get { return (PartsView)GetValue(PartsViewModeProperty); }
			set { SetValue(PartsViewModeProperty, value); }
		}
		public static readonly DependencyProperty PartsViewModeProperty = DependencyProperty.Register(nameof(PartsViewMode), 
				typeof(PartsView), 
				MyType, 
				new PropertyMetadata(PartsView.Bound | PartsView.UnBound, OnPartsViewModeProperty_Changed)
				);

		private static void OnPartsViewModeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((JointPropertiesPanel)d).UpdatePartListFiltering((PartsView)e.NewValue);
		}

		private void UpdatePartListFiltering(PartsView partsViewMode) {
			_partsViewMode = partsViewMode;
			// The view is null while no proxy list is attached, hence the null-conditional call.
			if (__lstAssociation != null)
				CollectionViewSource.GetDefaultView(__lstAssociation.ItemsSource)?.Refresh();
		}
		
		/// <summary>
		/// At least one flag always stays set. Starting from both flags, turning Bound off leaves
		/// UnBound. With only UnBound left, turning it off gives 0, so the fallback Bound is used.
		/// </summary>
		private void TogglePartListViewMode(PartsView mode, bool on, PartsView fallback) {
			var val = this.PartsViewMode;
			if(on) {
				val |= mode;
			} else {
				val &= ~mode;
				if(val == 0) {
					val = fallback;
				}
			}
			if(val!=PartsViewMode) {
				this.PartsViewMode = val;
			}
		}

		/// <summary>
		/// Items that are not proxies always pass; proxies pass when their bound state matches a
		/// set flag.
		/// </summary>
		private bool PartListViewFilter(object item) {
			if(_partsViewMode == (PartsView.Bound | PartsView.UnBound)) {
				return true;
			}
			if(!(item is AssocProxy ap)) {
				return true;
			}
			if(ap.IsBoundToMe && _partsViewMode.HasFlag(PartsView.Bound)) {
				return true;
			} else if(!ap.IsBoundToMe && _partsViewMode.HasFlag(PartsView.UnBound)) {
				return true;
			} else {
				return false;
			}
		}

		private void OnDisplayBoundParts_Click(object sender, RoutedEventArgs e) {
			// Unchecking the Bound toggle while it is the only flag switches the view to UnBound.
			TogglePartListViewMode(PartsView.Bound, ((ToggleButton)sender).IsChecked == true, PartsView.UnBound);
		}

		private void OnDisplayUnBoundParts_Click(object sender, RoutedEventArgs e) {
			TogglePartListViewMode(PartsView.UnBound, ((ToggleButton)sender).IsChecked == true, PartsView.Bound);
		}

		private void OnNameUpdated(object sender, DataTransferEventArgs args) {
			// Re-validates the joint after the name binding has written its value.
			_joint.Validate();
		}

        private void OnListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			// Marking the wheel event handled keeps the list box from scrolling. Re-raising
			// MouseWheel from the panel lets an enclosing scroll container scroll instead.
			e.Handled = true;
            RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {
                RoutedEvent = MouseWheelEvent
            });
        }
    }
}
