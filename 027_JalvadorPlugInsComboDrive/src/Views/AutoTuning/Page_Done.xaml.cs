/*
 * Results page of auto-tuning, shown for State_Done. It sets Close to cancel, turns Back into a
 * restart-tuning button, and uses a fixed prompt asking the user to save the results to the drive.
 */
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_Done : AutoTuningPageBase
    {
        public Page_Done(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrResults, Jalvador.DrivesLib.Properties.Localizable.StrStoreAutoTuneParameters, parent)
        {
            InitializeComponent();

            this.CloseButtonText = Jalvador.DrivesLib.Properties.Localizable.StrCancel;
            // Back is relabelled because stepping back from the results starts the tuning run over
            // rather than returning to an earlier page.
            this.BackButtonText = Jalvador.DrivesLib.Properties.Localizable.btnTextRestartAutoTuning;
        }

        #region Overrides

        public override string PromptText
        {
            get { return Jalvador.DrivesLib.Properties.Localizable.promtTextSaveResultToDrive; }
        }

        /// <summary>
        /// Only State_Done selects this page.
        /// </summary>
        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Done);
        }
        
        #endregion
    }
}
