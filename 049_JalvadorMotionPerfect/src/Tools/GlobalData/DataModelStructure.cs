/*
 * Keeps a data grid's view models in step with the structure data types in
 * GlobalDataManager.Types, and defines the grid's columns for them. ReloadData fills
 * _dataViewModel from Types, and AddedNewDataType inserts one new structure entry at its matching
 * position. DoAddDataType creates a uniquely named structure, selects it and, on the first add
 * only, asks the control to rename it. CreateColumns builds the name, type, dimension and initial
 * value columns, and ReinitializeInitialValueColumn later refreshes the last of these.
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
    /// Concrete data model representing a data grid structure
    /// </summary>    
    internal class DataModelStructure : DataTypeDataModel
    {
        #region Data

        /// <summary>
        /// The base name given to GenerateUniqueName; it is set in the constructor.
        /// </summary>
        private string _structureName;

        #region Columnn Templates

        private System.Windows.Controls.DataGridTemplateColumn __columnName;
        private System.Windows.Controls.DataGridTemplateColumn __columnType;
        private System.Windows.Controls.DataGridTemplateColumn __columnArrayDimension;
        /// <summary>
        /// Kept so that ReinitializeInitialValueColumn can reach the column after CreateColumns has
        /// built it; until then it is null.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn __columnInitialValue;

        #endregion

        #region Constants

        private const string NAME_CELL_TEMPLATE = "DataTypeEditorNameCellTemplateSelector";
        private const string TYPE_CELL_TEMPLATE = "DataTypeEditorTypeCellTemplateSelector";
        private const string ARRAYDIMENSION_CELL_TEMPLATE = "DataTypeEditorArrayDimensionCellTemplateSelector";
        /// <summary>
        /// Looked up as an IntialValueEditorCellTemplateSelector, while the other three keys expect
        /// a VariableEditorCellTemplateSelector; a resource of another type leaves the selector
        /// null.
        /// </summary>
        private const string INITIAL_VALUE_CELL_TEMPLATE = "IntialValueEditorCellTemplateSelector";

        #endregion

        /// <summary>
        /// Only the first DoAddDataType call on this instance schedules the rename command.
        /// </summary>
        private bool _isFirstExecute = true;

        #endregion

        #region Constructor
        public DataModelStructure(GlobalDataManager globalDataManager, GlobalItemDataGridTree control) : base(globalDataManager, control)
        {
            _structureName = "Structure";
            _control = control;
        }
        #endregion

        #region DataModel

        /// <summary>
        /// Reinitialize the initial value column.
        /// </summary>
        public override void ReinitializeInitialValueColumn() {
            // Does nothing before CreateColumns has run.
            if (__columnInitialValue != null) {
                var template = __columnInitialValue.CellTemplateSelector;
                // Assigning the same selector again would not register as a change, so it is
                // cleared first; restoring it then makes WPF choose the cell templates anew.
                __columnInitialValue.CellTemplateSelector = null;
                __columnInitialValue.CellTemplateSelector = template;
            }
        }

        /// <summary>
        /// Add the given data type to the view models.
        /// </summary>
        /// <param name="dataType">The data type to add.</param>
        protected override void AddedNewDataType(DataType dataType)
        {
            //only structures
            if (dataType is DataTypeStructure)
            {
                var model = new DataTypeViewModel(GlobalDataManager, (DataTypeStructure)dataType, false);
                // Counts the new type's position among structures only. Example: with structures
                // S0, S1, S2 and the new one equal to S2, the index ends at 2. That index inserts
                // only if at least three view models already exist; with no structures the index
                // stays -1.
                var index = -1;
                foreach (var item in GlobalDataManager.Types.OfType<DataTypeStructure>())
                {
                    index++;
                    if (dataType.Equals((DataTypeStructure)item))
                        break;
                }


                if (0 <= index && index < _dataViewModel.Count())
                {
                    _dataViewModel.Insert(index, model);
                }
                else
                    _dataViewModel.Add(model);

            }
        }
        /// <summary>
        /// Add a structure.
        /// </summary>
        /// <param name="index">The index to add the structure.</param>
        /// <returns>the added structure.</returns>
        protected override DataType DoAddDataType(int index)
        {
            // The name is generated from "Structure" against the existing types and the project,
            // and the editor inserts the structure at the given index.
            var newItem = _dataTypeEditor.CreateStructure(GlobalDataManager.GenerateUniqueName(_structureName, GlobalDataManager.Types,GlobalDataManager.Project), index);

            // Replaces the selection with a one-item list that holds only the new structure.
            SelectedItems = new List<IGlobalItem>() { newItem };
            if (_isFirstExecute)
            {
                // BeginInvoke defers the rename to the control's dispatcher, so it runs after this
                // method has returned the new item.
                _control.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GlobalItemDataGridTree.Cmd_Rename.Execute(null, _control);
                }));
                // Cleared right after scheduling, so later adds through this instance only select
                // the new item.
                _isFirstExecute = false;
            }

            return newItem;
        }
        /// <summary>
        /// Reload the current data
        /// </summary>
        protected override void ReloadData()
        {
            // Builds every view model first with ToList, then appends them in Types order.
            IEnumerable<DataTypeStructure> collection = GlobalDataManager.Types.OfType<DataTypeStructure>();
            var items = collection.Select(dt => new DataTypeViewModel(GlobalDataManager, dt, false)).ToList();
            foreach (var data in items)
                _dataViewModel.Add(data);
        }
        /// <summary>
        /// Get the Structure member object
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="xmlData">The xml data.</param>
        /// <returns>The Structure member object.</returns>
        protected override DataTypeMember GetMember(DataType parent, baseMember_t xmlData)
        {
            // Members read from xml data are built by the structure member factory with the given
            // parent.
            return DataTypeStructureMember.FromGlobalData(parent, xmlData);
        }

        /// <summary>
        /// Create the structure columns.
        /// </summary>
        /// <returns>The data grid columns.</returns>
        protected override IEnumerable<System.Windows.Controls.DataGridTemplateColumn> CreateColumns()
        {
            // Each column is stored in its field as the array is built; the order is name, type,
            // dimensions, initial value.
            var fixedColumns = new System.Windows.Controls.DataGridTemplateColumn[]
            {
                //name
                (__columnName = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrName,
                    CellTemplateSelector = _control.Resources[NAME_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                }),
                //type
                (__columnType = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrType,
                    CellTemplateSelector = _control.Resources[TYPE_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                }),
                //dimension
                (__columnArrayDimension = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrDimensions,
                    CellTemplateSelector = _control.Resources[ARRAYDIMENSION_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                }),
                //initial
                (__columnInitialValue = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrInitialValue,
                    CellTemplateSelector = _control.Resources[INITIAL_VALUE_CELL_TEMPLATE] as IntialValueEditorCellTemplateSelector
                })
            };

            // The fixed columns precede whatever the base class adds.
            return fixedColumns.Concat(base.CreateColumns());
        }

        #endregion
    }
}
