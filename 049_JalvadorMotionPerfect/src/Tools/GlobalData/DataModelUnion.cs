/*
 * Keeps a data grid's view models in step with the union data types in GlobalDataManager.Types,
 * and defines the grid's columns for them. ReloadData fills _dataViewModel from Types, and
 * AddedNewDataType inserts one new union entry at its matching position. DoAddDataType creates a
 * uniquely named union, selects it and, on the first add, queues a rename. Members are read with
 * the structure member factory, and the four columns carry explicit display indexes.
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
    /// Concrete data model representing a data grid union
    /// </summary>    
    internal class DataModelUnion : DataTypeDataModel
    {
        #region Data

        /// <summary>
        /// The base name handed to GenerateUniqueName for new unions.
        /// </summary>
        private string _unionName;

        #region Columnn Templates

        private System.Windows.Controls.DataGridTemplateColumn __columnName;
        private System.Windows.Controls.DataGridTemplateColumn __columnType;
        private System.Windows.Controls.DataGridTemplateColumn __columnArrayDimension;
        /// <summary>
        /// Kept so that ReinitializeInitialValueColumn can reach the column; it stays null until
        /// CreateColumns runs.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn __columnInitialValue;

        #endregion

        #region Constants

        private const string NAME_CELL_TEMPLATE = "DataTypeEditorNameCellTemplateSelector";
        private const string TYPE_CELL_TEMPLATE = "DataTypeEditorTypeCellTemplateSelector";
        private const string ARRAYDIMENSION_CELL_TEMPLATE = "DataTypeEditorArrayDimensionCellTemplateSelector";
        /// <summary>
        /// Looked up as an IntialValueEditorCellTemplateSelector, while the other keys are looked
        /// up as a VariableEditorCellTemplateSelector; a resource of another type leaves the
        /// selector null.
        /// </summary>
        private const string INITIAL_VALUE_CELL_TEMPLATE = "IntialValueEditorCellTemplateSelector";

        #endregion

        /// <summary>
        /// Only the first DoAddDataType call on this instance schedules the rename command.
        /// </summary>
        private bool _isFirstExecute = true;

        #endregion

        #region Constructor
        public DataModelUnion(GlobalDataManager globalDataManager, GlobalItemDataGridTree control) : base(globalDataManager, control)
        {
            _unionName = "Union";   
            _control = control;
        }
        #endregion

        #region DataModel

        /// <summary>
        /// Reinitialize the initial value column.
        /// </summary>
        public override void ReinitializeInitialValueColumn()
        {
            // Skipped when CreateColumns has not yet built the column.
            if (__columnInitialValue != null)
            {
                var template = __columnInitialValue.CellTemplateSelector;
                // Setting the same value again would not count as a change, so the selector is
                // cleared first; restoring it then makes the cells choose their templates again.
                __columnInitialValue.CellTemplateSelector = null;
                __columnInitialValue.CellTemplateSelector = template;
            }
        }

        /// <summary>
        /// Add the given union to the view models.
        /// </summary>
        /// <param name="dataType">The union to add.</param>
        protected override void AddedNewDataType(DataType dataType)
        {
            //only unions
            if (dataType is DataTypeUnion)
            {
                //add
                var model = new DataTypeViewModel(GlobalDataManager, (DataTypeUnion)dataType,false);
                // Counts the new type's position among unions only. Example: with unions U0 and U1
                // and the new one equal to U0, the index ends at 0 and the model is inserted at
                // the front if any view model exists. With no unions the index stays -1 and the
                // model is appended.
                var index = -1;
                foreach (var item in GlobalDataManager.Types.OfType<DataTypeUnion>())
                {
                    index++;
                    if (dataType.Equals((DataTypeUnion)item))
                        break;
                }

                // An index at or past the current count appends instead of inserting.
                if (0 <= index && index < _dataViewModel.Count())
                {
                    _dataViewModel.Insert(index, model);
                }
                else
                    _dataViewModel.Add(model);
            }
        }
        /// <summary>
        /// Add a union.
        /// </summary>
        /// <param name="index">The index to add the union.</param>
        /// <returns>the added union.</returns>
        protected override DataType DoAddDataType(int index)
        {
            // The editor places the union at the requested index, under a name generated from
            // "Union" against the existing types and the project.
            var newItem = _dataTypeEditor.CreateUnion(GlobalDataManager.GenerateUniqueName(_unionName, GlobalDataManager.Types, GlobalDataManager.Project), index);
            SelectedItems = new List<IGlobalItem>() { newItem };
            
            if (_isFirstExecute)
            {
                // BeginInvoke queues the rename on the control's dispatcher, so it runs only after
                // this add has returned.
                _control.Dispatcher.BeginInvoke(new Action(() => {
                    GlobalItemDataGridTree.Cmd_Rename.Execute(null, _control);
                }));
                // Cleared at once, so later adds through this instance skip the rename.
                _isFirstExecute = false;
            }

            return newItem;
        }
        /// <summary>
        /// Reload the current data
        /// </summary>
        protected override void ReloadData()
        {
            // Appends one view model per union, in the order they appear in Types.
            IEnumerable<DataTypeUnion> collection = GlobalDataManager.Types.OfType<DataTypeUnion>();
            var items = collection.Select(dt => new DataTypeViewModel(GlobalDataManager, dt, false)).ToList();
            foreach (var data in items)
                _dataViewModel.Add(data);
        }
        /// <summary>
        /// Get the union member object
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="xmlData">The xml data.</param>
        /// <returns>The union member object.</returns>
        protected override DataTypeMember GetMember(DataType parent, baseMember_t xmlData)
        {
            // Union members are built by DataTypeStructureMember.FromGlobalData, the same factory
            // the structure model uses, with the given parent.
            return DataTypeStructureMember.FromGlobalData(parent, xmlData);
        }
        /// <summary>
        /// Create the union columns.
        /// </summary>
        /// <returns>The data grid columns.</returns>
        protected override IEnumerable<System.Windows.Controls.DataGridTemplateColumn> CreateColumns()
        {
            // Each column is stored in its field as the array is built, and DisplayIndex pins the
            // columns to positions 0 to 3 in the grid's display order.
            var fixedColumns = new System.Windows.Controls.DataGridTemplateColumn[]
            {
                //name
                (__columnName = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrName,
                    CellTemplateSelector = _control.Resources[NAME_CELL_TEMPLATE] as VariableEditorCellTemplateSelector,
                    DisplayIndex = 0
                }),
                //type
                (__columnType = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrType,
                    CellTemplateSelector = _control.Resources[TYPE_CELL_TEMPLATE] as VariableEditorCellTemplateSelector,
                    DisplayIndex = 1
                }),
                //dimension
                (__columnArrayDimension = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrDimensions,
                    CellTemplateSelector = _control.Resources[ARRAYDIMENSION_CELL_TEMPLATE] as VariableEditorCellTemplateSelector,
                    DisplayIndex = 2
                }),
                //initial
                (__columnInitialValue = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrInitialValue,
                    CellTemplateSelector = _control.Resources[INITIAL_VALUE_CELL_TEMPLATE] as IntialValueEditorCellTemplateSelector,
                    DisplayIndex = 3
                })
            };

            // These four columns come first in the returned sequence, followed by the base class
            // columns.
            return fixedColumns.Concat(base.CreateColumns());
        }

        #endregion
    }
}
