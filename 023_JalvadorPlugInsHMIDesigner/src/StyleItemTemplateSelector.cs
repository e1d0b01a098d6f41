/*
 * Picks a list template for each StyleInfo: a null Name gives Null, enabled entries give Item, and
 * disabled ones give Separator when TargetTypeName is null, otherwise CloakedItem; other items get
 * no template.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
	public class StyleItemTemplateSelector : System.Windows.Controls.DataTemplateSelector
	{
		public System.Windows.DataTemplate Separator { get; set; }
		public System.Windows.DataTemplate Item { get; set; }
		public System.Windows.DataTemplate Null { get; set; }
		public System.Windows.DataTemplate CloakedItem { get; set; }
		public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
		{
			if (item is StyleInfo resItem)
			{
				if (resItem.Name != null)
				{
					if (resItem.IsEnabled)
					{
						return Item;
					}
					else
					{
						if (resItem.TargetTypeName == null)
						{
							return Separator;
						}
						else
						{
							return CloakedItem;
						}
					}
				}
				else
				{
					return Null;
				}
			}
			return null;
		}
	}
}
