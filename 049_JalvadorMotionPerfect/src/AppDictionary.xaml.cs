/*
 * Loads the application-wide XAML resource dictionary and passes the loaded dictionary to a
 * ThemeSwitch typed on IconSet, kept in a field; a shared static Instance is created when the type
 * initialises.
 */
using System.Windows;
using Jalvador.MotionPerfect.Themes;
using Jalvador.Themes;
using IconSet = Jalvador.MotionPerfect.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
    public partial class AppDictionary : ResourceDictionary
    {
        private ThemeSwitch<IconSet> _themeAware;

        public static readonly AppDictionary Instance = new AppDictionary();

        #region Construction

        public AppDictionary()
        {
            this.InitializeComponent();
            _themeAware = new ThemeSwitch<IconSet>(this);
        }

        #endregion
    }
}
