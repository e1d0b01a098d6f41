/*
 * Edits an axis's DAC range in a popup: SetAxis copies the axis's values into a private Context
 * that serves as the DataContext, the user picks global or custom mode and edits or chooses a
 * recent range, and ApplyAndClose writes the result back. A custom range goes to the axis's custom
 * properties and is pushed to the front of the shared recent-range list passed to the constructor.
 * Global mode sets both custom properties to null. Validation runs through IDataErrorInfo on the
 * Context, and a failed binding commit keeps the popup open with an error tooltip.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Axis Parameter DAC Range popup.
	/// </summary>
	public partial class AxisParamDACRangePopup
		: EditorPopup
	{
		public override IInputElement FocusTarget { get { return __groupBox; } }

		/// <summary>
		/// One remembered range. Two instances are equal when both bounds match, which lets the
		/// recent list find and remove duplicates.
		/// </summary>
		public class DACRange : IEquatable<DACRange>
		{
			public int MinValue { get; set; }
			public int MaxValue { get; set; }

			public bool Equals(DACRange other)
			{
				return MinValue == other.MinValue && MaxValue == other.MaxValue;
			}

			public override bool Equals(object obj)
			{
				DACRange other = obj as DACRange;
				if (other == null) return false;
				return this.Equals(other);
			}

			public override int GetHashCode()
			{
				return MinValue.GetHashCode() ^ MaxValue.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format("[{0}..{1}]", MinValue, MaxValue);
			}
		}

		/// <summary>
		/// Recent-range list wrapping an ObservableCollection. It exposes only enumeration and
		/// change events, so callers can bind to it but change it only through the methods below.
		/// </summary>
		public class DACRangeCollection
			: INotifyCollectionChanged, INotifyPropertyChanged, System.Collections.Generic.IEnumerable<DACRange>
		{
			private ObservableCollection<DACRange> _collection = new ObservableCollection<DACRange>();

			/// <summary>
			/// Moves the range to the front. Any equal range is removed first, so the list never
			/// holds a duplicate and the latest use sits at index 0. For example, with
			/// [0..10],[5..9], calling InsertRange(5, 9) gives [5..9],[0..10].
			/// </summary>
			public void InsertRange(int minValue, int maxValue)
			{
				var range = new DACRange() { MinValue = minValue, MaxValue = maxValue };
				_collection.Remove(range);
				_collection.Insert(0, range);
			}

			/// <summary>
			/// Removes duplicates the same way as InsertRange but places the range at the end.
			/// </summary>
			public void AddRange(int minValue, int maxValue)
			{
				var range = new DACRange() { MinValue = minValue, MaxValue = maxValue };
				_collection.Remove(range);
				_collection.Add(range);
			}

			public void Clear()
			{
				_collection.Clear();
			}

			System.Collections.Generic.IEnumerator<DACRange> System.Collections.Generic.IEnumerable<DACRange>.GetEnumerator()
			{
				return _collection.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return _collection.GetEnumerator();
			}

			/// <summary>
			/// Subscriptions are forwarded to the inner collection, so handlers are attached to it
			/// and receive it as the sender.
			/// </summary>
			event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add { ((INotifyPropertyChanged)_collection).PropertyChanged += value; }
				remove { ((INotifyPropertyChanged)_collection).PropertyChanged -= value; }
			}

			event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
			{
				add { ((INotifyCollectionChanged)_collection).CollectionChanged += value; }
				remove { ((INotifyCollectionChanged)_collection).CollectionChanged -= value; }
			}
		}

		/// <summary>
		/// Binding source for the popup. The bounds are not changed by switching modes, so they
		/// keep their values while global mode is selected.
		/// </summary>
		private class Context
			: NotifyPropertyChangedBase, IDataErrorInfo
		{
			private int _DAC_MinValue;
			private int _DAC_MaxValue;

			private bool _useGlobal;

			public int DAC_MinValue
			{
				get { return _DAC_MinValue; }
				set
				{
					if (_DAC_MinValue != value)
					{
						_DAC_MinValue = value;
						NotifyPropertyChanged("DAC_MinValue");
					}
				}
			}

			public int DAC_MaxValue
			{
				get { return _DAC_MaxValue; }
				set
				{
					if (_DAC_MaxValue != value)
					{
						_DAC_MaxValue = value;
						NotifyPropertyChanged("DAC_MaxValue");
					}
				}
			}

			public bool UseGlobal
			{
				get { return _useGlobal; }
				set
				{
					if (_useGlobal != value)
					{
						_useGlobal = value;
						// UseCustom is derived from the same field, so both notifications are
						// raised for one change.
						NotifyPropertyChanged("UseGlobal");
						NotifyPropertyChanged("UseCustom");
					}
				}
			}

			public bool UseCustom
			{
				get { return !UseGlobal; }
				set { UseGlobal = !value; }
			}

			public DACRangeCollection RecentRanges { get; private set; }

			public Context(DACRangeCollection recentRanges)
			{
				RecentRanges = recentRanges;
			}

			/// <summary>
			/// Reports the range error only in custom mode when max is below min. For example, min
			/// 100 and max 50 give the message, while equal bounds or global mode give an empty
			/// string.
			/// </summary>
			public string Error
			{
				get { return (!_useGlobal && _DAC_MaxValue < _DAC_MinValue) ? LocalResources.StringTable.StrInvalidDACRange : string.Empty; }
			}

			/// <summary>
			/// Attaches the same error to both bound fields so each of them shows it. Other columns
			/// never get an error.
			/// </summary>
			public string this[string columnName]
			{
				get { return (columnName == "DAC_MinValue" || columnName == "DAC_MaxValue") && !_useGlobal && _DAC_MaxValue < _DAC_MinValue ? LocalResources.StringTable.StrInvalidDACRange : string.Empty; }
			}
		}

		private Axis _axis;
		private Context _context;

		public AxisParamDACRangePopup(DACRangeCollection recentRanges)
		{
			// The context is assigned before InitializeComponent so bindings resolve against it
			// from the start.
			this.DataContext = _context = new Context(recentRanges);
			this.InitializeComponent();
		}

		protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
		{
			this.ApplyAndClose(true);
		}

		public override void ApplyAndClose()
		{
			this.ApplyAndClose(false);
		}

		private void ApplyAndClose(bool byKey)
		{
			// Pushes the edited values into the context. When validation fails, the context's
			// error is shown in the header and the popup stays open.
			if (!__gridCustom.BindingGroup.CommitEdit())
			{
				__content.Header.ShowErrorToolTip(_context.Error);
				return;
			}

			// With no axis set, the popup just closes without writing anything.
			if (_axis != null)
			{
				if (_context.UseCustom)
				{
					_axis.DAC_MinValueCustom = _context.DAC_MinValue;
					_axis.DAC_MaxValueCustom = _context.DAC_MaxValue;
					// Only applied custom ranges are recorded in the recent list.
					_context.RecentRanges.InsertRange(_context.DAC_MinValue, _context.DAC_MaxValue);
				}
				else
				{
					// Setting both custom values to null puts the axis back on the global range.
					_axis.DAC_MinValueCustom = null;
					_axis.DAC_MaxValueCustom = null;
				}
			}

			ForceClose(byKey);
		}

		public void SetAxis(Axis axis)
		{
			// Reassigning the same axis does nothing, so values being edited are not overwritten.
			// Setting null keeps the previous values in the context.
			if (_axis != axis)
			{
				_axis = axis;
				if (_axis != null)
				{
					_context.DAC_MinValue = _axis.DAC_MinValue;
					_context.DAC_MaxValue = _axis.DAC_MaxValue;
					// Custom mode is chosen when either custom bound is present.
					_context.UseCustom = _axis.DAC_MinValueCustom.HasValue || _axis.DAC_MaxValueCustom.HasValue;
				}
			}
		}

		/// <summary>
		/// Handler for a recent-range menu item whose DataContext is a DACRange. It copies both
		/// bounds but leaves the mode unchanged, and other senders are ignored.
		/// </summary>
		private void RecentRange_Click(object sender, RoutedEventArgs e)
		{
			var item = sender as MenuItem;
			var range = item == null ? null : item.DataContext as DACRange;
			if (range == null)
				return;
			_context.DAC_MinValue = range.MinValue;
			_context.DAC_MaxValue = range.MaxValue;
		}
	}
}
