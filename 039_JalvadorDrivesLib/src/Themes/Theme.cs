/*
 * A resource dictionary that loads its markup resources and then binds a ThemeSwitch over this
 * library's IconSet to itself.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Themes
{
    public partial class Theme : ResourceDictionary
    {
        ThemeSwitch<IconSet> _themeAware;

        public static readonly Theme Instance = new Theme();

        public Theme()
        {
            InitializeComponent();
            this._themeAware = new ThemeSwitch<IconSet>(this);
        }
    }
}
