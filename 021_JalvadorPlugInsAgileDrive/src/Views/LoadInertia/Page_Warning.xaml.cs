/*
 * Warning page that opens the load inertia wizard. It claims only the warning state and keeps the
 * title, description and button texts given at construction, since RecognizeState changes none of
 * them.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;

namespace Jalvador.PlugIns.AgileDrive.Views.LoadInertia
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_Warning : LoadInertiaPageBase
    {
        #region Constructor

        public Page_Warning(SharedLibrary.WizardDialog parent) : base(Localizable.StrWarning, Localizable.StrWarningLoadInertiaToBePerform, parent)
        {
            InitializeComponent();
        }

        #endregion
        #region Overriden methods

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is Models.Functions.FunctionBase.State_WarningBase;
        }

        #endregion
    }
}
