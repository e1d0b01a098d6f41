/*
 * Loads the plug-in's XAML resource dictionary and offers one shared static Instance. Each Theme
 * that is built also binds a ThemeSwitch over IconSet to itself and keeps it in a field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Themes
{
    public partial class Theme : ResourceDictionary
    {
        #region Static
        static public readonly Theme Instance = new Theme();
        #endregion

        private ThemeSwitch<IconSet> _themeAware;

        #region Constructor
        public Theme()
        {
            InitializeComponent();

            _themeAware = new ThemeSwitch<IconSet>(this);
        }
        #endregion
    }
}
