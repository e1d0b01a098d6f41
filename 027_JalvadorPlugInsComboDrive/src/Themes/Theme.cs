/*
 * Provides one shared theme instance whose constructor attaches a theme switch keyed on the
 * plug-in's icon set.
 */
using System.Windows;

using Jalvador.Themes;

namespace Jalvador.PlugIns.ComboDrive.Themes;

public partial class Theme
{
    public static readonly Theme Instance = new();

    public Theme()
    {
        InitializeComponent();
        _themeAware = new ThemeSwitch<IconSet>(this);
    }

    private ThemeSwitch<IconSet> _themeAware;
}
