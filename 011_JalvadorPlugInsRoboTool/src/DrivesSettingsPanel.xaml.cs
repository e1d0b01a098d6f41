/*
 * Runs the commands of the drives settings page: writing drive settings to STARTUP, applying
 * recommended parameter values and restarting the drives. Each handler reads a Drives_VM from the
 * page's data context and delegates the work to it. The CanExecute handlers require its Root to be
 * in editing mode, and the first two also need at least one drive whose EditorContext has an
 * Editor. Applying recommended values runs inside the main window's RunTryCatchBlock: it fetches
 * the parameter list, asks the user to confirm and then applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for DrivesSettingsPanel.xaml
    /// </summary>
    public partial class DrivesSettingsPanel : PageWithErrorSupport
    {
        /// <summary>
        /// Static field initializers run in textual order, so this must stay above
        /// Cmd_RestartDrives, which reads it as its owner type.
        /// </summary>
        private static Type ThisType = typeof(PageWithErrorSupport);

        public static RoutedUICommand Cmd_WriteDrivesToStartup = new RoutedUICommand(CmdWriteToSTARTUP, "Cmd_WriteDrivesToStartup", typeof(DrivesSettingsPanel));
        public static RoutedUICommand Cmd_ApplyRecommendedValues = new RoutedUICommand(CmdApplyRecommendedValues, "Cmd_ApplyRecommendedValues", typeof(DrivesSettingsPanel));
        public static RoutedUICommand Cmd_RestartDrives = new RoutedUICommand(StrRestartDrives, "Cmd_RestartDrives", ThisType);

        public DrivesSettingsPanel()
        {
            InitializeComponent();
        }

        private void Cmd_WriteDrivesToStartup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Drives_VM vm = this.GetDataContext<Drives_VM>();
            // The same condition as Cmd_ApplyRecommendedValues_CanExecute: a data context, a root
            // in editing mode and a drive whose editor context holds an editor.
            e.CanExecute = vm != null && vm.Root != null && vm.Root.IsEditing && vm.Drives.Any(x => x.EditorContext != null && x.EditorContext.Editor != null);
        }

        private void Cmd_WriteDrivesToStartup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Drives_VM model = this.GetDataContext<Drives_VM>();
            if (model != null && model.Root != null && model.Root.IsEditing)
            {
                // Passes the command source to the view model if it is a FrameworkElement;
                // otherwise it passes the nearest FrameworkElement above the source in the visual
                // tree.
                FrameworkElement visual = e.OriginalSource as FrameworkElement ?? (e.OriginalSource as DependencyObject).FindVisualParent<FrameworkElement>();
                model.WriteToSTARTUP(visual);
            }
        }

        private void Cmd_ApplyRecommendedValues_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Drives_VM vm = this.GetDataContext<Drives_VM>();
            e.CanExecute = vm != null && vm.Root != null && vm.Root.IsEditing && vm.Drives.Any(x => x.EditorContext != null && x.EditorContext.Editor != null);
        }

        private void Cmd_ApplyRecommendedValues_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                Drives_VM vm = this.GetDataContext<Drives_VM>();
                if (vm != null && vm.Root.IsEditing)
                {
                    // The method is able to return a null list -> the message box is therefore correctly computed
                    List<RoboPreset.DriveParameters> toApply = vm.GetDriveParametersToApply();
                    // A null list means no recommended values apply to this drive; the user is
                    // told so, and nothing is asked or changed.
                    if (toApply == null)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Ok, this, StrApplyRecommendedValues, StrNoValuesApplicableToThisDrive, true);
                        return;
                    }
                    // Parameters are applied only after the user confirms in
                    // AskToApplyDriveParameters.
                    if (vm.AskToApplyDriveParameters(toApply, this))
                    {
                        vm.ApplyDriveParameters(toApply);
                    }
                }
            });
        }

        private void Cmd_RestartDrives_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Drives_VM vm = this.GetDataContext<Drives_VM>();
            // Restarting needs only the root in editing mode, not a drive editor.
            e.CanExecute = vm != null && vm.Root != null && vm.Root.IsEditing;
        }

        private void Cmd_RestartDrives_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Drives_VM model = this.GetDataContext<Drives_VM>();
            if (model != null)
            {
                FrameworkElement visual = e.OriginalSource as FrameworkElement ?? (e.OriginalSource as DependencyObject).FindVisualParent<FrameworkElement>();
                model.RestartDrives(visual);
            }
        }
    }
}
