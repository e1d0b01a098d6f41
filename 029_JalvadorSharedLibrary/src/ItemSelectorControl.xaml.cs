using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for <see cref="ItemSelectorControl"/>.
	/// </summary>
	public partial class ItemSelectorControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Guards against re-entry. Setting IsSelected on the other selected items changes their
		/// bound check boxes, which raise Checked or Unchecked and would call back into
		/// OnItemCheckChanged.
		/// </summary>
		private bool _inOnItemCheckChanged;

		#endregion

		#region Dependency Properties and Events

		#region Header

		/// <summary>
		/// The dependency property for the <see cref="Header"/> property.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty
			= DependencyProperty.Register(nameof(Header), typeof(object),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, OnHeaderChanged));

		/// <summary>
		/// The dependency property for the <see cref="HeaderTemplate"/> property.
		/// </summary>
		public static readonly DependencyProperty HeaderTemplateProperty
			= DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, null));

		/// <summary>
		/// The key stays private so that only this class can set HasHeader. Outside code sees only
		/// the read-only HasHeaderProperty.
		/// </summary>
		private static readonly DependencyPropertyKey HasHeaderPropertyKey
			= DependencyProperty.RegisterReadOnly(nameof(HasHeader), typeof(bool),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(BoxedBool.False, null));

		/// <summary>
		/// The dependency property for the read-only <see cref="HasHeader"/> property.
		/// </summary>
		public static readonly DependencyProperty HasHeaderProperty
			= HasHeaderPropertyKey.DependencyProperty;

		/// <summary>
		/// The header row is shown only while Header is non-null. Setting only HeaderTemplate
		/// leaves it collapsed.
		/// </summary>
		private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ItemSelectorControl)d).SetHasHeader(e.NewValue != null);
		}

		/// <summary>
		/// Gets or sets the content displayed above the items.
		/// </summary>
		public Object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to display the content of the
		/// <see cref="Header"/> control.
		/// </summary>
		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether this control has a header.
		/// </summary>
		public bool HasHeader
		{
			get { return (bool)GetValue(HasHeaderProperty); }
		}

		private void SetHasHeader(bool value)
		{
			SetValue(HasHeaderPropertyKey, value);
		}

		#endregion

		#region Footer

		/// <summary>
		/// The dependency property for the <see cref="Footer"/> property.
		/// </summary>
		public static readonly DependencyProperty FooterProperty
			= DependencyProperty.Register(nameof(Footer), typeof(object),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, OnFooterChanged));

		/// <summary>
		/// The dependency property for the <see cref="FooterTemplate"/> property.
		/// </summary>
		public static readonly DependencyProperty FooterTemplateProperty
			= DependencyProperty.Register(nameof(FooterTemplate), typeof(DataTemplate),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, null));

		private static readonly DependencyPropertyKey HasFooterPropertyKey
			= DependencyProperty.RegisterReadOnly(nameof(HasFooter), typeof(bool),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(BoxedBool.False, null));

		/// <summary>
		/// The dependency property for the read-only <see cref="HasFooter"/> property.
		/// </summary>
		public static readonly DependencyProperty HasFooterProperty
			= HasFooterPropertyKey.DependencyProperty;

		/// <summary>
		/// The footer row is shown only while Footer is non-null. Setting only FooterTemplate
		/// leaves it collapsed.
		/// </summary>
		private static void OnFooterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ItemSelectorControl)d).SetHasFooter(e.NewValue != null);
		}

		/// <summary>
		/// Gets or sets the content displayed below the items.
		/// </summary>
		public Object Footer
		{
			get { return GetValue(FooterProperty); }
			set { SetValue(FooterProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to display the content of the
		/// <see cref="Footer"/> control.
		/// </summary>
		public DataTemplate FooterTemplate
		{
			get { return (DataTemplate)GetValue(FooterTemplateProperty); }
			set { SetValue(FooterTemplateProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether this control has a footer.
		/// </summary>
		public bool HasFooter
		{
			get { return (bool)GetValue(HasFooterProperty); }
		}

		private void SetHasFooter(bool value)
		{
			SetValue(HasFooterPropertyKey, value);
		}

		#endregion

		#region Items

		/// <summary>
		/// Identifies the <see cref="Items"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemsProperty
			= DependencyProperty.Register(nameof(Items), typeof(IEnumerable<Item>),
			  typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null,
				OnItemsChanged));

		/// <summary>
		/// Within this class, HasSelection is recomputed here, when the Items reference is
		/// replaced, and in OnItemCheckChanged.
		/// </summary>
		private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ctrl = (ItemSelectorControl)d;
			ctrl.UpdateHasSelected();
		}

		/// <summary>
		/// Gets or sets the selectable items of this control.
		/// </summary>
		public IEnumerable<Item> Items
		{
			get { return (IEnumerable<Item>)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		#endregion

		#region HasSelection

		/// <summary>
		/// Identifies the <see cref="HasSelection"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HasSelectionProperty =
			DependencyProperty.Register(nameof(HasSelection), typeof(bool),
			  typeof(ItemSelectorControl), new PropertyMetadata(BoxedBool.False));
		
		/// <summary>
		/// Gets or sets a value indicating whether the control has a selected item.
		/// </summary>
		public bool HasSelection
		{
			// Written by UpdateHasSelected. Setting it from outside does not change any item's
			// IsSelected.
			get { return (bool)GetValue(HasSelectionProperty); }
			set { SetValue(HasSelectionProperty, value); }
		}

		#endregion

		#region ItemContentTemplate

		/// <summary>
		/// Identifies the <see cref="ItemContentTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemContentTemplateProperty =
			DependencyProperty.Register(nameof(ItemContentTemplate), typeof(DataTemplate),
				typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, null));

		/// <summary>
		/// Gets or sets the template for the containers of the selectable items.
		/// </summary>
		public DataTemplate ItemContentTemplate
		{
			get { return (DataTemplate)GetValue(ItemContentTemplateProperty); }
			set { SetValue(ItemContentTemplateProperty, value); }
		}

		#endregion

		#region ItemContainerStyle

		/// <summary>
		/// Identifies the <see cref="ItemContainerStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemContainerStyleProperty =
			DependencyProperty.Register(nameof(ItemContainerStyle), typeof(Style),
				typeof(ItemSelectorControl), new FrameworkPropertyMetadata(null, null));

		/// <summary>
		/// Gets or sets the style for the containers of the selectable items.
		/// </summary>
		public Style ItemContainerStyle
		{
			get { return (Style)GetValue(ItemContainerStyleProperty); }
			set { SetValue(ItemContainerStyleProperty, value); }
		}

		#endregion

		#region ItemCheckBoxSelection

		/// <summary>
		/// Identifies the <see cref="ItemCheckBoxSelection"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemCheckBoxSelectionProperty =
			DependencyProperty.Register(nameof(ItemCheckBoxSelection), typeof(bool),
			  typeof(ItemSelectorControl), new PropertyMetadata(BoxedBool.False));

		/// <summary>
		/// Gets or sets a value indicating whether the items should have a check box to make selections.
		/// </summary>
		public bool ItemCheckBoxSelection
		{
			get { return (bool)GetValue(ItemCheckBoxSelectionProperty); }
			set { SetValue(ItemCheckBoxSelectionProperty, value); }
		}

		#endregion

		#region Routed commands

		/// <summary>
		/// The CommandBindings on this control handle these commands. Command sources inside the
		/// control, for example in Header or Footer content, reach the handlers by routing up to
		/// it.
		/// </summary>
		public static RoutedCommand Cmd_SelectAll = new RoutedCommand();
		public static RoutedCommand Cmd_SelectNone = new RoutedCommand();

		#endregion

		#endregion

		#region Command handlers

		private void Cmd_SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only while the inner list shows at least one item.
			e.CanExecute = __list != null && __list.HasItems;
		}

		private void Cmd_SelectAll_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Disabled items keep their state. Each change reaches the bound check box, and its
			// Checked or Unchecked event then refreshes HasSelection.
			if (Items != null)
				foreach (var item in Items)
					if (item.IsEnabled)
						item.IsSelected = true;

			e.Handled = true;
		}

		private void Cmd_SelectNone_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __list != null && __list.HasItems;
		}

		private void Cmd_SelectNone_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (Items != null)
				foreach (var item in Items)
					if (item.IsEnabled)
						item.IsSelected = false;

			e.Handled = true;
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemSelectorControl"/> class.
		/// </summary>
		public ItemSelectorControl()
		{
			InitializeComponent();
		}

		#region Event handlers

		/// <summary>
		/// When the clicked item belongs to the list's extended selection, its new check state is
		/// copied to every selected item. One click therefore checks or unchecks the whole
		/// selection.
		/// </summary>
		private void OnItemCheckChanged(object sender, RoutedEventArgs e)
		{
			if (!_inOnItemCheckChanged)
			{
				try
				{
					_inOnItemCheckChanged = true;
					
					// Null when the sender's DataContext is not an Item. In that case only
					// HasSelection is recomputed.
					var item = UIExtensions.GetDataContext<Item>(sender);

					if (item != null && __list.SelectedItems.Contains(item))
					{
						// The clicked item's state is read once, before the other items are
						// changed.
						var state = item.IsSelected;
						foreach (var x in __list.SelectedItems.OfType<Item>())
							x.IsSelected = state;
					}

					UpdateHasSelected();
				}
				finally
				{
					// Reset in finally so that an exception from a setter or listener does not
					// leave this handler disabled.
					_inOnItemCheckChanged = false;
				}
			}
		}

		/// <summary>
		/// Items null, empty or with no selected item gives false. OfType skips null entries.
		/// </summary>
		private void UpdateHasSelected()
		{
			bool hasSelected = false;

			if (Items != null)
				hasSelected = Items.OfType<Item>().Any(x => x.IsSelected);

			// Writes only on an actual change.
			if (hasSelected != HasSelection)
				HasSelection = hasSelected;
		}

		#endregion

		#region Nested types

		/// <summary>
		/// The type for the elements displayed by the control of type <see cref="ItemSelectorControl"/>.
		/// </summary>
		public class Item : NotifyPropertyChangedBase
		{
			/// <summary>
			/// Both default to false, so a new Item is disabled. Its check box is disabled, and
			/// Select All and Select None skip it until IsEnabled is set.
			/// </summary>
			private bool
				_isEnabled,
				_isSelected;

			/// <summary>
			/// Gets or sets the item name.
			/// </summary>
			public String Name { get; set; }

			/// <summary>
			/// Gets or sets the item image from the application resources.
			/// </summary>
			public ResourceKey ImageKey { get; set; }

			/// <summary>
			/// Gets or sets the item content, i.e. the element for which the name and especially
			/// the image are to be displayed in the <see cref="ItemSelectorControl"/>.
			/// May be null if <see cref="Name"/> or <see cref="ImageKey"/> are defined.
			/// </summary>
			public Object Element { get; set; }

			/// <summary>
			/// Gets or sets the item comment.
			/// </summary>
			public String Comment { get; set; }

			/// <summary>
			/// Gets or sets an arbitrary object value that can be used to store custom information
			/// about this object.
			/// </summary>
			public object Tag { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether this item is selectable.
			/// </summary>
			public bool IsEnabled
			{
				get
				{
					return _isEnabled;
				}
				set
				{
					if (_isEnabled != value)
					{
						_isEnabled = value;
						NotifyPropertyChanged(nameof(IsEnabled));
					}
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether this item is selected.
			/// </summary>
			public bool IsSelected
			{
				get
				{
					return _isSelected;
				}
				set
				{
					// Notifies only on a real change. This also stops the loop between the check
					// box binding and OnItemCheckChanged.
					if (_isSelected != value)
					{
						_isSelected = value;
						NotifyPropertyChanged(nameof(IsSelected));
					}
				}
			}
		}

		#endregion
	}
}
