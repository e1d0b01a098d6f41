/*
 * Edits an array property as a list of rows in a popup. The constructor wraps each element of the
 * descriptor's current array in an Element, which acts as a property descriptor so each row gets
 * the element type's editor template. Edits, drags, deletions and additions set IsModified.
 * ApplyAndClose writes a new array, or null when the list is empty, back to the descriptor.
 */
using System;
using System.Windows;
using Jalvador.HMIComponents.Editor;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class SimpleArrayEditorPopup : EditorPopup
	{
		/// <summary>
		/// Adapts one array entry to the descriptor interface; editor, root item, templates and
		/// type come from the owning popup, while name, description and reset are empty or
		/// disabled.
		/// </summary>
		private class Element : Jalvador.BaseLib.NotifyPropertyChangedBase, IHmiPropertyItemDescriptor
		{
			private SimpleArrayEditorPopup _popup;
			private object _value;
			public object Value
			{
				get => _value;
				set {
					// Reference comparison on object, so a new boxed value equal to the old one
					// still counts as a change.
					if (_value != value)
					{
						_value = value;
						NotifyPropertyChanged();
						_popup.IsModified = true;
					}
				}
			}
			public bool CanResetValue { get => false; }
			public void ResetValue() { }

			public Element(SimpleArrayEditorPopup popup, object value)
			{
				_popup = popup;
				_value = value;
			}
			public PageEditor Editor => _popup._pid.Editor;
			public RootItem RootItem => _popup._pid.RootItem;
			public IEnumerable<IPropertyHost> PropertyHosts => null;
			public IPropertyHost PropertyHost => null;
			public bool HasSingleInstance => true;
			public bool IsReadOnly => false;
			public string Name => string.Empty;
			public string DisplayName => string.Empty;
			public DataTemplate DisplayNameTemplate => _popup._displayTemplate;
			public string Description => string.Empty;
			public string Category => string.Empty;
			public Type Type => _popup._elementType;
			public DataTemplate EditorTemplate => _popup._elementTemplate;
			public IValidatorInEditorContext Validator => _popup == null ? null : ValidatorHelper.GetValidator(_popup);
			public void Dispose() { }
		}

		#region Members

		private IHmiPropertyItemDescriptor _pid;
		private Type _arrayType;
		private Type _elementType;
		private DataTemplate _displayTemplate;
		private DataTemplate _elementTemplate;
		private ObservableCollection<Element> _collection;

		#endregion Members

		public override string HelpKeyword => "HMI";
		#region Constructor/destructor

		internal SimpleArrayEditorPopup(IHmiPropertyItemDescriptor pid) : base()
		{
			_collection = new ObservableCollection<Element>();
			SetDefaultLockedState(false);
			Title = pid != null ? pid.DisplayName : Properties.Localizable.StrArray;
			_pid = pid;
			_arrayType = _pid.Type;
			// For an int[] property this yields int, which selects the row editor template and the
			// conversion target.
			_elementType = _arrayType.GetElementType();
			_displayTemplate = HMIResourceDictionary.Instance[I.CC.DT_PROPERTY_DISPLAY_NAME] as DataTemplate;
			_elementTemplate = HMIPropertyItemDescriptor.FindEditorTemplate(string.Empty, _elementType, typeof(object));
			InitializeComponent();
			// A null or non-array current value leaves the list empty.
			if (_pid.Value is Array values)
			{
				foreach (var i in values)
				{
					_collection.Add(new Element(this, i));
				}
			}
			IsModified = false;
		}

		/// <summary>
		/// Prefers a visible TextBox found inside the list, otherwise the list itself, and uses the
		/// add button when there are no rows.
		/// </summary>
		public override IInputElement FocusTarget {
			get {
				if (__ElementsList != null && __ElementsList.HasItems)
				{
					var tb = __ElementsList.FindVisualChildByType<TextBox>(true);
					if (tb != null && tb.IsVisible)
					{
						return tb;
					}
					else
					{
						return __ElementsList;
					}
				}
				else
				{
					return __addNew;
				}
			}
		}

		public IEnumerable Collection {
			get { return _collection; }
		}
		#endregion Constructor/destructor
		#region Methods

		public override void ApplyAndClose()
		{
			var nElements = _collection.Count;
			if (nElements > 0)
			{
				// With three rows and element type double, this builds a double[3], filling it
				// with each row value passed through Serializers.Convert to double.
				var array = Array.CreateInstance(_elementType, nElements);
				for (int i = 0; i < nElements; ++i)
				{
					var v = Serializers.Convert(_collection[i].Value, _elementType, _pid.Editor);
					array.SetValue(v, i);
				}
				_pid.Value = array;
			}
			else
			{
				// An empty list stores null rather than a zero-length array.
				_pid.Value = null;
			}
			ForceClose(false);
		}
		#region Keyboard management
		/// <summary>
		/// Enter in the last row appends a new row and keeps the popup open; Enter anywhere else
		/// applies and closes, flagged as a keyboard close.
		/// </summary>
		protected override void OnEnterPressed(KeyEventArgs e)
		{
			var target = e.OriginalSource as FrameworkElement;
			var fe = target?.DataContext as Element;
			if (fe != null && _collection.Last()==fe)
			{
				AddNewElementAndFocus();
			}
			else
			{
				_isClosedByKey = true;
				ApplyAndClose();
				e.Handled = true;
			}
		}
		#endregion
		#endregion

		#region Event handling

		/// <summary>
		/// Raises the content's minimum size to any new size above the popup's minimums, so the
		/// content never shrinks below the largest such size.
		/// </summary>
		private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
		{
			var fe = sender as FrameworkElement;
			if (e.NewSize.Height > MinHeight)
			{
				fe.MinHeight = e.NewSize.Height;
			}
			if (e.NewSize.Width > MinWidth)
			{
				fe.MinWidth = e.NewSize.Width;
			}
		}

		private void DragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragAndMoveManager<Element>.StartDragging(__ElementsList, e);
		}

		private void ItemsControl_Drop(object sender, DragEventArgs e)
		{
			DragAndMoveManager<Element>.DoDrop(e, _collection);
			IsModified = true;
		}

		private void DeleteElement_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as FrameworkElement;
			var element = button?.DataContext as Element;
			_collection.Remove(element);
			IsModified = true;
		}

		private void AddNew_Click(object sender, RoutedEventArgs e)
		{
			AddNewElementAndFocus();
		}

		private void AddNewElementAndFocus()
		{
			var newValue = new Element(this, null);
			// The initial value is set before the row is added, so the row already holds it when
			// it appears.
			HMIPropertyItemDescriptor.SetInitialValueFor(__ElementsList, newValue);

			_collection.Add(newValue);
			// Focus moves only if the generator has already produced a container for the new row.
			if (__ElementsList.ItemContainerGenerator.ContainerFromItem(newValue) is ContentPresenter c)
			{
				c.Focus();
			}
			IsModified = true;
		}

		#endregion
	}
}
