/*
 * Keeps a data grid's view models in step with the bit field data types in
 * GlobalDataManager.Types, and defines the grid's columns for them. ReloadData fills
 * _dataViewModel from Types, and AddedNewDataType inserts one new entry at its matching position.
 * DoAddDataType creates a uniquely named bit field and selects it. CreateColumns places the bit
 * and name columns ahead of the base class columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Concrete data model representing a data grid bit field
    /// </summary>    
    internal class DataModelBitField : DataTypeDataModel
    {
        #region Data

        #region Columnn Templates

        /// <summary>
        /// Assigned in CreateColumns and null until it runs.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn __columnBit;
        private System.Windows.Controls.DataGridTemplateColumn __columnName;

        #endregion

        #region Constants

        /// <summary>
        /// Keys into _control.Resources; if a resource is missing or is of another type, the column
        /// gets a null selector.
        /// </summary>
        private const string BIT_CELL_TEMPLATE = "DataTypeEditorBitCellTemplateSelector";
        private const string NAME_CELL_TEMPLATE = "DataTypeEditorBitNameCellTemplateSelector";
        #endregion

        /// <summary>
        /// Only the first DoAddDataType call on this instance schedules the rename command.
        /// </summary>
        private bool _isFirstExecute;
        private string _bitFieldName;

        #endregion

        #region Constructor

        public DataModelBitField(GlobalDataManager globalDataManager, GlobalItemDataGridTree control)
            : base(globalDataManager, control)
        {
            _bitFieldName = "BitField";
            _control = control;
            _isFirstExecute = true;
        }

        #endregion

        #region DataModel

        /// <summary>
        /// Add the given data type to the view models.
        /// </summary>
        /// <param name="dataType">The data type to add.</param>
        protected override void AddedNewDataType(DataType dataType)
        {
            //only bit fields
            if (dataType is DataTypeBitField)
            {
                // The third argument is true here and false in the enum, structure and union
                // models.
                var model = new DataTypeViewModel(GlobalDataManager, (DataTypeBitField) dataType, true);
                // Counts the new type's position among bit fields only. Example: with bit fields
                // A, B, C and the new one equal to B, the loop stops at index 1; with no bit
                // fields the index stays -1.
                var index = -1;
                foreach (var item in GlobalDataManager.Types.OfType<DataTypeBitField>())
                {
                    index++;
                    if (dataType.Equals((DataTypeBitField) item))
                        break;
                }

                // Positions outside the current list append the model instead; with two view
                // models, index 2 takes the Add branch.
                if (0 <= index && index < _dataViewModel.Count())
                {
                    _dataViewModel.Insert(index, model);
                }
                else
                    _dataViewModel.Add(model);
            }
        }

        /// <summary>
        /// Add a bit field.
        /// </summary>
        /// <param name="index">The index to add the bit field.</param>
        /// <returns>the added bit field.</returns>
        protected override DataType DoAddDataType(int index)
        {
            // The name is generated from the "BitField" base against the existing types and the
            // project.
            var newItem = _dataTypeEditor.CreateBitField(GlobalDataManager.GenerateUniqueName(_bitFieldName, GlobalDataManager.Types,GlobalDataManager.Project), index);

            SelectedItems = new List<IGlobalItem>() { newItem };
            if (_isFirstExecute)
            {
                // BeginInvoke queues the rename on the control's dispatcher, so it runs after this
                // add has returned.
                _control.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GlobalItemDataGridTree.Cmd_Rename.Execute(null, _control);
                }));
                // Cleared right after scheduling, so later adds only select the new item.
                _isFirstExecute = false;
            }
            

            return newItem;
        }

        /// <summary>
        /// Reload the current data
        /// </summary>
        protected override void ReloadData()
        {
            // Appends view models in the order the bit fields appear in Types.
            IEnumerable<DataTypeBitField> collection = GlobalDataManager.Types.OfType<DataTypeBitField>();
            var items = collection.Select(dt => new DataTypeViewModel(GlobalDataManager, dt, true)).ToList();
            foreach (var data in items)
                _dataViewModel.Add(data);
        }

        /// <summary>
        /// Get the bit field member object
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="xmlData">The xml data.</param>
        /// <returns>The bit field member object.</returns>
        protected override DataTypeMember GetMember(DataType parent, baseMember_t xmlData)
        {
            return DataTypeBitFieldMember.FromGlobalData(parent, xmlData);
        }

        /// <summary>
        /// Create the bit field columns.
        /// </summary>
        /// <returns>The data grid columns.</returns>
        protected override IEnumerable<System.Windows.Controls.DataGridTemplateColumn> CreateColumns()
        {
            // Each column is stored in its field while the array is built, in the order bit, then
            // name.
            var fixedColumns = new System.Windows.Controls.DataGridTemplateColumn[]
            {
                //bit
                (__columnBit = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrBit,
                    CellTemplateSelector = _control.Resources[BIT_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                }),
                //name
                (__columnName = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrName,
                    CellTemplateSelector = _control.Resources[NAME_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                })
            };


            // The fixed columns come first, then the base class columns.
            return fixedColumns.Concat(base.CreateColumns());
        }

        #endregion
    }

}
