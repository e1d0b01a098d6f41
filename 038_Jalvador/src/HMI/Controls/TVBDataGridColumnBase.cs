/*
 * Abstract base for data grid columns. Each column keeps its own row value storage (_realValues),
 * and AttachDataGrid subscribes it to the grid's EffectiveRowCountChanged so the storage grows
 * with the grid's effective row count. Layout setters ask the grid to recompute scrolling and
 * repaint. Writes through the indexer notify the grid and repaint that one cell. Subclasses
 * implement DrawContent, and they override UpdateNumRows and the indexer to keep parallel per-row
 * arrays in step, calling base first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jalvador.HMI.Controls.Rendering;


namespace Jalvador.HMI.Controls {
	public	abstract	class	TVBDataGridColumnBase : IDisposable {
		/// <summary>
		/// _grid is null while the column is detached. Setters copy it to a local and skip every
		/// grid call when it is null.
		/// </summary>
		protected	TVBDataGrid			_grid;
		private		int					_columnIndex = -1;	
		private		string				_id;

		public TVBDataGrid Grid {
			get	{
				return _grid;
			}
		}

		[Description("Column Id - in the context of the parent control")]
		public string Id {
			get	{
				return _id;
			}
			set	{
				if (_id != value) {
					_id = value;
				}
			}
		}

		private		string				_headerText;

		[Description("Column header text")]
		public string HeaderText {
			get {
				return _headerText;
			}
			set {
				if (_headerText != value) {
					_headerText = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						// When the width is exactly -32768, the whole grid has its scroll offset
						// recomputed and is repainted. Otherwise only the header row rectangle is
						// invalidated, and nothing happens when the header height is zero.
						if (_columnWidth == -32768) {
							g.SafeFixScrollOffsetAndInvalidate();
						} else {
							if(g.EffectiveHeaderHeight != 0) {
								Rectangle rectHeader;
								g.CalcRectForHeaderRow(out rectHeader);
								g.InvalidateWithSuspend(ref rectHeader);							
							}
						}
					}
				}
			}
		}

		private		int					_columnWidth = 70;

		[DefaultValue(70)]
		[Description("Column width in pixels")]
		public int ColumnWidth {
			get {
				return _columnWidth;
			}
			set {
				if (_columnWidth != value) {
					_columnWidth = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						g.SafeFixScrollOffsetAndInvalidate();
					}
				}
			}
		}

		private		int					_minColumnWidth;

		[DefaultValue(0)]
		[Description("Column width in pixels")]
		public int MinColumnWidth {
			get {
				return _minColumnWidth;
			}
			set {
				if (_minColumnWidth != value) {
					_minColumnWidth = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						g.SafeFixScrollOffsetAndInvalidate();
					}
				}
			}
		}

		private		int					_maxColumnWidth = Int16.MaxValue;

		[Description("Column width in pixels")]
		[DefaultValue(Int16.MaxValue)]
		public int MaxColumnWidth {
			get	{
				return _maxColumnWidth;
			}
			set {
				if (_maxColumnWidth != value) {
					_maxColumnWidth = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						g.SafeFixScrollOffsetAndInvalidate();
					}
				}
			}
		}

		private		int					_effectiveColumnWidth = 70;

		[Description("Column width in pixels")]
		[DefaultValue(70)]
		public int EffectiveColumnWidth {
			get {
				return _effectiveColumnWidth;
			}
			// The setter is internal, so only code in this assembly changes it. Unlike
			// ColumnWidth, a change notifies nothing.
			internal set {
				if (_effectiveColumnWidth != value) {
					_effectiveColumnWidth = value;
				}
			}
		}

		public virtual int PreferredWidth {
			get {
				TVBDataGrid g = _grid;
				Font fontHeader;
				int iResult;
				if (g != null) {
					fontHeader = g.HeaderFont;
					using(Graphics gfx = g.CreateGraphics()) {
						// Measured header text width, truncated to int, plus the left and right
						// content padding plus 2. For example, 57.8 px of text with padding 3 and
						// 3 gives 57 + 6 + 2 = 65. A detached column reports 0.
						iResult = (int)TextRenderHelper.MeasureText(gfx, HeaderText, fontHeader).Width
							+ g.ContentPadding.Left + g.ContentPadding.Right + 2;
					}
				}
				else {
					return 0;
				}
				return iResult;
			}
		}

		[Description("True to allow user to change the column width")]
		[DefaultValue(true)]
		public bool CanResize {
			get;
			set;
		}

		private		bool				_visible = true;

		[Description("Visibility of the column")]
		[DefaultValue(true)]
		public bool Visible {
			get {
				return _visible;
			}
			set {
				if (_visible != value) {
					_visible = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						g.SafeFixScrollOffsetAndInvalidate();
					}
				}
			}
		}

		private		bool				_hasBorder = true;

		[DefaultValue(true)]
		[Description("True for the column to have a border line on the right")]
		public bool HasBorder {
			get {
				return _hasBorder;
			}
			set {
				if (_hasBorder != value) {
					_hasBorder = value;
					TVBDataGrid g = _grid;
					if (g != null) {
						g.InvalidateColumn(this);
					}
				}
			}
		}

		private		ContentLayout		_contentAlignment = ContentLayout.Left;

		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("Per column alignment of the cell content.")]
		[Browsable(true)]
		[DefaultValue(ContentLayout.Left)]
		public ContentLayout ContentAlignment {
			get {
				return _contentAlignment;
			}
			set {
				if (_contentAlignment != value) {
					_contentAlignment = value;
					if (_grid != null) {
						_grid.InvalidateColumn(this);
					}
				}
			}
		}

		private		string				_cellReadExpression;
		[Description("Per column expression evaluated to dynamically fetch cells of data individually")]
		public string CellReadExpression {
			get {
				return _cellReadExpression;
			}
			set {
				if (_cellReadExpression != value) {
					_cellReadExpression = value;
					if (CellReadExpressionChanged != null) {
						CellReadExpressionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		[Description("Event raised when cell read expression is changed")]
		public event EventHandler CellReadExpressionChanged;

		public		TVBDataGridColumnBase() {
			CanResize = true;
		}

		/// <summary>
		/// Together with Dispose(bool), this follows the standard dispose pattern. The base
		/// Dispose(bool) has nothing to release.
		/// </summary>
		~TVBDataGridColumnBase() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {

		}

		public	abstract	void DrawContent(int row, int column, ref Rectangle rectCell, ref Rectangle rectClip);


		public void AttachDataGrid(TVBDataGrid grid, int columnIndex) {
			// Re-attaching to the same grid does nothing, even with a different columnIndex. The
			// old grid's handler is removed first, so its row-count changes no longer resize this
			// column.
			if (_grid != grid) {
				if (_grid != null) {
					_grid.EffectiveRowCountChanged -= OnGridEffectiveRowsCountChanged;
				}
				_grid = grid;
				_columnIndex = columnIndex;
				UpdateNumRows(grid == null ? 0 : grid.EffectiveRowCount);
				if (_grid != null) {
					_grid.EffectiveRowCountChanged += OnGridEffectiveRowsCountChanged;
				}
			}
		}

		public void DetachDataGrid(TVBDataGrid grid) {
			// Only the currently attached grid can detach the column. UpdateNumRows(0) shrinks
			// nothing, so stored values survive detaching.
			if (_grid != null && grid == _grid) {
				grid.EffectiveRowCountChanged -= OnGridEffectiveRowsCountChanged;
				_grid = null;
				_columnIndex= -1;
				UpdateNumRows(0);
			}
		}

		private void OnGridEffectiveRowsCountChanged(object sender, EventArgs e) {
			int l = _grid == null ? 0: _grid.EffectiveRowCount;
			UpdateNumRows(l);
		}

		private		object[]	_values;
		private		object[]	_realValues;

		public virtual object this[int row] {
			get {
				object[] temp = _realValues;
				// Reads outside the stored range, or before any storage exists, return null
				// instead of throwing.
				if (temp == null || row < 0 || row >= temp.Length) {
					return null;
				}
				return temp[row];
			}
			set	{
				// Negative rows are ignored. Storage first grows to at least row + 1, so writing
				// row 9 into a column with 3 slots leaves slots 3 to 8 null.
				if (row >= 0) {
					UpdateNumRows(row + 1);
					TVBDataGrid g = _grid;
					object[] temp = _realValues;
					temp[row] = value;
					if (g != null) {
						g.RaiseCellDataChanged(row, _columnIndex);
						g.InvalidateCell(this, row);
					}
				}
			}
		}

		public virtual object[] Values {
			get {
				return _values;
			}
			set {
				if (_values != value) {
					_values = value;
					// When detached, the old storage is dropped so the new array sets the row
					// count. When attached, the storage keeps its size, and slots past the new
					// array's length are overwritten with null.
					if (_grid == null) {
						_realValues = null;
					}
					int l = value != null ? value.Length : 0;
					UpdateNumRows(l);
					// Copies through the virtual indexer so subclass caches update row by row. For
					// example, a 2-item array going into 5 slots writes value[0] and value[1],
					// then null three times.
					for (int i = 0, c = RealValuesCount; i < c; i++) {
						this[i] = (i < l ? value[i] : null);
					}
					InvalidateMe();
				}
			}
		}

		public int RealValuesCount {
			get {
				if(_realValues != null) {
					return _realValues.Length;
				}
				return 0;
			}
		}

		protected virtual void UpdateNumRows(int numRows) {
			// Storage only grows. A count of zero or less, or one not above the current length,
			// leaves it unchanged. For example, 3 slots asked for 5 become 5, with the first 3
			// copied and 2 new nulls.
			if (numRows > 0) {
				object[] temp = _realValues;
				if (temp == null) {
					_realValues = new object[numRows];
				}
				else if (temp.Length < numRows) {
					object[] newTemp = new object[numRows];
					Array.Copy(temp, newTemp, temp.Length);
					_realValues = newTemp;
				}
				TVBDataGrid g = _grid;
				if (g != null) {
					// The grid is asked to reconsider its effective row count only when its
					// RowCount is negative.
					if (g.RowCount < 0) {
						g.OptionallyRaiseEffectiveRowCountChanged();
					}
				}
			}
		}

		public bool IsColumnVisible {
			get {
				TVBDataGrid g = _grid;
				if(g == null) {
					return false;
				}
				return g.IsColumnInView(this);
			}
		}

		protected void InvalidateMe() {
			if (_grid != null) {
				_grid.InvalidateColumn(this);
			}
		}
	}
}
