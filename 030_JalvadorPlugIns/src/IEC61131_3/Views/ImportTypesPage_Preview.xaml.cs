using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class ImportTypesPage_Preview
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportTypesPage_Preview"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public ImportTypesPage_Preview(WizardDialog dialog)
            : base(Localizable.TitlePreview, Properties.Localizable.StrSelectTypesToImport, dialog)
        {
            FinishButtonText = Localizable.StrImport;

            InitializeComponent();

            // The handler stays attached for the dialog's lifetime, so Finish runs the import once
            // per click.
            dialog.Finish += OnDialogFinish;
        }

        /// <summary>
        /// Called when [item property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes affect whether Import is enabled; other item property changes
            // are ignored.
            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        /// <summary>
        /// Called when [dialog finish].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            // The wizard's DataContext is always the import context created by ImportTypesWizard.
            var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

            Debug.Assert(context != null);

            try
            {
                // Import runs on the UI thread and may raise a cancel exception from the member
                // failure dialog.
                context.ImportSelectedTypes(sender as FrameworkElement);
                // Set only when every selected type imported; on failure the wizard stays open.
                Wizard.DialogResult = true;
            }
            catch (Exception ex)
            {
                // A user cancel is silent; other errors are reported and the wizard stays open.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window,
                        Properties.Localizable.StrErrorImportingTypes,
                        ex);
                }
            }
        }

        /// <summary>
        /// Called when [deactivate page].
        /// </summary>
        public override void OnDeactivatePage()
        {
            var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

            Debug.Assert(context != null);

            foreach (var item in context.Items)
            {
                // Detached on leaving so items don't keep this page alive or raise needless
                // notifications.
                item.PropertyChanged -= OnItemPropertyChanged;
            }

            base.OnDeactivatePage();
        }

        /// <summary>
        /// Called when [activate page].
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

            Debug.Assert(context != null);

            foreach (var item in context.Items)
            {
                // Removing first keeps a single subscription when the page is activated more than
                // once.
                item.PropertyChanged -= OnItemPropertyChanged;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Determines whether this instance [can move to next page].
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                var context = Wizard.DataContext as ImportTypesWizard.ImportTypesContext;

                Debug.Assert(context != null);

                // Only the top level is checked; a group header counts as selected when its own
                // IsSelected is true.
                foreach (var item in context.Items)
                {
                    if (item.IsSelected)
                    {
                        return true;
                    }
                }

                return false;
            }
            set { }
        }
    }
}
