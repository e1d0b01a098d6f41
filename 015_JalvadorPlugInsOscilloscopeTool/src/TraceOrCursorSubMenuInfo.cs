using System.Windows;
using System.Windows.Input;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>
	/// Defines the properties for submenus in the toolbar context menus 
	/// for traces and cursors.
	/// </summary>
	public class TraceOrCursorSubMenuInfo {
		/// <summary>Gets or sets the menu button header.</summary>
		public string Header { get; set; }
		/// <summary>Gets or sets the command executed when the submenu button is pressed.</summary>
		public RoutedCommand Command { get; set; }
		/// <summary>Gets or sets the enumerable source of submenu items.</summary>
		public object SubItemsSource { get; set; }
		/// <summary>Gets or sets the style used to create submenu items.</summary>
		public Style SubItemsStyle { get; set; }
	}
}
