/*
 * Warning page of the tuning mode switch wizard, titled Warning and described with the
 * verify-it-is-safe text.
 */
using d = Jalvador.DrivesLib.Properties;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_TuningWarning : SwitchTuningModePageBase
    {
        public Page_TuningWarning(SharedLibrary.WizardDialog dialog)
            : base(SharedLibrary.Properties.Localizable.StrWarning, d.Localizable.StrVerifyItIsSafeToSwitchTuningMode, dialog)
        {
            InitializeComponent();
        }

        protected override bool RecognizeState(Models.IFunctionState state)
        {
            // Claims only State_Warning; every other state returns false.
            return state is v.State_Warning;
        }
    }
}
