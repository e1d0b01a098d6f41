/*
 * Loads the plug-in's XAML resource dictionary and ties it to IconSet through ThemeSwitch,
 * exposing one shared Instance.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.PlugIns.RoboTool.Themes
{
	public partial class Theme : ResourceDictionary
	{
		public Theme()
		{
			InitializeComponent();

			this._themeAware = new ThemeSwitch<IconSet>(this);
		}

		public static readonly Theme Instance = new Theme();

		private ThemeSwitch<IconSet> _themeAware;
	}
}
