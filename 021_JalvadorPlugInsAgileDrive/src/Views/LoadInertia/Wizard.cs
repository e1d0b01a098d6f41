/*
 * Builds and shows the inertia detection wizard, driven by the function through
 * FunctionWizardBehaviour. It holds the warning, setup and done pages in that order, and
 * HasFinishButton is left as the dialog sets it. The dialog is disposed once ShowChildDialog
 * returns, and that call's result is passed back.
 */
using System.Windows;

using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views;

using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.AgileDrive.Views.LoadInertia
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (WizardDialog wizardDialog = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                CommonWizardInit.InitWizard(wizardDialog, Localizable.StrInertiaDetection, true,
                    Localizable.StrInertiaDetectionInProgress, function);

                wizardDialog.AddPage(new Page_Warning(wizardDialog));
                wizardDialog.AddPage(new Page_Setup(wizardDialog));
                wizardDialog.AddPage(new Page_Done(wizardDialog));

                return parent.ShowChildDialog(sender, wizardDialog, true, WindowLocation.Middle);
            }
        }
    }
}
