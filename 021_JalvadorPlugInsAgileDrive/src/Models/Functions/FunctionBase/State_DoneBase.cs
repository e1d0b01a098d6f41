using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase
{
    internal class State_DoneBase : FunctionState<FunctionBase>
    {
        /// <summary>
        /// Create a new instance of the State_Done class.
        /// </summary>
        public State_DoneBase(FunctionBase owner) :
            base(owner)
        {
            // Listens to module state so the buttons update when the drive state changes.
            owner.Module.State.PropertyChanged += OnOwnerPropertyChanged;
        }

        /// <summary>
        /// Remove the next button, when an error occurred.
        /// </summary>
        public override bool CanMoveNext
        {
            // With an error the next button is hidden, so only back, which restarts, is offered.
            get { return !Owner.HasError; }
        }

        public override bool CanMoveBack
        {
            get { return true; }
        }

        /// <summary>
        /// The EnterState method does nothing other than reflect the change in
        /// status of CanMoveBack, in case it has only just be enabled.
        /// </summary>
        public override void OnEnter(bool movingBack)
        {
            NotifyPropertyChanged(nameof(CanMoveBack));
            base.OnEnter(movingBack);
        }

        /// <summary>
        /// Respond to the Finish button having been pressed, this allows us 
        /// to distinguish between the finish button being pressed, and
        /// the MoveBack being pressed, when reverting the 
        /// initial values on the drive.
        /// </summary>
        public override void OnFinish()
        {
            Owner.FinishButtonPressed = true;
            base.OnFinish();
        }

        /// <summary>
        /// Clean up user interface
        /// </summary>
        public override void OnLeave(bool movingBack)
        {
            // Flags are always reset on leaving, even if the calculate state already did so.
            Owner.Stop();
            // Leaving without the finish button, such as going back or cancelling, reverts the
            // drive values changed by the procedure.
            if (!Owner.FinishButtonPressed)
            {
                Owner.RevertInitialValue();
            }
            base.OnLeave(movingBack);
        }

        public override void MoveBack()
        {
            // Back from done restarts the whole wizard rather than going one step back, and clears
            // the errors of the last run.
            base.Restart();
            Owner.ClearErrors();
        }
    }
}
