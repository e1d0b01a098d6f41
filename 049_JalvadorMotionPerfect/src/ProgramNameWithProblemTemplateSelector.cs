using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Template selector for the ProgramsWithNameProblemsContent
    /// </summary>
    public class ProgramNameWithProblemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The template for project items
        /// </summary>
        public DataTemplate TemplateForProjectItems { get; set; }

        /// <summary>
        /// The template for sub-items.
        /// </summary>
        public DataTemplate TemplateForSubItems { get; set; }

        /// <summary>
        /// Select the template
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Tested before ISubItem, in the same order as the rename handler.
            if (item is IProjectItem)
            {
                return TemplateForProjectItems;
            }
            
            if (item is ISubItem)
            {
                return TemplateForSubItems;
            }

            // Any other type falls back to the base selector, which returns null, so the default
            // presentation is used.
            return base.SelectTemplate(item, container);
        }
    }
}
