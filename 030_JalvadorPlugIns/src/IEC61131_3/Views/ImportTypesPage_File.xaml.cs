using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class ImportTypesPage_File
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportTypesPage_File"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public ImportTypesPage_File(WizardDialog dialog)
            : base(Properties.Localizable.StrImportFromFile, Properties.Localizable.StrBrowseForFileToImport, dialog)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [activate page].
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

            Debug.Assert(context != null);
            // Next is allowed only once a file has been chosen.
            CanMoveToNextPage = !string.IsNullOrEmpty(context.FileName);
            if (string.IsNullOrEmpty(context.FileName))
            {
                //Jump to the browse
                Dispatcher.BeginInvoke(new System.Action(() => __btnBrowse_Click(null, null)));
            }
        }

        /// <summary>
        /// Handles the Click event of the __btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

            Debug.Assert(context != null);
            var fd = new FileOpenDialog("xml")
            {
                DefaultExt = "xml",
                Filter = Localizable.FilterXmlFiles,
                FileName = context.FileName
            };

            // Cancelling the browse keeps the previous file and its parsed types.
            if (fd.ShowDialog(Wizard) != true)
                return;

            context.FileName = fd.FileName;

            // A file with no recognised types leaves Next disabled.
            CanMoveToNextPage = context.Items.FirstOrDefault() != null;
        }
    }
}
