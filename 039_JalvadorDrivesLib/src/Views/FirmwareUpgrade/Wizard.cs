/*
 * Builds and shows the firmware upgrade wizard for a function. Pages are added in this order:
 * device choice (only on multi-device networks), warning, file selection, load progress, reconnect
 * and done. The dialog is shown centered on the parent and is disposed when Run returns.
 */
using System.Windows;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (WizardDialog dlg = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                // function must be a FirmwareUpgrade, because upgrade is used on the next line
                // without a null check.
                Models.Functions.FirmwareUpgrade.FirmwareUpgrade upgrade = function as Models.Functions.FirmwareUpgrade.FirmwareUpgrade;

                CommonWizardInit.InitWizard(dlg, upgrade.ProcedureName, false, Localizable.StrUpdateOperationInProgress, function);

                // Select Device Page
                if (upgrade.IsMultiDeviceNetwork)
                {
                    // Single-device networks skip this page, so the warning page comes first for
                    // them.
                    dlg.AddPage(new Page_ChooseDevices(dlg));
                }

                dlg.AddPage(new Page_Warning(dlg));

                // Select binary file
                dlg.AddPage(new Page_SelectFile(dlg));

                // Load load progress page
                dlg.AddPage(new Page_LoadProgress(dlg));

                // Reconnect
                dlg.AddPage(new Page_Reconnect(dlg));

                // Success page
                dlg.AddPage(new Page_Done(dlg));

                // The dialog result is returned from inside the using block, and the dialog is
                // disposed afterwards.
                return parent.ShowChildDialog(sender, dlg, waitForIdle: true, location: WindowLocation.CenterParent);
            }
        }
    }//class
}
