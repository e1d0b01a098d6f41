/*
 * Connects a TVBDataGrid to the page's data layer. The constructor subscribes to the grid's
 * events. Text commands arriving through Executed are parsed and applied to the grid or to its
 * per-column ColumnMetadata objects. Each row has an "updated" flag: invalidation clears it, and
 * UpdateRow later refills the row from a row-wide expression split by the grid separator, or from
 * per-cell expressions, setting the row and column local variables before each evaluation.
 * Binding, polling, resolving and clearing are passed on to the column metadata list, which every
 * member touches inside _columnMetadatasLock.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Jalvador.HMI.Controls;


#endregion

namespace Jalvador.HMI.Support
{
  class DataGridMetadata : ControlMetadata
  {
    private static readonly string baseColumnTypeName = typeof(TVBDataGridColumnBase).FullName;

    /// <summary>
    /// Names are compared case-insensitively with the trimmed Executed text. Those ending in a
    /// space take parameters and are matched by prefix, so the space stops e.g. "InvalidateRowX"
    /// from matching, and parameter parsing starts right after it.
    /// </summary>
    private const string cmdInvalidateAllRows = "InvalidateAllRows";
    private const string cmdInvalidateAllRowsEx_ = "InvalidateAllRowsEx ";
    private const string cmdInvalidateRow_ = "InvalidateRow ";
    private const string cmdInvalidateColumn_ = "InvalidateColumn ";

    private const string cmdSelectRow_ = "SelectRow ";
    private const string cmdSelectCell_ = "SelectCell ";
    private const string cmdEnsureRowVisible_ = "EnsureRowVisible ";
    private const string cmdEnsureCellVisible_ = "EnsureCellVisible ";

    private const string cmdSetPerRowBackColor_ = "SetPerRowBackColor ";
    private const string cmdSetPerRowForeColor_ = "SetPerRowForeColor ";

    private const string cmdResetPerRowBackColors = "ResetPerRowBackColors";
    private const string cmdResetPerRowForeColors = "ResetPerRowForeColors";

    private const string cmdSetPerCellBackColor_ = "SetPerCellBackColor ";
    private const string cmdSetPerCellForeColor_ = "SetPerCellForeColor ";
    private const string cmdResetPerCellBackColors = "ResetPerCellBackColors";
    private const string cmdResetPerCellForeColors = "ResetPerCellForeColors";

    private const string cmdSetRowValues_ = "SetRowValues ";
    private const string cmdSetCellValue_ = "SetCellValue ";
    private const string cmdGetCellValue_ = "GetCellValue ";

    private const string cmdSetCellBinding_ = "SetCellBinding ";

    private const string cmdGetColumnPropertyValue_ = "GetColumnPropertyValue ";
    private const string cmdSetColumnPropertyValue_ = "SetColumnPropertyValue ";

    /// <summary>
    /// Keeps a read expression as text and parses it only when the owner's resolve pass calls
    /// Resolve. Until then DataPoint is null, and UpdateRow skips the expression.
    /// </summary>
    private class DelayedResolvableDataPoint : ITGDResolvable
    {
      string _dataPointStr;
      IDataPoint _dataPoint;

      public DelayedResolvableDataPoint(string dataPointStr)
      {
        _dataPointStr = dataPointStr;
      }

      public IDataPoint DataPoint
      {
        get { return _dataPoint; }
      }

      #region ITGDResolvable Members

      /// <summary>
      /// Parses the whole string (start 0, length -1) against the owner, then resolves the parsed
      /// point too if it is itself resolvable. The test also lets a null point be parsed again when
      /// the text is empty.
      /// </summary>
      public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
      {
        //  Expression could be originally empty string, but replaced property reference with actual expression, need to check the original 
        // expression as well as the replaced expression.
        if (!string.IsNullOrEmpty(_dataPointStr) || _dataPoint == null)
        {
          _dataPoint = Operation.ParseExpression(_dataPointStr, 0, -1, owner, false);
          ITGDResolvable resolvable = _dataPoint as ITGDResolvable;
          if (resolvable != null)
            resolvable.Resolve(context, owner);
        }
      }

      public bool IsResolved
      {
        // Empty text counts as resolved with no parse, so a grid with no expression never waits on
        // this object.
        get { return string.IsNullOrEmpty(_dataPointStr) || _dataPoint != null; }
      }

      #endregion
    }

    /// <summary>
    /// Row count the flag array was last sized for. _rowsUpdated[r] is true once UpdateRow has
    /// filled row r, and false after any invalidation. The array can be longer than _lastRowCount,
    /// because it is only reallocated when the row count grows.
    /// </summary>
    private int _lastRowCount;
    private bool[] _rowsUpdated;

    /// <summary>
    /// Replaced with a new instance whenever the grid's row or cell read expression changes. A row
    /// expression takes precedence in UpdateRow.
    /// </summary>
    DelayedResolvableDataPoint _rowExpression;
    DelayedResolvableDataPoint _cellExpression;

    /// <summary>
    /// Cached result of scanning the column metadata for a per-column cell expression, so UpdateRow
    /// and BindingsSourceToControl need not scan. UpdateAnyColumnHasCellExpressionFlag recomputes
    /// it after the columns change.
    /// </summary>
    bool _anyColumnHasCellExpression;

    /// <summary>
    /// Local variables set to the row and column being evaluated, so that read expressions can
    /// refer to the current cell. Both are created with initial value -1.
    /// </summary>
    LocalVariable _varRow;
    LocalVariable _varColumn;

    ReaderWriterLock _columnMetadatasLock;
    /// <summary>
    /// Metadata of the grid's bound columns, in grid order. Only columns implementing
    /// IDataGridBoundColumn are added, so a position here equals a grid column index only when
    /// every earlier column is bound. Rebuilt in OnDataGrid_ColumnsChanged.
    /// </summary>
    List<ColumnMetadata> _columnMetadatas;

    public DataGridMetadata(TVBDataGrid control, Page page)
      : base(control, page)
    {
      // Each grid change that affects displayed values is routed to a handler that invalidates
      // rows or rebuilds column state.
      control.Executed += new TVBDataGrid.ExecuteHandler(OnDataGrid_Executed);

      control.ColumnsChanged += new EventHandler(OnDataGrid_ColumnsChanged);
      control.EffectiveRowCountChanged += new EventHandler(OnDataGrid_EffectiveRowCountChanged);
      control.RowReadExpressionChanged += new EventHandler(OnDataGrid_RowReadExpressionChanged);
      control.CellReadExpressionChanged += new EventHandler(OnDataGrid_CellReadExpressionChanged);
      control.SeparatorChanged += new EventHandler(OnDataGrid_SeparatorChanged);
      control.CellDataChangedEx += new TVBDataGrid.CellDataChangedDelegate(OnDataGrid_CellDataChangedEx);

      _lastRowCount = control.EffectiveRowCount;
      // Flags start all false, so every row is filled on the first update pass.
      _rowsUpdated = new bool[_lastRowCount];

      _columnMetadatasLock = new ReaderWriterLock();
      _columnMetadatas = new List<ColumnMetadata>();

      _varRow = this.AddLocalVariable("0", typeof(int), -1);
      _varColumn = this.AddLocalVariable("1", typeof(int), -1);
    }

    #region Handle Executed event

    /// <summary>
    /// Dispatches one command string. The first five branches return early; the rest form one
    /// else-if chain that ends in an "Unknown command" exception. A required parameter that is
    /// missing or unparsable raises TGDRuntimeException. An optional one falls back to a default.
    /// Each ExprParser.NextParam call returns the offset after the value it read, or a negative
    /// number on failure, and that offset is passed into the next call.
    /// </summary>
    private void OnDataGrid_Executed(object sender, string execute)
    {
      if (string.IsNullOrEmpty(execute))
        return;

      // Trimming also removes the space after a bare parameterised name, so "InvalidateRow "
      // becomes "InvalidateRow", matches no prefix and ends in the unknown-command exception.
      execute = execute.Trim();
      if (execute.Length == 0)
        return;

      if (execute.Equals(cmdInvalidateAllRows, StringComparison.OrdinalIgnoreCase))
      {
        InvalidateAllRows(true);
        return;
      }

      if (execute.StartsWith(cmdInvalidateAllRowsEx_, StringComparison.OrdinalIgnoreCase))
      {
        bool param = true;
        int next = ExprParser.NextParam(execute, cmdInvalidateAllRowsEx_.Length, out param);

        // A missing flag means a full clean: "InvalidateAllRowsEx" with nothing valid after it
        // behaves like "InvalidateAllRows".
        if (next < 0)
        {
          param = true;
        }

        InvalidateAllRows(param);
        return;
      }

      if (execute.StartsWith(cmdInvalidateRow_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int next = ExprParser.NextParam(execute, cmdInvalidateRow_.Length, out row);
        if (next < 0)
          throw new TGDRuntimeException(sender, "InvalidateRow command expects row index as parameter");

        bool clean = true;
        // Optional second flag. "InvalidateRow 3" clears every cell of row 3 and marks it stale.
        // When a second parameter parses as false, the row is only marked stale and keeps its
        // values until refilled.
        next = ExprParser.NextParam(execute, next, out clean);
        if (next < 0)
        {
          clean = true;
        }

        InvalidateRow(row, clean);
        return;
      }

      if (execute.StartsWith(cmdInvalidateColumn_, StringComparison.OrdinalIgnoreCase))
      {
        int column;
        int next = ExprParser.NextParam(execute, cmdInvalidateColumn_.Length, out column);
        if (next < 0)
          throw new TGDRuntimeException(sender, "InvalidateColumn command expects column index as parameter");

        bool clean = true;
        next = ExprParser.NextParam(execute, next, out clean);
        if (next < 0)
        {
          clean = true;
        }

        InvalidateColumn(column, clean);
        return;
      }

      if (execute.StartsWith(cmdSelectRow_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int next = cmdSelectRow_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SelectRow command expects row index as parameter");

        TVBDataGrid dataGrid = sender as TVBDataGrid;

        dataGrid.SelectedRow = row;

        bool visible;
        // The optional third parameter scrolls the row into view only when it is present and true.
        if (ExprParser.NextParam(execute, next, out visible) >= 0)
        {
          if (visible)
            dataGrid.EnsureRowVisible(row);
        }
      }
      else if (execute.StartsWith(cmdSelectCell_, StringComparison.OrdinalIgnoreCase))
      {
        int row, column;
        int next = cmdSelectCell_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SelectCell command expects row and column index as parameters");

        next = ExprParser.NextParam(execute, next, out column);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SelectCell command expects row and column index as parameters");

        TVBDataGrid dataGrid = sender as TVBDataGrid;

        dataGrid.SelectCell(row, column);

        bool visible;
        if (ExprParser.NextParam(execute, next, out visible) >= 0)
        {
          if (visible)
            dataGrid.EnsureCellVisible(row, column);
        }
      }
      else if (execute.StartsWith(cmdEnsureRowVisible_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int next = ExprParser.NextParam(execute, cmdEnsureRowVisible_.Length, out row);
        if (next < 0)
          throw new TGDRuntimeException(sender, "EnsureRowVisible command expects row index as parameter");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.EnsureRowVisible(row);

        return;
      }
      else if (execute.StartsWith(cmdEnsureCellVisible_, StringComparison.OrdinalIgnoreCase))
      {
        int row, column;
        int next = cmdEnsureCellVisible_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        // Both indices are required. The short-circuit skips reading the column when the row index
        // already failed.
        if (next < 0 || ExprParser.NextParam(execute, next, out column) < 0)
          throw new TGDRuntimeException(sender, "EnsureCellVisible command expects row and column indices as parameters");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.EnsureCellVisible(row, column);
      }


      else if (execute.StartsWith(cmdSetPerRowBackColor_, StringComparison.OrdinalIgnoreCase))
      {
        int top;
        int count;
        Color color;

        int next = ExprParser.NextParam(execute, cmdSetPerRowBackColor_.Length, out top);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerRowBackColor command expects start row index as 1st parameter");

        next = ExprParser.NextParam(execute, next, out count);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerRowBackColor command expects row count as 2nd parameter");

        // A missing colour becomes Color.Empty. The colour is handed to the grid by reference, as
        // the grid's method requires.
        next = ExprParser.NextParam(execute, next, out color);
        if (next < 0)
          color = Color.Empty;

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.SetPerRowBackColor(top, count, ref color);
      }
      else if (execute.StartsWith(cmdSetPerRowForeColor_, StringComparison.OrdinalIgnoreCase))
      {
        int top;
        int count;
        Color color;

        int next = ExprParser.NextParam(execute, cmdSetPerRowForeColor_.Length, out top);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerRowForeColor command expects start row index as 1st parameter");

        next = ExprParser.NextParam(execute, next, out count);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerRowForeColor command expects row count as 2nd parameter");

        next = ExprParser.NextParam(execute, next, out color);
        if (next < 0)
          color = Color.Empty;

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.SetPerRowForeColor(top, count, ref color);
      }
      else if (execute.StartsWith(cmdResetPerRowBackColors, StringComparison.OrdinalIgnoreCase))
      {
        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.ResetPerRowBackColors();
      }
      else if (execute.StartsWith(cmdResetPerRowForeColors, StringComparison.OrdinalIgnoreCase))
      {
        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.ResetPerRowForeColors();
      }

      else if (execute.StartsWith(cmdSetPerCellBackColor_, StringComparison.OrdinalIgnoreCase))
      {
        int top;
        int left;
        int rowCount;
        int columnCount;
        Color color;

        int next = ExprParser.NextParam(execute, cmdSetPerCellBackColor_.Length, out top);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellBackColor command expects start row index as 1st parameter");

        next = ExprParser.NextParam(execute, next, out rowCount);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellBackColor command expects row count as 2nd parameter");

        next = ExprParser.NextParam(execute, next, out left);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellBackColor command expects start column index as 3rd parameter");

        next = ExprParser.NextParam(execute, next, out columnCount);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellBackColor command expects column count as 4th parameter");

        next = ExprParser.NextParam(execute, next, out color);
        if (next < 0)
          color = Color.Empty;

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.SetPerCellBackColor(top, rowCount, left, columnCount, ref color);
      }
      else if (execute.StartsWith(cmdSetPerCellForeColor_, StringComparison.OrdinalIgnoreCase))
      {
        int top;
        int left;
        int rowCount;
        int columnCount;
        Color color;

        int next = ExprParser.NextParam(execute, cmdSetPerCellForeColor_.Length, out top);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellForeColor command expects start row index as 1st parameter");

        next = ExprParser.NextParam(execute, next, out rowCount);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellForeColor command expects row count as 2nd parameter");

        next = ExprParser.NextParam(execute, next, out left);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellForeColor command expects start column index as 3rd parameter");

        next = ExprParser.NextParam(execute, next, out columnCount);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetPerCellForeColor command expects column count as 4th parameter");

        next = ExprParser.NextParam(execute, next, out color);
        if (next < 0)
          color = Color.Empty;

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.SetPerCellForeColor(top, rowCount, left, columnCount, ref color);
      }
      else if (execute.StartsWith(cmdResetPerCellBackColors, StringComparison.OrdinalIgnoreCase))
      {
        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.ResetPerCellBackColors();
      }
      else if (execute.StartsWith(cmdResetPerCellForeColors, StringComparison.OrdinalIgnoreCase))
      {
        TVBDataGrid dataGrid = sender as TVBDataGrid;
        dataGrid.ResetPerCellForeColors();
      }

      else if (execute.StartsWith(cmdSetRowValues_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int next = ExprParser.NextParam(execute, cmdSetRowValues_.Length, out row);
        if (next < 0)
          throw new TGDRuntimeException(sender, "SetRowValues command expects row index as parameter");

        TVBDataGrid dataGrid = sender as TVBDataGrid;

        // With no columns, nothing is written and control falls out of the chain.
        int colCount = dataGrid.Columns == null ? 0 : dataGrid.Columns.Length;
        if (colCount > 0)
        {
          string str;
          for (int c = 0; c < colCount; c++)
          {
            // Each column takes the next string parameter. Once one is missing, next stays
            // negative and every later column is set to null. For example, a row index plus two
            // values on a four-column grid fills columns 0 and 1 and nulls columns 2 and 3.
            if (next >= 0 && (next = ExprParser.NextParam(execute, next, out str)) >= 0)
              dataGrid[row, c] = str;
            else
              dataGrid[row, c] = null;
          }

          return;
        }
      }
      else if (execute.StartsWith(cmdSetCellValue_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int column;
        int next = cmdSetCellValue_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        if (next < 0 || (next = ExprParser.NextParam(execute, next, out column)) < 0)
          throw new TGDRuntimeException(sender, "SetCellValue command expects row and column indices as parameters");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        if (row < 0)
          throw new TGDRuntimeException(sender, "SetCellValue invalid row index");
        if (dataGrid.Columns == null)
          throw new TGDRuntimeException(sender, "SetCellValue columns not initialized");
        if (column < 0 || dataGrid.Columns == null || column >= dataGrid.Columns.Length)
          throw new TGDRuntimeException(sender, "SetCellValue column index out of range");

        // The rest of the command after the column index is parsed as an expression and evaluated
        // once, now. The qualifier it returns is not used. Only the lower row bound is checked
        // here.
        IDataPoint cellValue = Operation.ParseExpression(execute, next, execute.Length - next, this, false);
        if (cellValue == null)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue command expects expression as 3rd parameter");

        int qualifier;
        object value = cellValue.GetValue(out qualifier);

        dataGrid[row, column] = value;
      }
      else if (execute.StartsWith(cmdGetCellValue_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int column;
        int next = cmdGetCellValue_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        if (next < 0 || (next = ExprParser.NextParam(execute, next, out column)) < 0)
          throw new TGDRuntimeException(sender, "GetCellValue command expects row and column indices as parameters");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        if (row < 0 || row >= dataGrid.EffectiveRowCount)
          throw new TGDRuntimeException(sender, "GetCellValue row index out of range");
        if (dataGrid.Columns == null)
          throw new TGDRuntimeException(sender, "GetCellValue columns not initialized");
        if (column < 0 || dataGrid.Columns == null || column >= dataGrid.Columns.Length)
          throw new TGDRuntimeException(sender, "GetCellValue column index out of range");

        // Unlike SetCellValue, the row must be below EffectiveRowCount. The remaining text must
        // name a property, which receives the cell's current value.
        IDataPoint cellValue = GetFixedPathPropDataPoint(execute, next, execute.Length - next);
        if (cellValue == null)
          throw new TGDRuntimeException(sender, "GetCellValue command expects property reference as 3rd parameter");

        cellValue.SetValue(dataGrid[row, column]);
      }
      else if (execute.StartsWith(cmdSetCellBinding_, StringComparison.OrdinalIgnoreCase))
      {
        int row;
        int column;
        int next = cmdSetCellBinding_.Length;
        next = ExprParser.NextParam(execute, next, out row);
        if (next < 0 || (next = ExprParser.NextParam(execute, next, out column)) < 0)
          throw new TGDRuntimeException(sender, "SetCellBinding command expects row and column indices as parameters");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        if (row < 0)
          throw new TGDRuntimeException(sender, "SetCellBinding invalid row index");
        if (dataGrid.Columns == null)
          throw new TGDRuntimeException(sender, "SetCellBinding columns not initialized");
        if (column < 0 || dataGrid.Columns == null || column >= dataGrid.Columns.Length)
          throw new TGDRuntimeException(sender, "SetCellBinding column index out of range");

        // Parsing with the final argument true must give an MCSource. It is resolved against the
        // page at once, because it is created after the page's resolve pass.
        MCSource mcSrc = Operation.ParseExpression(execute, next, execute.Length - next, this, true) as MCSource;
        if (mcSrc == null)
          throw new TGDRuntimeException(sender, "SetCellBinding expects MC source as 3rd parameter");
        mcSrc.Resolve(this.Page, this);

        // The grid column index is used directly as an index into the bound-column metadata list.
        ColumnMetadata columnMetadata = _columnMetadatas[column];
        if (columnMetadata != null)
          columnMetadata.ValuesHelper.SetBinding(row, mcSrc);
      }
      else if (execute.StartsWith(cmdGetColumnPropertyValue_, StringComparison.OrdinalIgnoreCase))
      {
        int next = cmdGetColumnPropertyValue_.Length;
        int column;
        int cmdLen = ExprParser.NextParam(execute, next, out column);
        if (cmdLen < 0)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue command expects column index as 1st parameter");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        if (dataGrid.Columns == null)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue columns not initialized");
        if (column < 0 || dataGrid.Columns == null || column >= dataGrid.Columns.Length)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue column index out of range");

        string propName;
        cmdLen = ExprParser.NextParam(execute, cmdLen, out propName);
        if (cmdLen < 0)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue command expects column property name as 2nd parameter");

        ColumnMetadata columnMetadata = _columnMetadatas[column];

        // The property is looked up by name in the column's own metadata. The command's remaining
        // text is resolved through the page metadata as the target for the value.
        IDataPoint column_Property = columnMetadata.GetPropDataPointByName(propName, 0, propName.Length);
        if (column_Property == null)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue unable to find property '{0}' for column {1}", propName, column);

        IDataPoint property = this.Page.Metadata.GetFixedPathPropDataPoint(execute, cmdLen, execute.Length - cmdLen);
        if (property == null)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue command expects property reference as 3rd parameter");

        int qualifier;
        object value = column_Property.GetValue(out qualifier);
        property.SetValue(value);
      }
      else if (execute.StartsWith(cmdSetColumnPropertyValue_, StringComparison.OrdinalIgnoreCase))
      {
        int next = cmdSetColumnPropertyValue_.Length;
        int column;
        int cmdLen = ExprParser.NextParam(execute, next, out column);
        if (cmdLen < 0)
          throw new TGDRuntimeException(sender, "SetColumnPropertyValue command expects column index as 1st parameter");

        TVBDataGrid dataGrid = sender as TVBDataGrid;
        if (dataGrid.Columns == null)
          throw new TGDRuntimeException(sender, "SetColumnPropertyValue columns not initialized");
        if (column < 0 || dataGrid.Columns == null || column >= dataGrid.Columns.Length)
          throw new TGDRuntimeException(sender, "SetColumnPropertyValue column index out of range");

        string propName;
        cmdLen = ExprParser.NextParam(execute, cmdLen, out propName);
        if (cmdLen < 0)
          throw new TGDRuntimeException(sender, "SetColumnPropertyValue command expects column property name as 2nd parameter");

        ColumnMetadata columnMetadata = _columnMetadatas[column];

        IDataPoint column_Property = columnMetadata.GetPropDataPointByName(propName, 0, propName.Length);
        if (column_Property == null)
          throw new TGDRuntimeException(sender, "SetColumnPropertyValue unable to find property '{0}' for column {1}", propName, column);

        // Everything after the property name is an expression, evaluated once. Its value is
        // written to the column property.
        IDataPoint value_DataPoint = Operation.ParseExpression(execute, cmdLen, execute.Length - cmdLen, this, false);
        if (value_DataPoint == null)
          throw new TGDRuntimeException(sender, "GetColumnPropertyValue command expects expression as 4th parameter");

        int qualifier;
        object value = value_DataPoint.GetValue(out qualifier);

        column_Property.SetValue(value);
      }
      else
      {
        throw new TGDRuntimeException(sender, "Unknown command: " + execute);
      }
    }

    /// <summary>
    /// Before the grid reports a cell edit, stores its row and column in the local variables, so
    /// expressions evaluated in response can refer to that cell.
    /// </summary>
    private void OnDataGrid_CellDataChangedEx(TVBDataGrid dg, ref TVBDataGrid.CellDataChangedEventArgs args)
    {
      _varRow.SetValue(args.Row);
      _varColumn.SetValue(args.Column);
    }

    private void OnDataGrid_CellReadExpressionChanged(object sender, EventArgs e)
    {
      TVBDataGrid dataGrid = sender as TVBDataGrid;

      // The new expression is registered as a resolvable, so it is parsed during resolution. Rows
      // are then marked stale without clearing, so old values stay visible until recomputed.
      _cellExpression = new DelayedResolvableDataPoint(dataGrid.CellReadExpression);
      this.AddResolvable(_cellExpression);

      InvalidateAllRows(false);
    }

    private void OnDataGrid_RowReadExpressionChanged(object sender, EventArgs e)
    {
      TVBDataGrid dataGrid = sender as TVBDataGrid;

      _rowExpression = new DelayedResolvableDataPoint(dataGrid.RowReadExpression);
      this.AddResolvable(_rowExpression);

      InvalidateAllRows(false);
    }

    private void OnDataGrid_SeparatorChanged(object sender, EventArgs e)
    {
      // The separator only affects how a row expression's text is split, so rows are just marked
      // stale for refilling.
      InvalidateAllRows(false);
    }

    private void OnDataGrid_ColumnsChanged(object sender, EventArgs e)
    {
      // The helper is created with a true flag here, the only place the list is modified.
      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock, true))
      {
        _columnMetadatas.Clear();

        TVBDataGrid dg = this.Component as TVBDataGrid;
        if (dg != null)
        {
          TVBDataGridColumnBase[] columns = dg.Columns;
          if (columns != null)
          {
            foreach (TVBDataGridColumnBase column in dg.Columns)
            {
              IDataGridBoundColumn boundCol = column as IDataGridBoundColumn;
              if (boundCol != null)
              {
                _columnMetadatas.Add(boundCol.Metadata);
                // When the page manager has already resolved, new columns would miss that pass, so
                // they are resolved on the spot.
                if (this.Page.Manager.HasResolved)
                {
                  boundCol.Metadata.Resolve(this.Page);
                }
              }
            }
          }
        }
      }

      // Runs after the lock is released. Both calls take the lock themselves.
      UpdateAnyColumnHasCellExpressionFlag();
      InvalidateAllRows(false);
    }

    #endregion

    /// <summary>
    /// Indices outside 0 to _lastRowCount - 1 are silently ignored. When clean is true, every cell
    /// of the row is set to null.
    /// </summary>
    public void InvalidateRow(int r, bool clean)
    {
      if (r >= 0 && r < _lastRowCount)
      {
        _rowsUpdated[r] = false;
        if (clean)
        {
          TVBDataGrid dataGrid = this.Component as TVBDataGrid;
          if (dataGrid.Columns != null)
          {
            try
            {
              // Repaints are suspended while many cells change. The finally block makes sure they
              // resume even if a cell assignment throws.
              dataGrid.SuspendInvalidate();
              for (int c = 0; c < dataGrid.Columns.Length; c++)
                dataGrid[r, c] = null;
            }
            finally
            {
              dataGrid.ResumeInvalidate();
            }
          }
        }
      }
    }

    /// <summary>
    /// Every row is marked stale, because UpdateRow refills whole rows. When clean is true, only
    /// this column's cells are nulled. An index outside the grid's columns does nothing.
    /// </summary>
    public void InvalidateColumn(int c, bool clean)
    {
      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        TVBDataGrid dataGrid = this.Component as TVBDataGrid;
        if (dataGrid.Columns != null && c >= 0 && c < dataGrid.Columns.Length)
        {
          TVBDataGridColumnBase column = dataGrid.Columns[c];
          try
          {
            dataGrid.SuspendInvalidate();
            for (int n = 0, rowCount = dataGrid.EffectiveRowCount; n < rowCount; n++)
            {
              _rowsUpdated[n] = false;
              if (clean)
              {
                column[n] = null;
              }
            }
          }
          finally
          {
            dataGrid.ResumeInvalidate();
          }

          // Also tells the matching column metadata to invalidate its per-row value bindings. The
          // cancel flag passed in is a fresh false.
          if (_columnMetadatas != null && c < _columnMetadatas.Count)
          {
            bool cancelFlag = false;
            _columnMetadatas[c].InvalidateValuesBindingValues(ref cancelFlag);
          }
        }
      }
    }

    /// <summary>
    /// Marks every row stale, optionally nulls all cells, and invalidates each column's binding
    /// values, all in one repaint-suspended block.
    /// </summary>
    public void InvalidateAllRows(bool clean)
    {
      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        TVBDataGrid dataGrid = this.Component as TVBDataGrid;
        if (dataGrid.Columns != null)
        {
          int colCount = dataGrid.Columns.Length;
          int rowCount = dataGrid.EffectiveRowCount;

          try
          {
            dataGrid.SuspendInvalidate();

            for (int r = 0; r < rowCount; r++)
            {
              _rowsUpdated[r] = false;
              if (clean)
              {
                for (int c = 0; c < colCount; c++)
                  dataGrid[r, c] = null;
              }
            }

            if (_columnMetadatas != null)
            {
              bool cancelFlag = false;
              foreach (ColumnMetadata columnMetadata in _columnMetadatas)
              {
                columnMetadata.InvalidateBindingValues(ref cancelFlag);
              }
            }
          }
          finally
          {
            dataGrid.ResumeInvalidate();
          }
        }
      }
    }

    #region Handle the sender event

    /// <summary>
    /// Keeps the flag array at least as long as the new row count, with every newly exposed row
    /// marked stale. Growing from 5 to 8 rows with a 5-slot array allocates 8 slots, copies 5 and
    /// leaves slots 5 to 7 false. When the array is already longer, e.g. 10 slots going from 5 to 8
    /// rows, slots 5 to 7 are cleared in place. When shrinking, the array is kept and only
    /// _lastRowCount drops.
    /// </summary>
    private void OnDataGrid_EffectiveRowCountChanged(object sender, EventArgs e)
    {
      TVBDataGrid control = this.Component as TVBDataGrid;

      int count = control.EffectiveRowCount;
      if (count > _rowsUpdated.Length)
      {
        bool[] arr = new bool[count];
        Array.Copy(_rowsUpdated, arr, _lastRowCount);
        if (_lastRowCount < count)
        {
          int r;
          for (r = _lastRowCount; r < count; r++)
            arr[r] = false;
        }

        _rowsUpdated = arr;
      }
      else if (count > _lastRowCount)
        Array.Clear(_rowsUpdated, _lastRowCount, count - _lastRowCount);

      _lastRowCount = count;

      // Once the page is resolved, column metadata is resolved again for the new row count.
      if (this.Page != null && this.Page.Manager != null && this.Page.Manager.HasResolved)
      {
        using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
        {
          for (int c = 0; c < _columnMetadatas.Count; c++)
            _columnMetadatas[c].Resolve(this.Page);
        }
      }
    }
    #endregion

    #region overrides

    /// <summary>
    /// Fills row r only if it is stale and in view. Rows out of view stay stale and are retried on
    /// later update passes. A row expression fills the whole row and returns. Otherwise each bound
    /// column uses its own cell expression if it has one, or the grid-wide cell expression. With no
    /// page, nothing happens.
    /// </summary>
    public void UpdateRow(int r)
    {
      Page page = this.Page;
      if (page == null)
        return;

      TVBDataGrid dataGrid = this.Component as TVBDataGrid;

      if (!_rowsUpdated[r] && dataGrid.IsRowInView(r))
      {
        try
        {
          dataGrid.SuspendInvalidate();
          // The flag is set before any evaluation, so a row whose expression throws stays marked
          // updated until it is invalidated again.
          _rowsUpdated[r] = true;

          if (_rowExpression != null && _rowExpression.DataPoint != null)
          {
            _varRow.SetValue(r);

            int qualifier;
            object obj = _rowExpression.DataPoint.GetValue(out qualifier);
            string str = obj as string;
            if (str != null)
            {
              int offsetEnd = 0;
              int range = dataGrid.Columns.Length;
              for (int c = 0; c < range; c++)
              {
                string s;
                // Splits the row text by the grid separator, one piece per column. Once
                // NextSubString reports a negative offset, the loop stops and later cells keep
                // their previous values. A non-string result leaves every cell unchanged.
                offsetEnd = Utilities.NextSubString(str, offsetEnd, -1, dataGrid.Separator, true, out s);
                if (offsetEnd < 0)
                  break;
                dataGrid[r, c] = s;
              }
            }

            dataGrid.RaiseRowDataChanged();
            return;
          }

          // Reached only without a usable row expression. _varRow is set once per row and
          // _varColumn per column, before each evaluation.
          if (_anyColumnHasCellExpression ||
            (_cellExpression != null && _cellExpression.DataPoint != null))
          {
            _varRow.SetValue(r);

            int columnCount = _columnMetadatas.Count;
            for (int c = 0; c < columnCount; c++)
            {
              ColumnMetadata columnMetadata = _columnMetadatas[c];
              IDataGridBoundColumn boundColumn = columnMetadata.Column;
              _varColumn.SetValue(c);

              if (columnMetadata.HasCellExpression)
              {
                boundColumn[r] = columnMetadata.EvaluateCellExpressionForRow(r);
              }
              else if (_cellExpression != null && _cellExpression.DataPoint != null)
              {
                int qualifier;
                boundColumn[r] = _cellExpression.DataPoint.GetValue(out qualifier);
              }
            }
          }
        }
        finally
        {
          dataGrid.ResumeInvalidate();
        }
      }
    }

    /// <summary>
    /// After the base binding pass, a visible grid with columns pushes each column's bindings and
    /// then refreshes rows through UpdateRow. The cancel flag is checked before each column and
    /// each row, so a cancelled pass stops early.
    /// </summary>
    public override void BindingsSourceToControl(ref bool cancelFlag)
    {
      base.BindingsSourceToControl(ref cancelFlag);

      TVBDataGrid dataGrid = this.Component as TVBDataGrid;
      if (dataGrid != null && dataGrid.Columns != null && GetControlVisibleThreadSafe())
      {
        using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
        {
          foreach (ColumnMetadata columnMetadata in _columnMetadatas)
          {
            if (cancelFlag)
              break;
            columnMetadata.BindingsSourceToControl(ref cancelFlag);
          }


          // Row refreshing runs only when some expression could supply values. An expression
          // object counts even while still unresolved, in which case UpdateRow just marks in-view
          // rows updated.
          if (_anyColumnHasCellExpression || _rowExpression != null || _cellExpression != null)
          {
            // Other columns require the page metadata in order to evaluate the expression
            for (int r = 0; r < dataGrid.EffectiveRowCount; r++)
            {
              if (cancelFlag)
                break;
              try
              {
                // One row's failure is logged through ProblemReport, and the loop goes on to the
                // next row.
                UpdateRow(r);
              }
              catch (Exception ex)
              {
                ProblemReport.AddMsgAndLog(this, ex.Message);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads the list under the lock and stops at the first column that has a cell expression.
    /// </summary>
    public void UpdateAnyColumnHasCellExpressionFlag()
    {
      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        _anyColumnHasCellExpression = false;
        foreach (ColumnMetadata columnMetadata in _columnMetadatas)
        {
          if (columnMetadata.HasCellExpression)
          {
            _anyColumnHasCellExpression = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Invalidates the base bindings first, then each column's, stopping as soon as a callee sets
    /// the cancel flag.
    /// </summary>
    public override void InvalidateBindingValues(ref bool cancelFlag)
    {
      base.InvalidateBindingValues(ref cancelFlag);

      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        foreach (ColumnMetadata columnMetadata in _columnMetadatas)
        {
          if (cancelFlag)
            break;
          columnMetadata.InvalidateBindingValues(ref cancelFlag);
        }
      }
    }

    /// <summary>
    /// Exposes the base enumeration through a normal method, so the iterator below can call it.
    /// </summary>
    private IEnumerable<Pollable> EnumBasePollObjects(bool recursive)
    {
      return base.EnumPollObjects(recursive);
    }

    /// <summary>
    /// Yields the base poll objects first. When recursive is true, it then yields each column's
    /// poll objects in list order.
    /// </summary>
    public override IEnumerable<Pollable> EnumPollObjects(bool recursive)
    {
      foreach (Pollable pollable in EnumBasePollObjects(recursive))
        yield return pollable;

      if (recursive)
      {
        // Because this is an iterator, the lock stays held between yields until the caller
        // finishes or disposes the enumeration.
        using (ReaderWriterLockHelper lockRW = new ReaderWriterLockHelper(_columnMetadatasLock))
        {
          foreach (ColumnMetadata columnMetadata in _columnMetadatas)
          {
            foreach (Pollable pollable in columnMetadata.EnumPollObjects(recursive))
              yield return pollable;
          }
        }
      }
    }

    /// <summary>
    /// Resolves the base metadata, then every column's metadata against the same context.
    /// </summary>
    public override void ResolveCore(ITGDResolveContext context)
    {
      base.ResolveCore(context);

      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        foreach (ColumnMetadata columnMetadata in _columnMetadatas)
        {
          columnMetadata.Resolve(context);
        }
      }
    }

    /// <summary>
    /// Clears the base state, then each column's metadata. The list itself is kept.
    /// </summary>
    internal override void Clear()
    {
      base.Clear();

      using (ReaderWriterLockHelper cheapLock = new ReaderWriterLockHelper(_columnMetadatasLock))
      {
        foreach (ColumnMetadata columnMetadata in _columnMetadatas)
        {
          columnMetadata.Clear();
        }
      }
    }

    #endregion
  }
}
