using System.ComponentModel;
using System.Diagnostics;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class ExportTypesPage_Select
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportTypesPage_Select"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public ExportTypesPage_Select(WizardDialog dialog)
            : base(Properties.Localizable.StrSelectTypes, Properties.Localizable.StrSelectExistingTypesToExport, dialog)
        {
            InitializeComponent();

            // Items are subscribed once here, so the export context must have its items filled
            // before this page is built.
            var context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

            Debug.Assert(context != null);

            foreach (var item in context.Items)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Called when [item property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes affect whether Next is enabled.
            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        /// <summary>
        /// Determines whether this instance [can move to next page].
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                var context = Wizard.DataContext as ExportTypesWizard.ExportTypesContext;

                Debug.Assert(context != null);

                // Next is enabled when at least one top level item is selected.
                foreach (var item in context.Items)
                {
                    if (item.IsSelected)
                    {
                        return true;
                    }
                }

                return false;
            }
            // The value comes only from the selection, so assignments are ignored.
            set
            {
            }
        }
    }
}
