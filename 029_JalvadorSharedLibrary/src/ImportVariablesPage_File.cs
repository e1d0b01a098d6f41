/*
 * Implements the import wizard's file page. Activation enables moving on when a file name is
 * already set in the shared context and otherwise queues the browse dialog. Confirming the open
 * dialog stores the chosen path in the context.
 */
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for ImportVariablesPage_File.xaml
  /// </summary>
  public partial class ImportVariablesPage_File : WizardPageBase
  {
    public ImportVariablesPage_File(WizardDialog dialog) : base(Properties.Localizable.StrImportFromFile, Properties.Localizable.StrBrowseFileToImport, dialog)
    {
      InitializeComponent();
    }

    public override void OnActivatePage()
    {
      base.OnActivatePage();

      ImportVariablesWizard.ImportVariablesContext context = (ImportVariablesWizard.ImportVariablesContext)Wizard.DataContext;
      CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);

      if (string.IsNullOrEmpty(context.FileName))
      {
        // Deferred through the dispatcher so the open dialog appears after activation has
        // finished.
        Dispatcher.BeginInvoke(new System.Action(() => { __btnBrowse_Click(null, null); }));
      }
    }

    private void __btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      ImportVariablesWizard.ImportVariablesContext context = (ImportVariablesWizard.ImportVariablesContext)Wizard.DataContext;

      FileOpenDialog openDialog = new FileOpenDialog("xml");
      openDialog.DefaultExt = "xml";
      openDialog.Filter = Properties.Localizable.FilterXmlFiles;
      openDialog.FileName = context.FileName;

      if (!openDialog.ShowDialog(Wizard).GetValueOrDefault())
        return;

      context.FileName = openDialog.FileName;
      // After browsing, unlike on activation, the page advances only if the context yields at
      // least one item for the new file.
      CanMoveToNextPage = context.Items.FirstOrDefault() != null;
    }
  }
}
