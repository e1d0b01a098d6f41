/*
 * A dialog that collects a name for a new image: the add button sets DialogResult to true, which
 * closes the window, and the caller then reads ImageName.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for NewImageWindow.xaml
    /// </summary>
    public partial class NewImageWindow : Jalvador.Themes.TWindow, IHelp
    {
        public string HelpKeyword { get { return "HMI"; } }

        public NewImageWindow()
        {
            InitializeComponent();
        }

        public string ImageName
        {
            // Null only before InitializeComponent has assigned the text box; otherwise the
            // current text, which may be empty.
            get { return __ImageName == null ? null : __ImageName.Text; }
        }

        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
