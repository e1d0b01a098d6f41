/*
 * Loads the plug-in's theme resource dictionary and attaches a ThemeSwitch typed on this plug-in's
 * IconSet. A shared static Instance is created on first use of the type.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.PlugIns.TagFileSupport.Themes
{
    /// <summary>
    /// Theme.xaml 的互動邏輯
    /// </summary>
    public partial class Theme : ResourceDictionary
    {
        #region Fields
        /// <summary>
        /// Manages theme changes in this ResourceDictionary.
        /// </summary>
        private ThemeSwitch<IconSet> _themeAware;
        public static readonly Theme Instance = new Theme();
        #endregion Fields

        #region Constructors

        public Theme()
        {
            InitializeComponent();
            // Built after InitializeComponent, so the switch receives the dictionary with its XAML
            // resources already loaded.
            _themeAware = new ThemeSwitch<IconSet>(this);
        }
        #endregion Constructors
    }
}
