/*
 * Final import wizard state. On entry it starts applying the imported values as an operation,
 * unless the function was aborted. It forbids moving back and aborts the apply operation when it
 * is itself aborted.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Models.Functions;

    internal class State_Done : FunctionState<ImportParameters>
    {
        private IBackgroundOperation _applyOp;

        public State_Done(ImportParameters importParameters)
            : base(importParameters, null)
        {

        }

        public override bool CanMoveBack
        {
            get
            {
                return false;
            }
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            // After an abort no apply operation is started, so _applyOp stays null.
            if (!Owner.WasAborted)
                _applyOp = Owner.BeginOperation(Owner.ApplyImportedValies);
        }

        public override void Abort()
        {
            // If no apply was started, there is nothing to cancel, and only the base abort runs.
            if (_applyOp != null)
                _applyOp.Abort();

            base.Abort();
        }
    }
}
