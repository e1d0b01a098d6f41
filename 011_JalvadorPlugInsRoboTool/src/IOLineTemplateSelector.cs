using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>A custom template selector class to handle editors where the IO devices can be in a list of many
	/// but edited in a ComboBox with limited space.</summary>
	public class IOLineTemplateSelector : DataTemplateSelector
	{
		/// <summary>Data template to use in the display of the comboboxed (currently selected) item.</summary>
		public DataTemplate SelectedItemTemplate { get; set; }
		/// <summary>The data template to use in the dropdown list.</summary>
		public DataTemplate ItemTemplate { get; set; }

		/// <summary>Overriden to implement the template selectors function.</summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var isComboItem = false;
			var fe = container as FrameworkElement;
			if (fe != null)
			{
				// Content shown in the ComboBox's selection box has the ComboBox itself as
				// templated parent; items in the dropdown are templated by their ComboBoxItem.
				var o = fe.TemplatedParent;
				if (o != null)
				{
					var pnl = o as ComboBox;
					if (pnl != null)
						isComboItem = true;
				}
			}
			if (isComboItem) return SelectedItemTemplate;
			// Dropdown items and any other container fall back to the full list template.
			return ItemTemplate;
		}
	}	// class IOLineTemplateSelector
}	// namespace
