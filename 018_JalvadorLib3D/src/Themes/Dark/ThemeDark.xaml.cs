using System.Windows;

namespace Jalvador.Lib3D.Themes.Dark
{
    /// <summary>
    /// Interaction logic for ThemeDark.xaml
    /// </summary>
    public partial class ThemeDark : ResourceDictionary
    {
        /// <summary>
        /// Resources are declared in ThemeDark.xaml; this only loads them.
        /// </summary>
        public ThemeDark() : base()
        {
            InitializeComponent();
        }
    }
}
