/*
 * Shows the list of banks the user can pick for export. The bound selection is written back to its
 * source only when the user leaves the page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ExportNamesPage_Select.xaml
    /// </summary>
    public partial class ExportNamesPage_Select : WizardPageBase
    {
        public ExportNamesPage_Select(WizardDialog dialog, IEnumerable<IOConfigControl.IBankWithVisibility> banks, IController controller)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePageSelect,
                   Jalvador.SharedLibrary.Properties.Localizable.StrPageSelectBanksToExport, dialog)
        {
            InitializeComponent();
            __config.BindToContext(banks, controller);
        }

        public override void OnDeactivatePage()
        {
            base.OnDeactivatePage();
            // Runs after the base deactivation, so choices made on this page reach the source
            // before the wizard moves on.
            __config.UpdateToSource();
        }
    }
}
