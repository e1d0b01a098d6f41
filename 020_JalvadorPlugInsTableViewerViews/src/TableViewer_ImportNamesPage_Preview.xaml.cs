/*
 * Last page of the name import wizard. When activated, it asks the import context for a preview
 * list of entries, shows them grouped by RangeText, and by default hides entries whose
 * descriptions would not change. A Show all check box turns that filter off or on and copies its
 * state to the context's ShowAll. The constructor subscribes to the dialog's Finish event; on
 * finish each previewed entry is applied and the dialog closes with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.ImportNamesWizard;

namespace Jalvador.PlugIns.TableViewer.Views {
    public partial class TableViewer_ImportNamesPage_Preview : WizardPageBase
    {
        private List<ImportedEntry> _importedEntries;

        public TableViewer_ImportNamesPage_Preview(WizardDialog dialog)
            : base(SharedLibrary.Properties.Localizable.TitlePreview, SharedLibrary.Properties.Localizable.StrPreviewImportedDescriptions, dialog)
            
        {
            InitializeComponent();

            FinishButtonText = SharedLibrary.Properties.Localizable.StrImport;
            dialog.Finish += OnWizardFinish;
        }

        public override string HelpKeyword => "MotionPerfect/Table_Viewer";

        /// <summary>
        /// _importedEntries is set only in OnActivatePage, so this handler needs the page to have
        /// been activated before Finish is raised.
        /// </summary>
        private void OnWizardFinish(object sender, System.EventArgs e)
        {
            var wizardDialog = sender as WizardDialog;

            // Every previewed entry is applied, including those hidden by the filter.
            foreach (ImportedEntry entry in _importedEntries)
            {
                entry.Apply();
            }

            wizardDialog.DialogResult = true;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            //generate preview
            var ctx = Wizard.DataContext as ImportNamesContext;
            _importedEntries = ctx.GeneratePreview();

            var items = new ListCollectionView(_importedEntries);
            items.GroupDescriptions.Add(new PropertyGroupDescription("RangeText"));
            items.Filter = new System.Predicate<object>(FilterProc);

            __grid.ItemsSource = items;
            // Puts the check box back in step with the filter that was just applied.
            __cbShowAll.IsChecked = false;
        }

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
            var cb = sender as CheckBox;
            var viewModel = Wizard.DataContext as TableViewerControl.MyImportNamesContext;
            // An indeterminate (null) state changes neither ShowAll nor the filter.
            if (cb.IsChecked == true)
			{
                viewModel.ShowAll = true;
                (__grid.ItemsSource as ListCollectionView).Filter = null;
            } else if (cb.IsChecked == false)
			{
                viewModel.ShowAll = false;
                (__grid.ItemsSource as ListCollectionView).Filter = new System.Predicate<object>(FilterProc);
            }
		}

        /// <summary>
        /// Keeps only MyImportedEntry items whose description or range description differs from the
        /// current one; items of any other type are hidden.
        /// </summary>
        private bool FilterProc(object p)
		{
            if (!(p is TableViewerControl.MyImportedEntry))
            {
                return false;
            }

            return (p as TableViewerControl.MyImportedEntry).HasDifferentDescription || (p as TableViewerControl.MyImportedEntry).HasDifferentRangeDescription;
		}
    }
}
