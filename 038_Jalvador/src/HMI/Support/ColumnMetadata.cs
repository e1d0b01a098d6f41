/*
 * Connects data-grid columns to the metadata and binding system. ColumnMetadata wraps one bound
 * column, links itself back through column.Metadata, parses the column's cell read expression, and
 * hands polling, transfers, invalidation and cleanup to a ValuesBindingsHelper. The helper takes
 * the column's "Values" binding out of normal transfers. For non-DF_TRIOSTRING data it expands
 * that binding into one offset source per effective row; for DF_TRIOSTRING data it keeps the
 * binding whole and splits the string by the grid separator during transfer. When no Values
 * binding exists, per-cell bindings can be set with SetBinding. Transfers skip unchanged session
 * IDs, and invalidation resets them so the next transfer rewrites the cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	
	/// <summary>
	/// Metadata for one bound column; problems and the owner control are taken from the owner
	/// metadata it was created with.
	/// </summary>
	internal class ColumnMetadata : ComponentMetadata
	{
		private ComponentMetadata _ownerMetadata;
		private IDataGridBoundColumn _column;
		private ValuesBindingsHelper _valuesBindings;
		/// <summary>
		/// Registered under the name "0" with initial value -1; EvaluateCellExpressionForRow writes
		/// the row index here, and each call overwrites the last one.
		/// </summary>
		private LocalVariable _0; // local var to mark current row
		/// <summary>
		/// Stays null until the column raises CellReadExpressionChanged; HasCellExpression tests
		/// it.
		/// </summary>
		private IDataPoint _cellExpression;
		
		public IDataGridBoundColumn Column
		{
			get
			{
				return _column;
			}
		}

		public ValuesBindingsHelper ValuesHelper
		{
			get
			{
				return _valuesBindings;
			}			
		}
		
		public override Control OwnerControl
		{
			get
			{
				Control ownerControl;
				// Falls back to Page when there is no owner metadata or the owner has no control.
				if (_ownerMetadata != null)
				{
					ownerControl = _ownerMetadata.OwnerControl;
				}
				else
				{
					ownerControl = null;
				}
				if (ownerControl == null)
				{
					ownerControl = Page;
				}
				return ownerControl;
			}
		}
		
		/// <summary>
		/// ownerContext must not be null because its Page is read in the base call. The "0" local
		/// is added here, so it exists before any cell expression is parsed against this context.
		/// </summary>
		public ColumnMetadata(IDataGridBoundColumn column, ComponentMetadata ownerContext) : base(column, ownerContext.Page)
		{
			_ownerMetadata = ownerContext;
			_column = column;
			TVBDataGridColumnBase columnBase = column as TVBDataGridColumnBase;
			_valuesBindings = new ValuesBindingsHelper(columnBase);
			// for back link
			column.Metadata = this;
			column.CellReadExpressionChanged += OnColumn_CellReadExpressionChanged;
			_0 = AddLocalVariable("0", typeof(int), -1, null);
		}
		
		void OnColumn_CellReadExpressionChanged(object sender, EventArgs e)
		{
			// The expression is parsed with this metadata as its context and registered for
			// resolving. The grid metadata kept in Grid.Tag then recomputes its
			// any-column-has-expression flag and invalidates all rows, so the cells are
			// recomputed.
			_cellExpression = Operation.ParseExpression(_column.CellReadExpression, 0, -1, this, false);
			AddResolvable(_cellExpression);
			if (_column.Grid != null)
			{
				DataGridMetadata gridMetadata = _column.Grid.Tag as DataGridMetadata;
				if (gridMetadata != null)
				{
					gridMetadata.UpdateAnyColumnHasCellExpressionFlag();
					gridMetadata.InvalidateAllRows(false);
				}
			}
		}
		
		public bool HasCellExpression
		{
			get
			{ 
				return _cellExpression != null;
			}
		}
		
		// data is computed in this context (DataGridMetadata) and set in the grid
		// expression is evaluated in its origin (local) context to be able to use metadata.Row
		public object EvaluateCellExpressionForRow(int row)
		{
			// Returns null when no expression is set; otherwise the row is stored in the "0" local
			// and the evaluation reads it from there. The session ID is discarded.
			if (_cellExpression != null)
			{
				_0.SetValue(row);
				int sessionID;
				return _cellExpression.GetValue(out sessionID);
			}
			return null;
		}

		public override void ResolveCore(ITGDResolveContext context)
		{
			// The base resolves first; InitBindings then removes the Values binding from the base
			// set and builds per-row sources from it.
			base.ResolveCore(context);
			if (_valuesBindings != null)
			{
				_valuesBindings.InitBindings(this, context);
			}
		}

		private IEnumerable<Pollable> EnumBasePollObjects(bool recursive)
		{
			return base.EnumPollObjects(recursive);
		}

		public override IEnumerable<Pollable> EnumPollObjects(bool recursive)
		{
			// base has bindings of the column
			foreach (Pollable pollable in EnumBasePollObjects(recursive))
			{
				yield return pollable;
			}
			// all for one column
			ValuesBindingsHelper helper = _valuesBindings;
			if (helper != null)
			{
				foreach (MCSource source in helper.GetBindings())
				{
					yield return source;
				}
			}
		}

		public override void BindingsSourceToControl(ref bool cancelFlag)
		{
			// The base bindings transfer first, then the per-row or separator-split values.
			base.BindingsSourceToControl(ref cancelFlag);
			ValuesBindingsHelper helper = _valuesBindings;
			if (helper != null)
			{
				helper.BindingsSourceToControl(ref cancelFlag);
			}
		}

		public override void InvalidateBindingValues(ref bool cancelFlag)
		{
			base.InvalidateBindingValues(ref cancelFlag);
			InvalidateValuesBindingValues(ref cancelFlag);
		}

		/// <summary>
		/// Public so that only the values bindings can be invalidated, without touching the base
		/// bindings.
		/// </summary>
		public void InvalidateValuesBindingValues(ref bool cancelFlag)
		{
			ValuesBindingsHelper helper = _valuesBindings;
			if (helper != null)
			{
				helper.InvalidateBindings(ref cancelFlag);
			}
		}

		internal override void Clear()
		{
			base.Clear();
			IDisposable disposable = _column as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			// The field is cleared before disposing, so later calls through this metadata see no
			// helper.
			ValuesBindingsHelper helper = _valuesBindings;
			_valuesBindings = null;
			if (helper != null)
			{
				helper.Dispose();
			}
		}

		public override void AddProblem(string message)
		{
			// Problems are reported on the owner metadata rather than on this column.
			_ownerMetadata.AddProblem(message);
		}
	}

	
	internal class ValuesBindingsHelper : IDisposable
	{
		/// <summary>
		/// One per row offset; it remembers the session ID of the last value it wrote, so unchanged
		/// values are not written again.
		/// </summary>
		private class ValueBinding : IDisposable
		{
			private int _lastSessionID;
			private MCSource _source;
			private bool _disabled;

			public MCSource Source
			{
				get
				{
					return _source;
				}
			}
			
			public bool Disabled
			{
				get
				{
					// Also reports disabled once the source is gone, for example after Dispose.
					return _disabled || _source == null;
				}
				set
				{
					_disabled = value;
				}
			}
			
			public ValueBinding(MCSource source)
			{
				_source = source;
			}
			
			public void SourceToControl(TVBDataGridColumnBase column, int offset)
			{
				MCSource source = _source;
				if (!Disabled)
				{
					// Writes when nothing has been written yet or since invalidation (0), or when
					// the source session changed. Example: last 5 and source 5 skips; source 6
					// writes and stores 6 through GetValue.
					if ((_lastSessionID == 0) || (_lastSessionID != source.SessionID))
					{
						column[offset] = source.GetValue(out _lastSessionID);
					}
				}
			}
			
			public void Invalidate()
			{
				// special version of invalidate because we need to force the new value after an update = change to server
				_lastSessionID = 0;
			}
			
			#region IDisposable implementation
			public void Dispose()
			{
				// The source is cleared and the binding disabled before disposal, so a later
				// SourceToControl does nothing.
				MCSource xsrc = _source;
				_source = null;
				_disabled = true;
				if (xsrc != null)
				{
					xsrc.Dispose();
				}
			}
			#endregion
		}

		
		// handler for Values property
		private MCSource _value0Source;
		// handler for Value&n property
		private ValueBinding[] _valueBindings;
		/// <summary>
		/// Session ID read in separator mode; 0 forces the next read.
		/// </summary>
		private int _oldValueID;
		private string _oldValue;
		private TVBDataGridColumnBase _column;
		
		public ValuesBindingsHelper(TVBDataGridColumnBase column)
		{
			_column = column;
		}
		
		// called when Separator has been already changed and we need to reevaluate the text
		public void UpdateValues()
		{
			TVBDataGrid grid = _column.Grid;
			if (grid != null)
			{
				// Only a Values source that has already received data (session ID not 0) is
				// invalidated and transferred again, with its own cancel flag.
				if (_value0Source != null)
				{
					if (_value0Source.SessionID != 0)
					{
						bool cancel = false;
						InvalidateBindings(ref cancel); // particular, not general
						BindingsSourceToControl(ref cancel); // particular, not general
					}
				}
			}
		}
		
		public void InitBindings(ColumnMetadata metadata, ITGDResolveContext context)
		{
			// init value0Source
			if (_value0Source == null)
			{
				// Runs on every resolve, but the Values binding is extracted only once; later
				// calls only resize the per-row array and re-enable its entries.
				PropBinding binding = metadata.GetBinding("Values");
				if (binding != null)
				{
					binding.Disabled = true; // binding object is used as data holder only
					metadata.RemoveBinding(binding); // the binding is not used for transfers
					_value0Source = binding.Source as MCSource;
					if (_value0Source == null)
					{
						throw new TGDRuntimeException(this,
						                              string.Format("Unsupported type of binding for DataGrid columns: {0}",
						                                            binding.SourceStr));
					}
				}
			}
			// init _valueBindings from Value&n; string sources are split by the separator during transfer
			if (_value0Source == null || _value0Source.TECPFormat == DataFormat.DF_TRIOSTRING)
			{
				return;
			}
			TVBDataGrid grid = _column.Grid;
			if (grid == null)
			{
				return;
			}
			// Example: EffectiveRowCount 3 with an array of length 4 gives offsets 0–2 enabled
			// sources (created with that offset, or reused if already there). Offset 3, if filled
			// by an earlier larger count, is disabled but kept.
			int effRowCount = grid.EffectiveRowCount;
			// try create ValueBinding objects from the value0Source binding
			ValueBinding[] valueBindings = CreateValueBindingsArray(effRowCount);
			if (valueBindings != null)
			{
				// init the bindings from value0Source by setting offsets
				for (int offset = 0; offset < effRowCount; offset++)
				{
					if (valueBindings[offset] == null)
					{
						// The poll registry is passed only when the Values source has poll data.
						MCSource source = MCSource.CreateWithOffset(_value0Source, offset, _value0Source.m_PollData == null ? null : metadata.Page.PollRegistry);
						source.Resolve(context, metadata);
						valueBindings[offset] = new ValueBinding(source);
					}
					valueBindings[offset].Disabled = false;
				}
				for (int offset = effRowCount; offset < valueBindings.Length; offset++)
				{
					ValueBinding vb = valueBindings[offset];
					if (vb != null)
					{
						vb.Disabled = true;
					}
				}
			}
		}

		private ValueBinding[] CreateValueBindingsArray(int effRowCount)
		{
			// Grows the array but never shrinks it, with a minimum length of 4, and copies entries
			// to the same index. Example: length 4 and count 6 gives length 6 with 0–3 copied.
			// Returns null if the count is 0 or less and no array exists yet.
			if (effRowCount > 0)
			{
				if (_valueBindings == null)
				{
					_valueBindings = new ValueBinding[Math.Max(4, effRowCount)];
				}
				else
				{
					ValueBinding[] arr = _valueBindings;
					ValueBinding[] arrNew;
					if (arr.Length < effRowCount)
					{
						arrNew = new ValueBinding[Math.Max(4, effRowCount)];
						Array.Copy(arr, arrNew, arr.Length);
						_valueBindings = arrNew;
					}
				}
			}
			return _valueBindings;
		}

		public IEnumerable<MCSource> GetBindings()
		{
			ValueBinding[] arr = _valueBindings;
			if (arr != null)
			{
				foreach (ValueBinding vb in arr)
				{
					if (vb != null)
					{
						yield return vb.Source;
					}
				}
			}
		}
		
		public void SetBinding(int row, MCSource source)
		{
			TVBDataGrid grid = _column.Grid;
			// no grid
			if (grid == null)
			{
				throw new TGDRuntimeException(null, "Attempted to set binding to cell of a column is not attached to data grid control");
			}
			// already binding setted by another ways
			if (_value0Source != null)
			{
				throw new TGDRuntimeException(grid, "Attempted to set binding to cell of a column that already has Values binding");
			}
			// invalid row
			if (row < 0)
			{
				throw new TGDRuntimeException(grid, "Attempted to set binding to cell for a invalid row index");
			}
			// A row beyond the current rows grows the array. Example: row 9 with 3 rows gives a
			// count of 10 and an array of length 10.
			int effRowCount = Math.Max(grid.EffectiveRowCount, row + 1);
			ValueBinding[] valueBindings = CreateValueBindingsArray(effRowCount);
			if (valueBindings != null)
			{
				// The replaced binding is disposed, which disposes its source.
				ValueBinding old = valueBindings[row];
				if (old != null)
				{
					// dispose old
					old.Disabled = true;
					old.Dispose();
				}
				// set new
				ValueBinding vb = valueBindings[row] = new ValueBinding(source);
				vb.Disabled = false;
			}
		}

		public void BindingsSourceToControl(ref bool cancelFlag)
		{
			ValueBinding[] vbs = _valueBindings;
			// Nothing is transferred without a grid, for a hidden column, or for a column scrolled
			// out of view.
			if (_value0Source == null && vbs == null)
			{
				return;
			}
			TVBDataGridColumnBase column = _column;
			TVBDataGrid grid = column == null ? null : column.Grid;
			if (grid == null)
			{
				return;
			}
			if (!column.Visible)
			{
				return;
			}
			// limit the binding transfers only for visible columns
			if (!grid.IsColumnInView(column))
			{
				return;
			}
			try
			{
				grid.SuspendInvalidate();
				// Per-row mode loops up to min(EffectiveRowCount, array length), skips rows out of
				// view, and checks cancelFlag before each row.
				if (vbs != null)
				{
					// process only visible rows in v_bindings
					for (int offset = 0, ed = Math.Min(grid.EffectiveRowCount, vbs.Length); offset < ed; offset++)
					{
						if (cancelFlag)
						{
							break;
						}
						ValueBinding vb = vbs[offset];
						if ((vb != null) && grid.IsRowInView(offset))
						{
							vb.SourceToControl(column, offset);
						}
					}
				}
				else
				{
					if ((_oldValueID != 0) && (_oldValueID == _value0Source.SessionID))
					{
						// cannot accept offset 0 that has been received frequently before sessionID was updated
						return;
					}
					// GetValue updates _oldValueID; a null or empty string leaves the cells as
					// they are.
					string value = _value0Source.GetValue(out _oldValueID) as string;
					if (string.IsNullOrEmpty(value))
					{
						return;
					}
					if (string.Equals(_oldValue, value))
					{
						return;
					}
					// separator support
					int visColumn = 0;
					int xindex = 0;
					for (int ed = grid.EffectiveRowCount; visColumn < ed; visColumn++)
					{
						string xss;
						xindex = Utilities.NextSubString(value, xindex, -1, grid.Separator, true, out xss);
						if (xindex < 0)
						{
							break;
						}
						if (grid.IsRowInView(visColumn))
						{
							column[visColumn] = xss;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are reported against the grid instead of being rethrown; finally
				// always pairs SuspendInvalidate with ResumeInvalidate.
				ProblemReport.AddMsgAndLog(grid, e.Message);
			}
			finally
			{
				grid.ResumeInvalidate();
			}
		}

		public void InvalidateBindings(ref bool cancelFlag)
		{
			// Per-row mode resets each binding and stops on cancelFlag; separator mode clears the
			// remembered session and string so the next transfer rewrites.
			ValueBinding[] vbs = _valueBindings;
			if (vbs != null)
			{
				foreach (ValueBinding vb in vbs)
				{
					if (cancelFlag)
					{
						return;
					}
					if (vb != null)
					{
						vb.Invalidate();
					}
				}
			}
			else
			{
				_oldValueID = 0;
				_oldValue = null;
			}
		}

		public void Dispose()
		{
			// The field is cleared first, then every row binding and its source is disposed.
			ValueBinding[] vbs = _valueBindings;
			_valueBindings = null;
			if (vbs != null)
			{
				foreach (ValueBinding vb in vbs)
				{
					if (vb != null)
					{
						vb.Dispose();
					}
				}
			}
		}
	}

	/// <summary>
	/// Bound column variants only store the back-link that ColumnMetadata's constructor sets
	/// through the explicit interface property.
	/// </summary>
	[TGTExported]
	public class TVBDataGridColumnImageWithLabelBound : TVBDataGridColumnImageWithLabel, IDataGridBoundColumn
	{
		ColumnMetadata IDataGridBoundColumn.Metadata {get; set;}
	}

	[TGTExported]
	public class TVBDataGridColumnTextBound : TVBDataGridColumnText, IDataGridBoundColumn
	{
		ColumnMetadata IDataGridBoundColumn.Metadata { get; set; }
	}

	[TGTExported]
	public class TVBDataGridColumnProgressBarBound : TVBDataGridColumnProgressBar, IDataGridBoundColumn
	{
		ColumnMetadata IDataGridBoundColumn.Metadata { get; set; }
	}
}
