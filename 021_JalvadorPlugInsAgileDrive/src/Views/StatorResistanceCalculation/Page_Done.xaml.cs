/*
 * Final stator resistance calculation page, used both while the calculation runs and for its
 * results. The constructor puts an editor over the function's result parameters into the
 * _resultParameterEditor host. RecognizeState claims the calculate and done states and switches
 * the wording for each. Dispose detaches and disposes that editor before the base page is
 * disposed.
 */
using System;
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.StatorResistanceCalculation;
using Jalvador.PlugIns.AgileDrive.Properties;

namespace Jalvador.PlugIns.AgileDrive.Views.StatorResistanceCalculation
{
    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : StatorResistanceCalculationPageBase
    {
        #region Constructor

        public Page_Done(SharedLibrary.WizardDialog parent)
            : base(DrivesLib.Properties.Localizable.StrTuning, Localizable.StrStatorResistanceCalculationCompleted, parent)
        {
            // Runs before the result host is touched, since InitializeComponent assigns
            // _resultParameterEditor from the XAML.
            InitializeComponent();

            // If DataContext is not a StatorResistanceCalculation, the cast gives null and no
            // editor is created.
            Models.Functions.StatorResistanceCalculation.StatorResistanceCalculation function = parent.DataContext as Models.Functions.StatorResistanceCalculation.StatorResistanceCalculation;

            if (function != null)
            {
                this._resultParameterEditor.Content = CreateParameterEditor(function.ResultParameterEditor);
            }

            this.BackButtonText = DrivesLib.Properties.Localizable.btnTextRestartInertiaDetection;
        }

        #endregion
        #region Overriden methods

        protected override bool RecognizeState(IFunctionState state)
        {
            // During the calculation, back gets its default text, close uses the abort text and
            // the prompt is cleared.
            if (state is Models.Functions.FunctionBase.State_CalculateBase)
            {
                this.Title = DrivesLib.Properties.Localizable.StrTuning;
                this.Description = Localizable.StrStatorResistanceCalculationInProgress;
                this.BackButtonText = SharedLibrary.WizardPageBase.DefaultBackButtonText;
                this.CloseButtonText = DrivesLib.Properties.Localizable.btnTextAbort;
                this.PromptText = string.Empty;

                return true;
            }

            if (state is Models.Functions.FunctionBase.State_DoneBase)
            {
                // On completion, back offers a restart of the calculation and close shows the
                // default finish text.
                this.Title = DrivesLib.Properties.Localizable.StrResults;
                this.Description = Localizable.StrStatorResistanceCalculationCompleted;
                this.BackButtonText = Localizable.StrRestartStatorResistanceCalculation;
                this.CloseButtonText = SharedLibrary.WizardPageBase.DefaultFinishButtonText;

                return true;
            }

            return false;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// The editor hides the "DisplayNO" column, shows parameter descriptions and always lists
        /// advanced parameters.
        /// </summary>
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

        public override void Dispose()
        {
            IDisposable disposableControl = this._resultParameterEditor.Content as IDisposable;

            if (null != disposableControl)
            {
                // The editor is removed from the host before it is disposed, so the page never
                // holds disposed content.
                this._resultParameterEditor.Content = null;
                
                disposableControl.Dispose();
            }

            base.Dispose();
        }
    }
}
