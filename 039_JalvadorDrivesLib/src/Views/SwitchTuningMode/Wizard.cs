/*
 * Runs the change tuning mode wizard for a function. It builds a dialog and applies the common
 * wizard setup with the reconnection message. It then adds the warning, setup and done pages in
 * that order and returns the dialog's result from the parent window.
 */
using System.Windows;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (var dlg = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                CommonWizardInit.InitWizard(dlg, Localizable.StrChangeTuningMode, false, Localizable.StrDriveReconnectionInProgress, function);

                dlg.AddPage(new Page_TuningWarning(dlg));
                dlg.AddPage(new Page_Setup(dlg));
                dlg.AddPage(new Page_Done(dlg));

                // The using block disposes dlg once ShowChildDialog returns.
                return parent.ShowChildDialog(sender, dlg, true);
            }
        }
    }
}
