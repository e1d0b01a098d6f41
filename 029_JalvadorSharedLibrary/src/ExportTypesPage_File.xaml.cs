using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using System.Windows.Forms;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ExportTypesPage_File.xaml
    /// </summary>
    public partial class ExportTypesPage_File : WizardPageBase
    {
        #region C'tor

        /// <summary>
        /// Initializes a new instance of <see cref="ExportTypesPage_File" />.
        /// </summary>
        /// <param name="dialog">The parent dialog.</param>
        public ExportTypesPage_File(WizardDialog dialog) : base(Jalvador.SharedLibrary.Properties.Localizable.StrSaveToFile, Jalvador.SharedLibrary.Properties.Localizable.StrSpecifyFileToExport, dialog)
        {
            FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrExport;

            InitializeComponent();

            dialog.Finish += OnDialogFinish;
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Handles the event when the Finish button was clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            ExportTypesWizard.ExportTypesContext context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;
            // With no file chosen, Finish does nothing and the wizard stays open.
            if (!string.IsNullOrEmpty(context.FileName))
            {
                try
                {
                    // The export runs on a worker thread through CancelableOperation; a cancel
                    // comes back as an exception and skips the close and the message below.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                        oc =>
                        {
                            context.ExportToXml();
                        },
                        new SimpleCommunicationsContext(),
                        100);
                    
                    // close wizard
                    Wizard.DialogResult = true;

                    // notify user about export
                    MPMessageBox.Show(
                        MPMessageBox.Outlook.Information,
                        MPSingletons.MainWindow.Window,
                        Jalvador.SharedLibrary.Properties.Localizable.StrTypesExported,
                        string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrTypesExportedTo_0_, context.FileName),
                        true);
                }
                catch (Exception ce)
                {
                    if (!ce.IsCancel())
                    {
                        MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrExportingTypesFailed, ce);
                    }
                }
            }
        }

        #endregion

        #region Base class overrides
        
        /// <summary>
        /// Called when the wizard is activating this page.
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            ExportTypesWizard.ExportTypesContext context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;
            // The page can finish only once a target file has been chosen.
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);

            /// This is because we create a new window in the
            /// event handler, which will break modal dialog boxes...
            if (string.IsNullOrEmpty(context.FileName))
            {
                // Posted to the dispatcher so the save dialog opens after activation has finished,
                // not from inside the activation handler.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    __btnBrowse_Click(null, null);
                }));
            }
        }
        #endregion

        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ExportTypesWizard.ExportTypesContext context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

            // ask a msgbox dialog
            FileSaveDialog dlg = new FileSaveDialog("xml");
            dlg.DefaultExt = "xml";
            dlg.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterXmlFiles;
            dlg.FileName = context.FileName;

            // A cancelled save dialog keeps the previous file name and leaves the finish state
            // unchanged.
            if (dlg.ShowDialog(Wizard) != true) { return; }

            context.FileName = dlg.FileName;
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
        }
    }
}
