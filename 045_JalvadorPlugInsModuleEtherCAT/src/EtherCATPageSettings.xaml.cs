using Jalvador.SharedLibrary;

using Sett = Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings;
using Lcl = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The EtherCAT section of the options: the EC_EXTEND and ENI editors' settings.
    /// </summary>
    public partial class EtherCATPageSettings : PageSettingsBase
    {
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Options_EtherCAT"; }
        }

        public EtherCATPageSettings()
        {
            TreePath = Lcl.StrEtherCAT;
            // Binds directly to the plug-in's user settings, which Save, Reload and Reset act on.
            this.DataContext = Sett.Default;
            InitializeComponent();
        }

        public override void SaveValues()
        {
            Sett.Default.Save();
        }

        public override void ReloadValues()
        {
            Sett.Default.Reload();
        }

        public override void ResetValues()
        {
            Sett.Default.Reset();
        }
    }
}
