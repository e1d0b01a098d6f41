using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ImportVariablesPage_Preview.xaml
    /// </summary>
    public partial class ImportVariablesPage_Preview : WizardPageBase
    {
        #region C'tor

        /// <summary>
        /// Initializes a new instance of <see cref="ImportVariablesPage_Preview" />.
        /// </summary>
        /// <param name="dialog">The parent dialog.</param>
        public ImportVariablesPage_Preview(WizardDialog dialog) : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePreview, Jalvador.SharedLibrary.Properties.Localizable.StrSelectVariablesToImport, dialog)
        {
            FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrImport;

            InitializeComponent();

            // The handler is attached once per page instance and never detached here, so it lives
            // as long as the dialog that raises Finish.
            dialog.Finish += OnDialogFinish;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the event, when something was changed for a child item.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        /// <summary>
        /// Handles the event when the Finish button was clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            // A cancel thrown by the rename or clash dialogs lands in the catch below and leaves
            // the wizard open without an error report.
            ImportVariablesWizard.ImportVariablesContext context = Wizard.DataContext as ImportVariablesWizard.ImportVariablesContext;
            try
            {
                context.ImportSelectedVariables(sender as System.Windows.FrameworkElement);
                // Reached only when every selected variable went through without an exception;
                // variables created before a failure stay in the project.
                Wizard.DialogResult = true;
            }
            catch (Exception ce)
            {
                // Cancellation is an expected outcome of the clash dialog, so only real failures
                // are reported.
                if (!ce.IsCancel())
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrImportingVariablesFailed, ce);
                }
            }
        }

        #endregion
        
        #region Base class overrides

        /// <summary>
        /// Called when the wizard is deactivating this page.
        /// </summary>
        public override void OnDeactivatePage()
        {
            ImportVariablesWizard.ImportVariablesContext context = Wizard.DataContext as ImportVariablesWizard.ImportVariablesContext;
            foreach (var i in context.Items)
            {
                // Detaching here pairs with the attach in OnActivatePage, so the selection stops
                // refreshing CanMoveToNextPage once the page is left.
                i.PropertyChanged -= OnItemPropertyChanged;
            }
            base.OnDeactivatePage();
        }

        /// <summary>
        /// Called when the wizard is activating this page.
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            ImportVariablesWizard.ImportVariablesContext context = Wizard.DataContext as ImportVariablesWizard.ImportVariablesContext;
            foreach (var i in context.Items)
            {
                // Removing first keeps a single subscription per item when the page is activated
                // more than once.
                i.PropertyChanged -= OnItemPropertyChanged;
                i.PropertyChanged += OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this page is finished and the next page may be entered.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the next page may be entered, false otherwise.
        /// </value>
        public override bool CanMoveToNextPage
        {
            get
            {
                ImportVariablesWizard.ImportVariablesContext context = Wizard.DataContext as ImportVariablesWizard.ImportVariablesContext;
                // The Finish button stays disabled until at least one item is selected; with no
                // items at all this returns false.
                foreach (var i in context.Items)
                {
                    if (i.IsSelected)
                    {
                        return true;
                    }
                }

                return false;
            }

            // The value is always computed from the selection, so assignments are ignored.
            set { }
        }

        #endregion
    }
}
