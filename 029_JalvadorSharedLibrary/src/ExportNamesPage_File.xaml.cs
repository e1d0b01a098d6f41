/*
 * Drives the export wizard's last page, where the user picks a CSV file to write and the export
 * runs. Activating the page with no file name chosen opens the save dialog at once. A chosen name
 * is kept in the wizard's shared export context. The page hooks the dialog's Finish event, so the
 * export happens when Finish is pressed rather than through a separate next step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ExportNamesPage_File.xaml
    /// </summary>
    public partial class ExportNamesPage_File : WizardPageBase
    {
        public ExportNamesPage_File(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePageFile,
                   Jalvador.SharedLibrary.Properties.Localizable.StrSelectExportFile,
                   dialog)
        {
            // We can't actually finish this operation, though as we'll handle
            // the Finish operation differently
            FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrExport;
            InitializeComponent();

            // The handler stays attached for the dialog's lifetime. Finish therefore always routes
            // through OnDialogFinish while this page exists.
            dialog.Finish += OnDialogFinish;
        }

        /// <summary>
        /// With no file name chosen, Finish does nothing here and DialogResult is left unset.
        /// Otherwise the export runs. Success closes the wizard with a true result and reports the
        /// target file. Any exception reaching the catch is shown as a CSV export error.
        /// </summary>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            ExportNamesWizard.ExportNamesContext context = Wizard.DataContext as ExportNamesWizard.ExportNamesContext;
            if (!string.IsNullOrEmpty(context.FileName))
            {
                try
                {
                    // DoExport on the shared context runs through CancelableOperation.
                    // Wizard.DialogResult is only set if this call returns without throwing.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => { context.DoExport(); }, new SimpleCommunicationsContext(), 100);
                    Wizard.DialogResult = true;
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrDescriptionsExported, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrDescriptionsExportedTo_0_, context.FileName), true);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrErrorExportingCSVFile, ex);
                }
            }
            
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            ExportNamesWizard.ExportNamesContext context = Wizard.DataContext as ExportNamesWizard.ExportNamesContext;
            // Next stays disabled until a file name exists, because later steps rely on
            // context.FileName.
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);

            if (string.IsNullOrEmpty(context.FileName))
            {
                // Queued with BeginInvoke instead of called directly, so the save dialog opens
                // after page activation has finished.
                this.Dispatcher.BeginInvoke(new Action(() => __btnBrowse_Click(null, null)));
            }
        }

        /// <summary>
        /// The dialog starts from the current file name. If it is cancelled or closed, the context
        /// and the Next state are left untouched.
        /// </summary>
        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ExportNamesWizard.ExportNamesContext context = Wizard.DataContext as ExportNamesWizard.ExportNamesContext;
            FileSaveDialog dlg = new FileSaveDialog("csv");
            dlg.DefaultExt = "csv";
            dlg.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;
            dlg.FileName = context.FileName;

            bool? ret = dlg.ShowDialog(Wizard);
            if (ret != true)
                return;

            context.FileName = dlg.FileName;
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
        }
    }
}
