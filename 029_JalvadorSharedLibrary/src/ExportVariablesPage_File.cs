/*
 * Implements the last page of the export wizard, where the user picks the target XML file and the
 * export runs once the wizard finishes. The page and the other wizard pages share one
 * ExportVariablesContext, read from Wizard.DataContext. Activating the page enables moving on only
 * when a file name is already set. If no name is set, the page queues the browse dialog. The
 * dialog's Finish event writes the selected variables, closes the wizard with a true result and
 * confirms, or reports any failure other than a cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for ExportVariablesPage_File.xaml
  /// </summary>
  public partial class ExportVariablesPage_File : WizardPageBase
  {
    public ExportVariablesPage_File(WizardDialog dialog) : base(Properties.Localizable.StrSaveToFile, Properties.Localizable.StrSpecifyFileToExport, dialog)
    {
      FinishButtonText = Properties.Localizable.StrExport;
      InitializeComponent();
      // The export is tied to the dialog's Finish event, not to page navigation, so it runs only
      // when the user completes the wizard.
      dialog.Finish += OnDialogFinish;
    }

    private void OnDialogFinish(object sender, EventArgs e)
    {
      ExportVariablesWizard.ExportVariablesContext context = (ExportVariablesWizard.ExportVariablesContext)Wizard.DataContext;

      // With no file name, finishing does nothing here: nothing is written and DialogResult is
      // left unset.
      if (!string.IsNullOrEmpty(context.FileName))
      {
        try
        {
          // An exception from the operation lands in the catch below, so DialogResult and the
          // confirmation are reached only after ExportToXml returns.
          CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
          {
            context.ExportToXml();
          }, new SimpleCommunicationsContext(), 100);

          Wizard.DialogResult = true;
          MPMessageBox.Show(MPMessageBox.Outlook.Information, MPSingletons.MainWindow.Window, Properties.Localizable.StrVariablesExport, string.Format(Properties.Localizable.StrVariablesExportTo_0_, context.FileName), true);
        }
        catch (Exception ex)
        {
          // A cancelled operation ends silently; any other exception is shown to the user.
          if (!ex.IsCancel())
            MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrExportingVariablesFailed, ex);
        }
      }
    }

    public override void OnActivatePage()
    {
      base.OnActivatePage();

      ExportVariablesWizard.ExportVariablesContext context = (ExportVariablesWizard.ExportVariablesContext)Wizard.DataContext;
      CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);

      if (string.IsNullOrEmpty(context.FileName))
      {
        // Queued through the dispatcher rather than called directly, so the save dialog opens
        // after this activation call has returned.
        Dispatcher.BeginInvoke(new Action(() => { __btnBrowse_Click(null, null); }));
      }
    }

    #region Handlers

    // Handles clicked event of the Browse button
    private void __btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      ExportVariablesWizard.ExportVariablesContext context = (ExportVariablesWizard.ExportVariablesContext)Wizard.DataContext;

      FileSaveDialog saveDialog = new FileSaveDialog("xml");
      saveDialog.DefaultExt = "xml";
      saveDialog.Filter = Properties.Localizable.FilterXmlFiles;
      saveDialog.FileName = context.FileName;

      // Cancelling the dialog leaves FileName and CanMoveToNextPage exactly as they were.
      if (!saveDialog.ShowDialog(Wizard).GetValueOrDefault())
        return;

      context.FileName = saveDialog.FileName;
      CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
    }

    #endregion
  }
}
