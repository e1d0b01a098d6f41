/*
 * Settings page that labels itself with the localized DX4 drives name for the settings tree and
 * hands the base page's save, reload and reset actions straight to the shared
 * DriveSettings.Default object.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive
{
    /// <summary>
    /// Interaction logic for PageSettings_DX4.xaml
    /// </summary>
    public partial class PageSettings_DX4 : PageSettingsBase
    {
        public PageSettings_DX4()
        {
            // TreePath is assigned before InitializeComponent, so the name is already set when the
            // XAML content loads.
            TreePath = Localizable.StrDrives_DX4;    // set the tree display path name
            InitializeComponent();
        }

        public override void SaveValues()
        {
            DriveSettings.Default.Save();
        }

        public override void ReloadValues()
        {
            DriveSettings.Default.Reload();
        }

        public override void ResetValues()
        {
            DriveSettings.Default.Reset();
        }
    }
}
