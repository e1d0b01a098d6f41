/*
 * Second page of the type import wizard, added after ImportTypesPage_File by
 * ImportTypesWizard.CreateImportWizard; it reads the ImportTypesContext from the wizard's
 * DataContext. Import is allowed once any top-level item is selected. The page listens to item
 * changes only while active, so the wizard re-queries CanMoveToNextPage. Finishing imports the
 * selected types and sets the wizard's DialogResult to true only on success.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class ImportTypesPage_Preview : WizardPageBase
    {
        public ImportTypesPage_Preview(WizardDialog dialog)
            : base(SharedLibrary.Properties.Localizable.TitlePreview, Localizable.StrSelectTypesToImport, dialog)
        {
            FinishButtonText = SharedLibrary.Properties.Localizable.StrImport;
            InitializeComponent();
            dialog.Finish += OnDialogFinish;
        }
        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes affect whether import is allowed, so other property changes
            // are ignored.
            if (e.PropertyName == "IsSelected")
                NotifyPropertyChanged("CanMoveToNextPage");
        }

        void OnDialogFinish(object sender, EventArgs e)
        {
            ImportTypesWizard.ImportTypesContext context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
            try
            {
                context.ImportSelectedTypes();
                Wizard.DialogResult = true;
            }
            catch (Exception x)
            {
                // On failure the wizard stays open; cancellations pass silently, and other errors
                // are reported against the main window.
                if (!x.IsCancel())
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrErrorImportingTypes, x);
            }
        }
        public override void OnDeactivatePage()
        {
            ImportTypesWizard.ImportTypesContext context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
            foreach (ImportExportTypes.Item item in context.Items)
                item.PropertyChanged -= OnItemPropertyChanged;
            base.OnDeactivatePage();
        }
        public override void OnActivatePage()
        {
            base.OnActivatePage();
            ImportTypesWizard.ImportTypesContext context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
            foreach (ImportExportTypes.Item item in context.Items)
            {
                // Removing before adding keeps a single subscription when the page is activated
                // more than once.
                item.PropertyChanged -= OnItemPropertyChanged;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                ImportTypesWizard.ImportTypesContext context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
                // Only top-level items are checked, not their nested ItemType entries.
                foreach (ImportExportTypes.Item item in context.Items)
                {
                    if (item.IsSelected)
                        return true;
                }
                return false;
            }
            // The setter ignores assignments, because the value is always computed from the items.
            set { }
        }
    }
}
