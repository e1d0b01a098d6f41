/*
 * Second import wizard page, where the user ticks which parsed types to import. While the page is
 * active it listens to every top-level item, and a change to IsSelected is re-announced as a
 * change of CanMoveToNextPage so the Import button refreshes. When the wizard finishes, the
 * selected types are imported and the dialog result is set only if the import succeeds. Exceptions
 * for which IsCancel is true are dropped; all others are reported to the user.
 */
using Jalvador.SharedLibrary.Properties;
using System;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for ImportTypesPage_Preview.xaml
	/// </summary>
	public partial class ImportTypesPage_Preview : WizardPageBase
	{
		public ImportTypesPage_Preview(WizardDialog dialog)
			: base(Localizable.TitlePreview
				, Localizable.StrSelectTypesToImport
				, dialog
				)
		{
			// Patch the buttons
			FinishButtonText = Localizable.StrImport;

			// Init
			InitializeComponent();

			// Misc event handlers
			dialog.Finish += OnDialogFinish;
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{ if (e.PropertyName == nameof(Item.IsSelected)) NotifyPropertyChanged(nameof(CanMoveToNextPage)); }

		private void OnDialogFinish(object sender, EventArgs e)
		{
			var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;
			try
			{
				context.ImportSelectedTypes(sender as System.Windows.FrameworkElement);

				Wizard.DialogResult = true;
			}
			catch (Exception x)
			{
				if (!x.IsCancel())
				{
					MPErrorReport.ReportError(MPSingletons.MainWindow.Window,
						Localizable.StrImportingTypesFailed,
						x);
				}
			}
		}

		/// <summary>
		/// Detaches the handlers so items stop driving this page once it is left.
		/// </summary>
		public override void OnDeactivatePage()
		{
			foreach (var i in ((ImportTypesWizard.ImportTypesContext)Wizard.DataContext).Items)
			{
				i.PropertyChanged -= OnItemPropertyChanged;
			}
			base.OnDeactivatePage();
		}
		public override void OnActivatePage()
		{
			base.OnActivatePage();

			foreach (var i in ((ImportTypesWizard.ImportTypesContext)Wizard.DataContext).Items)
			{
				// Removing before adding keeps a single subscription per item when the page is
				// activated again.
				i.PropertyChanged -= OnItemPropertyChanged;
				i.PropertyChanged += OnItemPropertyChanged;
			}
		}

		public override bool CanMoveToNextPage
		{
			get
			{
				// A group item reports IsSelected as true when any of its children is selected, so
				// checking the top level is enough.
				foreach (var i in ((ImportTypesWizard.ImportTypesContext)Wizard.DataContext).Items)
				{
					// If we have at least 1 selected node, we are ok
					if (i.IsSelected) return true;
				}

				// Otherwise fail
				return false;
			}

			// Ignores assignments, so the value is always computed from the current selection.
			set { }
		}
	}
}
