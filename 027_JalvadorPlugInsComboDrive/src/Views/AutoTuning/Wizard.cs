/*
 * Runs the auto-tuning wizard for a drive function. It builds a dialog whose behaviour follows
 * that function, applies the shared wizard setup with the auto-tune title and in-progress text,
 * and adds six pages in sequence. It then shows the dialog centred on its owner as a child of the
 * main window and returns that call's result.
 */
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

using System.Windows;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning;

public static class Wizard
{
    public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
    {
        // The using declaration disposes the dialog when Run returns, which is after
        // ShowChildDialog has come back.
        using var wizard = new WizardDialog(new FunctionWizardBehaviour(function));
        CommonWizardInit.InitWizard(wizard, Localizable.StrAutoTuneParameters, true, Localizable.StrAutoTuningParametersInProgress, function);

        // Pages are added one after another, so reordering these calls changes the order of the
        // wizard's steps.
        wizard.AddPage(new Page_Warning(wizard));
        wizard.AddPage(new Page_LoadInertia(wizard));
        wizard.AddPage(new Page_Setup(wizard));
        wizard.AddPage(new Page_MotionTrajectory(wizard));
        wizard.AddPage(new Page_Calculate(wizard));
        wizard.AddPage(new Page_Done(wizard));

        return parent.ShowChildDialog(sender, wizard, true, WindowLocation.CenterOwner);
    }
}
