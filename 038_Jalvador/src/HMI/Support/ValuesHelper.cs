/*
 * Keeps the cells of one data grid column in step with either a stored array of values or live
 * data sources. A column can be fed by one "Values" binding taken from its metadata, which
 * InitBindings expands into one offset source per row, or by per-row bindings added through
 * SetBinding; SetBinding refuses to mix the two. UpdateValues clears cached session IDs and pushes
 * source data into visible rows, or copies the stored array when no source has an active session.
 * Each binding remembers the session ID it last wrote, so a cell is rewritten only when that ID is
 * zero or has changed.
 */
#region namespace references
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.HMI;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
#endregion

namespace Jalvador.HMI.Support
{
  #region IReferenceType related code
  //=======================================================


  //########################################################
  /// <summary>
  /// This enum is used to indicate the type of reference of an address retaining
  /// parser node or an expression node.
  /// </summary>
  public enum ReferenceType
  {
    /// <summary>
    /// The resolved node or expression doesn't reference anything
    /// </summary>
    None,
    /// <summary>
    /// The resolved node or expression references either a TGD page
    /// property or a TGD page variable. To determine exactly which
    /// used property or variable is a reference to, if a case where
    /// both the page property and variable exist for the same name,
    /// must be resolved by parsing of the node by the context where
    /// the node text is used.
    /// </summary>
    PropOrVar,
    /// <summary>
    /// The resolved node or expression references a TGD application
    /// level (a.k.a. global) variable.
    /// </summary>
    GlobalVar,
    /// <summary>
    /// The resolved node or expression references an HMI Client
    /// control.
    /// </summary>
    ControlRef,
  }


  //=======================================================
  #endregion //IReferenceType related code


  internal class ValuesHelper: IDisposable
  {
    public ValuesHelper(TVBDataGridColumnBase column)
    {
      _column= column;
    }


    public object[] GetValues()
    {
      return _values;
    }


    public void SetValues(object[] values)
    {
      _values= values;
      UpdateValues();
    }


    /// <summary>
    /// With an active Values source, the cached IDs are cleared first so the push below rewrites
    /// every visible cell. Otherwise the array is copied up to the shorter of its length and the
    /// row count: 5 values on 3 rows fill rows 0 to 2.
    /// </summary>
    public void UpdateValues()
    {
      TVBDataGrid grid= _column.Grid;
      if(grid == null) return;

      if(_value0Source != null && _value0Source.SessionID != 0)
      {
        bool cancelFlag= false;
        InvalidateBindings(ref cancelFlag);
        BindingsSourceToControl(ref cancelFlag);
        return;
      }

      Object[] values= _values;
      int rowCount= grid.RowCount;

      if(values != null && values.Length > 0)
      {
        for(int k= 0, n= Math.Min(values.Length, rowCount); k < n; k++)
        {
          _column[k]= values[k];
        }
      }
    }


    /// <summary>
    /// The Values binding is disabled and removed from the metadata so this helper alone feeds the
    /// column. A source that is not an MCSource throws.
    /// </summary>
    public void InitBindings(ColumnMetadata metadata, ITGDResolveContext context)
    {
      if(_value0Source == null)
      {
        PropBinding binding= metadata.GetBinding("Values");
        if(binding != null)
        {
          binding.Disabled= true;
          metadata.RemoveBinding(binding);

          _value0Source= binding.Source as MCSource;
          if(_value0Source == null)
          {
            throw new TGDRuntimeException(this, String.Format("Unsupported type of binding for DataGrid columns: {0}", binding.SourceStr));
          }
        }
      }

      // A DF_TRIOSTRING source gets no per-row bindings, so BindingsSourceToControl falls through
      // to splitting its single string across rows.
      if(_value0Source == null || _value0Source.TECPFormat == Jalvador.TECP.DataFormat.DF_TRIOSTRING) return;

      TVBDataGrid grid= _column.Grid;
      if(grid == null) return;

      int rowCount= grid.RowCount;
      if(rowCount == 0) return;

      if(_valueBindings == null)
      {
        _valueBindings= new Dictionary<int, ValueBinding>(Math.Max(4, rowCount));
      }

      // Existing rows keep their bindings, and a grid that has shrunk adds none. With 2 bound rows
      // and 5 rows in the grid, sources are created for rows 2, 3 and 4, each offset by its row
      // index from the Values source.
      if(rowCount < _valueBindings.Count) return;

      for(int k= _valueBindings.Count; k < rowCount; k++)
      {
        MCSource source= MCSource.CreateWithOffset(_value0Source, k, (_value0Source.m_PollData == null)? null: metadata.Page.PollRegistry);
        source.Resolve(context, metadata);

        _valueBindings[k]= new ValueBinding(source);
      }
    }


    public IEnumerable<MCSource> GetBindings()
    {
      Dictionary<int, ValueBinding> valueBindings= _valueBindings;
      if(valueBindings == null) yield break;
      foreach(ValueBinding valueBinding in valueBindings.Values)
      {
        yield return valueBinding.Source;
      }
    }


