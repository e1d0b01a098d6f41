/*
 * Provides one shared Theme dictionary, Instance, created at type load. Its constructor loads the
 * XAML first, then attaches a ThemeSwitch for IconSet bound to this dictionary.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.Lib3D.Themes
{
    /// <summary>
    /// Interaction logic for Theme.xaml
    /// </summary>
    public partial class Theme : ResourceDictionary
    {
        public readonly static Theme Instance = new Theme();

        public Theme() : base()
        {
            InitializeComponent();

            _themeAware = new ThemeSwitch<IconSet>(this);
        }

        #region Privates

        private ThemeSwitch<IconSet> _themeAware; 
        #endregion
    }
}
