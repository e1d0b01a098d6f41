/*
 * Project options page. It chooses the external merge/compare tool and manages the project backup
 * settings. The merge provider setting is captured when the page is built so ReloadValues can
 * restore it. SaveValues writes the selected tool's name, persists custom tools and saves the
 * backup settings. A custom-tool dialog can define or replace the selected tool. Turning on the
 * open-project-folder option asks for confirmation first.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_Project.xaml
    /// </summary>
    public partial class PageSettings_Project : PageSettingsBase
    {
        public MergeToolList MergeTools { get; private set; }

        /// <summary>
        /// Provider name as it was when the page was constructed; ReloadValues writes it back to
        /// undo any provider change made since then.
        /// </summary>
        private string _mergeToolSaved;

        public override string HelpKeyword { get { return "MotionPerfect/Options_Project"; } }
        public PageSettings_Project()
        {
            TreePath = LocalResources.StringTable.TitleProject;
            MergeTools = AppSolution.MergeTools;
            _mergeToolSaved = Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider;
            InitializeComponent();
        }

        public override void SaveValues()
        {
            // Stores the tool name, or null when nothing is selected in the combo box.
            Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider = __cbProviders.SelectedItem != null ?
                ((MergeTool)__cbProviders.SelectedItem).Name
                : null;
            MergeTools.SaveCustom();
            Jalvador.MotionPerfect.Properties.ProjectBackupSettings.Default.Save();
        }

        public override void ReloadValues()
        {
            // Only the provider and the backup settings are restored; custom tools already created
            // by SetCutomTool are kept.
            Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider = _mergeToolSaved;
            Jalvador.MotionPerfect.Properties.ProjectBackupSettings.Default.Reload();
        }

        public override void ResetValues()
        {
            // Resets only the backup settings; the merge provider is left unchanged.
            Jalvador.MotionPerfect.Properties.ProjectBackupSettings.Default.Reset();
        }

        public override void OnPageActivate()
        {
            base.OnPageActivate();
            // Install status is re-checked each time the page is shown, so tools installed or
            // removed in the meantime are reflected.
            MergeTools.RefreshToolsInstallStatus();
        }

        private void OnClick_btnCustom(object sender, RoutedEventArgs e)
        {
            ProjectCheck.ProgramCompareTool dlg = new();
            dlg.Owner = Window.GetWindow(this);
            // The dialog starts with the selected tool's executable and arguments, or with empty
            // fields when no tool is selected.
            MergeTool activeTool = (MergeTool)__cbProviders.SelectedItem;
            if (activeTool != null)
            {
                dlg.Exe = activeTool.Exe;
                dlg.Arguments = activeTool.Args;
            }
            else
            {
                dlg.Exe = string.Empty;
                dlg.Arguments = string.Empty;
            }
            if (dlg.Icon == null && dlg.Owner != null)
            {
                dlg.Icon = dlg.Owner.Icon; // Avoid unnecessary window icon loading. We are in main window context. Try to reuse already loaded icon.
            }
            if (dlg.ShowDialog() == true)
            {
                // If the dialog is confirmed with the same executable and arguments as the
                // selected tool, nothing changes and no custom tool is created.
                if (activeTool != null && activeTool.Args == dlg.Arguments && activeTool.Exe == dlg.Exe) return;
                // Otherwise the entries become the custom tool, which is then selected in the
                // combo box.
                activeTool = MergeTools.SetCutomTool(dlg.Exe, dlg.Arguments);
                __cbProviders.SelectedItem = activeTool;
            }
        }

        private void OnEnableProjectBrowse(object sender, RoutedEventArgs e)
        {
            // Runs only when the option is now on. Any answer other than Yes to the warning turns
            // it back off.
            if (Jalvador.MotionPerfect.Properties.Settings.Default.EnableOpenProjectFolder &&
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), LocalResources.StringTable.StrEnableOpenProjectFolder, LocalResources.StringTable.StrThisFeatureIsDangerousDamageProject,
                        Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
            {
                Jalvador.MotionPerfect.Properties.Settings.Default.EnableOpenProjectFolder = false;
                return;
            }
        }
    }
}
