/*
 * A WPF control for editing a layout grid's row and column sizes and for choosing a span or cell
 * area inside it. The sizes live in one string, GridParameters, of the form "rows;columns" with
 * comma-separated entries. SetGridFromParameters parses that string into span counts and header
 * texts. Header edits and span changes go back through BuildGridParametersFromValues to rebuild
 * the string, and the _inSetGridParameters counter stops the two from re-triggering each other.
 * MaxRowSpan and MaxColumnSpan create or dispose RowData and ColumnData objects, each of which
 * adds a grid definition, an editor box and a grid line to __Canvas. Mouse handlers resize or move
 * the selection through grippers and a floating preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner {
	/// <summary>
	/// Interaction logic for GridDefinitionControl.xaml
	/// </summary>
	public partial class GridDefinitionControl : UserControl, INotifyPropertyChanged {

		#region Construction and Destruction

		/// <summary>
		/// DataContext is set to the control itself before InitializeComponent, so XAML bindings
		/// without an explicit source resolve against this control's properties. Both spans start
		/// at 0, so the two empty-state updates set GridEmpty and FloatingGridEmpty to true and
		/// raise their notifications.
		/// </summary>
		public GridDefinitionControl() {
			DataContext = this;
			InitializeComponent();
			this.UpdateGridEmptyState();
			this.UpdateFloatingGridEmptyState();
		}

		#endregion

		#region INotifyPropertyChanged implementation.
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Every caller in this class passes nameof explicitly, so the CallerMemberName default is
		/// only a fallback.
		/// </summary>
		protected virtual void NotifyPropertyChanged(
			[System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {

			// Passing the args as a property allows deriving classes to 
			// substitute property changed args derived from
			NotifyPropertyChangedCore(PropertyChanged, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void NotifyPropertyChangedCore(
			PropertyChangedEventHandler propertyChanged, PropertyChangedEventArgs args) {
			propertyChanged?.Invoke(this, args);
		}
		#endregion

		#region Properties that affect grid appearance
		/// <summary>
		/// The appearance brushes are ordinary dependency properties. Each has a stock brush as its
		/// default and no change callback, so they only matter where the XAML binds to them.
		/// </summary>
		public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register(
			"SelectionBrush", typeof(System.Windows.Media.Brush), typeof(GridDefinitionControl), new PropertyMetadata(Brushes.AliceBlue));

		public System.Windows.Media.Brush SelectionBrush {
			get { return (System.Windows.Media.Brush)GetValue(SelectionBrushProperty); }
			set { SetValue(SelectionBrushProperty, value); }
		}

		public static readonly DependencyProperty SelectionBorderBrushProperty = DependencyProperty.Register(
			"SelectionBorderBrush", typeof(System.Windows.Media.Brush), typeof(GridDefinitionControl), new PropertyMetadata(Brushes.Blue));

		public System.Windows.Media.Brush SelectionBorderBrush {
			get { return (System.Windows.Media.Brush)GetValue(SelectionBorderBrushProperty); }
			set { SetValue(SelectionBorderBrushProperty, value); }
		}

		public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register(
			"GridBrush", typeof(System.Windows.Media.Brush), typeof(GridDefinitionControl), new PropertyMetadata(Brushes.DarkGray));

		public System.Windows.Media.Brush GridBrush {
			get { return (System.Windows.Media.Brush)GetValue(GridBrushProperty); }
			set { SetValue(GridBrushProperty, value); }
		}

		public static readonly DependencyProperty GridBackgroundBrushProperty = DependencyProperty.Register(
			"GridBackgroundBrush", typeof(System.Windows.Media.Brush), typeof(GridDefinitionControl), new PropertyMetadata(Brushes.Transparent));

		public System.Windows.Media.Brush GridBackgroundBrush {
			get { return (System.Windows.Media.Brush)GetValue(GridBackgroundBrushProperty); }
			set { SetValue(GridBackgroundBrushProperty, value); }
		}

		public static readonly DependencyProperty AppendixProperty = DependencyProperty.Register(
			"Appendix", typeof(object), typeof(GridDefinitionControl), new PropertyMetadata(null));

		public object Appendix {
			get { return GetValue(AppendixProperty); }
			set { SetValue(AppendixProperty, value); }
		}

		/// <summary>
		/// Brush with a LightSkyBlue default; nothing in this class reads it, so its effect comes
		/// only from XAML bindings.
		/// </summary>
		public static readonly DependencyProperty GripperHoverBrushProperty = DependencyProperty.Register(
		   "GripperHoverBrush", typeof(Brush), typeof(GridDefinitionControl), new PropertyMetadata(Brushes.LightSkyBlue));
		public Brush GripperHoverBrush {
			get { return (Brush)GetValue(GripperHoverBrushProperty); }
			set { SetValue(GripperHoverBrushProperty, value); }
		}
		#endregion

		#region Grid Specifications

		/// <summary>
		/// Mouse pixel positions are divided by this value to get cell indices, and cell indices
		/// are multiplied by it for the drag origin. It is therefore expected to be positive.
		/// </summary>
		int _cellSize = 32;
		public int CellSize {
			get { return _cellSize; }
			set {
				if (_cellSize != value) {
					_cellSize = value;
					NotifyPropertyChanged(nameof(CellSize));
				}
			}
		}

		#region Notify changes in RowSpan and ColumnSpan

		int _rowSpan;
		int _columnSpan;

		/// <summary>
		/// The setter bumps the shared span suspension counter. A standalone set takes it from 0 to
		/// 1 and back to 0, so notifications fire at once. Inside the Span setter the counter is
		/// already 1, so they wait until Span finishes.
		/// </summary>
		public int RowSpan {
			get { return _rowSpan; }
			set {
				try {
					++this._suspendSpanNotification;
					if (_rowSpan != value) {
						_rowSpan = value;
						_rowSpanChanged = true;
					}
				}
				finally {
					// This runs even when the value did not change, so GridEmpty is refreshed on
					// every assignment.
					if (--this._suspendSpanNotification == 0)
						NotifySuspendedSpanChanges();
					UpdateGridEmptyState();
				}
			}
		}

		public int ColumnSpan {
			get { return _columnSpan; }
			set {
				try {
					++this._suspendSpanNotification;
					if (_columnSpan != value) {
						_columnSpan = value;
						_columnSpanChanged = true;
					}
				}
				finally {
					if (--this._suspendSpanNotification == 0)
						NotifySuspendedSpanChanges();
					UpdateGridEmptyState();
				}
			}
		}
		#endregion Notify changes in RowSpan and ColumnSpan

		#region Notify changes in Location ( Row and Column )

		int _row;
		int _column;

		/// <summary>
		/// Works like RowSpan with its own counter, but a location change never rewrites
		/// GridParameters; only notifications are raised.
		/// </summary>
		public int Row {
			get { return _row; }
			set {
				try {
					++_suspendLocatoinNotification;
					if (_row != value) {
						_row = value;
						_rowChanged = true;
					}
				}
				finally {
					if (--_suspendLocatoinNotification == 0)
						NotifySuspendedLocationChanges();
				}
			}
		}

		public int Column {
			get { return _column; }
			set {
				try {
					++_suspendLocatoinNotification;
					if (_column != value) {
						_column = value;
						_columnChanged = true;
					}
				}
				finally {
					if (--_suspendLocatoinNotification == 0)
						NotifySuspendedLocationChanges();
				}
			}
		}
		#endregion Notify changes in Location ( Row and Column )

		#region Settable Mode - notify if changed, update GridParameter string accordingly.
		public enum Mode {
			GridEdit,   // Row and Column spans are visible and editable
			CellEdit    // Row and Column offsets and spans are visible and editable.
		}

		Mode _editMode;

		/// <summary>
		/// Changing the mode re-parses the current string under the new mode. In GridEdit the entry
		/// counts become the spans; in CellEdit they become the maximum spans and the spans are
		/// left as they are.
		/// </summary>
		public Mode EditMode {
			get {
				return _editMode;
			}
			set {
				if (_editMode != value) {
					_editMode = value;

					NotifyPropertyChanged(nameof(EditMode));
					SetGridFromParameters(this._gridParameters, this._editMode);
				}
			}
		}
		#endregion Settable Mode - notify if changed, update GridParameter string accordingly.

		#region MaxColumnSpan, MaxRowSpan, GridEmpty

		// Recreate Row and Column definitions when one maximum span count changes
		int _maxColumnSpan;
		/// <summary>
		/// Growing or shrinking this adds or disposes column headers through CreateColumns. No
		/// clamping is done, so a value of 0 or less removes every column header.
		/// </summary>
		public int MaxColumnSpan {
			get { return _maxColumnSpan; }
			set {
				if (_maxColumnSpan != value) {
					_maxColumnSpan = value;
					NotifyPropertyChanged(nameof(MaxColumnSpan));
					CreateColumns(_maxColumnSpan);
				}
			}
		}

		int _maxRowSpan;
		public int MaxRowSpan {
			get { return _maxRowSpan; }
			set {
				if (_maxRowSpan != value) {
					_maxRowSpan = value;

					NotifyPropertyChanged(nameof(MaxRowSpan));
					CreateRows(_maxRowSpan);

				}
			}
		}

		/// <summary>
		/// True whenever either span is 0, so a 3x0 grid counts as empty.
		/// </summary>
		bool _gridEmpty;
		public bool GridEmpty {
			get { return _gridEmpty; }
			set {
				if (_gridEmpty != value) {
					_gridEmpty = value;
					NotifyPropertyChanged(nameof(GridEmpty));
				}
			}
		}
		private void UpdateGridEmptyState() {
			GridEmpty = RowSpan == 0 || ColumnSpan == 0;
		}

		#endregion MaxColumnSpan, MaxRowSpan, GridEmpty

		#region GridParameters
		// The string version of the Row and Column specifications.
		string _gridParameters = string.Empty;
		/// <summary>
		/// A setter call from BuildGridParametersFromValues runs while _inSetGridParameters is
		/// raised, so the re-parse below returns at once. Only outside assignments, including null
		/// from OnDeleteAll, rebuild spans and headers. Note that null and the empty string compare
		/// as different here.
		/// </summary>
		public string GridParameters {
			get {
				return _gridParameters;
			}
			set {
				if (_gridParameters != value) {
					_gridParameters = value;
					NotifyPropertyChanged(nameof(GridParameters));
					// If change is external, then adjust Row and Column data values.
					SetGridFromParameters(_gridParameters, _editMode);
				}
			}
		}
		#endregion GridParameters
		#region Dragged element
		IInputElement _dragged;
		/// <summary>
		/// Holds the gripper that is currently grabbed, or null when no drag is in progress.
		/// ResizeByMouse does nothing while it is null.
		/// </summary>
		public IInputElement Dragged {
			get { return _dragged; }
			set {
				if (this._dragged != value) {
					this._dragged = value;
					NotifyPropertyChanged(nameof(Dragged));
				}
			}
		}
		#endregion Dragged
		#endregion Grid Specifications

		#region Span, Location

		/// <summary>
		/// These flags record which span fields changed while notifications were suspended, so each
		/// property is announced once per batch.
		/// </summary>
		bool _rowSpanChanged;
		bool _columnSpanChanged;

		/// <summary>
		/// Nesting depth of span setters. Notifications flush only when it returns to 0.
		/// </summary>
		int _suspendSpanNotification;

		/// <summary>
		/// Raises RowSpan and/or ColumnSpan, then Span once if either changed. In GridEdit the
		/// spans are the entry counts, so the string is rebuilt. In CellEdit the string comes from
		/// every header and is not affected by spans.
		/// </summary>
		void NotifySuspendedSpanChanges() {
			bool any = _rowSpanChanged || _columnSpanChanged;

			if (_rowSpanChanged) {
				_rowSpanChanged = false;
				NotifyPropertyChanged(nameof(RowSpan));
			}

			if (_columnSpanChanged) {
				_columnSpanChanged = false;
				NotifyPropertyChanged(nameof(ColumnSpan));
			}

			if (any) {
				NotifyPropertyChanged(nameof(Span));
				// BuildGridParametersFromValues returns early while SetGridFromParameters is
				// running, so span changes made during a parse do not overwrite the string being
				// parsed.
				if (_editMode == Mode.GridEdit)
					BuildGridParametersFromValues();
			}
		}

		/// <summary>
		/// Width maps to ColumnSpan and Height maps to RowSpan. Setting both inside one suspension
		/// produces a single notification batch and at most one string rebuild.
		/// </summary>
		public System.Drawing.Size Span {
			get => new System.Drawing.Size(ColumnSpan, RowSpan);
			set {
				try {
					++_suspendSpanNotification;
					// Both dimensions are clamped to at least 1. For example, Size(0, 3) gives
					// RowSpan 3 and ColumnSpan 1.
					RowSpan = value.Height > 1 ? value.Height : 1;
					ColumnSpan = value.Width > 1 ? value.Width : 1;
				}
				finally {
					if (--_suspendSpanNotification == 0)
						NotifySuspendedSpanChanges();
				}
			}
		}


		bool _rowChanged;
		bool _columnChanged;

		int _suspendLocatoinNotification;

		/// <summary>
		/// Same batching as the span version: Row and/or Column are raised first, then Location
		/// once.
		/// </summary>
		private void NotifySuspendedLocationChanges() {
			bool any = _rowChanged || _columnChanged;

			if (_rowChanged) {
				_rowChanged = false;
				NotifyPropertyChanged(nameof(Row));
			}

			if (_columnChanged) {
				_columnChanged = false;
				NotifyPropertyChanged(nameof(Column));
			}

			if (any)
				NotifyPropertyChanged(nameof(Location));
		}

		/// <summary>
		/// Negative coordinates are clamped to 0; for example, Point(-2, 5) gives Column 0 and Row
		/// 5. The Row and Column setters bump the same counter, so the notification is raised once,
		/// when this setter's finally runs.
		/// </summary>
		public System.Drawing.Point Location {
			get => new System.Drawing.Point(Column, Row);
			set {
				try {
					++_suspendLocatoinNotification;
					if (Row != value.Y)
						Row = value.Y > 0 ? value.Y : 0;
					if (Column != value.X)
						Column = value.X > 0 ? value.X : 0;
				}
				finally {
					if (--_suspendLocatoinNotification == 0)
						NotifySuspendedLocationChanges();
				}
			}
		}
		#endregion Span, Location

		#region GridParameters support

		/// <summary>
		/// Reentrancy depth. While above 0, parsing and rebuilding the string are both no-ops,
		/// which breaks the loop between the string and the header texts.
		/// </summary>
		int _inSetGridParameters = 0;

		/// <summary>
		/// Worked example: "*,40;100" splits at index 4, giving row specs ["*","40"] (2 rows) and
		/// column specs ["100"] (1 column). A string without ';' gives rows only and 0 columns. A
		/// null or empty string gives 0 rows and 0 columns.
		/// </summary>
		void SetGridFromParameters(string gridParameters, Mode editMode) {
			if (_inSetGridParameters > 0)
				return;

			try {
				++_inSetGridParameters;

				int columns = 0;// Default value -- must be at least like this.
				int rows = 0;   //
				string[] rowSpecs = null;
				string[] columnSpecs = null;

				if (!string.IsNullOrEmpty(gridParameters)) {
					// Split the parameters into rows and columns
					int split = gridParameters.IndexOf(';');
					if (split < 0)
						split = gridParameters.Length;

					// String.Split always returns at least one element, so "*" gives 1 row and
					// "a,,b" gives 3 rows, one of them empty.
					rowSpecs = gridParameters.Substring(0, split).Split(',');
					rows = rowSpecs.Length;
					if (rows == 0)
						rows = 1;

					columnSpecs = null;
					// A trailing ';' still produces one empty column spec; "*,40;" gives 1 column
					// whose header text becomes "".
					if (split < gridParameters.Length) {
						columnSpecs = gridParameters.Substring(split + 1, gridParameters.Length - split - 1).Split(',');

						columns = columnSpecs.Length;
						if (columns == 0)
							columns = 1;
					}
				}

				// In GridEdit the maximum spans only grow, so existing headers beyond the new
				// counts are kept and reset to "*" below. In CellEdit they are set exactly, which
				// can dispose headers.
				if (editMode == Mode.GridEdit) {
					if (MaxRowSpan < rows)
						MaxRowSpan = rows;
					RowSpan = rows;

					if (MaxColumnSpan < columns)
						MaxColumnSpan = columns;
					ColumnSpan = columns;
				}
				else {
					MaxRowSpan = rows;
					MaxColumnSpan = columns;
				}

				// Set row value strings.
				for (int i = 0; i < _rowHeaders.Count; ++i) {
					var header = _rowHeaders[i];
					// Each header Text assignment calls BuildGridParametersFromValues, which
					// returns early because of the guard. Without the guard, each assignment would
					// rewrite GridParameters halfway through the parse.
					header.Text = rowSpecs != null && i < rowSpecs.Length
						? rowSpecs[i]
						: DefaultValue;
				}

				// set ccolumn value string
				for (int i = 0; i < _columnHeaders.Count; ++i) {
					var header = _columnHeaders[i];
					header.Text = columnSpecs != null && i < columnSpecs.Length
						? columnSpecs[i]
						: DefaultValue;
				}

			}
			finally {
				--_inSetGridParameters;
			}
		}

		/// <summary>
		/// In GridEdit writes only the first RowSpan row headers and ColumnSpan column headers, and
		/// in CellEdit all headers, trimmed. For
		/// example spans 2x1 with headers "*", " 40 " and "" give "*,40;". A zero span writes an
		/// empty string.
		/// </summary>
		void BuildGridParametersFromValues() {
			// Called from every header Text change, from span notifications in GridEdit and from
			// new header construction. Returning here during a parse keeps the string being read
			// from being replaced.
			if (_inSetGridParameters > 0)
				return;

			StringBuilder sb = new StringBuilder();

			// In GridEdit, RowSpan can exceed the header count, for example when set through Span
			// without raising MaxRowSpan. The missing entries then fall back to "*" in the loops
			// below.
			int rowCount = _editMode == Mode.CellEdit ? _rowHeaders.Count : RowSpan;
			int columnCount = _editMode == Mode.CellEdit ? _columnHeaders.Count : ColumnSpan;

			// Don't write the nonsensical 0x0 specification.
			if (rowCount > 0 && columnCount > 0) {

				int estimatedLength = 1;// Semicolon separating row specs from Column specs.
				// The capacity estimate counts every header text plus a separator each, whether or
				// not it is written. It only sizes the buffer and does not affect the output.
				for (int i = 0; i < _rowHeaders.Count; ++i)
					estimatedLength += _rowHeaders[i].Text.Length + 1;
				for (int i = 0; i < _columnHeaders.Count; ++i)
					estimatedLength += _columnHeaders[i].Text.Length + 1;
				sb.Capacity = estimatedLength;

				// Row values
				for (int i = 0; i < rowCount; ++i) {
					if (i > 0)
						sb.Append(',');
					sb.Append(_rowHeaders != null && i < _rowHeaders.Count
						? _rowHeaders[i].Text.Trim()
						: DefaultValue);
				}

				sb.Append(';');

				// Columns Values
				for (int i = 0; i < columnCount; ++i) {
					if (i > 0)
						sb.Append(',');
					sb.Append(_columnHeaders != null && i < _columnHeaders.Count
						? _columnHeaders[i].Text.Trim()
						: DefaultValue);
				}
			}

			// The assignment is wrapped in the guard so that the GridParameters setter does not
			// re-parse the string just built. An empty builder here writes "".
			try {
				++_inSetGridParameters;
				GridParameters = sb.ToString();
			}
			finally {
				--_inSetGridParameters;
			}

		}

		int _rowSpanFloating;
		/// <summary>
		/// These preview spans follow the mouse over the floating frame and are separate from
		/// RowSpan and ColumnSpan, which change only on mouse up.
		/// </summary>
		public int RowSpanFloating {
			get { return _rowSpanFloating; }
			set {
				if (_rowSpanFloating != value) {
					_rowSpanFloating = value;
					NotifyPropertyChanged(nameof(RowSpanFloating));
				}
				UpdateFloatingGridEmptyState();
			}
		}

		int _columnSpanFloating;
		public int ColumnSpanFloating {
			get { return _columnSpanFloating; }
			set {
				if (_columnSpanFloating != value) {
					_columnSpanFloating = value;
					NotifyPropertyChanged(nameof(ColumnSpanFloating));
				}
				UpdateFloatingGridEmptyState();
			}
		}

		bool _floatingGridEmpty;
		public bool FloatingGridEmpty {
			get { return _floatingGridEmpty; }
			set {
				if (_floatingGridEmpty != value) {
					_floatingGridEmpty = value;
					NotifyPropertyChanged(nameof(FloatingGridEmpty));
				}
			}
		}
		/// <summary>
		/// Hides the preview when either dimension is 0, matching how GridEmpty treats the real
		/// spans.
		/// </summary>
		private void UpdateFloatingGridEmptyState() {
			FloatingGridEmpty = RowSpanFloating == 0 || ColumnSpanFloating == 0;
		}


		/// <summary>
		/// One ErrorTooltip is created on first use and then reused for every later error.
		/// </summary>
		public void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, PlacementMode placementMode = PlacementMode.Bottom) {
			if (_errorTooltip == null)
				_errorTooltip = new ErrorTooltip();
			_errorTooltip.Show(placementTarget, errorTooltipContent, true, false, 0, placementMode);
		}
		/// <summary>
		///  Hides the error tooltip shown using ShowErrorTooltipFor() above
		/// </summary>
		public void HideErrorTooltip() {
			if (_errorTooltip != null)
				_errorTooltip.Hide();
		}

		/// <summary>
		/// Handles edit errors for Row and Column specifications.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnGridColumnOrRowEditError(object sender, ValidationErrorEventArgs e) {
			// On Added, the "ErrorHolder" text block inside the "errorToolTip" resource gets the
			// message and is shown below the editor. On Removed, the tooltip stays while other
			// errors remain on the same element.
			if (sender is UIElement element) {
				if (e.Action == ValidationErrorEventAction.Added) {
					var tooltipPanel = FindResource("errorToolTip") as FrameworkElement;
					if (tooltipPanel != null) {
						var errorHolder = LogicalTreeHelper.FindLogicalNode(tooltipPanel, "ErrorHolder") as TextBlock;
						if (errorHolder != null) {
							errorHolder.Text = e.Error.ErrorContent.ToString();
						}
						ShowErrorTooltipFor(element, tooltipPanel, PlacementMode.Bottom);
					}
				}
				else {
					if (Validation.GetErrors(element).Count == 0) {
						HideErrorTooltip();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when the row or column parameters string is changed externally.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnGridRowColumnEdit(object sender, TextChangedEventArgs e) {
			// Re-raises the notification without changing the stored string.
			NotifyPropertyChanged(nameof(GridParameters));
		}

		/// <summary>
		/// Hover preview for GridEdit: NearestCell1 snaps each coordinate to a cell boundary. For
		/// example, with CellSize 32, x = 80 gives 2.5, which rounds up to 3 columns, and x = 70
		/// gives 2.1875, which rounds down to 2.
		/// </summary>
		private void FloatingMouseMove(object sender, MouseEventArgs e) {
			if (EditMode == Mode.GridEdit) {
				Point mousePos = e.GetPosition(__GridFrameFloating);
				// A negative coordinate, or a snap to 0 rows or 0 columns, clears the preview
				// instead of showing an empty one.
				if (NearestCell1(mousePos.X, out var column) &&
					NearestCell1(mousePos.Y, out var row) &&
					column > 0 && row > 0) {

					RowSpanFloating = row;
					ColumnSpanFloating = column;
				}
				else {
					RowSpanFloating = 0;
					ColumnSpanFloating = 0;
				}

			}
		}
		private void FloatingMouseUp(object sender, MouseButtonEventArgs e) {
			if (EditMode == Mode.GridEdit) {
				Point mousePos = e.GetPosition(__GridFrameFloating);
				// Unlike the hover case, there is no check for a zero result here. A release near
				// the frame's origin sets a span of 0, which makes GridEmpty true.
				if (NearestCell1(mousePos.X, out var column) && NearestCell1(mousePos.Y, out var row)) {
					RowSpan = row;
					ColumnSpan = column;
				}

			}
		}

		private void FloatingMouseLeave(object sender, MouseEventArgs e) {
			if (EditMode == Mode.GridEdit) {
				RowSpanFloating = 0;
				ColumnSpanFloating = 0;
			}
		}

		/// <summary>
		/// Allows all ValueType entries to have their default value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDeleteAll_Clicked(object sender, EventArgs e) {
			// Null parses as 0 rows and 0 columns. In GridEdit this zeroes the spans and resets
			// the headers to "*"; in CellEdit it sets the maximum spans to 0, which disposes every
			// header.
			GridParameters = null;
		}

		#endregion GridParameters support

		#region Row and Column data support
		// The rows and columns of the layout grid are maintained individually.
		// Each value is either a nonnegative integer or a string ending ( or starting ) with asterisk "*". 
		// The asterisk indicates that the row or column is assigned the remaining space available after 
		// all preceding rows have been satisfied. In all other cases, the grid address for any subsequently
		// laid out child element will be placed in the next row ( allowed only if column width is fixed at 0 ).

		void OnValueEditor_MouseUp(object sender, EventArgs e) {
			// The tooltip is moved above the editor and closed, then reopened through a queued
			// dispatcher call, so the reopen happens after the current mouse event has been
			// handled.
			var tooltippable = sender as System.Windows.DependencyObject;
			if (ToolTipService.GetToolTip(tooltippable) is ToolTip toolTip) {
				toolTip.Placement = PlacementMode.Top;
				toolTip.PlacementTarget = tooltippable as UIElement;
				toolTip.IsOpen = false;
				toolTip.Dispatcher.BeginInvoke(new Action(() => {
					toolTip.IsOpen = true;
				}));
			}
		}
		private void OnValueEditor_MouseLeave(object sender, MouseEventArgs e) {
			if (ToolTipService.GetToolTip(sender as System.Windows.DependencyObject) is ToolTip toolTip) {
				toolTip.IsOpen = false;
			}
		}

		/// <summary>
		/// Menu items carry the target ValueType as CommandParameter and act on the header data
		/// behind them. Selecting the type the header already has does nothing.
		/// </summary>
		private void OnFieldValue_ChangeType(object sender, RoutedEventArgs e) {
			if (sender is MenuItem menuItem) {
				var data = menuItem.GetDataContext<BaseData>();
				if (data != null) {
					var valueType = (ValueType)menuItem.CommandParameter;
					if (valueType != data.ValueType) {
						switch (valueType) {
							// An empty text is detected as Auto. Fixed also clears the text, so
							// the header reads as Auto until a number is typed into the focused
							// editor.
							case ValueType.Auto:
								data.Text = string.Empty;
								break;
							case ValueType.Fixed:
								data.Text = string.Empty;
								data.SetEditorFocused();
								break;
							case ValueType.AvailableSpace:
								data.Text = DefaultValue;
								data.SetEditorFocused();
								break;
							default:
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// DetectValueType assigns these: Auto for blank text, Fixed for a non-negative integer,
		/// AvailableSpace for a star entry with an optional non-negative coefficient, and Invalid
		/// for anything else.
		/// </summary>
		public enum ValueType {
			Invalid,
			Auto,
			Fixed,
			AvailableSpace
		}
		const string DefaultValue = "*";

		/// <summary>
		/// Shared state of one row or column header. It holds the entry text and its detected
		/// ValueType, the editor TextBox and grid line taken from the owner's resources, and the
		/// owner used to rebuild GridParameters whenever the text changes.
		/// </summary>
		private class BaseData : INotifyPropertyChanged, IDisposable {
			#region INotifyPropertyChanged implementation.
			public event PropertyChangedEventHandler PropertyChanged;
			protected virtual void NotifyPropertyChanged(
				[System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") {

				// Passing the args as a property allows deriving classes to 
				// substitute property changed args derived from
				NotifyPropertyChangedCore(PropertyChanged, new PropertyChangedEventArgs(propertyName));
			}

			protected virtual void NotifyPropertyChangedCore(
				PropertyChangedEventHandler propertyChanged, PropertyChangedEventArgs args) {
				propertyChanged?.Invoke(this, args);
			}
			#endregion

			protected GridDefinitionControl _owner;
			protected TextBox _editor;
			protected FrameworkElement _gridLine;

			public BaseData(int index, string value, string editorResource, string lineResource, GridDefinitionControl owner) {
				// _owner must be assigned before Text, because the Text setter calls back into the
				// owner to rebuild GridParameters.
				_owner = owner;
				_index = index;
				Text = value;

				_editor = owner.FindResource(editorResource) as TextBox;
				_editor.DataContext = this;

				_gridLine = owner.FindResource(lineResource) as FrameworkElement;

				// Validation errors on this editor go to the owner's handler, which shows or hides
				// the shared error tooltip.
				Validation.AddErrorHandler(_editor, owner.OnGridColumnOrRowEditError);
			}

			string _text;
			public string Text {
				get { return _text; }
				set {
					if (_text != value) {
						_text = value;
						NotifyPropertyChanged(nameof(Text));
						// The owner's string is rebuilt before ValueType is updated, so listeners
						// to GridParameters run while ValueType still holds the previous type.
						_owner.BuildGridParametersFromValues();
						// handle value formats.
						this.ValueType = DetectValueType(_text);
					}
				}
			}

			int _index;
			public int Index {
				get {
					return _index;
				}
			}

			public virtual void Dispose() {
			}

			#region Indicte the value edit mode, Auto, Fixed, or Dynamic.
			/// <summary>
			/// Traced cases: "" gives Auto, "40" gives Fixed, "*" and "2*" and "*2" give
			/// AvailableSpace, and "-3", "**", "*2*" and "2*3" give Invalid.
			/// </summary>
			static ValueType DetectValueType(string text) {
				if (string.IsNullOrWhiteSpace(text))
					return ValueType.Auto;

				// A negative integer passes TryParse but fails the range check. It then falls
				// through to the asterisk test, finds no '*', and ends up Invalid.
				if (int.TryParse(text, out int value) && value >= 0)
					return ValueType.Fixed;

				// Handle case where the "*" token appears at either the beginning or end of the text.
				string justForChecking = text.Trim();

				int initialLength = justForChecking.Length;

				int iAsterisk = justForChecking.IndexOf('*');

				if (iAsterisk == 0 || iAsterisk == initialLength - 1) {
					if (initialLength == 1)
						return ValueType.AvailableSpace;
					// Trim removes stars from both ends. Removing exactly one character means
					// there was a single star at one end; "*2*" loses two and is rejected.
					justForChecking = justForChecking.Trim('*');

					int toTrim = initialLength - justForChecking.Length;

					if (toTrim != 1)
						// Either there is more than one trailing asterisk ( disallowed)
						// or the asterisk position is incorrect and wasn't found by IndexOf above.
						return ValueType.Invalid;

					// If the remaining part is a number, that's a weighing coefficient for this dynamic value. 
					if (double.TryParse(justForChecking, out var coefficient) && coefficient >= 0)
						return ValueType.AvailableSpace;
				}

				return ValueType.Invalid;

			}

			/// <summary>
			/// A header starts as Auto, and its constructor's Text assignment then sets the type
			/// detected from the initial value.
			/// </summary>
			ValueType _valueType = ValueType.Auto;
			public ValueType ValueType {
				get { return _valueType; }
				private set {
					if (_valueType != value) {
						_valueType = value;
						NotifyPropertyChanged(nameof(ValueType));
					}
				}
			}
			#endregion Indicte the value edit mode, Auto, Fixed, or Dynamic.

			#region Open for editing, the editor and transfer focus.
			/// <summary>
			/// Focus is posted to the dispatcher, so it is applied after the current event, such as
			/// the menu click, has been handled.
			/// </summary>
			public void SetEditorFocused() {
				if (_editor != null) {
					_editor.Dispatcher.BeginInvoke(
						new Action(() => { Keyboard.Focus(_editor); })
					);
				}
			}
			#endregion Open for editing, the editor and transfer focus.
		}
		/// <summary>
		/// A column header. It appends a ColumnDefinition to __Canvas and puts its editor and
		/// vertical line in grid column number + 1, so header 0 sits in column 1.
		/// </summary>
		private class ColumnData : BaseData {

			ColumnDefinition _cd;

			public ColumnData(int number, string value, GridDefinitionControl owner) : base(number, value, "ColumnHeaderNumber", "VLineGrid", owner) {
				_cd = owner.FindResource("CellColumnDef") as ColumnDefinition;

				owner.__Canvas.ColumnDefinitions.Add(_cd);

				// connect to the edit box
				Grid.SetColumn(_editor, number + 1);

				Grid.SetColumn(_gridLine, number + 1);
				owner.__Canvas.Children.Add(_editor);
				owner.__Canvas.Children.Add(_gridLine);
			}

			/// <summary>
			/// Removes exactly the three objects the constructor added, so CreateColumns can shrink
			/// the grid without leaving anything behind.
			/// </summary>
			public override void Dispose() {
				_owner.__Canvas.Children.Remove(_editor);
				_owner.__Canvas.Children.Remove(_gridLine);
				_owner.__Canvas.ColumnDefinitions.Remove(_cd);
			}

		}

		/// <summary>
		/// The row counterpart of ColumnData: it adds a RowDefinition and places its editor and
		/// horizontal line in grid row number + 1.
		/// </summary>
		private class RowData : BaseData {

			RowDefinition _rd;

			public RowData(int number, string value, GridDefinitionControl owner) : base(number, value, "RowHeaderNumber", "HLineGrid", owner) {
				_rd = owner.FindResource("CellRowDef") as RowDefinition;

				owner.__Canvas.RowDefinitions.Add(_rd);

				// connect to the edit box
				Grid.SetRow(_editor, number + 1);

				Grid.SetRow(_gridLine, number + 1);

				owner.__Canvas.Children.Add(_editor);
				owner.__Canvas.Children.Add(_gridLine);
			}
			public override void Dispose() {
				_owner.__Canvas.Children.Remove(_editor);
				_owner.__Canvas.Children.Remove(_gridLine);
				_owner.__Canvas.RowDefinitions.Remove(_rd);
			}
		}

		// Data list items to manage size and position data strings.
		// Clear any error strings after evaluating each grid position or dimension value.
		List<ColumnData> _columnHeaders = new List<ColumnData>();
		List<RowData> _rowHeaders = new List<RowData>();

		/// <summary>
		/// Adjusts the number of columns to match the request value.
		/// 
		/// Invoked when the grid size is increased or decreased
		/// </summary>
		/// <param name="count"></param>
		private void CreateColumns(int count) {
			// New headers get index Count, so indices stay 0 to count - 1 in list order. Each
			// constructor's Text assignment asks the owner to rebuild the string before the header
			// is added to the list; during a parse the guard makes that a no-op.
			while (_columnHeaders.Count < count) {
				ColumnData ro = new ColumnData(_columnHeaders.Count, DefaultValue, this);
				_columnHeaders.Add(ro);
			}
			// Headers are removed from the end and disposed, which also takes their editor, line
			// and definition off __Canvas.
			while (_columnHeaders.Count > count) {
				ColumnData ro = _columnHeaders[_columnHeaders.Count - 1];
				_columnHeaders.RemoveAt(_columnHeaders.Count - 1);
				ro.Dispose();
			}
		}

		/// <summary>
		/// Adjusts the number of rows to match the request value.
		/// 
		/// Invoked when the grid size is increased or decreased
		/// </summary>
		/// <param name="count"></param>
		private void CreateRows(int count) {
			// Same grow-then-shrink pattern as CreateColumns, applied to rows.
			while (_rowHeaders.Count < count) {
				RowData ro = new RowData(_rowHeaders.Count, DefaultValue, this);
				_rowHeaders.Add(ro);
			}
			while (_rowHeaders.Count > count) {
				RowData ro = _rowHeaders[_rowHeaders.Count - 1];
				_rowHeaders.RemoveAt(_rowHeaders.Count - 1);
				ro.Dispose();
			}
		}

		#endregion Row and Column data support

		#region Drag Drop interactions
		private void OnCanvasPreviewMouseMove(object sender, MouseEventArgs e) {
			ResizeByMouse(sender, e);
		}

		private void OnGripperPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			GrabGripper(sender, e);
		}

		private void OnGripperPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			ReleaseGripper();
		}

		private void OnGripperPreviewMouseMove(object sender, MouseEventArgs e) {
			ResizeByMouse(sender, e);
		}

		Point _dragPivot;
		Point _topLeft;

		/// <summary>
		/// Only one gripper is marked selected at a time. The grab point and the pixel origin of
		/// the current cell are stored so that a move can be measured relative to the start of the
		/// drag.
		/// </summary>
		private void GrabGripper(object gripper, MouseEventArgs e) {
			if (Dragged != null)
				ReleaseGripper();
			Dragged = gripper as IInputElement;
			Selector.SetIsSelected((DependencyObject)Dragged, true);
			_dragPivot = e.GetPosition(__GridFrame);
			_topLeft.X = Column * CellSize;
			_topLeft.Y = Row * CellSize;
		}

		private void ReleaseGripper() {
			if (Dragged != null)
				Selector.SetIsSelected((DependencyObject)Dragged, false);
			Dragged = null;
		}

		/// <summary>
		/// The cast truncates toward zero, so with CellSize 32 both 10 px and -10 px give 0.
		/// </summary>
		int ColumnFromMouse(double x) {
			return (int)(x / CellSize);
		}

		int RowFromMouse(double y) {
			return (int)(y / CellSize);
		}

		/// <summary>
		/// Snaps only within 0.35 of a cell boundary. With CellSize 32, x = 70 gives 2.1875, which
		/// snaps to 2; x = 80 gives 2.5, which is 0.5 from both boundaries and returns false, so
		/// the caller keeps the current span.
		/// </summary>
		bool NearestCell(double mousePos, out int cell) {
			double cellsPerPixel = mousePos / CellSize;
			var above = Math.Ceiling(cellsPerPixel);
			if (above - cellsPerPixel < .35) {
				cell = (int)above;
				return true;
			}
			var under = Math.Floor(cellsPerPixel);
			if (cellsPerPixel - under < .35) {
				cell = (int)under;
				return true;
			}
			cell = -1;
			return false;
		}

		// Cant rely only on Math.Round because exact unit steps are undesirable.
		bool NearestCell1(double mousePos, out int cell) {
			// For non-negative input this always succeeds and rounds halves up, so 2.5 gives 3.
			// Math.Round's default to-even rounding would give 2.
			if (mousePos < 0) {
				cell = 0;
				return false;
			}
			double cellsPerPixel = mousePos / CellSize;
			var above = Math.Ceiling(cellsPerPixel);
			if (above-cellsPerPixel <= .5) {
				cell = (int)above;
			} else {
				cell = (int)Math.Floor(cellsPerPixel);
			}
			return true;
		}

		/// <summary>
		/// Shared by the canvas and gripper move handlers. If the left button is no longer pressed,
		/// the drag is ended here, which also covers a release that happened outside the gripper.
		/// </summary>
		private void ResizeByMouse(object sender, MouseEventArgs e) {
			if (e.LeftButton != MouseButtonState.Pressed) {
				ReleaseGripper();
				return;
			}
			if (Dragged == null)
				return;

			// Avoid unwanted changes while in the middle of a sizing op.
			if (__GripperNWSE_large.IsMouseOver)
				return;

			var mousePos = e.GetPosition(__GridFrame);

			// In CellEdit the snapped boundary is measured from the cell origin. For example, with
			// Column 2 and the mouse at boundary 5, the new span is 3.
			if (!NearestCell(mousePos.X, out var newColumnSpan)) {
				newColumnSpan = ColumnSpan;
			} else if (EditMode == Mode.CellEdit) {
				newColumnSpan -= Column;
			}


			if (!NearestCell(mousePos.Y, out var newRowSpan)) {
				newRowSpan = RowSpan;
			} else if (EditMode == Mode.CellEdit) {
				newRowSpan -= Row;
			}


			// __GripperNS keeps the column span, so it resizes only vertically. __GripperWE keeps
			// the row span, so it resizes only horizontally. Any other non-move gripper changes
			// both.
			if (Dragged != __GripperMove) {
				// resize by either moving vertical, horizontal, or both
				if (Dragged == __GripperNS) {
					newColumnSpan = ColumnSpan;
				}
				if (Dragged == __GripperWE) {
					newRowSpan = RowSpan;
				}

				if (newColumnSpan < 1)
					newColumnSpan = 1;
				if (newRowSpan < 1)
					newRowSpan = 1;
				// The span is cut back so the area ends at the maximum. For example, with Row 3, a
				// new span of 4 and MaxRowSpan 5, the span becomes 2.
				if (Row + newRowSpan > MaxRowSpan)
					newRowSpan = MaxRowSpan - Row;
				if (Column + newColumnSpan > MaxColumnSpan)
					newColumnSpan = MaxColumnSpan - Column;

				ColumnSpan = newColumnSpan;
				RowSpan = newRowSpan;
			} else {
				// drag frame from location too new column and row.
				int newColumn = ColumnFromMouse(this._topLeft.X)
					+ ColumnFromMouse(mousePos.X)
					- ColumnFromMouse(_dragPivot.X);
				// Move example with CellSize 32: Column 1 gives a left edge of 32 px. With the
				// grab at 40 px (cell 1) and the mouse at 100 px (cell 3), the new column is 1 + 3
				// - 1 = 3. The clamps below then keep the area inside the maximum spans.
				int newRow = RowFromMouse(this._topLeft.Y)
					+ ColumnFromMouse(mousePos.Y)
					- ColumnFromMouse(_dragPivot.Y);

				if (newColumn < 0)
					newColumn = 0;
				else if (newColumn + ColumnSpan > MaxColumnSpan)
					newColumn = MaxColumnSpan - ColumnSpan;
				if (newRow < 0)
					newRow = 0;
				else if (newRow + RowSpan > MaxRowSpan)
					newRow = MaxRowSpan - RowSpan;

				Column = newColumn;
				Row = newRow;
			}
		}

		/// <summary>
		/// In GridEdit this grows the maximum spans to cover the current spans, so a header exists
		/// for every selected row and column. It never shrinks them.
		/// </summary>
		private void OnShowAllCanvas(object sender, RoutedEventArgs e) {
			if (EditMode == Mode.GridEdit) {
				if (MaxRowSpan < RowSpan)
					MaxRowSpan = RowSpan;
				if (MaxColumnSpan < ColumnSpan)
					MaxColumnSpan = ColumnSpan;
			}

		}
		#endregion Drag Drop interactions

		#region ErrorTooltip
		/// <summary>
		/// Created lazily by ShowErrorTooltipFor. Until then, HideErrorTooltip does nothing.
		/// </summary>
		ErrorTooltip _errorTooltip;
		#endregion
	}
}
