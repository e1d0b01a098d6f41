/*
 * Builds the linked chain of scope states for a ScopeRun and returns the state to start from. With
 * the flag off, the chain runs through configure, wait for trigger, capture, file transfer and
 * completion. With the flag on, an empty initial state leads straight to file transfer and
 * completion, so no new capture is taken. Each Connect call takes a preceding state (null at the
 * start), a following state, and a third state that is stateCompleted in every call here.
 */
#region Using Directives

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.Scope;
using Jalvador.PlugIns.AgileDrive.Properties;

#endregion Using Directives

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.Scope
{
    /// <summary>
    /// Scope function state machine builder.
    /// </summary>
    internal class AgileScopeBuilder : FunctionBuilder
    {
        /// <summary>
        /// Fixed at construction; it chooses between the two chains every time Build runs.
        /// </summary>
        bool _downloadLastCaptureOnly;

        public AgileScopeBuilder(bool downloadLastCaptureOnly)
        {
            _downloadLastCaptureOnly = downloadLastCaptureOnly;
        }

        #region Overrides

        /// <summary>
        /// Build the function.
        /// </summary>
        /// <param name="owner">The function the states are for</param>
        /// <returns>Initial <see cref="IFunctionState"/>.</returns>
        public override IFunctionState Build(Function owner)
        {
            // Any owner other than a ScopeRun throws, since every state below is typed to
            // ScopeRun.
            if ((owner is ScopeRun) == false)
            {
                throw new System.ArgumentException(Localizable.StrInvalidOwner);
            }

            ScopeRun run = owner as ScopeRun;
            
            FunctionState<ScopeRun> initialState = null;
            FunctionState<ScopeRun> stateWaitForTrigger = null;
            FunctionState<ScopeRun> stateCapturing = null;

            if (_downloadLastCaptureOnly == false)
            {
                initialState = new Jalvador.DrivesLib.Models.Functions.Scope.State_Configure(run);
                stateWaitForTrigger = new Jalvador.DrivesLib.Models.Functions.Scope.State_WaitForTrigger(run);
                stateCapturing = new Jalvador.DrivesLib.Models.Functions.Scope.State_Capturing(run);
            }
            else
            {
                // Only this branch skips the wait and capture states, leaving stateWaitForTrigger
                // and stateCapturing null.
                initialState = new EmptyInitialState<ScopeRun>(run);
            }

            FunctionState<ScopeRun> stateTransfer = new Jalvador.DrivesLib.Models.Functions.Scope.State_TransferFile(run);
            // hasCaptured is true only on the full chain, where a capture step exists.
            FunctionState<ScopeRun> stateCompleted = new Jalvador.DrivesLib.Models.Functions.Scope.State_Completed(run, hasCaptured: !_downloadLastCaptureOnly);

            if (_downloadLastCaptureOnly == false)
            {
                initialState.Connect(null, stateWaitForTrigger, stateCompleted);
                stateWaitForTrigger.Connect(initialState, stateCapturing, stateCompleted);
                stateCapturing.Connect(stateWaitForTrigger, stateTransfer, stateCompleted);
                stateTransfer.Connect(stateCapturing, stateCompleted, stateCompleted);
            }
            else
            {
                initialState.Connect(null, stateTransfer, stateCompleted);
                stateTransfer.Connect(initialState, stateCompleted, stateCompleted);
            }

            // In the download-only chain stateCapturing is still null, so the completed state is
            // connected with no preceding state.
            stateCompleted.Connect(stateCapturing, null, stateCompleted);

            return initialState;
        }

        #endregion Overrides
    }
}
