/*
 * Loads the theme's resource dictionary from XAML and attaches a ThemeSwitch over this plug-in's
 * IconSet.
 */
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT.Themes
{
	public partial class Theme : ResourceDictionary
	{
		public static readonly Theme Instance = new Theme();
		private ThemeSwitch<IconSet> _themeAware;

		public Theme()
		{
			InitializeComponent();
			// The switch is created after InitializeComponent, so it receives an already loaded
			// dictionary.
			_themeAware = new ThemeSwitch<IconSet>(this);
		}
	}
}
