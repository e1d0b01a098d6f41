/*
 * Provides one lazily created Theme resource dictionary per thread, loaded from its XAML and
 * handed to a ThemeSwitch<IconSet> when constructed.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.Themes
{
    /// <summary>
    /// Interaction logic for Theme.xaml
    /// </summary>
    public partial class Theme : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, so the first call to Instance on another
        /// thread builds a separate Theme.
        /// </summary>
        [System.ThreadStatic]
        private static Theme s_instance;
        ThemeSwitch<IconSet> _themeAware;
        public Theme()
        {
            InitializeComponent();
            _themeAware = new ThemeSwitch<IconSet>(this);
        }
        public static Theme Instance
        {
            get
            {
                if (s_instance is null)
                {
                    s_instance = new Theme();
                }
                return s_instance;
            }
        }
    }
}
