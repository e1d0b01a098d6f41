/*
 * Lets the user define or change an address range, either as a linear range of start, end and
 * count or as a grid of rows and columns beginning at a start address. The dialog is its own data
 * context and edits a private EditableRange. The setters of EditableRange keep start, end and
 * count consistent, and its IDataErrorInfo members check them against the maximum address. OK is
 * accepted only when validation returns no message; the range is then added to a recent list kept
 * in the main window's XML registry. There are four such lists, chosen by the isVR flag and by
 * grid mode. Choosing a recent entry through SelectedRange copies its values back into the editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.TableViewer.Views
{
	using Properties = Jalvador.SharedLibrary.Properties;

	/// <summary>
	/// Interaction logic for TableRangeEditDlg.xaml
	/// </summary>
	public partial class TableRangeEditDlg : Themes.TWindow, IHelp
	{
		#region Private members
		/// <summary>
		/// The range being edited, built by the public constructors and used by the focus setup,
		/// the OK handler and the count handler.
		/// </summary>
		private EditableRange _range;
		#endregion

		#region Public members
		/// <summary>
		/// Keyword returned through IHelp to locate the help topic for this dialog.
		/// </summary>
		public string HelpKeyword { get { return "MotionPerfect/Table_Viewer"; } }
		/// <summary>
		/// The same object is edited throughout, so once OK succeeds its properties hold the
		/// accepted values.
		/// </summary>
		public IRange2D MyRange { get { return _range; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Linear form: the count is derived as end - start + 1, so start 10 and end 14 give a
		/// count of 5.
		/// </summary>
		public TableRangeEditDlg(int maxAddress, bool isVR, bool exisingRange, int startAddress, int endAddress, string description, DefaultSelectedValue selectedValue = DefaultSelectedValue.None) :
			this(maxAddress, new EditableRange(isVR, exisingRange, maxAddress, startAddress, endAddress, description), selectedValue)
		{ }
		/// <summary>
		/// Grid form: the range covers numRows * numColumns cells from startAddress.
		/// </summary>
		public TableRangeEditDlg(int maxAddress, bool isVR, bool exisingRange, int startAddress, int numRows, int numColumns, string description, DefaultSelectedValue selectedValue = DefaultSelectedValue.None) :
			this(maxAddress, new EditableRange(isVR, exisingRange, maxAddress, startAddress, numRows, numColumns, description), selectedValue)
		{ }
		private TableRangeEditDlg(int maxAddress, EditableRange range, DefaultSelectedValue selectedValue)
		{
			 _range = range;

			// The title depends on whether an existing range is being changed or a new one
			// defined.
			Title = range.IsExistingRange ? Properties.Localizable.StrChangeRange : Properties.Localizable.StrDefineNewRange;
			// Set before InitializeComponent so the XAML bindings resolve against the dialog as
			// they load.
			DataContext = this;

			InitializeComponent();

			// Must follow InitializeComponent, because the named text boxes exist only once the
			// XAML is loaded.
			SetDefaultEditValue(selectedValue);
		}
		#endregion

		#region Private and protected methods
		/// <summary>
		/// None leaves focus wherever the window puts it.
		/// </summary>
		private void SetDefaultEditValue(DefaultSelectedValue selectedValue)
		{
			switch (selectedValue)
			{
				case DefaultSelectedValue.StartAddress:
					SelectTextBoxContent(__tbStartAddress);
					break;
				case DefaultSelectedValue.Description:
					SelectTextBoxContent(__tbDescription);
					break;
			}
		}
		private void SelectTextBoxContent(TextBox textBox)
		{
			// Focus first, then SelectAll, so typing replaces the whole current value.
			textBox.Focus();
			textBox.SelectAll();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// Error runs the full validation and gives its first message; when it is invalid the
			// dialog stays open.
			if (_range.HasErrors)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.CANCEL, this, Properties.Localizable.MsgInvalidRange, _range.Error, true);
			}
			else
			{
				// Only a range that passes validation is stored, and it is saved before setting
				// DialogResult closes the window.
				_range.AddToRecent();
				DialogResult = true;
			}
		}

		private void OnCount_Clicked(object sender, RoutedEventArgs e)
		{
			// A positive count re-derives the end as start + count - 1 (start 10, count 5 gives
			// end 14). A zero or negative count is reset to 1, and the Count setter then moves the
			// end onto the start.
			if (_range.Count > 0)
			{
				_range.EndAddress = _range.StartAddress + _range.Count - 1;
			}
			else
			{
				_range.Count = 1;
			}
		}
		#endregion

		#region Nested
		/// <summary>
		/// A recent linear entry. As a struct it uses field-by-field equality, Description
		/// included, which Distinct and Remove rely on.
		/// </summary>
		[DebuggerDisplay("[{StartAddress}..{EndAddress}]")]
		private struct Range : IRange
		{
			#region Private members
			private int _startAddress;
			private int _endAddress;
			#endregion

			#region Public members
			public int StartAddress { get { return _startAddress; } }
			public int EndAddress { get { return _endAddress; } }
			public string Description { get; internal set; }
			#endregion

			#region Constructors
			public Range(int startAddres, int endAddress, string description)
			{
				_startAddress = startAddres;
				_endAddress = endAddress;
				Description = description;
			}
			#endregion

			#region IRange implementation
			/// <summary>
			/// Start 10 and end 14 give "10..14".
			/// </summary>
			public string FormatedText { get { return string.Format("{0}..{1}", StartAddress, EndAddress); } }
			/// <summary>
			/// Appends " - " and the description only when it has non-whitespace text, as in
			/// "10..14 - Speeds".
			/// </summary>
			public string FormatedTextWithDescription { get { return string.IsNullOrWhiteSpace(Description) ? FormatedText : FormatedText + " - " + Description; } }
			#endregion
		}

		/// <summary>
		/// A recent grid entry, which likewise compares all fields, Description included.
		/// </summary>
		[DebuggerDisplay("{StartAddress}@({NumRows}x{NumColumns})")]
		private struct Range2D : IRange2D
		{
			#region Private members
			private int _startAddress;
			private int _numColumns;
			private int _numRows;
			#endregion

			#region Public members
			/// <summary>
			/// Always true, because these entries come only from the grid lists.
			/// </summary>
			public bool Is2DGrid { get { return true; } }
			public int StartAddress { get { return _startAddress; } }
			public int NumColumns { get { return _numColumns; } }
			public int NumRows { get { return _numRows; } }
			/// <summary>
			/// The last cell of the grid: start 10 with 3 rows and 4 columns gives 10 + 12 - 1 =
			/// 21.
			/// </summary>
			public int EndAddress { get { return StartAddress + NumRows * NumColumns - 1; } }
			public string Description { get; internal set; } 
			#endregion

			#region Constructors
			public Range2D(int startAddres, int numRows, int numColumns, string description)
			{
				_startAddress = startAddres;
				_numRows = numRows;
				_numColumns = numColumns;
				Description = description;
			}
			#endregion

			#region IRange implementation
			/// <summary>
			/// Start 10 with 3 rows and 4 columns gives "10 (3 x 4)".
			/// </summary>
			public string FormatedText { get { return string.Format("{0} ({1} x {2})", StartAddress, NumRows, NumColumns); } }
			public string FormatedTextWithDescription { get { return string.IsNullOrWhiteSpace(Description) ? FormatedText : FormatedText + " - " + Description; } }
			#endregion
		}

		/// <summary>
		/// The editor model. Its setters propagate changes between fields, raise notifications and
		/// drop any recent-list selection, while its validation feeds both the bound fields and the
		/// OK check.
		/// </summary>
		private class EditableRange : NotifyPropertyChangedBase, IDataErrorInfo, IRange2D
		{
			#region Private members
			private bool _isVR;
			private int _maxAddress;
			private int _startAddress;
			private int _endAddress;
			private string _description;
			private bool _is2DGrid;
			/// <summary>
			/// Sizes start at 1, so a fresh range covers a single value or cell.
			/// </summary>
			private int _numColumns = 1;
			private int _numRows = 1;
			private int _count = 1;
			/// <summary>
			/// When true, moving the start keeps the count and shifts the end; when false, it keeps
			/// the end and recomputes the count.
			/// </summary>
			private bool _countEditable = true;
			private IRange _selectedRange;
			/// <summary>
			/// Set while SelectedRange applies a recent entry, so that the setters it triggers
			/// cannot clear or re-enter the selection.
			/// </summary>
			private bool _selectingRangeInProgress = false; 
			#endregion

			#region Public members
			public bool IsVR { get { return _isVR; } }
			public bool IsExistingRange { get; private set; }
			public int MaxAddress { get { return _maxAddress; } }
			public int StartAddress
			{
				get { return _startAddress; }
				set
				{
					if (_startAddress != value)
					{
						_startAddress = value;
						// An empty property name is read by WPF bindings as every property having
						// changed, so all bound fields and their validation messages refresh.
						NotifyPropertyChanged(String.Empty);
						// Any manual edit drops the recent-list selection. While a recent entry is
						// being applied, the guard in SelectedRange makes this assignment do
						// nothing.
						SelectedRange = null;

						// With start 10 and count 5, moving the start to 20 gives end 24. The
						// EndAddress setter then recomputes the count as 24 - 20 + 1 = 5, which is
						// unchanged, so the chain stops.
						if (CountEditable)
						{
							EndAddress = _startAddress + Count - 1;
						}
						else
						{
							Count = EndAddress - _startAddress + 1;
						}
					}
				}
			}
			public int EndAddress
			{
				get { return _endAddress; }
				set
				{
					if (_endAddress != value)
					{
						_endAddress = value;
						NotifyPropertyChanged(String.Empty);
						SelectedRange = null;

						// The Count setter writes back start + count - 1, which equals the end
						// just set, so the mutual updates stop after one round.
						Count = EndAddress - StartAddress + 1;
					}
				}
			}
			public string Description
			{
				get { return _description; }
				set
				{
					if (_description != value)
					{
						_description = value;
						NotifyPropertyChanged(String.Empty);
						SelectedRange = null;
					}
				}
			}
			public int NumColumns
			{
				get { return _numColumns; }
				set
				{
					if (_numColumns != value)
					{
						_numColumns = value;
						NotifyPropertyChanged(String.Empty);
						SelectedRange = null;
					}
				}
			}
			public int NumRows
			{
				get { return _numRows; }
				set
				{
					if (_numRows != value)
					{
						_numRows = value;
						NotifyPropertyChanged(String.Empty);
						SelectedRange = null;
					}
				}
			}
			public int Count
			{
				get { return _count; }
				set
				{
					if (_count != value)
					{
						_count = value;
						NotifyPropertyChanged(String.Empty);
						SelectedRange = null;
						// Start 10 and count 3 give end 12.
						EndAddress = StartAddress + _count - 1;
					}
				}
			}
			/// <summary>
			/// This decides which of count and end is kept when the start moves. It also changes
			/// which fields GetValidationMessage checks.
			/// </summary>
			public bool CountEditable { get { return _countEditable; } set { if (_countEditable != value) { _countEditable = value; NotifyPropertyChanged("CountEditable"); SelectedRange = null; } } }
			public bool Is2DGrid
			{
				get { return _is2DGrid; }
				set
				{
					if (_is2DGrid != value)
					{
						_is2DGrid = value;
						// Start and end are re-announced explicitly because their validation
						// limits depend on the mode.
						NotifyPropertyChanged("Is2DGrid");
						NotifyPropertyChanged(_keyStartAddress);
						NotifyPropertyChanged(_keyEndAddress);
						NotifyPropertyChanged("HasErrors");
						SelectedRange = null;
					}
				}
			}
			/// <summary>
			/// True whenever the full validation returns a non-empty message.
			/// </summary>
			public bool HasErrors { get { return !string.IsNullOrEmpty(Error); } }
			public IRange SelectedRange
			{
				get { return _selectedRange; }
				set
				{
					// Setting null from outside clears the selection, and UpdateRangeFromRecent
					// then does nothing.
					if (!_selectingRangeInProgress && _selectedRange != value)
					{
						_selectingRangeInProgress = true;
						_selectedRange = value;
						NotifyPropertyChanged("SelectedRange");
						UpdateRangeFromRecent(value);
						_selectingRangeInProgress = false;
					}
				}
			}
			#endregion

			#region Constructors
			public EditableRange(bool isVR, bool isExistingRange, int maxAddress, bool is2DGrid, string description)
			{
				_isVR = isVR;
				IsExistingRange = isExistingRange;
				_maxAddress = maxAddress;
				_is2DGrid = is2DGrid;
				// This goes through the setter, but SelectedRange is still null, so its reset has
				// no effect.
				Description = description;
			}

			public EditableRange(bool isVR, bool isExistingRange, int maxAddress, int startAddress, int endAddress, string description) : this(isVR, isExistingRange, maxAddress, false, description)
			{
				// Fields are written directly, bypassing the setters, so no propagation or
				// notification runs during construction.
				_startAddress = startAddress;
				_endAddress = endAddress;
				_count = endAddress - startAddress + 1;
			}

			public EditableRange(bool isVR, bool isExistingRange, int maxAddress, int startAddress, int numRows, int numColumns, string description) : this(isVR, isExistingRange, maxAddress, true, description)
			{
				// These fields are also set directly. _count stays 1 and _endAddress stays 0 in
				// this form.
				_startAddress = startAddress;
				_numColumns = numColumns;
				_numRows = numRows;
			} 
			#endregion

			private void UpdateRangeFromRecent(IRange range)
			{
				if (range != null)
				{
					// The start is applied first. In linear mode its setter may shift the end
					// through the count, and the later EndAddress assignment then sets the stored
					// end and recomputes the count from it.
					StartAddress = range.StartAddress;
					Description = range.Description;
					// Rows and columns are copied only in grid mode and when the entry carries a
					// grid shape; otherwise the end is copied.
					if (Is2DGrid && range is IRange2D range2D)
					{
						NumRows = range2D.NumRows;
						NumColumns = range2D.NumColumns;
					}
					else
					{
						EndAddress = range.EndAddress;
					}
				}
			}

			#region Recent ranges members

			/// <summary>
			/// Name of the registry content that holds all four recent lists.
			/// </summary>
			private const string _keyTableRangeEditDlgSettings = "TableRangeEditDlgSettings";
			private const string _keyRecentRanges2DVR = "RecentRanges_2D_VR";
			private const string _keyRecentRanges2DTABLE = "RecentRanges_2D_TABLE";
			private const string _keyRecentRangesVR = "RecentRanges_VR";
			private const string _keyRecentRangesTABLE = "RecentRanges_TABLE";
			private ObservableCollection<Range> _recentRanges;
			private ObservableCollection<Range2D> _recentRanges2D;
			private const string _keyRange = "Range";
			private const string _keyRange2D = "Range2D";
			private const string _keyStartAddress = "StartAddress";
			private const string _keyEndAddress = "EndAddress";
			private const string _keyDescription = "Description";
			private const string _keyNumRows = "NumRows";
			private const string _keyNumColumns = "NumColumns";

			/// <summary>
			/// Loaded on first read. It stays null when nothing is saved, a case AddToRecent
			/// handles.
			/// </summary>
			public ObservableCollection<Range> RecentRanges
			{
				get
				{
					if (_recentRanges == null)
					{
						_recentRanges = GetRecentRanges();
					}
					return _recentRanges;
				}
			}

			public ObservableCollection<Range2D> RecentRanges2D
			{
				get
				{
					if (_recentRanges2D == null)
					{
						_recentRanges2D = GetRecentRanges2D();
					}
					return _recentRanges2D;
				}
			}

			/// <summary>
			/// Drops Range elements whose start or end is missing or negative (the default is -1),
			/// sorts by start then end, and removes exact duplicates. Returns null when the
			/// settings content or the list element is absent.
			/// </summary>
			private ObservableCollection<Range> GetRecentRanges()
			{
				var xeRegistry = MPSingletons.MainWindow.XmlRegistry.FindXmlContent(_keyTableRangeEditDlgSettings);
				if (xeRegistry != null)
				{
					var xeRecentRanges = xeRegistry.Element(_isVR ? _keyRecentRangesVR : _keyRecentRangesTABLE);
					if (xeRecentRanges != null)
					{
						return new ObservableCollection<Range>(xeRecentRanges.Elements(_keyRange)
																.Select(xeRange => new { xeRange, startAddress = xeRange.GetAttributeValueOrDefault(_keyStartAddress, -1) })
																.Where(c => c.startAddress >= 0)
																.Select(c => new { c, endAddress = c.xeRange.GetAttributeValueOrDefault(_keyEndAddress, -1) })
																.Where(c => c.endAddress >= 0)
																.Select(c => new { c, description = c.c.xeRange.GetAttributeValueOrDefault(_keyDescription, String.Empty) })
																.OrderBy(c => c.c.c.startAddress).ThenBy(c => c.c.endAddress)
																.Select(c => new Range(c.c.c.startAddress, c.c.endAddress, c.description))
																.Distinct()
																);
					}
				}
				return null;
			}

			/// <summary>
			/// Replaces the saved children with the whole cached list. An empty or never-loaded
			/// list removes the element instead.
			/// </summary>
			private void SaveRecentRanges()
			{
				var xeRegistry = MPSingletons.MainWindow.XmlRegistry.GetXmlContent(_keyTableRangeEditDlgSettings);
				var key = _isVR ? _keyRecentRangesVR : _keyRecentRangesTABLE;
				var xeRange = xeRegistry.Element(key);
				if (_recentRanges != null && _recentRanges.Count > 0)
				{
					if (xeRange == null)
					{
						xeRange = new System.Xml.Linq.XElement(key);
						xeRegistry.Add(xeRange);
					}
					xeRange.RemoveAll();
					xeRange.Add(_recentRanges.Select(range => new System.Xml.Linq.XElement(_keyRange,
						new System.Xml.Linq.XAttribute(_keyStartAddress, range.StartAddress),
						new System.Xml.Linq.XAttribute(_keyEndAddress, range.EndAddress),
						new System.Xml.Linq.XAttribute(_keyDescription, range.Description)
						)
					).ToArray());
				}
				else if (xeRange != null)
				{
					xeRange.Remove();
				}
			}

			/// <summary>
			/// Same scheme for grids, except that rows and columns must also be positive. Entries
			/// are sorted by start, rows, then columns.
			/// </summary>
			private ObservableCollection<Range2D> GetRecentRanges2D()
			{
				var xeRegistry = MPSingletons.MainWindow.XmlRegistry.FindXmlContent(_keyTableRangeEditDlgSettings);
				if (xeRegistry != null)
				{
					var xeRange = xeRegistry.Element(_isVR ? _keyRecentRanges2DVR : _keyRecentRanges2DTABLE);
					if (xeRange != null)
					{
						return new ObservableCollection<Range2D>(xeRange.Elements(_keyRange2D)
																.Select(xeRange2D => new { xeRange2D, startAddress = xeRange2D.GetAttributeValueOrDefault(_keyStartAddress, -1) })
																.Where(c => c.startAddress >= 0)
																.Select(c => new { c, numRows = c.xeRange2D.GetAttributeValueOrDefault(_keyNumRows, -1) })
																.Where(c => c.numRows > 0)
																.Select(c => new { c, numColumns = c.c.xeRange2D.GetAttributeValueOrDefault(_keyNumColumns, -1) })
																.Where(c => c.numColumns > 0)
																.Select(c => new { c, description = c.c.c.xeRange2D.GetAttributeValueOrDefault(_keyDescription, String.Empty) })
																.OrderBy(c => c.c.c.c.startAddress).ThenBy(c => c.c.c.numRows).ThenBy(c => c.c.numColumns)
																.Select(c => new Range2D(c.c.c.c.startAddress, c.c.c.numRows, c.c.numColumns, c.description))
																.Distinct()
																);
					}
				}
				return null;
			}

			/// <summary>
			/// Grid counterpart of SaveRecentRanges, writing rows and columns instead of the end
			/// address.
			/// </summary>
			private void SaveRecentRanges2D()
			{
				var xeRegistry = MPSingletons.MainWindow.XmlRegistry.GetXmlContent(_keyTableRangeEditDlgSettings);
				var key = _isVR ? _keyRecentRanges2DVR : _keyRecentRanges2DTABLE;
				var xeRange = xeRegistry.Element(key);
				if (_recentRanges2D != null && _recentRanges2D.Count > 0)
				{
					if (xeRange == null)
					{
						xeRange = new System.Xml.Linq.XElement(key);
						xeRegistry.Add(xeRange);
					}
					xeRange.RemoveAll();
					xeRange.Add(_recentRanges2D.Select(range2D => new System.Xml.Linq.XElement(_keyRange2D,
						new System.Xml.Linq.XAttribute(_keyStartAddress, range2D.StartAddress),
						new System.Xml.Linq.XAttribute(_keyNumRows, range2D.NumRows),
						new System.Xml.Linq.XAttribute(_keyNumColumns, range2D.NumColumns),
						new System.Xml.Linq.XAttribute(_keyDescription, range2D.Description)
						)
					).ToArray());
				}
				else if (xeRange != null)
				{
					xeRange.Remove();
				}
			}
			/// <summary>
			/// Moves the current range to the end of its list. A saved entry with the same start
			/// and size is removed first, whatever its description; the current range is then
			/// appended and the whole list saved. A reload sorts the list again.
			/// </summary>
			public void AddToRecent()
			{
				if (Is2DGrid)
				{
					var rr2D = RecentRanges2D;
					if (rr2D != null)
					{
						// Remove the same or existing range
						var old = rr2D.FirstOrDefault(r => r.StartAddress == StartAddress && r.NumRows == NumRows && r.NumColumns == NumColumns);
						// FirstOrDefault on a struct yields a default Range2D with NumRows 0 when
						// nothing matches. Loaded entries have positive rows, and OK adds only
						// ranges that pass the positive-rows check, so 0 means not found.
						if (old.NumRows != 0)
						{
							rr2D.Remove(old);
						}
					}

					// Create new collection if was removed from registry
					if (rr2D == null)
					{
						_recentRanges2D = new ObservableCollection<Range2D>();
					}
					// Add new one
					_recentRanges2D.Add(new Range2D(StartAddress, NumRows, NumColumns, Description));
					SaveRecentRanges2D();
				}
				else
				{
					var rr = RecentRanges;
					// Only the first matching entry is removed; entries that differ only in
					// description could leave others behind.
					if (rr != null && rr.Any(r => r.StartAddress == StartAddress && r.EndAddress == EndAddress))
					{
						// Remove the same or existing range
						var oldRange = rr.FirstOrDefault(r => r.StartAddress == StartAddress && r.EndAddress == EndAddress);
						rr.Remove(oldRange);
					}

					// Create new collection if was removed from registry
					if (rr == null)
					{
						_recentRanges = new ObservableCollection<Range>();
					}
					// Add new one
					_recentRanges.Add(new Range(StartAddress, EndAddress, Description));
					SaveRecentRanges();
				}
			}
			#endregion

			#region IDataErrorInfo implementation
			/// <summary>
			/// The full check, with no column name; it returns the first failure or an empty
			/// string.
			/// </summary>
			public string Error { get { return GetValidationMessage(); } }
			public string this[string columnName]
			{
				// WPF passes the bound property name here, so each text box shows only the message
				// for its own field.
				get { return GetValidationMessage(columnName); }
			}
			#endregion

			#region Validation methods
			private string GetValidationMessage(string columnName = null)
			{
				// This limit is the highest allowed start address. With _maxAddress 99 and a 3 x 4
				// grid it is 100 - 12 = 88, so the last cell lands on 99. With count 10 and the
				// count editable it is 90. Otherwise the end is checked against 99 directly.
				var maxAddress = Is2DGrid ? _maxAddress + 1 - NumRows * NumColumns :
												CountEditable ? _maxAddress + 1 - Count : _maxAddress;
				bool checkAll = String.IsNullOrEmpty(columnName);

				// Base address validation
				if (checkAll || columnName == _keyStartAddress)
				{
					if (StartAddress < 0 || StartAddress > maxAddress)
					{
						// A negative limit means the range alone is larger than the table.
						if (maxAddress < 0) return Properties.Localizable.StrRangeExceedsTableSizeLowerTheStartAddressOrNumberOfRowsOrColumns;
						return String.Format(Properties.Localizable.StrStartAddressMustBeInRange0_0_, maxAddress);
					}
					else if (!Is2DGrid && StartAddress > EndAddress)
					{
						return Properties.Localizable.StrEndAddressMustBeBiggerOrEqualToTheStartAddress;
					}
				}
				// End address validation
				if (checkAll || columnName == _keyEndAddress)
				{
					// The end is checked only in linear mode with the count locked; otherwise it
					// follows from the start and count.
					if (!Is2DGrid && !CountEditable)
					{
						if (EndAddress < 0 || EndAddress > maxAddress)
						{
							return String.Format(Properties.Localizable.StrEndAddressMustBeInRange0_0_, maxAddress);
						}
						else if (EndAddress < StartAddress)
						{
							return Properties.Localizable.StrEndAddressMustBeBiggerOrEqualToTheStartAddress;
						}
					}
				}
				// Number of columns
				if (checkAll || columnName == _keyNumColumns)
				{
					if (Is2DGrid)
					{
						if (NumColumns <= 0)
						{
							return Properties.Localizable.StrNumberOfColumnsHasToBePositiveValue;
						}
						else if (StartAddress > maxAddress)
						{
							return Properties.Localizable.StrRangeExceedsTableSizeLowerTheStartAddressOrNumberOfRowsOrColumns;
						}
					}
				}
				// Number of rows
				if (checkAll || columnName == _keyNumRows)
				{
					if (Is2DGrid)
					{
						if (NumRows <= 0)
						{
							return Properties.Localizable.StrNumberOfRowsHasToBePositiveValue;
						}
						else if (StartAddress > maxAddress)
						{
							return Properties.Localizable.StrRangeExceedsTableSizeLowerTheStartAddressOrNumberOfRowsOrColumns;
						}
					}
				}
				if (checkAll || columnName == nameof(Count))
				{
					if (!Is2DGrid && CountEditable)
					{
						if (Count <= 0)
						{
							return Properties.Localizable.StrCountHasToBePositiveValue;
						}
						else if (StartAddress > maxAddress)
						{
							return Properties.Localizable.StrRangeExceedsMaximumSize_LowerTheStartAddressOrNumberOfValues_;
						}
					}
				}
				// An empty string means valid; HasErrors tests for exactly that.
				return string.Empty;
			} 
			#endregion
		}

		/// <summary>
		/// Chooses which text box gets focus with its contents selected when the dialog opens.
		/// </summary>
		public enum DefaultSelectedValue
		{
			None = 0,
			StartAddress,
			Description
		}

		/// <summary>
		/// A linear range as stored in the recent lists and as edited.
		/// </summary>
		public interface IRange
		{
			int StartAddress { get; }
			int EndAddress { get; }
			string Description { get; }
		}

		/// <summary>
		/// Adds the grid shape. Is2DGrid tells whether the rows and columns apply.
		/// </summary>
		public interface IRange2D : IRange
		{
			bool Is2DGrid { get; }
			int NumColumns { get; }
			int NumRows { get; }
		}
		#endregion
	}
}
