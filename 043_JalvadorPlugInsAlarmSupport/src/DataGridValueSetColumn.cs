/*
 * Provides a data grid column tied to one value set, which shows, for each row, the value that row
 * holds under the column's ObjectId.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class DataGridValueSetColumn : DataGridTemplateColumn
    {
        public DataGridValueSetColumn(ValueSetBase valueSet)
        {
            ValueSet = valueSet;
        }

        #region Overrides of DataGridColumn

        /// <summary>
        /// Mandatory status comes from the column's own value set, not from the row.
        /// </summary>
        public bool IsMandatory => ValueSet.IsMandatory;

        public ValueSetBase ValueSet { get; private set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell,
                                                            object dataItem)
        {
            if (dataItem is ValueSetBase rowValueSet)
            {
                var el = base.GenerateElement(cell,
                                              dataItem);

                if (el != null)
                {
                    // Each row is itself a ValueSetBase and is indexed by the column's ObjectId,
                    // so every cell in the column looks up the same key.
                    var dataValue = rowValueSet[ValueSet.ObjectId];

                    el.SetValue(ContentPresenter.ContentProperty,
                                dataValue);
                }

                return el;
            }

            // Rows that are not a ValueSetBase get no element.
            return null;
        }

        #endregion
    }
}