    /// <summary>
    /// Rejects a column not attached to a grid, a column that already has a Values binding and a
    /// row outside 0 to RowCount-1. A binding already on that row is disposed before it is
    /// replaced.
    /// </summary>
    public void SetBinding(int row, MCSource source)
    {
      TVBDataGrid grid= _column.Grid;
      if(grid == null)
      {
        throw new TGDRuntimeException(null, "Attempted to set binding to cell of a column is not attached to data grid control");
      }

      if(_value0Source != null)
      {
        throw new TGDRuntimeException(grid, "Attempted to set binding to cell of a column that already has Values binding");
      }

      int rowCount= grid.RowCount;
      if(row < 0 || row >= rowCount)
      {
        throw new TGDRuntimeException(grid, "Attempted to set binding to cell for a row index that is that out of range");
      }

      if(_valueBindings == null)
      {
        _valueBindings= new Dictionary<int, ValueBinding>(Math.Max(4, rowCount));
      }

      ValueBinding curBinding;
      if(_valueBindings.TryGetValue(row, out curBinding))
      {
        curBinding.Dispose();
      }

      _valueBindings[row]= new ValueBinding(source);
    }


    /// <summary>
    /// Only a visible column that is in view is updated, and per-row bindings are written only for
    /// rows that still exist and are in view. A true cancelFlag ends the loop early.
    /// </summary>
    public void BindingsSourceToControl(ref bool cancelFlag)
    {
      if(_value0Source == null && _valueBindings == null) return;

      TVBDataGridColumnBase column= _column;
      TVBDataGrid grid= (column == null)? null: column.Grid;
      if(grid == null) return;

      if(! column.Visible) return;
      if(! grid.IsColumnInView(column)) return;

      // Invalidation stays suspended for the whole batch and is resumed in the finally block even
      // on error. Exceptions are logged through ProblemReport instead of being thrown.
      try
      {
        grid.SuspendInvalidate();
        if(_valueBindings != null)
        {
        	foreach(KeyValuePair<int, ValueBinding> kv in _valueBindings)
          {
            if(cancelFlag) break;
            
            int rowNo= kv.Key; 
        	  if(rowNo >= grid.RowCount || ! grid.IsRowInView(rowNo)) continue;
          
            ValueBinding binding= kv.Value;
            binding.SourceToControl(column, rowNo);
          }
          return;
        }

        // Split path: nothing is done while the source still reports the session ID already
        // written. GetValue stores the new ID in _oldValueID.
        if(_oldValueID != 0  &&  _oldValueID == _value0Source.SessionID) return;

        string value= _value0Source.GetValue(out _oldValueID) as string;
        // A null or empty string leaves the cells as they are.
        if(String.IsNullOrEmpty(value)) return;

        if(String.Equals(_oldValue, value)) return;

        int k= 0;
        int offset= 0;
        int rowCount= grid.RowCount;
        string fragment;
        char gridSep= grid.Separator;
        // Each NextSubString call returns the next fragment split on the grid separator and a new
        // offset. A negative offset ends the loop, so rows beyond the last fragment keep their
        // earlier values.
        while(k < rowCount)
        {
          offset= Jalvador.HMI.Support.Utilities.NextSubString(value, offset, -1, gridSep, true, out fragment);
          if(offset < 0) break;

          column[k]= fragment;
          k++;
        }
      }
      catch(Exception x)
      {
        ProblemReport.AddMsgAndLog(grid, x.Message);
      }
      finally
      {
        grid.ResumeInvalidate();
      }
    }


    /// <summary>
    /// Resetting cached IDs to zero forces the next BindingsSourceToControl call to rewrite cells
    /// even if the source session has not changed.
    /// </summary>
    public void InvalidateBindings(ref bool cancelFlag)
    {
      Dictionary<int, ValueBinding> valueBindings= _valueBindings;
      if(valueBindings != null)
      {
        foreach(ValueBinding valueBinding in valueBindings.Values)
        {
          if(cancelFlag) break;
          valueBinding.Invalidate();
        }
        return;
      }

      _oldValueID= 0;
      _oldValue= null;
    }


    /// <summary>
    /// The dictionary is detached before its bindings are disposed, so the other methods see no
    /// bindings while disposal runs. Disposing each binding also disposes its source.
    /// </summary>
    public void Dispose()
    {
      Dictionary<int, ValueBinding> valueBindings= _valueBindings;
      _valueBindings= null;

      if(valueBindings != null)
      {
        foreach(ValueBinding valueBinding in valueBindings.Values)
        {
          valueBinding.Dispose();
        }
        valueBindings.Clear();
      }
    }


    /// <summary>
    /// Pairs one row's source with the session ID last written to that row's cell. Zero means the
    /// cell must be written on the next call.
    /// </summary>
    private class ValueBinding: IDisposable
    {
      public MCSource Source
      {
        get { return _source; }
      }

      public ValueBinding(MCSource source)
      {
        _source= source;
      }

      public void SourceToControl(TVBDataGridColumnBase column, int offset)
      {
        MCSource source= _source;
        if(source != null)
        {
          if(_lastSessionID == 0  ||  _lastSessionID != source.SessionID)
          {
            column[offset]= source.GetValue(out _lastSessionID);
          }
        }
      }

      public void Invalidate()
      {
        _lastSessionID= 0;
      }

      public void Dispose()
      {
        MCSource source= _source;
        _source= null;

        if(source != null)
        {
          source.Dispose();
        }
      }

      private int _lastSessionID;
      private MCSource _source;
    }


    private object _valueBindingsLock= new object();
    private MCSource _value0Source;
    /// <summary>
    /// Keyed by row index.
    /// </summary>
    private Dictionary<int, ValueBinding> _valueBindings;
    /// <summary>
    /// Session ID of the last split Values string; zero means nothing has been written yet.
    /// </summary>
    private int _oldValueID;
    private string _oldValue;
    private TVBDataGridColumnBase _column;
    private Object[] _values;
  }
}
