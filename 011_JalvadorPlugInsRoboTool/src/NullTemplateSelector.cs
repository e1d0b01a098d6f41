/*
 * Chooses a data template by nullness alone: a null item gets NullTemplate, and every other item
 * gets Template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    public class NullTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NullTemplate { get; set; }
        public DataTemplate Template { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return NullTemplate;
            return Template;
        }
    }
}
