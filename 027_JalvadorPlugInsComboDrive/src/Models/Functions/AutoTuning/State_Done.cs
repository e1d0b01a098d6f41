using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// Class for the done state of the autotuning
    /// </summary>
    class State_Done : FunctionState<AutoTuning>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the function the state is</param>
        public State_Done(AutoTuning owner) : base(owner)
        {
        }

        /// <summary>
        /// This state can be left to the next state, if there is no error
        /// </summary>
        public override bool CanMoveNext => !Owner.HasError;

        /// <summary>
        /// Actions to be done on finishing the state
        /// </summary>
        public override void OnFinish()
        {
            // The results are saved and the tool is closed before the base finish runs.
            Owner.SaveResultsAndCloseTool();
            base.OnFinish();
        }

        /// <summary>
        /// Actions to be done on exiting the state
        /// </summary>
        /// <param name="movingBack">the state is exited to the next state</param>
        public override void OnLeave(bool movingBack)
        {
            // The tool is closed whenever Done is left, in either direction.
            Owner.CloseTool();
            base.OnLeave(movingBack);
        }

        /// <summary>
        /// actions to be done on moving back from the next state
        /// </summary>
        public override void MoveBack()
        {
            // Going back from Done restarts the wizard instead of stepping one state back, and
            // then clears errors so CanMoveNext is re-evaluated.
            Restart();
            Owner.ClearErrors();
        }
    }
}
