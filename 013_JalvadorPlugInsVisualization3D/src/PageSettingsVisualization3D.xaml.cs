/*
 * A settings page that copies three boolean application settings into pairs of radio buttons and
 * back. The constructor binds to the settings object, shows the firmware version needed for the
 * FIFO feature, then fills the controls. Saving writes the checked states back and persists them.
 * Reload and reset restore the stored or default values and refresh the controls.
 */
using System.Windows;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Windows.Native;

namespace Jalvador.PlugIns.Visualization3D
{
	public partial class PageSettingsVisualization3D : PageSettingsBase
	{
		public override string	HelpKeyword				=> "MotionPerfect/Options";

		/// <summary>
		/// Frame period in milliseconds taken from the display refresh rate; 60 Hz gives 1000/60 ≈
		/// 16.67 ms. It is null when no frequency is available.
		/// </summary>
		public static double? EstimatedCapturePeriod =>
			HelperMethods.GetDisplayFrequency() is { } hz ? 1000.0 / hz : default(double?);

		public PageSettingsVisualization3D()
		{
            TreePath = Localizable.TreePathVisualization3DSettings;

            DataContext	= Settings.Default;
			InitializeComponent();
            
            var versionRanges = FeaturesHelper.GetFeatureVersionRanges("FIFO_SCOPE");
            // Uses the minimum of the first version range, or shows 0 when no ranges are returned.
            __runFIFOMinVersion.Text = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrUpdateFirmwareToAtLeast_0_InOrderToUseFIFO, versionRanges is { Length: > 0 } ? versionRanges[0].Min : 0.0000M);

			SettingsToControls();
		}

		private void SettingsToControls()
		{
			// Each setting drives two mutually exclusive buttons: one takes the value and the
			// other takes its negation.
			__rbModePRMBLK.IsChecked = !Settings.Default.UseScope;
			__rbModeSCOPE.IsChecked = Settings.Default.UseScope;

			__rbTableAddressAuto.IsChecked = Settings.Default.AutoStartAddress;
			__rbTableAddressManual.IsChecked = !Settings.Default.AutoStartAddress;

			__rbCapturePeriodAuto.IsChecked = Settings.Default.AutoPeriod;
			__rbCapturePeriodManual.IsChecked = !Settings.Default.AutoPeriod;
		}

		public override void SaveValues()
		{
			// Comparing with true treats an unset (null) check state as false.
			Settings.Default.UseScope = __rbModeSCOPE.IsChecked == true;
			Settings.Default.AutoStartAddress = __rbTableAddressAuto.IsChecked == true;
			Settings.Default.AutoPeriod = __rbCapturePeriodAuto.IsChecked == true;
			Settings.Default.Save();
		}

		public override void ReloadValues()
		{
            Settings.Default.Reload();
            SettingsToControls();
        }

        public override void ResetValues()
        {
			Settings.Default.Reset();
            SettingsToControls();
        }
    }
}
