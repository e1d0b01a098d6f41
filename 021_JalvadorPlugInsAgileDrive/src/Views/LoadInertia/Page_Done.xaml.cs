/*
 * Final load inertia page, used both while inertia detection runs and when its results are ready.
 * RecognizeState claims the calculate and done states and rewrites the title, description, button
 * texts and prompt for each.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.LoadInertia
{
    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : LoadInertiaPageBase
    {
        #region Constructor

        public Page_Done(SharedLibrary.WizardDialog parent) : base(Localizable.StrTuning, Localizable.StrStoreInertia, parent)
        {
            InitializeComponent();

            this.CloseButtonText = Localizable.StrCancel;
            this.BackButtonText = Localizable.btnTextRestartInertiaDetection;
        }

        #endregion
        #region Overriden methods

        protected override bool RecognizeState(IFunctionState state)
        {
            if (state is Models.Functions.FunctionBase.State_CalculateBase)
            {
                this.Title = Localizable.StrTuning;
                this.Description = Localizable.StrDetectInertia;
                this.BackButtonText = SharedLibrary.WizardPageBase.DefaultBackButtonText;
                this.CloseButtonText = DrivesLib.Properties.Localizable.btnTextAbort;
                // The prompt is cleared while detecting, so a save prompt left from an earlier
                // done state does not carry over after a restart.
                this.PromptText = string.Empty;

                return true;
            }

            if (state is Models.Functions.FunctionBase.State_DoneBase)
            {
                this.Title = Localizable.StrResults;
                this.Description = Localizable.StrStoreInertia;
                this.BackButtonText = Localizable.btnTextRestartInertiaDetection;
                this.CloseButtonText = Localizable.StrCancel;
                // When the function reports an error the prompt is empty; otherwise it asks the
                // user to save the result to the drive.
                this.PromptText = this.Context.HasError ? string.Empty : Localizable.promtTextSaveResultToDrive;
                return true;
            }

            return false;
        }

        #endregion
    }
}
