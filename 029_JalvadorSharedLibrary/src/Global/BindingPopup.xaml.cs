/*
 * Hosts a BindingControl in an editor popup so a binding can be edited and applied to its target.
 * Setting the popup's DataContext passes it to the control as the target. The control's IsModified
 * flag is copied to the popup, except while the target is being swapped. Pressing Enter or
 * applying checks the edited binding. If any issue comes back, its text is shown and the popup
 * stays open. Otherwise the binding is applied, BindingApplied is raised, and the popup closes;
 * closing clears the control's target.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// Interaction logic for BindingPopup.xaml
	/// </summary>
	public partial class BindingPopup : EditorPopup
	{
		bool isRemoveBindingPermitted = false;
		
		public override IInputElement FocusTarget
		{
			get
			{
				return __Binding;
			}
		}

		public override string HelpKeyword
		{
			get
			{
				return "MotionPerfect";
			}
		}

		public bool IsRemoveBindingPermitted
		{
			get
			{
				return isRemoveBindingPermitted;
			}
			
			set
			{
				if( isRemoveBindingPermitted != value )
				{
					isRemoveBindingPermitted = value;
					NotifyPropertyChanged( "IsRemoveBindingPermitted" );
				}
			}
		}

		public class BindingEventArgs : EventArgs
		{
			public BindingEventArgs( IBindingTarget target, VariableBinding previousBinding )
			{
				Target = target;
				PreviousBinding = previousBinding;
			}

			public IBindingTarget Target
			{
				get;
				private set;
			}

			public VariableBinding PreviousBinding
			{
				get;
				private set;
			}
		}
		public event EventHandler<BindingEventArgs> BindingApplied;
		private void OnBindingApplied( VariableBinding previousBinding )
		{
			if( BindingApplied != null )
			{
				// The event args carry the control's current target, which is still set because
				// ForceClose runs only after this event.
				BindingApplied( this, new BindingEventArgs( __Binding.Target, previousBinding ) );
			}
		}

		public BindingPopup()
		{
			DataContextChanged += OnBindingPopupDataContextChanged;
			SetDefaultLockedState( false, true );
			Title = Properties.Localizable.StrBinding;

			InitializeComponent();

			__Binding.PropertyChanged += OnEditorPropertyChanged;
		}

		protected override void OnClosed( EventArgs e )
		{
			base.OnClosed( e );
			// Setting the target to null also sets the control's Binding to null, which unhooks
			// its change handler from the old binding.
			__Binding.Target = null;
		}

		void OnEditorPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if( !_disableEvents && e.PropertyName == nameof( BindingControl.IsModified ) )
			{
				IsModified = __Binding.IsModified;
			}
		}

		private bool _disableEvents = false;
		private void OnBindingPopupDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Swapping the target replaces Binding (raising IsModified to true) and then resets
			// IsModified to false; the flag keeps both changes from reaching the popup.
			_disableEvents = true;
			__Binding.Target = DataContext as IBindingTarget;
			_disableEvents = false;
		}

		protected override void OnEnterPressed( KeyEventArgs e )
		{
			_isClosedByKey = true;
			ApplyAndClose();
			e.Handled = true;
		}

		public override void ApplyAndClose()
		{
			// This method has to handle all issues before closing the dialog if user intends to
			// "Apply and Close (e.g. via Enter)".
			if ( __Binding.Target != null )
			{
				VariableBinding preBinding = null;
				// A null binding is replaced by VariableBindingNone.Instance, so ApplyTo always
				// has an object to run on.
				if( __Binding.Binding != null )
					preBinding = __Binding.Binding;
				else
					preBinding = VariableBindingNone.Instance;

				var issues = __Binding.Target.CheckBinding(__Binding.Binding, __Binding.Target.Controller, __Binding.GetBindingIndexesCollection());
				// Any entry returned blocks closing, whatever its flag; only the first entry's
				// text is shown.
				if ( issues != null && issues.FirstOrDefault() != null )
				{
					Dispatcher.BeginInvoke( new System.Action(
						() => ShowErrorTooltipFor(__Binding, issues.FirstOrDefault()?.Item1, PlacementMode.Bottom)), DispatcherPriority.Background );
					return;
				}

				// Whatever ApplyTo returns is reported as the previous binding.
				OnBindingApplied( preBinding.ApplyTo( __Binding.Target ) );
			}

			ForceClose( false );
		}
	}
}
