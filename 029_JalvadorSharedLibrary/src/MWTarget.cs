/*
 * Holds dotted identifiers for places in the main window and turns an identifier into a display
 * name taken from localized resources.
 */
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary {
	public static class MWTarget {
		public const string Menu = "MainWindow.Menu";
		public const string MenuTools = "MainWindow.Menu.Tools";
		public const string MenuRemoteDevices = "MainWindow.Menu.RemoteDevices";
		public const string MenuToolsDiagnostics = "MainWindow.Menu.Tools.Diagnostics";
		public const string MenuProgram = "MainWindow.Menu.Program";
		public const string MenuSearch = "MainWindow.Menu.Search";
		public const string MenuBuild = "MainWindow.Menu.Build/Run";
		public const string MenuWindow = "MainWindow.Menu.Window";
		public const string MenuHelp = "MainWindow.Help.Help";
		public const string MenuEdit = "MainWindow.Menu.Edit";
		public const string MenuController = "MainWindow.Menu.Controller";
		public const string MenuProject = "MainWindow.Menu.Project";
		public const string ContextMenuProject = "MainWindow.ContextMenu.Project";
		public const string Toolbar = "MainWindow.ToolBar";
		public const string BreakpointNavigator = "MainWindow.Navigator.Breakpoints";
		public const string McConfigPage = "App.McConfigPage";
		public static string GetTargetName(string identifier) {
			string ret = identifier;
			// The resource key replaces dots and both kinds of slash with underscores, so
			// "MainWindow.Menu.Build/Run" becomes "MainWindow_Menu_Build_Run".
			string localizedIdentifier = identifier.Replace('.', '_').Replace("\\", "_").Replace("/", "_");
			string str = Localizable.ResourceManager.GetString(localizedIdentifier);
			// A missing or blank resource leaves the identifier itself as the display name.
			if (!String.IsNullOrWhiteSpace(str)) {
				ret = str;
			}
			return ret;
		}
	}
}
