using Jalvador.SharedLibrary.Global.Binding;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// Interaction logic for BindingControl.xaml
	/// </summary>
	public partial class BindingControl : UserControl, INotifyPropertyChanged
	{
		private static readonly DependencyProperty IsRemoveBindingPermittedProperty =
			DependencyProperty.Register(nameof(IsRemoveBindingPermitted), typeof(bool), typeof(BindingControl));

		public bool IsRemoveBindingPermitted
		{
			get
			{
				return (bool)GetValue( IsRemoveBindingPermittedProperty );
			}
			
			set
			{
				SetValue( IsRemoveBindingPermittedProperty, value );
			}
		}

		private VariableBinding _binding;
		private IBindingTarget _target;
		private bool _isModified;
		private IEnumerable<VariableBindingFactory> _bindingTypes;

		public IBindingTarget Target
		{
			get
			{
				return _target;
			}

			set
			{
				if ( _target != value )
				{
					_target = value;
					// The target's binding is cloned so edits made here do not touch the target
					// until the binding is applied.
					Binding = _target?.Binding?.Clone( _target.Manager );
					NotifyPropertyChanged( nameof( Target ) );
					//This should get re-evaluated since the target may have changed
					_bindingTypes = null;
					NotifyPropertyChanged( nameof( BindingTypes ) );

					if ( _target != null )
					{
						SetCommandBindings( this, BindingTypes );
					}
					
					// Reset the Modified flag
					IsModified = false;
				}
			}
		}

		/// <summary>
		/// Replaces all key and command bindings on the element; only user-creatable factories with
		/// a key binding or command get one.
		/// </summary>
		private void SetCommandBindings( UIElement element, IEnumerable<VariableBindingFactory> bindingTypes )
		{
			element.InputBindings.Clear();
			element.CommandBindings.Clear();
			foreach( VariableBindingFactory binding in bindingTypes )
			{
				if( binding.IsUserCreatable )
				{
					if( binding.KeyBinding != null )
					{
						element.InputBindings.Add( binding.KeyBinding );
					}

					if( binding.Command != null )
					{
						element.CommandBindings.Add( new CommandBinding( binding.Command, Cmd_BindTo_Execute, Cmd_BindTo_CanExecute ) );
					}
				}
			}
		}

		/// <summary>
		/// Static counterpart of the instance command wiring, for menus with no BindingControl
		/// behind them; the type, array flag and handler are captured by the lambdas.
		/// </summary>
		private static void SetStandaloneContextMenuBindings( UIElement element,
			IEnumerable<VariableBindingFactory> bindingTypes, System.Action<VariableBinding> executedHandler,
			GlobalDataManager manager, bool isRemoveBindingPermitted, TypeDefinition typeDefinition, bool isArray )
		{
			ExecutedRoutedEventHandler executedHandledForTypes = 
			( sender, e ) =>
			{
				VariableBindingFactory bindingFactory = null;
				foreach( VariableBindingFactory binding in bindingTypes )
				{
					if( binding.Command == e.Command )
					{
						bindingFactory = binding;
						break;
					}
				}

				if( bindingFactory != null && executedHandler != null )
				{
					executedHandler(bindingFactory.CreateBinding(bindingFactory.ProfileName, manager));
				}
			};

			CanExecuteRoutedEventHandler canExecute =
			( sender, e ) =>
			{
				VariableBindingFactory bindingFactory = null;
				foreach( VariableBindingFactory binding in bindingTypes )
				{
					if( binding.Command == e.Command )
					{
						bindingFactory = binding;
						break;
					}
				}

				if( bindingFactory != null )
				{
					// When remove is permitted, global bindings are never offered.
					if( isRemoveBindingPermitted && bindingFactory.VariableBindingType == BindingType.Global )
					{
						e.CanExecute = false;
					}
					else
					{
						// A type must suit the variable's type definition, and for an array
						// variable the factory must also support arrays.
						e.CanExecute = bindingFactory.SupportsType( typeDefinition ) && ( !isArray || bindingFactory.SupportsArrays );
					}
				}
			};

			element.InputBindings.Clear();
			element.CommandBindings.Clear();
			foreach( VariableBindingFactory binding in bindingTypes )
			{
				if( binding.IsUserCreatable )
				{
					if( binding.KeyBinding != null )
					{
						element.InputBindings.Add( binding.KeyBinding );
					}

					if( binding.Command != null )
					{
						element.CommandBindings.Add( new CommandBinding( binding.Command, executedHandledForTypes, canExecute ) );
					}
				}
			}
		}

		private static ResourceDictionary _bindingMenuRD = null;
		/// <summary>
		/// Initializes the specified context menu for bindings ie. adds the necessary UIElement$CommandBindings .
		/// </summary>
		/// <param name="menu">The menu.</param>
		/// <param name="manager">The manager.</param>
		/// <param name="supported">The distributed-axis, system or axis that will be supported in this menu.</param>
		/// <param name="executedHandler">The executed handler which will supply the binding that was created, upon executing.</param>
		/// <param name="typeDefinition">The type definition.</param>
		/// <param name="isArray">if set to <c>true</c> [is array].</param>
		/// <param name="includeGlobal">if set to <c>true</c> [include global].</param>
		public static void InitializeBindingContextMenu(
			ContextMenu menu, GlobalDataManager manager, ISupportedBy supported, System.Action<VariableBinding> executedHandler,
			TypeDefinition typeDefinition, bool isArray, bool includeGlobal = false )
		{
			// The dictionary is loaded once and shared by every menu this method initializes.
			if( _bindingMenuRD == null ) _bindingMenuRD = new ResourceDictionary() { Source = new System.Uri( "/JalvadorSharedLibrary;component/Global/Views/BindingsEditor/BindingsControlDictionary.xaml", System.UriKind.RelativeOrAbsolute ) };
			menu.Resources.MergedDictionaries.Add( _bindingMenuRD );
			menu.ItemContainerStyle = menu.TryFindResource("ValueMenuItemStyle") as Style;
			menu.Style = menu.TryFindResource("CommonContextMenu") as Style;

			IEnumerable<VariableBindingFactory> bindingTypes = VariableBindingFactory
				.GetKnownBindingTypes( supported )
				.Where( f => f.IsUserCreatable );
			// With no user-creatable types the menu still gets one entry, the factory for
			// BindingType.Unknown.
			if( bindingTypes == null || !bindingTypes.Any() )
			{
				bindingTypes = new List<VariableBindingFactory>() { VariableBindingFactory.GetFactoryFor( BindingType.Unknown, null ) };
			}
			menu.ItemsSource = bindingTypes;

			// The remove-permitted flag passed on is the inverse of includeGlobal, so global types
			// are disabled unless includeGlobal is true.
			SetStandaloneContextMenuBindings( menu, bindingTypes, executedHandler, manager, !includeGlobal, typeDefinition, isArray );
		}

		public VariableBinding Binding
		{
			get
			{
				return _binding;
			}

			set
			{
				if ( _binding != value )
				{
					// Unhooks the old binding so its later changes do not mark this control as
					// modified.
					if ( _binding != null )
						_binding.PropertyChanged -= OnBindingPropertyChanged;

					_binding = value;
					NotifyPropertyChanged( nameof( Binding ) );
					IsModified = true;
					if ( _binding != null )
						_binding.PropertyChanged += OnBindingPropertyChanged;
				}
			}
		}

		private void OnBindingPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Changes to Issues or HasIssues come from validation rather than user edits, so they
			// do not set IsModified.
			if ( e.PropertyName != nameof( VariableBinding.Issues) && e.PropertyName != nameof( VariableBinding.HasIssues ) )
				IsModified = true;
		}

		public bool IsModified
		{
			get
			{
				return _isModified;
			}

			set
			{
				if ( _isModified != value )
				{
					_isModified = value;
					NotifyPropertyChanged( nameof( IsModified ) );
				}
			}
		}

		private void OnBindingDeleteClick( object sender, RoutedEventArgs e )
		{
			var element = sender as FrameworkElement;
			if ( element == null )
				return;

			// Removing a binding applies the None binding as a complete binding, so it still has
			// to pass validation.
			ApplyBindingCore( VariableBindingNone.Instance, false );
		}

		private bool ApplyBindingCore( VariableBinding binding, bool allowIncomplete )
		{
			// A null binding is never applied and returns false; an invalid one leaves Binding
			// unchanged.
			if ( binding != null )
			{
				string errorString = string.Empty;
				// allow any incompleteness
				if ( ValidateBindingCore( binding, ref errorString, allowIncomplete ) )
				{
					this.Binding = binding;
					return true;
				}
			}

			return false;
		}

		private void Cmd_BindTo_Execute( object sender, ExecutedRoutedEventArgs e )
		{
			VariableBindingFactory bindingFactory = null;
			foreach( VariableBindingFactory binding in BindingTypes )
			{
				if( binding.Command == e.Command )
				{
					bindingFactory = binding;
					break;
				}
			}

			if( bindingFactory != null )
			{
				//ApplyBindingCore should not really be called for this direct binding popup as it might be incomplete
				//but we need to make it so we can pass it all the way up to the command handler to work out what should happen over all.
				ApplyBindingCore( bindingFactory.CreateBinding( bindingFactory.ProfileName, Target.Manager ), true );

				// The integer editor is switched to edit mode asynchronously so it happens after
				// the new binding has been laid out.
				var editor = this.FindVisualChildByType<InPlaceIntEditorControl>( true );
				if( editor != null )
				{
					Dispatcher.BeginInvoke( new System.Action( () =>
					{
						if( !editor.IsInEditMode )
						{
							editor.IsInEditMode = true;
						}
					} ) );
				}
			}
		}

		private void Cmd_BindTo_CanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			VariableBindingFactory bindingFactory = null;
			foreach( VariableBindingFactory binding in BindingTypes )
			{
				if( binding.Command == e.Command )
				{
					bindingFactory = binding;
					break;
				}
			}

			// With no matching factory or no target, CanExecute keeps its default value.
			if( bindingFactory != null && Target != null )
			{
				if( IsRemoveBindingPermitted && bindingFactory.VariableBindingType == BindingType.Global )
				{
					e.CanExecute = false;
				}
				else
				{
					e.CanExecute = bindingFactory.SupportsType( Target.TypeDefinition ) && ( !Target.IsArray || bindingFactory.SupportsArrays );
				}
			}
		}

		/// <summary>
		/// Gets the binding types. This may be null if no target is set, or no axis are supported by the target. In this case no binding types are available.
		/// </summary>
		public IEnumerable<VariableBindingFactory> BindingTypes
		{
			get
			{
				if( _bindingTypes == null )
				{
					_bindingTypes = VariableBindingFactory
						.GetKnownBindingTypes( Target?.BindingIsSupported )
						.Where( b => b.IsUserCreatable )
						.ToList();
				}

				return _bindingTypes;
			}
		}

		public BindingControl()
		{
			DataContext = this;

			InitializeComponent();
		}
		
		/// <summary>
		/// Gets the collection of binding indices which will be affected by this binding
		/// </summary>
		/// <returns>A collection of the indices which will be affected</returns>
		public List<BindingIndexes> GetBindingIndexesCollection()
		{
			List<BindingIndexes> bindingCollection = null;
			bool isOverlapping = false;
			// Compares the edited binding with the target's current one; a change that still
			// overlaps the old location keeps the target's own indexes in the collection.
			if( IsModified && Binding != null && Target.Binding != null )
			{
				if( Binding.VariableBindingType == Target.Binding.VariableBindingType && Binding.Index == Target.Binding.Index )
				{
					// For VR_BIT and TABLE_BIT bindings an equal index is only an overlap when the
					// bit index also matches.
					if( ( Binding.VariableBindingType != BindingType.VR_BIT || ( Binding as VariableBindingVRBit ).BitIndex ==
							( Target.Binding as VariableBindingVRBit ).BitIndex ) &&
						( Binding.VariableBindingType != BindingType.TABLE_BIT || ( Binding as VariableBindingTableBit ).BitIndex ==
							( Target.Binding as VariableBindingTableBit ).BitIndex ) )
					{
						isOverlapping = true;
					}
				}
				else
				{
					int overlapStart = System.Math.Max( Binding.Index, Target.Binding.Index );
					// Both ranges use Target.Size. Example: indices 10 and 12 with size 4 give
					// overlap 12..13, so they overlap; 10 and 14 give 14..13, so they do not.
					int overlapEnd = System.Math.Min( Binding.Index + Target.Size, Target.Binding.Index + Target.Size ) - 1;
					if( overlapStart <= overlapEnd )
					{
						isOverlapping = true;
					}
				}
			}

			// The collection is returned when nothing is modified or the ranges overlap, otherwise
			// null.
			if( !IsModified || isOverlapping )
			{
				bindingCollection = BindingManager.CreateBindingIndexesCollection( new List<IBindingTarget>() { Target } );
			}

			return bindingCollection;
		}

		/// <summary>
		/// Validates the given binding on this BindingControl (using the Target property value to determine contex)
		/// </summary>
		/// <param name="binding">The binding to check, if it is null, the result will be "true"</param>
		/// <param name="errorString">The error string to show if the binding is not valid</param>
		/// <param name="allowIncomplete">If set to <c>true</c>, the binding if valid aside from the incomplete name (or index in the case of named profiled variables) property will still be considered "valid".</param>
		/// <returns>If the binding is valid, returns <c>true</c>.  Returns <c>false</c> and sets the given string reference to be an error string when validation fais.</returns>
		private bool ValidateBindingCore( VariableBinding binding, ref string errorString, bool allowIncomplete )
		{
			errorString = string.Empty;
			// A null binding, a missing target or an auto binding is always treated as valid.
			if( binding == null || Target == null || binding.IsAuto )
			{
				return true;
			}

			// An incomplete binding fails without setting an error string.
			if( !allowIncomplete && !binding.IsComplete )
			{
				return false;
			}

			var checkBindingResults = Target.CheckBinding(binding, Target.Controller, GetBindingIndexesCollection());
			if ( checkBindingResults != null )
			{
				string result = null;
				// Only the first failing check is reported; a null result set counts as valid.
				foreach ( var resultEntry in checkBindingResults )
				{
					if ( resultEntry.Item2 == false )
					{
						result = resultEntry.Item1;
						break;
					}
				}
				if ( result != null )
				{
					errorString = result;
					return false;
				}
			}

			return true;
		}

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged( [CallerMemberName]string propertyName = null )
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Parsing Events

		// When the InPlaceIntEditorControl editor in this UserControl is loaded, set it
		// to be in EditMode. This operation must be done after all other initializations
		// are done, so it is done asynchronously.
		private void OnInPlaceIntEditorControlLoaded( object sender, RoutedEventArgs e )
		{
			var editor = sender as InPlaceIntEditorControl;
			if( editor != null )
			{
				Dispatcher.BeginInvoke( new System.Action( () =>
				{
					if( !editor.IsInEditMode )
					{
						editor.IsInEditMode = true;
					}
				} ) );
			}
		}

		private bool ValidateBindingHandler( object sender, int value, ref string errorString )
		{
			errorString = string.Empty;
			if( sender is FrameworkElement )
			{
				VariableBinding binding = Binding;
				if( binding != null )
				{
					// The validation result only fills errorString; the return value depends
					// solely on value not being -1.
					ValidateBindingCore( binding, ref errorString, false );
				}
				return ( value != -1 );
			}
			
			return true;
		}
		#endregion																		//End of Parsing Events

		private void OnBindingTypesContextMenuLoaded( object sender, RoutedEventArgs e )
		{
			SetCommandBindings(sender as UIElement, BindingTypes);
		}
	}
}
