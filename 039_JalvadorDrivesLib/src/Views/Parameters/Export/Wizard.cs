/*
 * Runs the parameter export wizard as a modal child dialog of the main window, with its pages in
 * order: select parameters, pick a file, then export.
 */
using System.Windows;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views.Parameters.Export
{
	public static class Wizard
	{
		public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
		{
			using (var appWizard = new WizardDialog(new FunctionWizardBehaviour(function)))
			{
				CommonWizardInit.InitWizard(appWizard, Localizable.StrExportParameters, false, Localizable.StrCancel, function);
				appWizard.AddPage(new Page_SelectParameters(appWizard));
				appWizard.AddPage(new Page_SelectFile(appWizard));
				appWizard.AddPage(new Page_Export(appWizard));
				function.MoveNext(); // hook nextbutton to first page
				// The using block disposes the dialog once ShowChildDialog has returned its
				// result.
				return parent.ShowChildDialog(sender, appWizard, true, WindowLocation.Center);
			}
		}
	}
}
