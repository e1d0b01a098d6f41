using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using System.ComponentModel;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// indicating in the calculating of the trajectory is needed
    /// </summary>
    class State_CalculateTrajectory : FunctionState<AutoTuning>
    {
        /// <summary>
        /// The command for the calculation of the trajectory
        /// </summary>
        private IBackgroundOperation _startCalculateTrajectory;

        /// <summary>
        /// indicates if this state can be left to the previous state
        /// </summary>
        private bool _canMoveBack = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the owning function</param>
        public State_CalculateTrajectory(AutoTuning owner) : base(owner)
        {
        }

        /// <summary>
        /// Indicates if this state can be left to the previous state
        /// </summary>
        public override bool CanMoveBack => _canMoveBack;

        /// <summary>
        /// indicates if this state shows dynamic information elements
        /// </summary>
        public override bool IsBusy => base.IsBusy || _startCalculateTrajectory != null;

        /// <summary>
        /// aborts this state
        /// </summary>
        public override void Abort()
        {
            if (_startCalculateTrajectory != null)
            {
                _startCalculateTrajectory.Abort();
            }

            base.Abort();
        }

        /// <summary>
        /// action to be done on entering
        /// </summary>
        /// <param name="movingBack">indicates if this state is entered from the next state</param>
        public override void OnEnter(bool movingBack)
        {
            if (!movingBack)
            {
                // Entering forward starts the trajectory calculation in the background. The state
                // counts as busy until the operation reports Done.
                _startCalculateTrajectory = Owner.CalculateMotionTrajectory();
                _startCalculateTrajectory.PropertyChanged += OnOperationProgress;

                NotifyPropertyChanged(nameof(IsBusy));
                NotifyPropertyChanged(nameof(CanMoveNext));
                NotifyPropertyChanged(nameof(CanMoveBack));
            }
            else
            {
                // Back-navigation is opened only for the duration of Owner.MoveBack, so this state
                // is passed through on the way back and is not a stop for the user.
                _canMoveBack = true;
                Owner.MoveBack();
                _canMoveBack = false;
            }

            base.OnEnter(movingBack);
        }

        /// <summary>
        /// Notification from background operation to this
        /// </summary>
        /// <param name="sender">the background operation</param>
        /// <param name="e">arguments</param>
        private void OnOperationProgress(object sender, PropertyChangedEventArgs e)
        {
            bool done = false;
            bool aborted = false;

            // Reacts only to the Done change of the operation currently held, and only once Done
            // is actually true.
            if (sender == _startCalculateTrajectory && e.PropertyName == nameof(IBackgroundOperation.Done) && _startCalculateTrajectory.Done)
            {
                aborted = _startCalculateTrajectory.Aborted;
                _startCalculateTrajectory.PropertyChanged -= OnOperationProgress;
                _startCalculateTrajectory = null;
                // The owner's calculating flag is cleared here, on completion, whether or not the
                // operation was aborted.
                Owner.IsCalculatingTrajectory = false;
                done = true;

                NotifyPropertyChanged(nameof(IsBusy));
                NotifyPropertyChanged(nameof(CanMoveNext));
                NotifyPropertyChanged(nameof(CanMoveBack));
            }

            // An aborted calculation does not advance the wizard.
            if (done && !aborted)
            {
                MoveNext();
            }
        }
    }
}
