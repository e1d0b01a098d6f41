/*
 * Exposes the protected BringIndexIntoView publicly, so outside code can scroll an item index into
 * view.
 */
namespace Jalvador.SharedLibrary.UI
{
	using System.Windows.Controls;

	public class VirtualizingStackPanelEx : VirtualizingStackPanel
	{
		public void BringIntoViewByIndex(int index)
		{
			this.BringIndexIntoView(index);
		}
	}
}
