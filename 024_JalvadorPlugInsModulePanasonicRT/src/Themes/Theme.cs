/*
 * Creates the module's theme once, loading its markup first and then attaching a theme switch
 * bound to this module's icon set.
 */
using System.Windows;
using System.Windows.Markup;

namespace Jalvador.PlugIns.ModulePanasonicRTEX.Themes
{
	public partial class Theme
	{
		readonly Jalvador.Themes.ThemeSwitch<IconSet> _themeAware;

		public Theme()
		{
			InitializeComponent();
			_themeAware = new Jalvador.Themes.ThemeSwitch<IconSet>(this);
		}

		// Export an instance of this class
		public static readonly Theme Instance = new Theme();
	}
}
