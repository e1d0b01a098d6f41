using System.Windows;

namespace Jalvador.SharedLibrary.Themes.Dark
{
    /// <summary>
    /// Interaction logic for ThemeDark.xaml
    /// </summary>
    public partial class ThemeDark : ResourceDictionary
    {
        public ThemeDark()
        {
            // Loads the resources declared in ThemeDark.xaml.
            InitializeComponent();
        }
    }
}
