using System.Windows;

namespace Jalvador.SharedLibrary.Themes.Light
{
    /// <summary>
    /// Interaction logic for ThemeLight.xaml
    /// </summary>
    public partial class ThemeLight : ResourceDictionary
    {
        public ThemeLight()
        {
            // Loads the resources declared in ThemeLight.xaml.
            InitializeComponent();
        }
    }
}
