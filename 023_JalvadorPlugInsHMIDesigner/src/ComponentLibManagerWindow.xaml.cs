/*
 * A themed window that is constructed with a starting toolbox item and builds its layout from the
 * XAML half of this class.
 */
using System.Windows;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ComponentLibManagerWindow : TWindow
    {
        private IToolBoxItem _startSel;

        public ComponentLibManagerWindow(IToolBoxItem startSel)
        {
            // The starting item is stored before InitializeComponent runs, so it is already set
            // while the XAML part is being loaded.
            _startSel = startSel;
            InitializeComponent();
        }

        private void OnOk_Click (object sender, RoutedEventArgs e)
        {
        }

        private void OnExport_Click (object sender, RoutedEventArgs e)
        {
        }
    }
}
