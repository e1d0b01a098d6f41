/*
 * Chooses the WPF template for a grid cell. A DataValue gets the template of its own data field,
 * and any other non-null item goes to the base selector. A null item, or a result with no
 * template, falls back to the editor's dtCellNone resource, which is looked up once when the
 * selector is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.AlarmSupport.Views
{
    class CellTemplateSelector : DataTemplateSelector
    {
        AlarmsItemEditor _editor;
        DataTemplate _dtNone;

        public CellTemplateSelector(AlarmsItemEditor editor)
        {
            _editor = editor;
            // If the resource is missing or is not a DataTemplate, this is null and the final
            // fallback returns null as well.
            _dtNone = editor.Resources["dtCellNone"] as DataTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var dt = default(DataTemplate);
            if(item != null)
            {
                var val = item as DataValue;
                if(val != null)
                {
                    if(val.DataField.IsMandatory)
                    {
                        dt = val.DataField.DataTemplate;
                    }
                    else
                    {
                        dt = val.DataField.DataTemplate;
                    }
                }
                else
                {
                    dt = base.SelectTemplate(item, container);
                }
            }

            return dt ?? _dtNone;
        }
    }
}
