/*
 * Code-behind for the axes page of the topology editor. Axes are added to and removed from the
 * device behind the page's tree node through that device's resource manager, and entered axis
 * numbers are checked so that none is negative.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack.Editor.Pages
{
    /// <summary>
    /// Interaction logic for Axes.xaml
    /// </summary>
    public partial class Axes : UserControl
    {
        public Axes()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Resolves the device through the DataContext chain. It is null whenever the context is
        /// not a component node or any link on the way is missing.
        /// </summary>
        public Device Device { get { return (DataContext as TopologyTreeViewModel.TreeNodeComponentViewModel)?.Parent?.Device?.Device; } }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // Each Remove button's DataContext is the axis shown on its row.
            var axis = (sender as FrameworkElement)?.DataContext as Axis;
            var device = this.Device;
            if(axis != null && device != null)
                device.ResourceManager.DeleteAxis(axis, device);
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            var device = this.Device;
            var reference = device.ResourceManager.AddAxis(-1, "CSP", device);
            // Selecting the reference that AddAxis returns moves the list to the newly added axis.
            __list.SelectedItem = reference;
        }

        /// <summary>
        /// Rejects negative axis numbers and sets the localized error text. Zero and positive
        /// numbers are accepted, for example -1 fails and 0 passes.
        /// </summary>
        private bool InPlaceIntEditorControl_VerifyValue(object sender, int value, ref string errorString)
        {
            if (value < 0)
            {
                errorString = Properties.Localizable.StrNegativeAxisNumberIsNotAllowed_;
                return false;
            }

            return true;
        }
    }
}
