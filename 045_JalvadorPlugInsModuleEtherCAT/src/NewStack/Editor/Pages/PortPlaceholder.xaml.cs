/*
 * Code-behind for a port placeholder in the topology tree, whose Add button asks the placeholder's
 * parent node to add a device at its connection port.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack.Editor.Pages
{
    /// <summary>
    /// Interaction logic for PortPlaceholder.xaml
    /// </summary>
    public partial class PortPlaceholder : UserControl
    {
        public PortPlaceholder()
        {
            InitializeComponent();
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            var node = DataContext as TopologyTreeViewModel.TreeNodeComponentViewModel;
            // A device is requested only when the parent is a connection placeholder rather than a
            // port and already has a device. The placeholder's port name is passed along.
            if (node != null && !node.Parent.IsPort && node.Parent.IsConnectionPlaceholder && node.Parent.Device != null)
                node.Parent.RequestAddDevice(node.Parent.ConnectionPortName);
        }
    }
}
