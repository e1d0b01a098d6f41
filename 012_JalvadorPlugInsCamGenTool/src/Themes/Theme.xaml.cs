using System.Windows;

namespace Jalvador.PlugIns.CamGenTool.Themes
{
    /// <summary>
    /// The plug-in's theme dictionary; it switches the CamGen icons with the application's theme.
    /// </summary>
    public partial class Theme : ResourceDictionary
    {
        private Jalvador.Themes.ThemeSwitch<IconSet> _themeAware;

        public Theme()
        {
            InitializeComponent();
            // Kept in a field so the theme switch stays referenced for this dictionary's lifetime.
            _themeAware = new Jalvador.Themes.ThemeSwitch<IconSet>(this);
        }

        /// <summary>
        /// Shared instance built once when the class is first used.
        /// </summary>
        public static readonly Theme Instance = new Theme();
    }
}
