using System.Windows;
using Jalvador.Themes;

namespace Jalvador.PlugIns.OEMEncryptionTool.Themes;

/// <summary>
/// Icon Theme - defines its own name and description
/// </summary>
public partial class Theme
{
    /// <summary>
    /// A single shared instance is handed to the plug-in as its resource dictionary.
    /// </summary>
    public static readonly Theme Instance = new Theme();

    public Theme()
    {
        InitializeComponent();
        // The switch is created after InitializeComponent so it wraps the loaded dictionary.
        _themeAware = new ThemeSwitch<IconSet>(this);
    }

    ThemeSwitch<IconSet> _themeAware;
}
