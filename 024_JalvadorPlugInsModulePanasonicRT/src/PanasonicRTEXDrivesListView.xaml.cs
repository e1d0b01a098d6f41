/*
 * Lists Panasonic RTEX drives and adds a rights check before a drive's tool window opens.
 */
using System.Windows;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXDrivesListView.xaml
    /// </summary>
    public partial class PanasonicRTEXDrivesListView : IntelligentDevicesListViewBase
    {
        public PanasonicRTEXDrivesListView()
        {
            InitializeComponent();
        }

        #region Overrides

        /// <summary>
        /// The base check runs first. Only if it passes is the drive control factory asked whether
        /// opening is allowed, and a refusal shows a no-rights tooltip on the clicked element.
        /// </summary>
        public override bool BeforeOpenDeviceToolWindow(IIntelligentDevice device, FrameworkElement frameworkElement)
        {
            if (!base.BeforeOpenDeviceToolWindow(device, frameworkElement))
                return false;

            var result = PanasonicRTEXDriveControl.Factory.CanOpen;
            if (!result)
                ShowTooltipMessage(frameworkElement, Properties.Localizable.ErrCannotOpenNoRights);

            return result;
        }

        #endregion
    }
}
