/*
 * Runs the inertia detection wizard for a function as a child dialog of the main window. The
 * wizard has three pages, warning, setup and done, and the method returns the dialog result. The
 * dialog is disposed once it closes.
 */
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.LoadInertia
{
    public static class Wizard
	{
		#region Public static helpers

		public static bool? Run(System.Windows.FrameworkElement sender, Function function, IMainWindow parent)
		{
			using (var dlg = new WizardDialog(new FunctionWizardBehaviour(function)))
			{
				CommonWizardInit.InitWizard(dlg, DrivesLib.Properties.Localizable.StrInertiaDetection, true, DrivesLib.Properties.Localizable.StrInertiaDetectionInProgress, function);

				// Pages are added in the order the function's states advance, from warning to
				// setup to done.
				dlg.AddPage(new Page_Warning(dlg));
				dlg.AddPage(new Page_Setup(dlg));
				dlg.AddPage(new Page_Done(dlg));
				return parent.ShowChildDialog(sender, dlg);
			}
		}

		#endregion
	}
}
