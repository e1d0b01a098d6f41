/*
 * Builds and shows the phasing wizard, driven by the function through FunctionWizardBehaviour. The
 * warning page comes before the done page, and HasFinishButton is cleared. The dialog's result is
 * returned, and the dialog is disposed once ShowChildDialog returns.
 */
using System.Windows;

using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Properties;

using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.AgileDrive.Views.Phasing
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (WizardDialog wizardDialog = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                CommonWizardInit.InitWizard(wizardDialog, Localizable.StrPhasing, true,
                    Localizable.StrPhasingInProgress, function);

                wizardDialog.AddPage(new Page_Warning(wizardDialog));
                wizardDialog.AddPage(new Page_Done(wizardDialog));

                wizardDialog.HasFinishButton = false;


                return parent.ShowChildDialog(sender, wizardDialog, true, WindowLocation.Middle);
            }
        }
    }
}
