/*
 * A popup that lists the known controller types with checkboxes. Show builds one descriptor per
 * type, pre-checking those in the given selection, and opens the popup. Checking or unchecking a
 * row calls back into the popup; if that row is among the list's highlighted rows, the same state
 * is copied to the other highlighted rows. Enter or ApplyAndClose passes the checked IDs to the
 * handler unless the popup is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.PredefinedObjects
{
	/// <summary>
	/// Interaction logic for SelectProductIdPopup.xaml
	/// </summary>
	public partial class SelectProductIdPopup : EditorPopup
	{
		private bool _enableEvents = true;

		public override IInputElement FocusTarget { get { return null; } }

		private IEnumerable<ProductIdDescriptor> _descriptors;
		public IEnumerable<ProductIdDescriptor> AvailableProductIDs
		{
			get { return _descriptors; }
			private set
			{
				if (_descriptors != value)
				{
					_descriptors = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool _isReadOnly;
		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				if (_isReadOnly != value)
				{
					_isReadOnly = value;
					NotifyPropertyChanged();
				}
			}
		}

		public SelectProductIdPopup()
		{
			SetDefaultLockedState(false, true);
			InitializeComponent();
		}


		/// <summary>
		/// Keeps a reference to its popup so that its setter can report changes back to it.
		/// </summary>
		public class ProductIdDescriptor : NotifyPropertyChangedBase
		{
			private int _productId;
			private string _productName;
			private bool _isSelected;

			SelectProductIdPopup _popup;

			public ProductIdDescriptor(int productId, string productName, bool isSelected, SelectProductIdPopup popup)
			{
				_productId = productId;
				_productName = productName;
				_isSelected = isSelected;
				_popup = popup;
			}

			public bool IsSelected
			{
				get { return _isSelected; }
				set
				{
					if (_isSelected != value)
					{
						_isSelected = value;
						NotifyPropertyChanged();
						_popup.RaiseSelectionEvent(this);
					}
				}
			}

			public int ProductID { get { return _productId; } }

			public string ProductName { get { return _productName; } }
		}

		ProductIdDescriptor _rootSelectionSource = null;
		/// <summary>
		/// Rows changed by UpdateSelection come back here while _rootSelectionSource is set; they
		/// still mark the popup modified but do not spread further. For example, with rows A, B and
		/// C highlighted, ticking A ticks B and C, and their callbacks stop here.
		/// </summary>
		private void RaiseSelectionEvent(ProductIdDescriptor source)
		{
			if (!_enableEvents)
				return;

			IsModified = true;
			if (_rootSelectionSource != null)
				return;

			try
			{
				_rootSelectionSource = source;
				UpdateSelection(source);
			}
			finally
			{
				_rootSelectionSource = null;
			}
		}

		/// <summary>
		/// Copies the state only when the changed row is part of the multi-selection in
		/// __controllers; ticking a row outside it changes that row alone.
		/// </summary>
		private void UpdateSelection(ProductIdDescriptor source)
		{
			System.Collections.IList selItems = __controllers.SelectedItems;
			if (selItems.Contains(source))
			{
				foreach (object o in selItems)
				{
					if (o != source)
					{
						(o as ProductIdDescriptor).IsSelected = source.IsSelected;
					}
				}
			}
		}

		/// <summary>
		/// A null selected list leaves every row unchecked. Descriptors receive their initial state
		/// through the constructor, so no selection events fire. IsModified is reset after the list
		/// is built.
		/// </summary>
		public void Show(IEnumerable<int> selected, IEnumerable<KeyValuePair<int, string>> knownControllerTypes, ApplySelectionHandler selectionHandler)
		{
			_applySelectionHandler = selectionHandler;

			List<ProductIdDescriptor> list = new List<ProductIdDescriptor>();
			foreach (KeyValuePair<int, string> kp in knownControllerTypes)
			{
				list.Add(new ProductIdDescriptor(kp.Key, kp.Value, selected != null && selected.Contains(kp.Key), this));
			}

			AvailableProductIDs = list;
			IsModified = false;
			IsOpen = true;
		}

		public delegate void ApplySelectionHandler(IEnumerable<int> selection);
		private ApplySelectionHandler _applySelectionHandler;

		protected override void OnEnterPressed(KeyEventArgs e)
		{
			_isClosedByKey = true;
			ApplyAndClose();
			e.Handled = true;
		}

		/// <summary>
		/// The query is deferred, so it is evaluated by the handler. A read-only popup still closes
		/// but reports nothing.
		/// </summary>
		public override void ApplyAndClose()
		{
			if (!IsReadOnly)
			{
				_applySelectionHandler.Invoke(from id in AvailableProductIDs where id.IsSelected select id.ProductID);
			}
			ForceClose(false);
		}
	}
}
