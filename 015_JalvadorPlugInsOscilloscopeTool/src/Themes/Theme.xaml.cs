/*
 * Resource dictionary for the plug-in theme, exposed as a shared Instance and hooked to its icon
 * keys through ThemeSwitch.
 */
using System.Windows;

using Jalvador.Themes;

namespace Jalvador.PlugIns.OscilloscopeTool.Themes
{
  public partial class Theme : ResourceDictionary
  {
    public static readonly Theme Instance = new Theme();

    public Theme()
    {
      InitializeComponent();

      // Runs after InitializeComponent, so the switch receives the dictionary with its XAML
      // content already loaded.
      _themeAware = new ThemeSwitch<IconSet>( this );
    }

    private ThemeSwitch<IconSet> _themeAware;
  }
}
