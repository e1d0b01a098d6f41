using Jalvador.Themes;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RecipeSupport.Themes
{
	// Application-wide resources are scoped to the resource dictionary for this Theme class
	public partial class Theme : ResourceDictionary
	{
		private ThemeSwitch<IconSet> _themeAware;

		/// <summary>
		/// A single shared instance; the constructor stays public so the XAML class can be created.
		/// </summary>
		public static readonly Theme Instance = new Theme();

		public Theme()
		{
			InitializeComponent();

			// Keeps a reference to the theme switch for this dictionary's lifetime so the icon set
			// follows the active theme.
			_themeAware = new ThemeSwitch<IconSet>(this);
		}
	}

	public class IconSet : Jalvador.Themes.IconSet { }
}
