using System;
using System.Windows;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// Lets the user pick one of the device's profiles and apply it to the device: the profile's
    /// parameters are set on the controller and, when asked, stored in MC_CONFIG too. The profile
    /// list is read again afterwards, so the applied profile shows as active.
    /// </summary>
    public partial class ChangeDeviceProfileWindow : Jalvador.Themes.TWindow, IHelp
    {
        private readonly DeviceProfileManager _profileManager;
        private readonly IController _controller;

        public ChangeDeviceProfileWindow(DeviceProfileManager profileManager, IController controller)
        {
            _profileManager = profileManager ?? throw new ArgumentNullException(nameof(profileManager));
            _controller = controller;
            DataContext = profileManager;
            InitializeComponent();
            __profiles.SelectedItem = profileManager.ActiveProfile;
        }

        public string HelpKeyword => "MotionPerfect/EtherCAT_Device_Profile";

        public bool SupportsHelp => true;

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            if (!(__profiles.SelectedItem is IDeviceProfile profile))
                return;

            try
            {
                profile.Apply(_profileManager.Device, _controller, __storeToMC_CONFIG.IsChecked == true);
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => _profileManager.Refresh(_controller, false, oc), new SimpleCommunicationsContext(), 500);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }
    }
}
