using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Represents a <see cref="ListBox"/> whose selected item is reset to <c>null</c>
	/// when it is not contained in the list's items.
	/// </summary>
	public class ListBoxSharedSelection : ListBox
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListBoxSharedSelection"/> class.
		/// </summary>
		public ListBoxSharedSelection()
		{
		}

		/// <summary>
		/// Gets a coerced value for the selected item. Returns <c>null</c> if the value is not accepted.
		/// </summary>
		private static object CoerseSelectedItem(DependencyObject d, object baseValue)
		{
			var ctrl = d as ListBoxSharedSelection;

			// A value not found in Items, including null, becomes null. The check runs when
			// SelectedItem is set or coerced, not when Items change.
			if (ctrl != null && !ctrl.Items.Contains(baseValue))
				return null;
			
			return baseValue;
		}

		static ListBoxSharedSelection()
		{
			// The override applies only to this type. The base ListBox keeps its own metadata.
			SelectedItemProperty.OverrideMetadata(typeof(ListBoxSharedSelection), new FrameworkPropertyMetadata()
			{
				CoerceValueCallback = CoerseSelectedItem
			});
		}
	}
}
