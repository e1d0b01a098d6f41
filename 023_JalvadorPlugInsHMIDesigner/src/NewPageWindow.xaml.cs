/*
 * A dialog that collects a name for a new page: the add button sets DialogResult to true, which
 * closes the window, and the caller then reads PageName.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for NewPageWindow.xaml
    /// </summary>
    public partial class NewPageWindow : Jalvador.Themes.TWindow, IHelp
    {
        public string HelpKeyword { get { return "HMI"; } }

        public NewPageWindow()
        {
            InitializeComponent();
        }

        public string PageName
        {
            // Null only before InitializeComponent has assigned the text box; otherwise the
            // current text, which may be empty.
            get { return __PageName == null ? null : __PageName.Text; }
        }

        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
