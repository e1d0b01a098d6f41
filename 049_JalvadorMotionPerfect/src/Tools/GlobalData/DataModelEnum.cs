/*
 * Keeps a data grid's view models in step with the enum data types in GlobalDataManager.Types, and
 * defines the grid's columns for them. ReloadData fills _dataViewModel from Types, and
 * AddedNewDataType inserts one new enum entry at its matching position. DoAddDataType creates a
 * uniquely named enum and selects it. CreateColumns places a single name column ahead of the base
 * class columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Concrete data model representing a data grid enum
    /// </summary>    
    internal class DataModelEnum : DataTypeDataModel
    {
        #region Data

        #region Columnn Templates

        /// <summary>
        /// Assigned in CreateColumns and null until it runs.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn __columnName;

        #endregion

        #region Constants

        /// <summary>
        /// Resource key in _control.Resources; if it is missing or is not a
        /// VariableEditorCellTemplateSelector, the column's selector is null.
        /// </summary>
        private const string NAME_CELL_TEMPLATE = "DataTypeEditorNameCellTemplateSelector";
        #endregion
        /// <summary>
        /// Initialized at declaration; only the first DoAddDataType call on this instance schedules
        /// a rename.
        /// </summary>
        private bool _isFirstExecute=true;
        /// <summary>
        /// The base name handed to GenerateUniqueName for new enums.
        /// </summary>
        private string _enumName="Enum";

        #endregion

        #region Constructor
        public DataModelEnum(GlobalDataManager globalDataManager, GlobalItemDataGridTree control) : base(globalDataManager, control)
        {
            _control = control;
        }
        #endregion

        #region DataModel

        /// <summary>
        /// Add the given data type to the view models.
        /// </summary>
        /// <param name="dataType">The data type to add.</param>
        protected override void AddedNewDataType(DataType dataType)
        {
            //only enums
            if (dataType is DataTypeEnum)
            {
                // Enums pass false as the third argument, as structures and unions do; only bit
                // fields pass true.
                var model = new DataTypeViewModel(GlobalDataManager, (DataTypeEnum)dataType,false);
                // Finds the new type's position among enums only. With enums E0 and E1 and the new
                // one equal to E1, the index ends at 1; with no enums it stays -1.
                var index = -1;
                foreach (var item in GlobalDataManager.Types.OfType<DataTypeEnum>())
                {
                    index++;
                    if (dataType.Equals((DataTypeEnum)item))
                        break;
                }

                // Positions outside the current list append the model instead of inserting it.
                if (0 <= index && index < _dataViewModel.Count())
                {
                    _dataViewModel.Insert(index, model);
                }
                else
                    _dataViewModel.Add(model);
            }
        }
        /// <summary>
        /// Add an enum.
        /// </summary>
        /// <param name="index">The index to add the enum.</param>
        /// <returns>the added enum.</returns>
        protected override DataType DoAddDataType(int index)
        {
            // The editor places the new enum at the requested index, under a name generated from
            // "Enum".
            var newItem = _dataTypeEditor.CreateEnum(GlobalDataManager.GenerateUniqueName(_enumName, GlobalDataManager.Types, GlobalDataManager.Project), index);

            SelectedItems = new List<IGlobalItem>() { newItem };
            if (_isFirstExecute)
            {
                // Queued with BeginInvoke, so the rename runs on the dispatcher after this add
                // returns.
                _control.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GlobalItemDataGridTree.Cmd_Rename.Execute(null, _control);
                }));
                _isFirstExecute = false;
            }
            

            return newItem;
        }
        /// <summary>
        /// Reload the current data
        /// </summary>
        protected override void ReloadData()
        {
            IEnumerable<DataTypeEnum> collection = GlobalDataManager.Types.OfType<DataTypeEnum>();
            var items = collection.Select(dt => new DataTypeViewModel(GlobalDataManager, dt, false)).ToList();
            // Appends one view model per enum, in Types order.
            foreach (var data in items)
                _dataViewModel.Add(data);
        }
        /// <summary>
        /// Get the enum member object
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="xmlData">The xml data.</param>
        /// <returns>The Enum member object.</returns>
        protected override DataTypeMember GetMember(DataType parent, baseMember_t xmlData)
        {
            // Members read from xml data are built by the enum member factory with the given
            // parent.
            return DataTypeEnumMember.FromGlobalData(parent, xmlData);
        }

        /// <summary>
        /// Create the enum columns.
        /// </summary>
        /// <returns>The data grid columns.</returns>
        protected override IEnumerable<System.Windows.Controls.DataGridTemplateColumn> CreateColumns()
        {
            var fixedColumns = new System.Windows.Controls.DataGridTemplateColumn[]
            {                
                //name
                (__columnName = new System.Windows.Controls.DataGridTemplateColumn()
                {
                    Header = StringTable.StrName,
                    CellTemplateSelector = _control.Resources[NAME_CELL_TEMPLATE] as VariableEditorCellTemplateSelector
                })
            };

            // The name column comes first, then the base class columns.
            return fixedColumns.Concat(base.CreateColumns());
        }

        #endregion
    }
}
