/*
 * Settings page for DX5 drives, whose save, reload and reset actions all act on the shared default
 * DriveSettings instance rather than on page-local state.
 */
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive
{
    public partial class PageSettings_DX5 : PageSettingsBase
    {
        public PageSettings_DX5()
        {
            // The tree path is assigned before the XAML components load.
            this.TreePath = Properties.Localizable.StrDrives_DX5;
            InitializeComponent();
        }

        public override void SaveValues()
        {
            Properties.DriveSettings.Default.Save();
        }

        public override void ReloadValues()
        {
            Properties.DriveSettings.Default.Reload();
        }

        public override void ResetValues()
        {
            Properties.DriveSettings.Default.Reset();
        }
    }
}
