/*
 * Picks the editor template for a list entry: SolidColorBrushModel gets SolidColorBrushTemplate,
 * PenModel gets PenTemplate, and any other item or null gets NoneTemplate; a template property
 * that was never set returns null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.ColorTuner
{
    public class EditorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SolidColorBrushTemplate { get; set; }
        public DataTemplate PenTemplate { get; set; }
        public DataTemplate NoneTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is SolidColorBrushModel m)
            {
                return this.SolidColorBrushTemplate;
            }
            else if (item is PenModel)
            {
                return this.PenTemplate;
            }
            return this.NoneTemplate;
        }
    }
}
