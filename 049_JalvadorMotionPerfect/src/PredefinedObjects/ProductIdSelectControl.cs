/*
 * Shows a summary of the SupportedProductIDs dependency property, giving each ID the name of its
 * known controller type and putting a fuller list in the tooltip. Clicking the hyperlink opens a
 * reused SelectProductIdPopup. The popup's result comes back through ApplySelection, which sets
 * the property, and the change callback then refreshes the text. If the known controller types
 * cannot be loaded, the text shows the error and the click shows it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.PredefinedObjects
{
	/// <summary>
	/// Interaction logic for ProductIdSelectControl.xaml
	/// </summary>
	public partial class ProductIdSelectControl : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Null means no restriction; ApplySelection never stores an empty collection.
		/// </summary>
		public IEnumerable<int> SupportedProductIDs
		{
			get { return (IEnumerable<int>)GetValue(SupportedProductIDsProperty); }
			set { SetValue(SupportedProductIDsProperty, value); }
		}

		public static readonly DependencyProperty SupportedProductIDsProperty =
			DependencyProperty.Register("SupportedProductIDs", typeof(IEnumerable<int>), typeof(ProductIdSelectControl), new FrameworkPropertyMetadata(null
				, OnSupportedProductIDChanged
				));



		/// <summary>
		/// Sorted by name. It stays null when enumerating the known controllers threw, and the rest
		/// of the control checks for that.
		/// </summary>
		private List<KeyValuePair<int, string>> _knownControllers;

		private SelectProductIdPopup _popup;

		private string _productIdString;
		public string ProductIdString
		{
			get { return _productIdString; }
			private set
			{
				if (_productIdString != value)
				{
					_productIdString = value;
					NotifyPropertyChanged();
				}
			}
		}

		private string _productIdToolTip;
		public string ProductIdToolTip
		{
			get { return _productIdToolTip; }
			private set
			{
				if (_productIdToolTip != value)
				{
					_productIdToolTip = value;
					NotifyPropertyChanged();
				}
			}
		}


		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value ? BoxedBool.True : BoxedBool.False); }
		}

		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ProductIdSelectControl),
			new FrameworkPropertyMetadata(BoxedBool.False
			  ));

		[System.Windows.Localizability(System.Windows.LocalizationCategory.Label)]
		public System.Windows.TextWrapping TextWrapping
		{
			get { return (System.Windows.TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		public static readonly DependencyProperty TextWrappingProperty = TextBlock.TextWrappingProperty.AddOwner(typeof(ProductIdSelectControl));

		[System.Windows.Localizability(System.Windows.LocalizationCategory.Label)]
		public System.Windows.TextTrimming TextTrimming
		{
			get { return (System.Windows.TextTrimming)GetValue(TextTrimmingProperty); }
			set { SetValue(TextTrimmingProperty, value); }
		}

		public static readonly DependencyProperty TextTrimmingProperty = TextBlock.TextTrimmingProperty.AddOwner(typeof(ProductIdSelectControl));

		private static void OnSupportedProductIDChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ProductIdSelectControl obj = sender as ProductIdSelectControl;
			if (obj != null)
			{
				obj.OnSupportedProductIDChanged();
			}
		}

		/// <summary>
		/// Does nothing while _knownControllers is null, so the error text set by the constructor
		/// stays visible. When the formatter returns empty text, the summary and tooltip show the
		/// no-restriction strings instead.
		/// </summary>
		private void OnSupportedProductIDChanged()
		{
			if (_knownControllers != null)
			{
				string selText = BaseLib.EnumerableToStringFormatter.Format(SupportedProductIDs, ", ", ControllerNameFromID);
				if (string.IsNullOrEmpty(selText))
				{
					ProductIdString = LocalResources.StringTable.StrAllControllerTypes;
				}
				else
				{
					ProductIdString = selText;
				}

				// The same IDs are formatted again with a line-break separator to build the
				// tooltip list.
				string selDesc = BaseLib.EnumerableToStringFormatter.Format(SupportedProductIDs, "\n  - ", ControllerNameFromID);
				if (string.IsNullOrEmpty(selDesc))
				{
					ProductIdToolTip = LocalResources.StringTable.StrNoRestrictionsAreSetOnSupportedControllerTypes_;
				}
				else
				{
					ProductIdToolTip = LocalResources.StringTable.StrSupportedControllerTypes_ + "\n  - " + selDesc;
				}
			}
		}

		/// <summary>
		/// Ignored when read-only. The popup is created once, reset with ForceClose(false), then
		/// placed under this control and shown with the current selection.
		/// </summary>
		private void OnHyperLinkClick(object sender, RoutedEventArgs e)
		{
			if (!IsReadOnly)
			{
				if (_knownControllers != null)
				{
					if (_popup == null)
					{
						_popup = new SelectProductIdPopup();
					}

					_popup.ForceClose(false);
					_popup.PlacementTarget = this;
					_popup.IsReadOnly = IsReadOnly;
					_popup.Show(SupportedProductIDs, _knownControllers, ApplySelection);
				}
				else
				{
					// ProductIdString holds the exception message here, because the controller
					// list failed to load.
					MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), SharedLibrary.Properties.Localizable.StrError, this.ProductIdString, true);
				}
			}
		}

		#region Property Changed Event
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// The controller list is loaded before InitializeComponent. The refresh is then called
		/// directly, because the change callback does not run for the default null value.
		/// </summary>
		public ProductIdSelectControl()
		{
			try
			{
				_knownControllers = new List<KeyValuePair<int, string>>(ParameterRepository.EnumKnownControllers());
				_knownControllers.Sort((KeyValuePair<int, string> a, KeyValuePair<int, string> b) => { return a.Value.CompareTo(b.Value); });
			}
			catch (Exception exc)
			{
				ProductIdString = exc.Message;
			}

			InitializeComponent();
			OnSupportedProductIDChanged();
		}

		/// <summary>
		/// An empty selection becomes null, which means no restriction. ToArray materializes the
		/// query passed by the popup, so later checkbox changes cannot alter the stored value.
		/// </summary>
		private void ApplySelection(IEnumerable<int> selection)
		{
			if (selection == null || !selection.Any())
			{
				SupportedProductIDs = null;
			}
			else
			{
				SupportedProductIDs = selection.ToArray();
			}
		}

		/// <summary>
		/// Uses a linear search and falls back to the number itself, so an unknown ID 42 shows as
		/// "42".
		/// </summary>
		private string ControllerNameFromID(int id)
		{
			foreach (KeyValuePair<int, string> kv in _knownControllers)
			{
				if (kv.Key == id)
				{
					return kv.Value;
				}
			}
			return id.ToString();
		}
	}
}
