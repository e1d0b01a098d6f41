/*
 * Presents a choice between replacing or merging the Ethernet settings stored in the startup
 * program, inside a TaskDialog. Each command button records its Result in UserChoice and closes
 * the dialog with a true DialogResult. The button detail texts include the startup program name.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.StartupProgram.Generators;
using ResourceDictionary = System.Windows.ResourceDictionary;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for InterfaceConfigurationDlg_EthernetOverwriteAction.xaml
    /// </summary>
    public partial class InterfaceConfigurationDlg_EthernetOverwriteAction : UserControl
    {
        public enum Result
        {
            Cancel,
            ReplaceExisting,
            Merge,
        }
        TaskDialog _parent;
        /// <summary>
        /// Defaults to Cancel, the enum's zero member, so a dialog closed without either button
        /// reads as cancelled.
        /// </summary>
        public Result UserChoice;

        public InterfaceConfigurationDlg_EthernetOverwriteAction(TaskDialog parent)
        {
            _parent = parent;

            InitializeComponent();

            (__buttonClearExisting.Header as TaskDialogCommandButtonHeader).Details = string.Format(StringTable.StrClearExistingEthetnetSettingsInX, DumpHelper.StartupProgramName);
            this.__buttonClearExisting.Click += (s, e) =>
            {
                this.UserChoice = Result.ReplaceExisting;
                // Setting DialogResult to true closes the task dialog window and signals a
                // confirmed choice to its caller.
                _parent.TaskDialogWindow.DialogResult = true;
            };

            (__buttonMerge.Header as TaskDialogCommandButtonHeader).Details = string.Format(StringTable.StrMergeWithExistingEthetnetSettingsInX, DumpHelper.StartupProgramName);
            this.__buttonMerge.Click += (s, e) =>
                {
                    this.UserChoice = Result.Merge;
                    _parent.TaskDialogWindow.DialogResult = true;
                };
        }
    }
}
