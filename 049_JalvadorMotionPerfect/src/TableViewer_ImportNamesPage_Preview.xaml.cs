/*
 * The last step of the import wizard: it shows the entries the context generates, grouped by their
 * range text, and labels the finish button as the import action. When the dialog finishes, each
 * previewed entry is applied and the dialog closes with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.ImportNamesWizard;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for TableViewer_ImportNamesPage_Preview.xaml
	/// </summary>
	public partial class TableViewer_ImportNamesPage_Preview : WizardPageBase
	{
        /// <summary>
        /// Filled only by OnActivatePage, so the Finish handler expects this page to have been
        /// shown before the wizard finishes.
        /// </summary>
        List<ImportedEntry> _importedEntries;
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Table_Viewer"; }
        }
		public TableViewer_ImportNamesPage_Preview(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePreview, Jalvador.SharedLibrary.Properties.Localizable.StrPreviewImportedDescriptions, dialog)
		{
			this.InitializeComponent();
            this.FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrImport;
            // Subscribed once in the constructor, so finishing the wizard from any page runs this
            // page's apply step.
            dialog.Finish += new System.EventHandler(OnWizardFinish);
        }
        void OnWizardFinish(object sender, System.EventArgs e)
        {
            WizardDialog dialog = sender as WizardDialog;
            // Applies the list built at the latest activation, which is the same list the user saw
            // in the grid.
            foreach(var entry in this._importedEntries)
            {
                entry.Apply();
            }
            dialog.DialogResult = true;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            ImportNamesContext context = this.Wizard.DataContext as ImportNamesContext;
            // Regenerated on every activation, so changes made on earlier pages show up when the
            // user returns here.
            _importedEntries = context.GeneratePreview();
            ListCollectionView view = new ListCollectionView(this._importedEntries);
            view.GroupDescriptions.Add(new PropertyGroupDescription("RangeText"));
            this.__grid.ItemsSource = view;
        }

    }
}
