using System.ComponentModel;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase
{
    /// <summary>
    /// Start Procedure. Wait for proceedure done
    /// </summary>
    internal class State_CalculateBase : FunctionState<FunctionBase>
    {
        private DrivesLib.Models.IBackgroundOperation _startMeasure;

        /// <summary>
        /// Create a new instance of the State_CalculateBase class.
        /// </summary>
        public State_CalculateBase(FunctionBase owner) :
            base(owner)
        {
            // MoveBack is not allowed in this state
            // but since we always return CanMoveBack => false,
            // it doesn't need to be registered here.

            // respond to changes in module state
            owner.Module.State.PropertyChanged += OnOwnerPropertyChanged;
        }

        /// <summary>
        /// Move Back is not allowed during procedure
        /// </summary>
        public override bool CanMoveBack
        {
            get { return false; }
        }

        public override bool IsBusy
        {
            get
            {
                // Stays busy while the background operation is held; the field is cleared only
                // when the operation reports Done.
                return base.IsBusy || _startMeasure != null;
            }
        }

        /// <summary>
        /// Cancels Procedure if running in background thread
        /// </summary>
        public override void Abort()
        {
            if (_startMeasure != null)
            {
                _startMeasure.Abort();
            }
            base.Abort();
        }

        /// <summary>
        /// Start procedure in background thread
        /// </summary>
        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            if (!movingBack)
            {
                // Run is only started moving forward; since back is refused here, a new run starts
                // each time this state is entered from warning or setup.
                _startMeasure = Owner.Run();
                _startMeasure.PropertyChanged += OnOperationProgress;

                // Job started in background. Trigger IsBusy changed event
                NotifyPropertyChanged(nameof(IsBusy));
                NotifyPropertyChanged(nameof(CanMoveNext));
                NotifyPropertyChanged(nameof(CanMoveBack));
            }
        }

        /// <summary>
        /// Reset Remote/Local control flag on leaving
        /// </summary>
        public override void OnLeave(bool movingBack)
        {
            // On abort the owner's Abort already calls Stop, so the flags are not written a second
            // time here.
            if (!movingBack && !Owner.WasAborted)               // write zero on exit
            {
                Owner.Stop();           // reset the control flags
            }
            // Clears the flag set when leaving the warning page, whichever way this page is left.
            Owner.IsCalculating = false;

            base.OnLeave(movingBack);
        }

        /// <summary>
        /// Respond to events from operation in background thread. Once
        /// the operation is finished, move to next state
        /// </summary>
        private void OnOperationProgress(object sender, PropertyChangedEventArgs e)
        {
            // temp flags to prevent multiple running of procedure
            bool moveToNextState = false; ;
            bool wasAborted = false;

            // Events from an operation other than the current one are ignored, so a finished run
            // cannot move the wizard twice.
            if (sender == _startMeasure)
            {
                if (e.PropertyName == "Done" && _startMeasure.Done)
                {
                    // Aborted is read before the field is cleared, because the reference is gone
                    // afterwards.
                    wasAborted = _startMeasure.Aborted;

                    _startMeasure.PropertyChanged -= OnOperationProgress;
                    _startMeasure = null;
                    moveToNextState = true;

                    // Job Done. Trigger IsBusy changed event
                    NotifyPropertyChanged(nameof(IsBusy));
                    NotifyPropertyChanged(nameof(CanMoveNext));
                    NotifyPropertyChanged(nameof(CanMoveBack));
                }
            }
            // check for aborted procedure
            if (moveToNextState && !wasAborted)
            {
                MoveNext();
            }
        }
    }
}
