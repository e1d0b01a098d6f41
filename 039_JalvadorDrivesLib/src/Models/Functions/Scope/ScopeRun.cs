/*
 * Runs a scope capture through several wizard states built around one scope control. ScopeRun
 * wraps the control, forwarding configure, enable, disable, status and transfer calls. It also
 * owns a state poller, created in the constructor and released either in Dispose or just before
 * captured data is transferred. State_Configure applies the configuration and enables the scope
 * when leaving forward. State_WaitForTrigger and State_Capturing poll the scope every 100 ms until
 * it moves past those phases, and State_TransferFile pulls the data while acting as the feedback
 * sink. State_Completed disables the scope after a capture and finishes the function, while Abort
 * forces a disable before the base abort.
 */
using System;
using System.Threading;

using Jalvador.CommunicationsLibrary;
using Jalvador.ProfilesLib;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions.Scope
{
    public class ScopeRun : Function
    {
        private IScopeControl _scopeRef;
        /// <summary>
        /// Both release points null this after disposing, so the poller is disposed at most once.
        /// </summary>
        private IDisposable _captureStatePoller;

        public override string HelpKeyword
        {
            get
            {
                return @"MotionPerfect/EtherCAT_Drive_Scope";
            }
        }

        public ScopeRun(Module module, IScopeControl scope, FunctionBuilder builder)
            : base(module, builder)
        {
            _scopeRef = scope;
            _captureStatePoller = _scopeRef.CreateScopeStatePoller();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_captureStatePoller != null)
            {
                _captureStatePoller.Dispose();
                _captureStatePoller = null;
            }
        }

        public void ApplyConfiguration(ICommunicationsContext oc)
        {
            _scopeRef.ApplyConfiguration(oc);
        }

        public bool IsCompleted { get; private set; }

        public void Enable(ICommunicationsContext oc)
        {
            _scopeRef.Enable(oc);
        }

        public void Disable(bool force, ICommunicationsContext oc)
        {
            // Set before the disable call, so it stays true even if Disable throws.
            IsCompleted = true;

            _scopeRef.Disable(force, oc);
        }

        public bool IsCapturingOrLess(ICommunicationsContext oc)
        {
            return _scopeRef.IsCapturingOrLess(oc);
        }

        public bool IsWaitingForTriggerOrLess(ICommunicationsContext oc)
        {
            return _scopeRef.IsWaitingForTriggerOrLess(oc);
        }

        public bool HasNotStarted(uint initialStatus, ICommunicationsContext oc)
        {
            return _scopeRef.HasNotStarted(initialStatus, oc);
        }

        public uint UpdateProgressPercentage(ICommunicationsContext oc)
        {
            return _scopeRef.UpdateProgressPercentage(oc);
        }

        public override void Abort()
        {
            try
            {
                // A forced disable runs as a cancelable operation, and any failure is only logged
                // so base.Abort always runs.
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    Disable(true, oc);
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            base.Abort();
        }

        public void TransferCapturedData(IScopeFeedback feedback, ICommunicationsContext oc)
        {
            // The poller is released before the transfer starts; a later Dispose skips it because
            // the field is then null.
            if (_captureStatePoller != null)
            {
                _captureStatePoller.Dispose();
                _captureStatePoller = null;
            }

            _scopeRef.TransferCapturedData(feedback, oc);
        }
    }

    public class State_Capturing : AutoBackgroundFunctionState<ScopeRun>
    {
        public State_Capturing(ScopeRun owner)
            : base(owner, Properties.Localizable.StrCapturing_)
        {
        }

        public override bool IsBusy
        {
            get
            {
                return true;
            }
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrCapturing_);

            // The previous visibility is saved and restored in finally, however the wait ends.
            var visible = CancelableOperation.Progress.IsVisible;
            CancelableOperation.Progress.IsVisible = true;
            CancelableOperation.Progress.IsIndeterminate = false;
            CancelableOperation.Progress.Percentage = 0.0;

            try
            {
                // Wait for the capture to complete.
                bool ok = false;
                // The outer loop retries after a logged error until one polling pass completes or
                // cancellation is requested. A cancel thrown inside is caught and logged like any
                // other error, the loop then ends on context.Cancel, and the check after the loop
                // throws it again.
                do
                {
                    try
                    {
                        var scope = Owner;
                        // Polls while the scope reports capturing or an earlier stage; a null
                        // Owner skips polling entirely.
                        while (scope != null && scope.IsCapturingOrLess(context))
                        {
                            // The scope's uint percentage is shown directly, so 42 becomes 42.0.
                            CancelableOperation.Progress.Percentage = (double)scope.UpdateProgressPercentage(context);
                            Thread.Sleep(100);
                            context.CheckForCancelAndThrow();
                        }
                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
                while (!context.Cancel && !ok);

                context.CheckForCancelAndThrow();
            }
            finally
            {
                CancelableOperation.Progress.IsVisible = visible;
            }
        }
    }

    public class State_Completed : FunctionState<ScopeRun>
    {
        private bool _hasCaptured;

        public State_Completed(ScopeRun owner, bool hasCaptured)
            : base(owner)
        {
            _hasCaptured = hasCaptured;
        }

        public override void OnEnter(bool movingBack)
        {
            // The disable runs only on a forward entry after a capture; a backward entry or a run
            // without capture goes straight on to Finish.
            if (!movingBack && _hasCaptured)
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrDisableScope_);

                    try
                    {
                        // This is a non-forced disable, and errors are logged so that Finish is
                        // still reached.
                        Owner.Disable(false, oc);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }, new SimpleCommunicationsContext(), 500);
            }

            base.OnEnter(movingBack);

            Owner.Finish();
        }
    }

    public class State_Configure : FunctionState<ScopeRun>
    {
        public State_Configure(ScopeRun owner)
            : base(owner, Properties.Localizable.StrConfiguringScope_)
        {
        }

        public override void OnLeave(bool movingBack)
        {
            // Configuration and enabling happen only when leaving forward without an abort, so
            // going back leaves the scope untouched. ApplyConfiguration always precedes Enable.
            if (!movingBack && !Owner.WasAborted)
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrConfiguringScope_);

                    // Configuration.
                    Owner.ApplyConfiguration(oc);

                    // Description is switched mid-operation so the state and the log both show the
                    // enable step.
                    Description = Properties.Localizable.StrEnableScope_;
                    CancelableOperation.Progress.LogMessage(Description);

                    // Enable.
                    Owner.Enable(oc);
                }, new SimpleCommunicationsContext(), 500);
            }
        }
    }

    public class State_TransferFile : AutoBackgroundFunctionState<ScopeRun>, IScopeFeedback
    {
        public State_TransferFile(ScopeRun owner)
            : base(owner, Properties.Localizable.StrTransferringCapturedData_)
        {
        }

        public override bool IsBusy
        {
            get
            {
                return true;
            }
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrTransferringCapturedData_);

            // Passing this state as the feedback lets the transfer update the state's Description
            // through the explicit interface member.
            Owner.TransferCapturedData(this, context);
        }

        #region IScopeFeedback

        /// <summary>
        /// Maps the feedback's Description onto the state's base Description, so the transfer's
        /// text appears as the state's text.
        /// </summary>
        string IScopeFeedback.Description { get => base.Description; set => base.Description = value; }

        #endregion
    }

    public class State_WaitForTrigger : AutoBackgroundFunctionState<ScopeRun>
    {
        public State_WaitForTrigger(ScopeRun owner)
            : base(owner, Properties.Localizable.StrWaitingForTrigger_)
        {
        }

        public override bool IsBusy
        {
            get
            {
                return true;
            }
        }

        protected override void BackgroundProcedure(ICommunicationsContext context)
        {
            // Follows the same retry pattern as State_Capturing, but reports no progress
            // percentage.
            bool ok = false;
            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrWaitingForTrigger_);

            // Wait for the trigger to fire.
            do
            {
                try
                {
                    var scope = Owner;
                    // Polls every 100 ms while the scope is still waiting for the trigger or at an
                    // earlier stage.
                    while (scope != null && scope.IsWaitingForTriggerOrLess(context))
                    {
                        Thread.Sleep(100);
                        context.CheckForCancelAndThrow();
                    }
                    ok = true;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
            while (!context.Cancel && !ok);

            // Rethrows a cancellation that the catch above swallowed, so a cancelled wait does not
            // look successful.
            context.CheckForCancelAndThrow();
        }
    }
}
