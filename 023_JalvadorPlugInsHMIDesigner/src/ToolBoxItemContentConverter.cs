/*
 * Chooses toolbox item templates. Categories and components each get a custom or standard template
 * depending on whether the owning library is user-defined. Any other item gets null, which leaves
 * template selection to the default.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.HMIDesigner.ComponentLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class ToolBoxItemContentConverter : DataTemplateSelector
    {
        public DataTemplate TemplateCustomCategory { get; set; }

        public DataTemplate TemplateCustomComponent { get; set; }

        public DataTemplate TemplateStandartCategory { get; set; }

        public DataTemplate TemplateStandartComponent { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var category = item as HMIComponentLibraryToolBoxCategory;
            if (category != null)
            {
                return category.Parent.IsUserDefined ? TemplateCustomCategory : TemplateStandartCategory;
            }

            var component = item as HMIToolBoxLibraryComponent;
            if (component != null)
            {
                // A component reaches its library through Category.Parent, so both must be set.
                return component.Category.Parent.IsUserDefined ? TemplateCustomComponent : TemplateStandartComponent;
            }

            return null;
        }
    }
}
