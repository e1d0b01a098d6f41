/*
 * Provides the shared base for view models that map ValueSetBase collections onto the __dgAlarms
 * grid of an AlarmsItemEditor. Subclasses supply the add, delete, drag, reorder and filter
 * behaviour. This base builds read-only value-set columns, keeps the grid's columns in step with a
 * model list, and walks the rows to focus the next value that reports errors. Column and row
 * insert state are exposed as two separate InsertInfo instances for command binding.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;



using System.Linq;

using Jalvador.SharedLibrary.DataGridTools;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport.Views.ViewModels
{
    public abstract class Base_VM
    {
        protected AlarmsItemEditor _editor;

        public InsertInfo ColumnInsertInfo { get; } = new InsertInfo();
        public InsertInfo RowInsertInfo { get; } = new InsertInfo();

        public Base_VM(AlarmsItemEditor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Builds a read-only column with no editing template, and uses the value set itself as the
        /// header content. Only a mandatory value set passes its name's raw value to
        /// DataTemplateForCell; every other value set passes null.
        /// </summary>
        protected virtual DataGridValueSetColumn CreateDataGridAlarmColumn(ValueSetBase valueSet)
        {
            if(valueSet == null)
            {
                throw new ArgumentNullException(nameof(valueSet));
            }

            var dgc = new DataGridValueSetColumn(valueSet)
            {
                CellEditingTemplate = null, IsReadOnly = true, HeaderStyle = _editor.TryFindResource("sColumnHeader") as Style,
                CellTemplate = ValueSetBase.DataTemplateForCell(valueSet.IsMandatory ? valueSet.Name.RawValue : null), HeaderTemplate = _editor.TryFindResource("dtAlarmName") as DataTemplate, Header = valueSet,
            };

            return dgc;
        }

        public abstract bool CanAddRow(object uiSender);
        public abstract bool CanAddColumn(object uiSender);

        public abstract void AddNewDataGridColumn(int index, bool isAttribute);

        public abstract ValueSetBase AddNewDataGridRow(int index, bool isAttribute, bool insertCopy);

        public abstract void DeleteDataGridRow(ValueSetBase data);

        public abstract void DeleteDataGridColumn(ValueSetBase data);

        /// <summary>
        /// Compares each value-set column's ValueSet to data by reference and returns the first
        /// match, or -1 when no column holds it.
        /// </summary>
        protected int GetColumnIndexOf(ValueSetBase data)
        {
            var index = -1;

            for(int i = 0; i < _editor.__dgAlarms.Columns.Count; i++)
            {
                var dgc = _editor.__dgAlarms.Columns[i] as DataGridValueSetColumn;

                if(dgc != null && dgc.ValueSet == data)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the first index at or after startFrom where match holds, or -1. For example,
        /// with the list [a, b, a], match x == a and startFrom 1, the result is 2.
        /// </summary>
        public static int IndexOf<T>(IList<T> collection, Func<T, bool> match, int startFrom = 0)
        {
            var count = collection.Count;
            for(int i = startFrom, j = count; i < j; ++i)
            {
                if(match(collection[i])) return i;
            }
            return -1;
        }

        /// <summary>
        /// Only the position is checked: any non-negative index is accepted, whatever the other
        /// arguments hold.
        /// </summary>
        protected static bool CanInsertDataField(int atIndex, bool mandatoryField, IList<ValueSetBase> list)
        {
            return atIndex >= 0;
        }

        /// <summary>
        /// Reorders the grid so that value-set columns follow the name column in collection order.
        /// oldColumns is a snapshot taken before any change. Each column that is reused is nulled
        /// in the snapshot, and the value-set columns still left in it after the loop are removed
        /// from the grid.
        /// </summary>
        protected void SyncColumns(IList<ValueSetBase> collection)
        {
            var uiCollection = _editor.__dgAlarms.Columns;
            var oldColumns = uiCollection.ToArray();

            // With no DataGridNameColumn, IndexOf gives -1, and the increment makes slot 0 the
            // first value-set slot.
            var firstColumn = IndexOf(oldColumns, x => x is DataGridNameColumn);
            firstColumn++; // after name field

            for(int i = 0; i < collection.Count; i++)
            {
                var uiIdx = firstColumn + i;
                var item = collection[i];

                // An empty slot, or a slot holding a column that is not a value-set column, gets a
                // new column inserted in front of it.
                var current = uiCollection.Count > uiIdx ? uiCollection[uiIdx] as DataGridValueSetColumn : null;
                if(current == null)
                {
                    var c = CreateDataGridAlarmColumn(item);
                    uiCollection.Insert(uiIdx, c);
                }
                else if(current.ValueSet != item)
                {
                    // The search starts at uiIdx because the slots before it are already settled
                    // for earlier items.
                    var existingIdx = IndexOf(uiCollection, x =>
                    {
                        var _dgx = x as DataGridValueSetColumn;
                        return (_dgx != null && _dgx.ValueSet == item);
                    }, uiIdx);

                    if(existingIdx < 0)
                    {
                        var tmpCol = CreateDataGridAlarmColumn(item);
                        uiCollection.Insert(uiIdx, tmpCol);
                    }
                    else
                    {
                        // The found column is marked as consumed in the snapshot so that the
                        // removal pass keeps it. It is then moved into the current slot.
                        var oldIdx = Array.IndexOf(oldColumns, uiCollection[existingIdx]);
                        if(oldIdx >= 0) oldColumns[oldIdx] = null; // consume this column
                        uiCollection.Move(existingIdx, uiIdx);
                    }

                }
                else  // that column was consumed so doest not need removal
                {
                    oldColumns[Array.IndexOf(oldColumns, current)] = null; // important - it may be a renamed column but the valueset instance is the same
                }

            }

            // Only value-set columns are removed here; other column types, such as the name
            // column, stay in the grid.
            for(int i = 0; i < oldColumns.Length; i++)
            {
                var dgc = oldColumns[i] as DataGridValueSetColumn;
                if(dgc != null) uiCollection.Remove(dgc);
            }


            // Resets the display order to the collection order after the inserts, moves and
            // removals.
            for(int i = 0; i < uiCollection.Count; i++) // just in case
            {
                uiCollection[i].DisplayIndex = i;
            }
        }

        internal abstract void Activate();
        internal abstract void Deactivate();

        internal abstract void FillInsertColumnFilter(InsertColumnControlBar.IFilterCheckArgs e);
        internal abstract void FillInsertRowFilter(InsertRowControlBar.IFilterCheckArgs e);

        internal abstract void ColumnReordering(object sender, DataGridColumnReorderingEventArgs e);
        internal abstract void ColumnReordered(DataGrid sender, DataGridColumnEventArgs e);

        internal abstract void AlarmRows_Drop(object sender, DragEventArgs e);

        internal abstract ValueSetBase GetRowData(int index);

        /// <summary>
        /// Starts from the current cell, or from the first grid item when there is no current row.
        /// It looks for an erroneous value after the current cell's value in that row. If none is
        /// found, it walks the row's container collection cyclically until it returns to the
        /// starting row. The matching column is then made current, and the text box inside its cell
        /// is focused.
        /// </summary>
        internal virtual void FocusNextErrorCell()
        {
            var currCell = _editor.__dgAlarms.CurrentCell;

            var row = currCell.Item as ValueSetBase;
            if(row == null && _editor.__dgAlarms.Items.Count > 0) row = _editor.__dgAlarms.Items[0] as ValueSetBase;

            if(row?.ContainerCollection != null)
            {
                var rIdx = row.ContainerCollection.IndexOf(row);
                var startFrom = row;

                var fcell = currCell.Column?.GetCellContent(row);
                var nval = default(IRawValue);

                // A cell's content is either a ContentPresenter that carries the value as Content,
                // or an element whose DataContext is the value.
                var cp = fcell as ContentPresenter;
                if(cp != null)
                {
                    nval = cp.Content as IRawValue;
                }
                else
                {
                    nval = fcell?.DataContext as IRawValue;
                }

                nval = NextValueWithError(nval, row);

                if(nval == null)
                {
                    do
                    {
                        // For example, with three rows and the start at index 2, tindex becomes 3
                        // and wraps to 0. When the walk reaches the start row again, that row is
                        // scanned from its name, which catches errors that lie before the current
                        // cell.
                        var tindex = startFrom.ContainerCollection.IndexOf(startFrom) + 1;
                        if(tindex >= startFrom.ContainerCollection.Count) tindex = 0;
                        startFrom = startFrom.ContainerCollection[tindex];
                        nval = NextValueWithError(null, startFrom);

                    } while(nval == null && startFrom != row);
                }


                if(nval != null)
                {
                    for(int i = 0; i < _editor.__dgAlarms.Columns.Count; i++)
                    {
                        var found = false;
                        var dgc = _editor.__dgAlarms.Columns[i] as DataGridValueSetColumn;
                        if(dgc != null)
                        {
                            var dv = nval as DataValue;
                            // A value belongs to a column when the column's value set is either
                            // the value's data field or its alarm.
                            if(dgc.ValueSet == dv.DataField || dgc.ValueSet == dv.Alarm)
                            {
                                found = true;
                            }
                        }
                        else if(_editor.__dgAlarms.Columns[i] is DataGridNameColumn && nval is NameValue)
                        {
                            found = true;
                        }

                        if(found)
                        {
                            var dc = _editor.__dgAlarms.Columns[i];
                            _editor.__dgAlarms.Focus();
                            _editor.__dgAlarms.ScrollIntoView(startFrom, dc);

                            var mode = _editor.__dgAlarms.SelectionUnit;

                            _editor.__dgAlarms.CurrentCell = new DataGridCellInfo(startFrom, dc);
                            _editor.__dgAlarms.SelectedItem = startFrom;

                            // Runs at ContextIdle, after pending layout and rendering work, so
                            // that the cell content produced by the scroll and the current-cell
                            // change exists when it is searched.
                            _editor.__dgAlarms.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var cellContent = dc.GetCellContent(startFrom) as DependencyObject;
                                var vc = UIExtensions.FindVisualChild(cellContent, (obj, idx, usrData) =>
                                    {
                                        return obj is TextBoxBase ? UIExtensions.TraverseTree.Match : UIExtensions.TraverseTree.Skip;
                                    }, null);

                                var fe = vc as FrameworkElement;
                                if(fe != null)
                                {
                                    fe.Focus();
                                    Keyboard.Focus(fe); // framework elemen worked
                                }

                            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the first value with errors after prev in container, or null when there is none.
        /// When prev is null, the name is checked first, then the values from index 0. Otherwise
        /// the scan resumes one past prev's index: a prev at index 2 resumes at 3.
        /// </summary>
        internal IRawValue NextValueWithError(IRawValue prev, ValueSetBase container)
        {
            IRawValue ret = null;
            var start = 0;
            if(prev != null)
            {
                start = container.IndexOf(x => x == prev);
                start++;
            }
            else
            {
                if(container.Name.HasErrors) return container.Name;
            }

            if(start >= 0)
            {
                for(int i = start; i < container.ValueCount; i++)
                {
                    if(container.ValueAt(i).HasErrors)
                    {
                        ret = container.ValueAt(i);
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
