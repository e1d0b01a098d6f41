using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;
using System.Windows;
using Jalvador.DrivesLib.Properties;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
    /// <summary>
    /// Factory that creates and executes the import parameters wizard.
    /// </summary>
    public static class Wizard
    {
        /// <summary>
        /// Creates and runs the wizard for importing parameters from a file
        /// </summary>
        /// <param name="sender">The FrameworkElement that triggered the wizard</param>
        /// <param name="function">The function model containing the import functionality</param>
        /// <param name="parent">The parent main window interface</param>
        /// <returns>Dialog result indicating if the wizard completed successfully</returns>
        public static bool? Run(FrameworkElement sender, Function function, IMainWindow parent)
        {
            // The dialog is disposed when the method returns, after the modal call has finished.
            using (var wizardDialog = new WizardDialog(new FunctionWizardBehaviour(function)))
            {
                string cancelButtonText = Localizable.StrCancel;
                CommonWizardInit.InitWizard(wizardDialog,Localizable.StrImportParameters, false, cancelButtonText, function);

                // Pages are added in the order the wizard shows them: warning, file choice, load
                // from device, import, done.
                wizardDialog.AddPage(new Page_Warning(wizardDialog));
                wizardDialog.AddPage(new Page_SelectFile(wizardDialog));
                wizardDialog.AddPage(new Page_LoadDriveParameters(wizardDialog));
                wizardDialog.AddPage(new Page_Import(wizardDialog));
                wizardDialog.AddPage(new Page_Done(wizardDialog));

                // The call blocks until the modal dialog closes and returns its dialog result.
                return parent.ShowChildDialog(sender, wizardDialog, true, WindowLocation.CenterWindowChild);
            }
        }
    }
}
