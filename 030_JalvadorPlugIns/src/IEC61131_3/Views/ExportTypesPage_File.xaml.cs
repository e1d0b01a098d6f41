/*
 * Provides the wizard page that chooses the XML file to export types to, and runs that export when
 * the wizard finishes. The page shares the wizard's DataContext, an ExportTypesContext, and reads
 * and writes its FileName. Activating the page gates the Next state on a non-empty file name and
 * opens the browse dialog by itself when no name is set yet. On Finish, ExportToXml runs through
 * CancelableOperation.ExecuteInThread. Success closes the wizard and confirms the target file,
 * failure shows an error report, and a cancellation is ignored.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class ExportTypesPage_File
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportTypesPage_File"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public ExportTypesPage_File(WizardDialog dialog)
            : base(Properties.Localizable.StrSaveToFile, Properties.Localizable.StrSpecifyFileToExport, dialog)
        {
            FinishButtonText = Localizable.StrExport;

            InitializeComponent();

            // The export runs from the dialog's Finish event rather than from a control on this
            // page.
            dialog.Finish += OnDialogFinish;
        }

        /// <summary>
        /// Handles the Click event of the __btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

            Debug.Assert(context != null);
            // Seeding the dialog with the current context name lets a repeated browse start from
            // the previous choice.
            var fd = new FileSaveDialog("xml")
            {
                DefaultExt = "xml",
                Filter = Localizable.FilterXmlFiles,
                FileName = context.FileName
            };

            // A cancelled or closed dialog (false or null) leaves both the context and the Next
            // state untouched.
            if (fd.ShowDialog(Wizard) != true)
                return;

            context.FileName = fd.FileName;

            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
        }

        /// <summary>
        /// Called when [dialog finish].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            var context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

            Debug.Assert(context != null);

            // With no file name, Finish does nothing here and DialogResult stays unset.
            if (!string.IsNullOrEmpty(context.FileName))
            {
                try
                {
                    // The export runs through ExecuteInThread with a new
                    // SimpleCommunicationsContext and the argument 100 passed as given, and any
                    // exception it raises, including a cancellation, reaches the catch below.
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        context.ExportToXml();
                    }, new SimpleCommunicationsContext(), 100);
                    // DialogResult is set only after ExportToXml returns without throwing, so the
                    // success message never follows a failed export.
                    Wizard.DialogResult = true;
                    MPMessageBox.Show(MPMessageBox.Outlook.Standard,
                        MPSingletons.MainWindow.Window,
                        Properties.Localizable.StrTypesExported,
                        string.Format(Properties.Localizable.StrTypesExportedTo_0_, context.FileName),
                        true);
                }
                catch (Exception ex)
                {
                    // A cancellation is swallowed silently, and because DialogResult was not set
                    // the wizard stays open.
                    if (!ex.IsCancel())
                    {
                        MPErrorReport.ReportError(MPSingletons.MainWindow.Window,
                            Properties.Localizable.StrErrorExportingTypes,
                            ex);
                    }
                }
            }
        }

        /// <summary>
        /// Called when [activate page].
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            var context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

            Debug.Assert(context != null);
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
            // The browse is posted through Dispatcher.BeginInvoke so the file dialog opens after
            // activation has completed instead of inside it.
            if (string.IsNullOrEmpty(context.FileName))
            {
                //Jump to the browse
                Dispatcher.BeginInvoke(new System.Action(() => __btnBrowse_Click(null, null)));
            }
        }
    }
}
