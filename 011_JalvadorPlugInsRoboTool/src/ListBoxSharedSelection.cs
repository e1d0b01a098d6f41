using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.PlugIns.RoboTool
{
	internal class ListBoxSharedSelection : ListBox
	{
		static ListBoxSharedSelection()
		{
			// Get the default metadata for the 'SelectedItem' property in the Selector class and add a hook to the 
			// coerse call back function.
			SelectedItemProperty.OverrideMetadata(typeof(ListBoxSharedSelection),
				new FrameworkPropertyMetadata { CoerceValueCallback = CoerseSelectedItem });
		}

		/// <summary>Coerse function to verify the item is in the list.</summary>
		private static object CoerseSelectedItem(DependencyObject d, object baseValue)
		{
			var me = d as ListBoxSharedSelection;
			if (me != null)
			{
				// A selection not present in this list's own items is coerced to null, so a
				// selection shared through a binding cannot point at an item from another list.
				if (!me.Items.Contains(baseValue))
					return null;
			}
			return baseValue;
		}
	}	// class ListBoxSharedSelection
}
