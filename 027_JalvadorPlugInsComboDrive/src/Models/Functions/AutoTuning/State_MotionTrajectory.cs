using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// class for the motion trajectory state
    /// </summary>
    class State_MotionTrajectory : FunctionState<AutoTuning>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the owning function</param>
        public State_MotionTrajectory(AutoTuning owner) : base(owner)
        {
        }
    }
}
