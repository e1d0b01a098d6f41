/*
 * Builds and shows the current offset measurement wizard, driven by the function through
 * FunctionWizardBehaviour. It holds the warning page and then the done page, with HasFinishButton
 * cleared. ShowChildDialog's result is returned, and the using block disposes the dialog once that
 * call returns.
 */
using System.Windows;

using Jalvador.Themes;

using Jalvador.DrivesLib.Models.Functions;

using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Views;
using Jalvador.PlugIns.AgileDrive.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.CurrentOffsetMeasure
{
    public static class Wizard
    {
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            using (WizardDialog wizardDialog = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                CommonWizardInit.InitWizard(wizardDialog, Localizable.StrCurrentOffsetMeasure, true,
                    Localizable.StrCurrentOffsetMeasureInProgress, function);

                wizardDialog.AddPage(new Page_Warning(wizardDialog));
                wizardDialog.AddPage(new Page_Done(wizardDialog));

                wizardDialog.HasFinishButton = false;

                return parent.ShowChildDialog(sender, wizardDialog, true, WindowLocation.Middle);
            }
        }
    }
}
