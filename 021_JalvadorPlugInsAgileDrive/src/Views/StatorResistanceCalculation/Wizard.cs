/*
 * Builds and shows the stator resistance calculation wizard, driven by the function through
 * FunctionWizardBehaviour. The pages run warning then done, and HasFinishButton is cleared.
 * ShowChildDialog's result is returned, and the using block disposes the dialog once that call
 * returns.
 */
using System.Windows;

using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Properties;

using Jalvador.SharedLibrary;

using Jalvador.Themes;

namespace Jalvador.PlugIns.AgileDrive.Views.StatorResistanceCalculation
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (WizardDialog wizardDialog = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                CommonWizardInit.InitWizard(wizardDialog, Localizable.StrStatorResistanceCalculation, true,
                    Localizable.StrStatorResistanceCalculationInProgress, function);

                wizardDialog.AddPage(new Page_Warning(wizardDialog));
                wizardDialog.AddPage(new Page_Done(wizardDialog));

                wizardDialog.HasFinishButton = false;


                return parent.ShowChildDialog(sender, wizardDialog, true, WindowLocation.Middle);
            }
        }
    }
}
