/*
 * Status panel for one EtherCAT device, bound to the tool object passed in. Both button handlers
 * open the same FoE send-file wizard for the tool's controller, module slot and device address as
 * a child dialog, wrapped in the main window's RunTryCatchBlock. They differ only in the last flag
 * passed to Create.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDeviceControl_Status.xaml
    /// </summary>
    public partial class EtherCATDeviceControl_Status : UserControl
    {
        private EtherCATDeviceControl.MyTool _tool;

        internal EtherCATDeviceControl_Status(EtherCATDeviceControl.MyTool tool)
        {
            DataContext = _tool = tool;
            InitializeComponent();
        }

        private void OnDownload_FoE_Click(object sender, RoutedEventArgs e)
        {
            _tool.MainWindow.RunTryCatchBlock(() =>
            {
                _tool.MainWindow.ShowChildDialog(FoE.SendFileWizard.Create(_tool.Controller, _tool.ModuleControl.Module.Slot, _tool.Device.Address, false), true);
            });
        }

        private void OnUpload_FoE_Click(object sender, RoutedEventArgs e)
        {
            _tool.MainWindow.RunTryCatchBlock(() =>
            {
                // Same call as the download handler except that Create receives true as its last
                // argument.
                _tool.MainWindow.ShowChildDialog(FoE.SendFileWizard.Create(_tool.Controller, _tool.ModuleControl.Module.Slot, _tool.Device.Address, true), true);
            });
        }
    }
}
