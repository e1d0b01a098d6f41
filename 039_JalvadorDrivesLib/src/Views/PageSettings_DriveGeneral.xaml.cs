using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views {
	/// <summary>
	/// Interaction logic for PageSettings_DriveGeneral.xaml
	/// </summary>
	public partial class PageSettings_DriveGeneral : PageSettingsBase {
		/// <summary>
		/// Reloads stored values before InitializeComponent so the bindings read current settings.
		/// </summary>
		public PageSettings_DriveGeneral() {
            TreePath = Localizable.StrDrives_General;

            // Reload the settings.
            SharedLib_SettingsProxy.Default.SharedLibSettings_Reload();

			InitializeComponent();
		}

		//==========================================
		//save the different values from the dialog
		//------------------------------------------
		public override void SaveValues(){
			//save changes to the application
            SharedLib_SettingsProxy.Default.SharedLibSettings_Save();
		}

		/// <summary>
		/// Discards unsaved edits by reading the stored shared settings again.
		/// </summary>
		public override void ReloadValues(){
			SharedLib_SettingsProxy.Default.SharedLibSettings_Reload();
		}

		/// <summary>
		/// Restores the shared settings to their defaults; the change affects every user of the
		/// proxy.
		/// </summary>
		public override void ResetValues() {
			SharedLib_SettingsProxy.Default.SharedLibSettings_Reset();
		}
	}
}
