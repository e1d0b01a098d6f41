/*
 * Builds the linked chain of scope-run states and returns its first state. When
 * _downloadLastCaptureOnly is false the chain is configure, capture, transfer, completed; when it
 * is true an empty initial state leads straight to the file transfer. Each Connect call takes the
 * state before, the state after, and completed as its third link.
 */
using System;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.Scope;
using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.Scope
{
    class ComboScopeBuilder : FunctionBuilder
    {
        bool _downloadLastCaptureOnly;

        public ComboScopeBuilder(bool downloadLastCaptureOnly)
        {
            _downloadLastCaptureOnly = downloadLastCaptureOnly;
        }
        #region FunctionBuilder

        public override IFunctionState Build(Function owner)
        {
            if (!(owner is ScopeRun))
            {
                throw new ArgumentException(Localizable.StrInvalidOwner);
            }

            ScopeRun scope = owner as ScopeRun;
            FunctionState<ScopeRun> initialState = null;
            FunctionState<ScopeRun> wait_StateCompleted = null;

            if (!_downloadLastCaptureOnly)
            {
                initialState = new State_Configure(scope);
                wait_StateCompleted = new State_Capturing(scope);
            }
            else
            {
                initialState = new EmptyInitialState<ScopeRun>(scope);
            }

            var transfer = new State_TransferFile(scope);
            // The flag is true only when the configure and capture states are part of the chain.
            var completed = new State_Completed(scope, !_downloadLastCaptureOnly);

            if (!_downloadLastCaptureOnly)
            {
                // link states
                initialState.Connect(null, wait_StateCompleted, completed);
                wait_StateCompleted.Connect(initialState, transfer, completed);
                transfer.Connect(wait_StateCompleted, completed, completed);
            }
            else
            {
                initialState.Connect(null, transfer, completed);
                transfer.Connect(initialState, completed, completed);
            }
            // In download-only mode wait_StateCompleted is still null here, so completed gets null
            // as its first link.
            completed.Connect(wait_StateCompleted, null, completed);

            return initialState;
        }
        #endregion
    }
}
