/*
 * Picks the cell template for an initial-value column. Groups, items that cannot hold an initial
 * value, and unknown items get EmptyElementTemplate. Simple-typed variables that are not arrays,
 * and simple-typed tree nodes, get the "InitialValueTemplate" resource of the enclosing
 * UserControl. Everything else gets InitialValueElementTemplate.
 */
using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public class IntialValueEditorCellTemplateSelector : DataTemplateSelector
	{
		public DataTemplate InitialValueElementTemplate { get; set; }
		public DataTemplate EmptyElementTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is IECObjectGroup)
			{
				return EmptyElementTemplate;
			}

			if (item is IECObjectVariable variable)
			{
				if (!variable.CanHaveInitialValue)
				{
					return this.EmptyElementTemplate;
				}
				else if (variable.TypeDefinition?.IsSimpleType == true && string.IsNullOrEmpty(variable.ArrayMultyDimension))
				{
					// The as cast yields null if the resource under this key is not a
					// DataTemplate.
					return container.FindVisualParent<UserControl>().Resources["InitialValueTemplate"] as DataTemplate;
				}
				else
				{
					return this.InitialValueElementTemplate;
				}
			}
			else if (item is VariableTreeNode treeNode)
			{
				if (!treeNode.CanHaveInitialValue)
				{
					return this.EmptyElementTemplate;
				}
				else if (treeNode.TypeDefinition?.IsSimpleType == true)
				{
					return container.FindVisualParent<UserControl>().Resources["InitialValueTemplate"] as DataTemplate;
				}
				else
				{
					return this.InitialValueElementTemplate;
				}
			}

			return EmptyElementTemplate;
		}
	}
}
