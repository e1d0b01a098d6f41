/*
 * Loads the XAML resource dictionary, then ties it to a ThemeSwitch over this plug-in's IconSet;
 * Instance holds one shared copy built when the type is initialized.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;

namespace Jalvador.PlugIns.AgileDrive.Themes
{
    /// <summary>
    /// Interaction logic for Theme.xaml
    /// </summary>
    public partial class Theme : ResourceDictionary
    {
        public Theme()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the XAML resources are already loaded.
            _themeAware = new ThemeSwitch<IconSet>(this);
        }
        #region Themeing Signal Hooks

        public static readonly Theme Instance = new Theme();

        private ThemeSwitch<IconSet> _themeAware;

        #endregion Themeing Signal Hooks
    }
}
