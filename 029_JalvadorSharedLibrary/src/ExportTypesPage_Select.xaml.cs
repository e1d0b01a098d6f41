namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ExportTypesPage_Select.xaml
    /// </summary>
    public partial class ExportTypesPage_Select : WizardPageBase
    {
        #region C'tor

        /// <summary>
        /// Initializes a new instance of <see cref="ExportTypesPage_Select" />.
        /// </summary>
        /// <param name="dialog">The parent dialog.</param>
        public ExportTypesPage_Select(WizardDialog dialog) : base(Jalvador.SharedLibrary.Properties.Localizable.StrSelectTypes, Jalvador.SharedLibrary.Properties.Localizable.StrSelectExistingTypesToExport, dialog)
        {
            InitializeComponent();

            // Attached once for the page's lifetime, because the item list is built in the context
            // constructor and never replaced.
            ExportTypesWizard.ExportTypesContext context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;
            foreach (var i in context.Items)
            {
                i.PropertyChanged += OnItemPropertyChanged;
            }
        }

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
        /// Gets a value indicating whether this page is finished and the next page may be entered.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the next page may be entered, false otherwise.
        /// </value>
        public override bool CanMoveToNextPage
        {
            get
            {
                ExportTypesWizard.ExportTypesContext context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;
                // At least one selected item is needed to go on; the type groups are checked
                // directly, not the individual types.
                foreach (var i in context.Items)
                {
                    if (i.IsSelected)
                    {
                        return true;
                    }
                }

                return false;
            }

            // The value is always derived from the selection, so assignments are ignored.
            set { }
        }

        #endregion
    }
}
