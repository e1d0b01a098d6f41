/*
 * Provides the ladder editor's resource dictionary as one shared Instance; the constructor loads
 * the XAML-defined resources first, then attaches a ThemeSwitch over IconSet to this dictionary
 * and keeps it in a private field.
 */
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.LadderEditorCore.Themes
{
    public partial class Theme : ResourceDictionary
    {
        #region Public Fields
        public static readonly Theme Instance = new Theme();
        #endregion

        #region Private Fields

        private ThemeSwitch<IconSet> _themeAware;

        #endregion Private Fields

        #region Public Constructors
        public Theme()
        {
            this.InitializeComponent();
            _themeAware = new ThemeSwitch<IconSet>(this);
        }
        #endregion Public Constructors
    }
}
