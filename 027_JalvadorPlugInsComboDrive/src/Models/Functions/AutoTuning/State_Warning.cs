using System.ComponentModel;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// Class representing the first page of the autotuning where is warned to turn off powerstage
    /// </summary>
    partial class State_Warning : FunctionState<AutoTuning>
    {
        /// <summary>
        /// Constructor of a warning state
        /// </summary>
        /// <param name="owner">the owning function</param>
        public State_Warning(AutoTuning owner) : base(owner)
        {
            // The handler stays on the module state for this object's lifetime and is not removed
            // in the code shown.
            owner.Module.State.PropertyChanged += OnOwnerPropertyChanged;
        }

        /// <summary>
        /// On leaving the warning state switch to opening the tuning windows
        /// </summary>
        /// <param name="movingBack">indicate if the state is left to the next state or from the next</param>
        public override void OnLeave(bool movingBack)
        {
            // Going forward is refused while the servo is on, unless the wizard is in auto-tune
            // mode or was aborted. The exception stops the state transition.
            if (!movingBack && Owner.Module.State.IsSON && !Owner.IsAutoTune && !Owner.WasAborted)
            {
                throw new System.ApplicationException(Localizable.StrWarningServoOn);
            }

            base.OnLeave(movingBack);
        }
   }
}
