using System.Windows;

namespace Jalvador.Lib3D.Themes.Light
{
    /// <summary>
    /// Interaction logic for ThemeLight.xaml
    /// </summary>
    public partial class ThemeLight : ResourceDictionary
    {
        /// <summary>
        /// Resources are declared in ThemeLight.xaml; this only loads them.
        /// </summary>
        public ThemeLight() : base()
        {
            InitializeComponent();
        }
    }
}
