using System.ComponentModel;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// State for the states "Calculating"
    /// </summary>
    class State_Calculate : FunctionState<AutoTuning>
    {
        /// <summary>
        /// The "command" that calculates an iteration of the auto tune result
        /// </summary>
        private IBackgroundOperation _startMove;

        /// <summary>
        /// indicates if the state can currently be left to the previous state
        /// </summary>
        private bool _canMoveBack = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the owning function (the auto tuning)</param>
        public State_Calculate(AutoTuning owner) : base(owner)
        {
        }

        /// <summary>
        /// Is this state back-enabled at the moment?
        /// </summary>
        public override bool CanMoveBack => _canMoveBack;

        /// <summary>
        /// indicates if the state is "busy" (showing a dynamic information element)
        /// </summary>
        public override bool IsBusy => base.IsBusy || _startMove != null;

        /// <summary>
        /// Aborts the ongoing move
        /// </summary>
        public override void Abort()
        {
            // The move operation is null once it has completed, so only a move that is still
            // running is aborted.
            if (_startMove != null)
            {
                _startMove.Abort();
            }
            // StopMove is called even when no operation is running, so the drive is stopped in
            // both cases.
            Owner.StopMove();
            base.Abort();
        }

        /// <summary>
        /// Actions to be done if entering the state
        /// </summary>
        /// <param name="movingBack">Indicates if the state is entered from the next state</param>
        public override void OnEnter(bool movingBack)
        {
            // A forward entry starts a new move and subscribes to it. The busy and navigation
            // flags are raised so the view picks up the running operation.
            if (!movingBack)
            {
                _startMove = Owner.StartMove();
                _startMove.PropertyChanged += OnOperationProgress;

                NotifyPropertyChanged(nameof(IsBusy));
                NotifyPropertyChanged(nameof(CanMoveNext));
                NotifyPropertyChanged(nameof(CanMoveBack));
            }
            else
            {
                // A back entry from Done passes through this state: back is allowed only while
                // Owner.MoveBack runs, then closed again, so the user cannot go back by hand.
                _canMoveBack = true;
                Owner.MoveBack();
                _canMoveBack = false;
            }

            base.OnEnter(movingBack);
        }

        /// <summary>
        /// actions to be done if leaving the state
        /// </summary>
        /// <param name="movingBack">indicates if the state is left to the next state</param>
        public override void OnLeave(bool movingBack)
        {
            // StopMove is skipped after an abort, because Abort has already stopped the move.
            if (!movingBack && !Owner.WasAborted)
            {
                Owner.StopMove();
            }

            base.OnLeave(movingBack);
        }

        /// <summary>
        /// get background information of the calculation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOperationProgress(object sender, PropertyChangedEventArgs e)
        {
            bool done = false;
            bool aborted = false;

            // Only the Done change of the current operation counts. Other property changes, or a
            // stale sender, are ignored.
            if (sender == _startMove && e.PropertyName == nameof(IBackgroundOperation.Done) && _startMove.Done)
            {
                aborted = _startMove.Aborted;
                // The handler is removed and the field cleared before notifying, so IsBusy reads
                // false when the view queries it.
                _startMove.PropertyChanged -= OnOperationProgress;
                _startMove = null;
                done = true;

                NotifyPropertyChanged(nameof(IsBusy));
                NotifyPropertyChanged(nameof(CanMoveNext));
                NotifyPropertyChanged(nameof(CanMoveBack));
            }

            // The wizard advances by itself only on normal completion. An aborted move leaves the
            // state where it is.
            if (done && !aborted)
            {
                MoveNext();
            }
        }
    }
}
