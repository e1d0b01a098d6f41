/*
 * First import wizard page, where the user picks the XML file to import. Assigning the context's
 * FileName makes the context reload its item tree from that file, and this page then enables Next
 * only if the tree is non-empty. When no file has been chosen yet, the browse dialog opens by
 * itself right after the page is shown.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;
using System.Linq;

namespace Jalvador.SharedLibrary
{
	public partial class ImportTypesPage_File : WizardPageBase
	{
		public ImportTypesPage_File(WizardDialog dialog)
			: base(Localizable.StrImportFromFile
				, Localizable.StrBrowseFileToImport
				, dialog
				)
		{
			InitializeComponent();
		}

		public override void OnActivatePage()
		{
			base.OnActivatePage();

			var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
			CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);

			if (string.IsNullOrEmpty(context.FileName))
			{
				// Delayed for better user experience ... browse dialog activation after page activation
				Dispatcher.BeginInvoke(new System.Action(() => {
					__btnBrowse_Click(null, null);
				}));
			}
		}
		
		private void __btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
			
			var d = new FileOpenDialog("xml");
			d.DefaultExt = "xml";
			d.Filter = Localizable.FilterXmlFiles;
			d.FileName = context.FileName;
			// A cancelled dialog leaves the file name and the Next state unchanged.
			if (d.ShowDialog(Wizard) != true)
			{ return; }

			context.FileName = d.FileName;

			// Top-level items are the group nodes created during loading, so a file with no
			// recognised types keeps Next disabled.
			CanMoveToNextPage = context.Items.FirstOrDefault() != null;
		}
	}
}
