/*
 * Wizard page shown while the auto-tuning calculation runs. It claims only the State_Calculate
 * state, and its close button carries the abort label instead of the default text.
 */
using System.Windows;
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_Calculate : AutoTuningPageBase
    {
        public Page_Calculate(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrTuning, Jalvador.DrivesLib.Properties.Localizable.StrWarningAutoTuneIsPerform, parent)
        {
            InitializeComponent();

            this.CloseButtonText = Jalvador.DrivesLib.Properties.Localizable.btnTextAbort;
        }

        #region Overrides

        /// <summary>
        /// The page is chosen for the current state only when this returns true, so this page is
        /// tied to State_Calculate and no other.
        /// </summary>
        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Calculate);
        }

        #endregion
    }
}
