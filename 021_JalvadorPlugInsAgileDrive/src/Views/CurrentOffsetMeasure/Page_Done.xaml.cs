/*
 * Shows the current offset measurement both while it runs and once its results are ready.
 * RecognizeState claims the calculate and done states and swaps the title, description and button
 * texts for each, so one page serves both. The constructor fills the _resultParameterEditor host
 * with an editor over the function's result parameters, and Dispose releases that editor before
 * the base page is disposed.
 */
using System;
using System.Windows;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.CurrentOffsetMeasure;
using Jalvador.PlugIns.AgileDrive.Properties;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Views.CurrentOffsetMeasure
{
    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : CurrentOffsetMeasurePageBase
    {
        #region Constructor

        public Page_Done(WizardDialog parent)
            : base(Localizable.StrMeasure, DrivesLib.Properties.Localizable.StrDone, parent)
        {
            // InitializeComponent has to run first, since it assigns the _resultParameterEditor
            // element from the XAML that the constructor fills below.
            InitializeComponent();

            this.BackButtonText = Localizable.StrRestartOffsetMeasureProcedure;

            // The dialog's DataContext is read as the measurement function; if it is null or of
            // another type, the cast yields null and the result area stays empty.
            Models.Functions.CurrentOffsetMeasure.CurrentOffsetMeasure function = parent.DataContext as Models.Functions.CurrentOffsetMeasure.CurrentOffsetMeasure;

            if (function != null)
            {
                this._resultParameterEditor.Content = CreateParameterEditor(function.ResultParameterEditor);
            }
        }

        #endregion
        #region Overriden methods

        protected override bool RecognizeState(IFunctionState state)
        {
            // While the function calculates, back takes its default text and close uses the abort
            // text; the title and description given to the constructor are replaced here.
            if (state is Models.Functions.FunctionBase.State_CalculateBase)
            {
                this.Title = Localizable.StrMeasure;
                this.Description = Localizable.StrMeasuring_;
                this.BackButtonText = WizardPageBase.DefaultBackButtonText;
                this.CloseButtonText = DrivesLib.Properties.Localizable.btnTextAbort;

                return true;
            }
            else if (state is Models.Functions.FunctionBase.State_DoneBase)
            {
                this.Title = DrivesLib.Properties.Localizable.StrResults;
                this.Description = Localizable.StrMeasureCompleted;
                this.BackButtonText = Localizable.StrRestartOffsetMeasureProcedure;
                this.CloseButtonText = WizardPageBase.DefaultFinishButtonText;

                return true;
            }

            return false;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// The result view hides the "DisplayNO" column, shows parameter descriptions and always
        /// lists advanced parameters.
        /// </summary>
        private DrivesLib.Views.ParameterEditor CreateParameterEditor(DrivesLib.Models.Component_Parameters component)
        {
            return new ParameterEditor(component, null)
            {
                HiddenColumns = "DisplayNO",
                DescriptionVisibility = Visibility.Visible,
                AlwaysShowAdvancedParameters = true
            };
        }

        #endregion

        public override void Dispose()
        {
            // Only content that implements IDisposable is released; it is disposed first and then
            // removed from the host.
            IDisposable disposableControl = this._resultParameterEditor.Content as IDisposable;

            if (null != disposableControl)
            {
                disposableControl.Dispose();

                this._resultParameterEditor.Content = null;
            }

            base.Dispose();
        }
    }
}
