using System.Windows;

using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner.Themes
{
    public partial class Theme : ResourceDictionary
    {
        //Extract all theme resources from the common theme into a seperate singleton object
        public static readonly Theme Instance = new Theme();

        //Extract themeable resources into a separate theme-aware resource dictionary
        ThemeSwitch<IconSet> _themeAware;

        /// <summary>
        /// Public, so instances beyond the shared Instance can be made, and each creates its own
        /// ThemeSwitch.
        /// </summary>
        public Theme()
        {
            // Loads the XAML markup first, so the dictionary is initialized before it is handed to
            // the theme switch.
            InitializeComponent();

            //Give all theme objects a handle on this
            _themeAware = new ThemeSwitch<IconSet>(this);
        }
    }
}
