/*
 * EtherCAT drives list that adds a per-device rights check before a device tool window opens.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDrivesListView.xaml
    /// </summary>
    public partial class EtherCATDrivesListView : IntelligentDevicesListViewBase
    {
        public EtherCATDrivesListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base result is kept unless the device's parent is an EtherCATDevice with a
        /// registered descriptor. In that case, the Enabled flag of its functionality settings
        /// decides, and a refusal is shown as a tooltip.
        /// </summary>
        public override bool BeforeOpenDeviceToolWindow(IIntelligentDevice device, FrameworkElement frameworkElement)
        {
            var result = base.BeforeOpenDeviceToolWindow(device, frameworkElement);
            if (result)
            {
                var ethercat = device.Parent as EtherCATDevice;
                if (ethercat != null)
                {
                    var vid = ethercat.VendorID ?? 0; // 0x0 - stands for undefined
                    var pid = ethercat.ProductID ?? 0;
                    var descriptor = IntelligentDeviceExtensionRegistry.GetDescriptor(KnownModuleIDs.ModuleEtherCAT, vid, pid);
                    if (descriptor != null)
                    {
                        // The settings key uses the IDs in decimal. For example, vid 2 and pid 16
                        // give "EtherCAT-2-16".
                        var functionalityConfigurable = descriptor.GetFunctionalitySettings(string.Format("EtherCAT-{0}-{1}", vid, pid));
                        result = functionalityConfigurable.Item1.Enabled;

                        if (!result)
                        {
                            ShowTooltipMessage(frameworkElement, SharedLibrary.Properties.Localizable.ErrCannotOpenNoRights);
                        }
                    }
                }
            }

            return result;
        }
    }
}
