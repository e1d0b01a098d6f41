/*
 * Shows the entries the import would produce, grouped by bank, and applies them all when Finish is
 * pressed. The entries are rebuilt from the shared import context each time the page is activated.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ImportNamesPage_Preview.xaml
    /// </summary>
    public partial class ImportNamesPage_Preview : WizardPageBase
    {
        /// <summary>
        /// Set on each activation and used by the Finish handler, so Finish applies whatever the
        /// last activation generated.
        /// </summary>
        private List<ImportNamesWizard.ImportedEntry> _importedEntries;

        public ImportNamesPage_Preview(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePreview,
                   Jalvador.SharedLibrary.Properties.Localizable.StrPreviewImportedDescriptions,
                   dialog)
        {
            InitializeComponent();
            FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrImport;
            dialog.Finish += OnWizardFinish;
        }

        /// <summary>
        /// Applies entries in list order, then closes the wizard with a true result.
        /// </summary>
        private void OnWizardFinish(object sender, EventArgs e)
        {
            WizardDialog dialog = sender as WizardDialog;
            foreach (var entry in _importedEntries)
            {
                entry.Apply();
            }
            dialog.DialogResult = true;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            ImportNamesWizard.ImportNamesContext context = Wizard.DataContext as ImportNamesWizard.ImportNamesContext;
            _importedEntries = context.GeneratePreview();

            ListCollectionView src = new ListCollectionView(_importedEntries);
            // Groups rows by each entry's Bank property. The group headers come from the view, not
            // from the entries.
            src.GroupDescriptions.Add(new PropertyGroupDescription("Bank"));

            __grid.ItemsSource = src;
        }
    }
}
