/*
 * Code-behind for the wizard page where the items for the package are chosen and marked for
 * encryption; it only passes its title, subtitle and dialog to the base page.
 */
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportPackagePage_SelectItems.xaml
    /// </summary>
    public partial class ExportPackagePage_SelectItems: ExportPackagePage_Base
    {
        public ExportPackagePage_SelectItems(WizardDialog dlg)
            : base(StringTable.StrSelectItems, StringTable.StrSelectItemsToIncludeInThePackageAndWhetherToEncryptThem, dlg)
        {
            InitializeComponent();
        }
    }
}
