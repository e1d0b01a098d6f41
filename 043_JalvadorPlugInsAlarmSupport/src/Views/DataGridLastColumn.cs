/*
 * Defines a template column whose cells take the editor's sLastColumnCellStyle resource, or no
 * style when that lookup finds nothing.
 */
using System.Windows;

using System.Windows.Controls;

namespace Jalvador.PlugIns.AlarmSupport.Views
{
    public class DataGridLastColumn : DataGridTemplateColumn
    {
        AlarmsItemEditor _editor;

        public DataGridLastColumn(AlarmsItemEditor editor)
        {
            _editor = editor;
            this.CellStyle = _editor.TryFindResource("sLastColumnCellStyle") as Style;
        }
    }
}
