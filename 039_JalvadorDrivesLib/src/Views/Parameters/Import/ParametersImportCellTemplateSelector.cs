using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models.Parameters.Import;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
    /// <summary>
    /// A template selector for parameter import cells that returns different templates based on the type of item
    /// </summary>
    public class ParametersImportCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the template for module items
        /// </summary>
        public DataTemplate ModuleTemplate { get; set; }
        
        /// <summary>
        /// Gets or sets the template for parameter items
        /// </summary>
        public DataTemplate ParameterTemplate { get; set; }
        
        /// <summary>
        /// Gets or sets the template for parameter group items
        /// </summary>
        public DataTemplate ParametersGroupTemplate { get; set; }

        /// <summary>
        /// Selects the appropriate template based on the type of the item
        /// </summary>
        /// <param name="item">The item to select a template for</param>
        /// <param name="container">The container triggering the template selection</param>
        /// <returns>The selected data template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Checks run in this order and stop at the first match, so an item that is more than
            // one of these types gets the earliest template listed here.
            if (item is ModuleImport)
            {
                return ModuleTemplate;
            }

            if (item is ParameterImport)
            {
                return ParameterTemplate;
            }

            if (item is ParameterGroup)
            {
                return ParametersGroupTemplate;
            }

            // Any other item type gets no template from this selector, so no template is chosen
            // here for it.
            return null;
        }
    }
}
