/*
 * One page serves two trajectory states, State_MotionTrajectory and State_CalculateTrajectory.
 * Each time one of them is recognised, the page rewrites its title, description, close-button text
 * and prompt. Because the same instance is reused, whatever the previous state set would otherwise
 * stay on screen.
 */
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_MotionTrajectory : AutoTuningPageBase
    {
        public Page_MotionTrajectory(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrMotionTrajectory, Jalvador.DrivesLib.Properties.Localizable.StrCalculatedMotionTrajectory, parent)
        {
            InitializeComponent();
        }

        #region Overrides

        protected override bool RecognizeState(IFunctionState state)
        {
            if(state is State_MotionTrajectory)
            {
                // Finished-trajectory view: it uses the default close button and prompts the user
                // to press Next to start tuning.
                this.Title = Jalvador.DrivesLib.Properties.Localizable.StrMotionTrajectory;
                this.Description = Jalvador.DrivesLib.Properties.Localizable.StrCalculatedMotionTrajectory;
                this.CloseButtonText = DefaultCloseButtonText;
                this.PromptText = Jalvador.DrivesLib.Properties.Localizable.StrPressNextToStartTuning;

                return true;
            }

            if(state is State_CalculateTrajectory)
            {
                // While the trajectory is still being calculated, Close becomes abort and the
                // prompt is cleared, so no Next prompt appears mid-calculation.
                this.Title = Jalvador.DrivesLib.Properties.Localizable.StrMotionTrajectory;
                this.Description = Jalvador.DrivesLib.Properties.Localizable.StrCalculatingMotionTrajectory;
                this.CloseButtonText = Jalvador.DrivesLib.Properties.Localizable.btnTextAbort;
                this.PromptText = string.Empty;

                return true;
            }

            return false;
        }
        
        #endregion
    }
}
