/*
 * Final phasing page, shown both while phasing runs and once it has finished. RecognizeState
 * claims the calculate and done states and switches the title, description and button texts
 * between progress and result wording. The texts given to the constructor hold only until
 * RecognizeState first accepts a state.
 */
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.Phasing;
using Jalvador.PlugIns.AgileDrive.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.Phasing
{
    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : PhasingPageBase
    {
        #region Constructor

        public Page_Done(SharedLibrary.WizardDialog parent)
            : base(DrivesLib.Properties.Localizable.StrTuning, Localizable.StrPhasingCompleted, parent)
        {
            InitializeComponent();

            this.BackButtonText = DrivesLib.Properties.Localizable.btnTextRestartInertiaDetection;
        }

        #endregion
        #region Overriden methods

        protected override bool RecognizeState(IFunctionState state)
        {
            // During phasing, back takes its default text, close uses the abort text and the
            // prompt is cleared.
            if (state is Models.Functions.FunctionBase.State_CalculateBase)
            {
                this.Title = DrivesLib.Properties.Localizable.StrTuning;
                this.Description = Localizable.StrPhasingInProgress;
                this.BackButtonText = SharedLibrary.WizardPageBase.DefaultBackButtonText;
                this.CloseButtonText = DrivesLib.Properties.Localizable.btnTextAbort;
                this.PromptText = string.Empty;

                return true;
            }

            // On completion, back offers a restart of phasing and close shows the default finish
            // text; the prompt is not changed here.
            if (state is Models.Functions.FunctionBase.State_DoneBase)
            {
                this.Title = DrivesLib.Properties.Localizable.StrResults;
                this.Description = Localizable.StrPhasingCompleted;
                this.BackButtonText = Localizable.StrRestartPhasing;
                this.CloseButtonText = SharedLibrary.WizardPageBase.DefaultFinishButtonText;

                return true;
            }

            // Returning false leaves any other state to the other pages of the wizard.
            return false;
        }

        #endregion
        #region Private methods

        private DrivesLib.Views.ParameterEditor CreateParameterEditor(DrivesLib.Models.Component_Parameters component)
        {
            return new DrivesLib.Views.ParameterEditor(component, null)
            {
                HiddenColumns = "DisplayNO",
                DescriptionVisibility = Visibility.Visible,
                AlwaysShowAdvancedParameters = true
            };
        }

        #endregion
    }
}
