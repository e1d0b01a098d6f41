/*
 * Warning page that opens the stator resistance wizard. It claims only the warning state, gives
 * the next button the run text and sets its prompt on every activation.
 */
using Jalvador.DrivesLib.Models;

using Jalvador.PlugIns.AgileDrive.Properties;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Views.StatorResistanceCalculation
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_Warning : StatorResistanceCalculationPageBase
    {
        #region Constructor

        public Page_Warning(WizardDialog parent)
            : base(DrivesLib.Properties.Localizable.StrWarning, Localizable.StrStatorResistanceDescription, parent)
        {
            InitializeComponent();

            this.NextButtonText = Localizable.StrRun;
        }

        #endregion
        #region Overriden methods

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Set after the base activation, so this prompt replaces whatever the base assigned.
            this.PromptText = Localizable.StrPressRun;
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            // Any state other than the warning state is left to the other pages.
            return state is Models.Functions.FunctionBase.State_WarningBase;
        }

        #endregion
    }
}
