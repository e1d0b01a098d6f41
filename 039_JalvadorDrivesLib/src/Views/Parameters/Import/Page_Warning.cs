using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
    /// <summary>
    /// Warning page for parameter import wizard that appears at the beginning of the import process.
    /// </summary>
    public partial class Page_Warning : ImportParametersPageBase
    {
        /// <summary>
        /// The final argument marks this as an ordinary page rather than a progress page.
        /// </summary>
        public Page_Warning(WizardDialog parent)
            : base(Localizable.StrWarning, Localizable.StrWarningImportFile, parent, false)
        {
            InitializeComponent();
        }

        /// <summary>
        /// This page is shown only while the wizard's function is in the warning state.
        /// </summary>
        protected override bool RecognizeState(IFunctionState state) => state is State_Warning;
    }
}
