/*
 * Warning page that opens the phasing wizard. It claims only the warning state, gives the next
 * button the run text and sets its run prompt each time it is activated.
 */
using Jalvador.DrivesLib.Models;

using Jalvador.PlugIns.AgileDrive.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.Phasing
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_Warning : PhasingPageBase
    {
        #region Constructor

        public Page_Warning(SharedLibrary.WizardDialog parent)
            : base(DrivesLib.Properties.Localizable.StrWarning, Localizable.StrPhasingDescription, parent)
        {
            InitializeComponent();

            this.NextButtonText = Localizable.StrRun;
        }

        #endregion
        #region Overriden methods

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Assigned after the base activation, so this prompt replaces any value the base set.
            this.PromptText = Localizable.StrPressRunToStartCalculation;
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is Models.Functions.FunctionBase.State_WarningBase;
        }

        #endregion
    }
}
