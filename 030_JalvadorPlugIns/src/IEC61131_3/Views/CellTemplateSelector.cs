using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Based on the content (and/or edge case surrounding) of the object
    /// we want to assign a template for it.
    /// </summary>
    public class CellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TypeTemplate { get; set; }
        public DataTemplate BitTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item that is not an IECObjectBitField, null included, gets BitTemplate; only
            // bit-field items get TypeTemplate.
            return item is IECObjectBitField ? TypeTemplate : BitTemplate;
        }

    }
}
