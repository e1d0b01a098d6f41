/*
 * Property bag for one menu item: header, tooltip, image resource key, command with its parameter,
 * and visibility, all settable without checks.
 */
using System.Windows;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	public class stMenuItemData
    {
		public string Header { get; set; }
		public string ToolTip { get; set; }
		public ResourceKey ImageSourceKey { get; set; }
		public object CommandParameter { get; set; }
		public ICommand Command { get; set; }
		public object Visibility { get; set; }
	}
}
