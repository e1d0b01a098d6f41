/*
 * Warning page for the prepare state. Its description is the context's short warning text, read
 * once in the constructor before the XAML is loaded.
 */
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_Warning : FirmwareUpgradePageBase
    {
        public Page_Warning(WizardDialog parent)
            : base(SharedLibrary.Properties.Localizable.StrWarning, string.Empty, parent, false)
        {
            this.Description = Context.WarningShort;
            InitializeComponent();
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Prepare) ? true : false;
        }
    }
}
