using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Selects templates for items of a combobox; non-selected items differs from the selected item. Namely the typical order is
    /// first check for SelectedItemTemplate, if not, then check for ItemTemplate
    /// </summary>
    public class ComboBoxSelectedItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        /// <param name="item">SelectionBoxItem or the item in the drop-down list.</param>
        /// <param name="container">The ComboBox or a ComboBoxItem.</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The closed combo box shows its selection in a presenter whose templated parent is
            // the ComboBox itself; drop-down rows are templated by ComboBoxItem.
            bool isSelectionBox = false;

            var fe = container as FrameworkElement;
            var templatedParent = fe != null 
                ? fe.TemplatedParent
                : null;

            // Any container that is not a FrameworkElement, or has no ComboBox parent, gets
            // ItemTemplate.
            if (templatedParent != null && templatedParent is ComboBox)
            {
                isSelectionBox = true;
            }

            // A null template here lets WPF fall back to its default display of the item.
            return isSelectionBox
                ? SelectedItemTemplate
                : ItemTemplate;
        }
    }
}
