/*
 * Warning page shown before the current offset measurement starts. It claims only the warning
 * state, labels the next button with the start-measure text and sets a prompt to press it on each
 * activation.
 */
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.CurrentOffsetMeasure;
using Jalvador.PlugIns.AgileDrive.Properties;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Views.CurrentOffsetMeasure
{
    /// <summary>
    /// Interaction logic for Page_Warning.xaml
    /// </summary>
    public partial class Page_Warning : CurrentOffsetMeasurePageBase
    {
        #region Constructor

        public Page_Warning(WizardDialog parent)
            : base(DrivesLib.Properties.Localizable.StrWarning, Localizable.StrWarningCurrentOffsetMeasure, parent)
        {
            InitializeComponent();

            this.NextButtonText = Localizable.StrStartMeasure;
        }

        #endregion
        #region Overriden methods

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Set after the base activation, so this prompt replaces whatever the base left in
            // PromptText.
            this.PromptText = Localizable.StrPressStartMeasurementToStartCalculation;
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is Models.Functions.FunctionBase.State_WarningBase;
        }

        #endregion
    }
}
