/*
 * Setup page of the load inertia wizard. It is shown for the LoadInertia setup state, and its next
 * button carries the run text.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.LoadInertia
{
    /// <summary>
    /// Interaction logic for Page_Setup.xaml
    /// </summary>
    public partial class Page_Setup : LoadInertiaPageBase
    {
        #region Constructor

        public Page_Setup(SharedLibrary.WizardDialog parent)
            : base(Localizable.StrSetup, Localizable.StrInitParameters, parent)
        {
            InitializeComponent();

            this.NextButtonText = Localizable.btnTextRun;
        }

        #endregion
        #region Overriden methods

        /// <summary>
        /// This override has only a getter, so the prompt read from this page is always the fixed
        /// setup text.
        /// </summary>
        public override string PromptText
        {
            get { return Localizable.StrPtLoadInertiaSetup; }
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is Models.Functions.LoadInertia.State_Setup;
        }

        #endregion
    }
}
