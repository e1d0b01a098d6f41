/*
 * Backs the robot tool page of the options dialog, binding the page to the default settings
 * instance and sending save, reload and reset requests to that same instance.
 */
using System.Windows;

using Jalvador.SharedLibrary;

using Sett = Jalvador.PlugIns.RoboTool.Properties.Settings;
using Lcl = Jalvador.PlugIns.RoboTool.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for the robot tool section of the options
    /// </summary>
    public partial class PageSettingsRobotTool : PageSettingsBase
    {
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Options_Robot_Tool"; }
        }

        public PageSettingsRobotTool()
        {
            TreePath = Lcl.StrRobotTool;
            this.DataContext = Sett.Default;
            InitializeComponent();
        }

        /// <summary>
        /// Save stores the current values, Reload replaces unsaved edits with stored values, and
        /// Reset restores defaults.
        /// </summary>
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
