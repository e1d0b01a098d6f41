/*
 * Wizard page where the user picks which devices receive the firmware. It belongs to the
 * choose-devices state. Its Select All and Select None buttons set the IsSelected flag of every
 * target in the context's device list. When there is no context or no list, the buttons do
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Interaction logic for Page_ChooseDevices.xaml
    /// </summary>
    public partial class Page_ChooseDevices : FirmwareUpgradePageBase
    {
        #region Method -> Construction
        public Page_ChooseDevices(WizardDialog parent)
            : base(Localizable.StrChooseDevices, Localizable.StrPleaseSelectWhichDevicesToUpdate, parent, false)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only for State_ChooseDevices, which ties this page to that function state.
        /// </summary>
        protected override bool RecognizeState(Models.IFunctionState state)
        {
            return state is State_ChooseDevices;
        }
        #endregion Method -> Construction

        /// <summary>
        /// Each target's IsSelected is set directly, so any binding on that flag picks up the
        /// change.
        /// </summary>
        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            if (Context?.Devices != null)
            {
                foreach (Models.Functions.FirmwareUpgrade.FirmwareUpgrade.Target t in Context.Devices)
                {
                    t.IsSelected = true;
                }
            }
        }

        private void OnSelectNoneClick(object sender, RoutedEventArgs e)
        {
            if (Context?.Devices != null)
            {
                foreach (Models.Functions.FirmwareUpgrade.FirmwareUpgrade.Target t in Context.Devices)
                {
                    t.IsSelected = false;
                }
            }
        }
    }//class
}
