/*
 * Shows alarms as rows and data fields as columns of the editor's data grid, and turns grid
 * gestures into calls on the editor item's alarms data. Activate builds the fixed columns, then
 * the data field columns and a trailing add column. It also binds the alarms collection and
 * subscribes to data field changes so the columns resync. Deactivate undoes that binding and
 * subscription. The insert filters compute positions for the insert control bars. Column drags
 * keep their start display index in a field shared between the Reordering and Reordered handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport.Undo;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.DataGridTools;
using static Jalvador.SharedLibrary.DataGridTools.InsertColumnControlBar;
using static Jalvador.SharedLibrary.DataGridTools.InsertItemControlBar;
using static Jalvador.SharedLibrary.DataGridTools.InsertRowControlBar;
using WpfMessageBox = Jalvador.SharedLibrary.MPMessageBox;

namespace Jalvador.PlugIns.AlarmSupport.Views.ViewModels
{
    /// <summary>
    /// ViewModel für die DataGrid-Ansicht der Alarme
    /// </summary>
    internal class VM_HorizontalAlarm : Base_VM
    {
        #region fields

        private AlarmsItemData _data;
        /// <summary>
        /// -1 means no column drag is in progress. It is set in ColumnReordering and reset at the
        /// end of ColumnReordered.
        /// </summary>
        private int _dragColumnDisplayIndex = -1;

        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor. Erstellt ein neues Datenmodell für die DataGrid-Ansicht.
        /// </summary>
        /// <param name="editor">Der dazugehörige Editor</param>
        public VM_HorizontalAlarm(AlarmsItemEditor editor) : base(editor) { }

        #endregion constructors

        #region methods

        protected override DataGridValueSetColumn CreateDataGridAlarmColumn(ValueSetBase data)
        {
            var column = base.CreateDataGridAlarmColumn(data);
            // TryFindResource with an as cast yields null if the key is missing or is not a Style,
            // leaving the column without a cell style.
            column.CellStyle = _editor.TryFindResource("sVAlarmDataCellStyle") as System.Windows.Style;
            return column;
        }

        /// <summary>
        /// Erstellt ein neues DataGrid- Attribut für spezifizierte Alarme und ändert entsprechend die Command-Attribute in der Datenbank ab
        /// </summary>
        /// <param name="index">Der Index wo der Attribut hingefügt wird.</param>
        /// <param name="isAttribute">TRUE wenn ein Attribut erstellt wird, FALSE wenn eine Alarmdatenspalte reingefügt wird.</param>
        public override void AddNewDataGridColumn(int index, bool isAttribute)
        {
            var columnType = isAttribute ? typeof(MandatoryAlarmDataField) : typeof(CustomAlarmDataField);

            var alarmsData = _editor.Item.Data;
            var actIndex = index;
            // A negative index appends. With 5 data fields, -1 becomes 5.
            if (actIndex < 0)
            {
                actIndex = alarmsData.DataFields.Count;
            }
            var uniqueName = alarmsData.CreateUniqueName(columnType);
            var createdData = alarmsData.CreateData(uniqueName, actIndex, columnType);
            // Puts the new column's name into edit mode so it can be typed immediately.
            createdData.Name.IsEditing = true;
        }

        /// <summary>
        /// Löscht eine DataGrid-Alarmspalte und ändert entsprechend die Command-Attribute in der Datenbank ab
        /// </summary>
        /// <param name="data">sAttribute oder CommandZeile</param>
        public override void DeleteDataGridColumn(ValueSetBase data)
        {
            // Position and collection are read from the value set itself, so it must still be
            // attached.
            _editor.Item.Data.RemoveData(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
        }

        public override bool CanAddRow(object uiSender)
        {
            // Refuses once 1024 or more alarms exist and tells the user why. The same number feeds
            // the message.
            if (_editor.Item.Data.Alarms.Count >= 1024)
            {
                WpfMessageBox.Show(WpfMessageBox.Outlook.Information, uiSender,
                            Jalvador.SharedLibrary.Properties.Localizable.StrInformation,
                            String.Format(Properties.Localizable.StrMaximumAlarmCountOf_0_Reached, 1024), true);
                return false;
            }
            return true;
        }
        public override bool CanAddColumn(object uiSender)
        {
            // Same guard for data fields, capped at 64.
            if (_editor.Item.Data.DataFields.Count >= 64)
            {
                WpfMessageBox.Show(WpfMessageBox.Outlook.Information, uiSender,
                            Jalvador.SharedLibrary.Properties.Localizable.StrInformation,
                            String.Format(Properties.Localizable.StrMaximumAlarmDataFieldsOf_0_Reached, 64), true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Erstellt eine neue DataGrid-Alarmzeile und ändert entsprechend die Command-Attribute in der Datenbank ab.
        /// </summary>
        /// <param name="index">Der Index wo der Alarm hingefügt wird.</param>
        /// <returns>Die erstelle DataGrid-Alarmszeile</returns>
        public override ValueSetBase AddNewDataGridRow(int index, bool isAttribute, bool insertCopy)
        {
            var alarmType = typeof(Alarm);
            var alarmsData = _editor.Item.Data;
            var actIndex = index;
            if (actIndex < 0)
            {
                // A negative index appends after the last alarm.
                actIndex = alarmsData.Alarms.Count;
            }
            var uniqueName = alarmsData.CreateUniqueName(alarmType);
            ValueSetBase createdData = null;

            var startedNewGroup = false;
            try
            {
                // A group is opened only while the stack is collecting. The returned flag decides
                // whether the finally block closes it, so creation and the optional copy undo
                // together as one step.
                if (alarmsData.UndoStack.IsCollecting)
                {
                    startedNewGroup = alarmsData.UndoStack.OpenGroup(Properties.Localizable.StrCreateNewAlarm);
                }

                createdData = alarmsData.CreateData(uniqueName, actIndex, alarmType);

                if (insertCopy)
                {
                    // Copy the neighbors value
                    var neighborIndex = actIndex > 0 ? actIndex - 1 : (alarmsData.Alarms.Count > 0) ? actIndex + 1 : -1;
                    if (neighborIndex >= 0)
                    {
                        // A source that is not an Alarm becomes null through as, and CloneValues
                        // then throws ArgumentNullException.
                        CloneValues((Alarm)createdData, alarmsData.Alarms[neighborIndex] as Alarm);
                    }
                }
            }
            finally
            {
                if (startedNewGroup)
                {
                    alarmsData.UndoStack.CloseGroup();
                }
            }
            return createdData;
        }

        private void CloneValues(Alarm a, Alarm copyFrom)
        {
            if (a == null) throw new System.ArgumentNullException("a");
            if (copyFrom == null) throw new System.ArgumentNullException("copyFrom");
            // Values are paired by position i, so both alarms need the same data field layout.
            // Fields whose raw name is "@code" or "@title" keep the values given at creation.
            for (int i = 0; i < a.ValueCount; i++)
            {
                var destV = a.ValueAt(i);
                if (!(destV.DataField.Name.RawValue == "@code") &&
                    !(destV.DataField.Name.RawValue == "@title"))
                {
                    var sourceV = copyFrom.ValueAt(i);
                    destV.RawValue = sourceV.RawValue;
                }
            }
        }

        /// <summary>
        /// Löscht eine DataGrid-Alarmzeile und ändert entsprechend die Command-Attribute in der Datenbank ab.
        /// </summary>
        /// <param name="data">Alarmzeile</param>
        public override void DeleteDataGridRow(ValueSetBase data)
        {
            // Like column deletion, this needs the row to still be attached to its container
            // collection.
            _editor.Item.Data.RemoveData(data, data.ContainerCollection.IndexOf(data), data.ContainerCollection);
        }

        private void SetDGViewSource(System.Collections.IEnumerable collection)
        {
            // Passing null unbinds the grid's items.
            _editor.__dgAlarms.ItemsSource = collection;
        }

        #endregion methods

        #region Base_VM Members

        #region innerMethods

        internal override void Activate()
        {
            // Unbinding and clearing first lets Activate run again and rebuild the grid from an
            // empty column set.
            SetDGViewSource(null);
            _editor.__dgAlarms.Columns.Clear();
            _editor.__dgAlarms.RowStyle = _editor.Resources["sVAlarmRowStyle"] as System.Windows.Style;

            // InsertRow/Delete Attribut Column
            var columnDeleteAddRow = _editor.TryFindResource("columnDeleteAddRow") as DataGridTemplateColumn;
            _editor.__dgAlarms.Columns.Add(columnDeleteAddRow);

            // Reorder-Attribut-/CommandRows Column
            var reorderColumn = _editor.TryFindResource("columnReorderRow") as DataGridTemplateColumn;
            _editor.__dgAlarms.Columns.Add(reorderColumn);

            // Name-Column
            var nameColumn = _editor.TryFindResource("columnAlarmName") as DataGridNameColumn;
            // Fixed columns are added before SyncColumns so the data field columns follow them.
            // The add column is appended after, which ColumnReordered relies on when it treats the
            // last display index as the add column's slot.
            _editor.__dgAlarms.Columns.Add(nameColumn);

            _data = _editor.Item.Data;

            SyncColumns(_data.DataFields);
            // The name column header takes the AlarmNames name object.
            nameColumn.Header = _data.AlarmNames.Name;

            // column: add
            var addColumn = new DataGridLastColumn(_editor) { CellTemplate = null, CanUserReorder = false, HeaderTemplate = _editor.TryFindResource("dtColumn_AddNew_Header") as DataTemplate };
            _editor.__dgAlarms.Columns.Add(addColumn);

            SetDGViewSource(_data.Alarms);

            // Removing before adding keeps a repeated Activate from subscribing twice.
            _data.DataFields.CollectionChanged -= OnDataFieldsCollectionChanged;
            _data.DataFields.CollectionChanged += OnDataFieldsCollectionChanged;

            // A default DataGridCellInfo clears the current cell.
            _editor.__dgAlarms.CurrentCell = new DataGridCellInfo();
        }

        internal override void Deactivate()
        {
            // Does nothing unless Activate has set _data, so calling it twice is harmless.
            if (_data != null)
            {
                SetDGViewSource(null);
                _editor.__dgAlarms.Columns.Clear();
                if (_data != null)
                {
                    _data.DataFields.CollectionChanged -= OnDataFieldsCollectionChanged;
                }
                _data = null;
            }
        }

        private void OnDataFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the data fields resyncs the whole column set from the editor's current
            // data.
            var data = _editor.Item.Data;
            SyncColumns(data.DataFields);
        }

        internal override void FillInsertColumnFilter(Jalvador.SharedLibrary.DataGridTools.InsertColumnControlBar.IFilterCheckArgs e)
        {
            bool canInsert = false;
            int insertPos = -1;

            // Rejected by default. Only a Near or Far area on a splitter over a value set column
            // with a non-negative field index clears it.
            e.Reject = true;
            if (e.ActiveArea != Area.Mid && e.ColumnSplitter >= 0)
            {
                //  Was separated between two datafields, determin datfield index this way:
                var referenceColumn = e.Column.Column as DataGridValueSetColumn;
                if (referenceColumn != null)
                {
                    var index = referenceColumn.ValueSet.GetIndex();
                    if (index >= 0)
                    {
                        switch (e.ActiveArea)
                        {
                            // Both sides insert at the reference field's index. Near or Far of
                            // field 2 both give insertPos 2.
                            case Area.Near:
                            case Area.Far:
                                canInsert = true;
                                insertPos = index;
                                e.Reject = false;
                                break;
                        }
                    }
                }
            }
            ColumnInsertInfo.CanInsert = (insertPos >= 0) && canInsert;
            ColumnInsertInfo.InsertPos = insertPos;
        }

        internal override void FillInsertRowFilter(Jalvador.SharedLibrary.DataGridTools.InsertRowControlBar.IFilterCheckArgs e)
        {
            bool canInsert = false;
            int insertPos = -1;

            e.Reject = true;
            // Near inserts at the row's index. Far inserts after it only when the row isn't last.
            // With 5 rows, Far on row 2 gives 3, and Far on row 4 is rejected.
            if (e.ActiveArea != Area.Mid && e.RowSplitter >= 0)
            {
                // Was separated between two datafields, determin datfield index this way:
                var item = e.Row.Item as ValueSetBase;
                if (item != null)
                {
                    var index = item.GetIndex();
                    switch (e.ActiveArea)
                    {
                        case Area.Near:
                            canInsert = true;
                            insertPos = index;
                            e.Reject = false;
                            break;
                        case Area.Far:
                            if (index < (item.ContainerCollection.Count - 1))
                            {
                                canInsert = true;
                                insertPos = index + 1;
                                e.Reject = false;
                            }
                            break;
                    }
                }
            }
            RowInsertInfo.CanInsert = (insertPos >= 0) && canInsert;
            RowInsertInfo.InsertPos = insertPos;
            // Records whether Ctrl is held while the insert position is chosen.
            RowInsertInfo.InsertCopy = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }

        internal override void ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            // Only value set columns may be dragged, and their start display index is kept. Any
            // other column cancels the drag.
            var column = e.Column as DataGridValueSetColumn;
            if (column != null && column.ValueSet != null)
            {
                _dragColumnDisplayIndex = e.Column.DisplayIndex;
                return;
            }
            _dragColumnDisplayIndex = -1;
            e.Cancel = true;
        }

        internal override void ColumnReordered(DataGrid sender, DataGridColumnEventArgs e)
        {
            var column = e.Column as DataGridValueSetColumn;
            if (column != null && column.ValueSet != null && _dragColumnDisplayIndex >= 0)
            {
                // A column dropped into the last display position, the add column's slot, is put
                // back.
                if (column.DisplayIndex == sender.Columns.Count - 1)
                {
                    // move back
                    column.DisplayIndex = _dragColumnDisplayIndex;
                }
                else
                {
                    var alarmsData = _editor.Item.Data;
                    var newDisplayIndex = e.Column.DisplayIndex;
                    var newIndex = column.ValueSet.GetIndex();
                    // Shifts the field index by the display offset. Field index 1 dragged from
                    // display 4 to 6 gives 3.
                    var zwIndex = newIndex + (newDisplayIndex - _dragColumnDisplayIndex);
                    // Targets outside 0 to Count inclusive are ignored.
                    if (zwIndex >= 0 && zwIndex <= alarmsData.DataFields.Count)
                    {
                        // When moving right, the check is made one position further. The mandatory
                        // flag lets CanInsertDataField reject the spot, in which case the column
                        // display is restored.
                        if (CanInsertDataField(zwIndex > newIndex ? (zwIndex + 1) : zwIndex, column.ValueSet.IsMandatory, alarmsData.DataFields))
                        {
                            alarmsData.MoveAlarm(newIndex, zwIndex);
                        }
                        else
                        {
                            // move back
                            column.DisplayIndex = _dragColumnDisplayIndex;
                        }
                    }
                }
            }
            // Cleared on every path so the next drag starts fresh.
            _dragColumnDisplayIndex = -1;
        }

        internal override void AlarmRows_Drop(object sender, DragEventArgs e)
        {
            var alarmsData = _editor.Item.Data;
            // DoDrop works out the old and new row positions, and the callback passes them on to
            // MoveIngredient.
            DragAndMoveManager<ValueSetBase>.DoDrop(e, alarmsData.Alarms, (collection, oldIndex, newIndex) =>
            {
                alarmsData.MoveIngredient(oldIndex, newIndex);
            });
        }

        internal override void FocusNextErrorCell()
        {
            base.FocusNextErrorCell();
        }

        internal override ValueSetBase GetRowData(int index)
        {
            // Reads the editor's current data rather than _data, so it also works before Activate.
            return _editor.Item.Data.Alarms[index];
        }

        #endregion innerMethods

        #endregion Base_VM Members
    }
}
