using System.Collections.Generic;
using System.Windows;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Asks which of the free axes to configure.
    /// </summary>
    public partial class PromptForAxisWindow : Jalvador.Themes.TWindow
    {
        public PromptForAxisWindow(IEnumerable<int> axes)
        {
            InitializeComponent();
            __axes.ItemsSource = axes;
            __axes.SelectedIndex = 0;
        }

        public int Axis => __axes.SelectedItem is int axis ? axis : -1;

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (__axes.SelectedItem != null)
                DialogResult = true;
        }
    }
}
