/*
 * Implements the steps of switching a drive's tuning mode. The warning step refuses to move
 * forward while the servo is on. The setup step enables Next only once a non-blank mode is chosen,
 * and it applies that mode on leaving forward: it resets the drive on success or re-reads the
 * settings on failure. The reconnect step runs in the background and reconnects only when a reset
 * was recorded. The done step re-reads the drive settings when entered going forward.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Functions.SwitchTuningMode
{
    class State_Warning : FunctionState<SwitchTuningMode>
    {
        public State_Warning(SwitchTuningMode owner)
            : base(owner)
        {
        }

        public override void OnLeave(bool movingBack)
        {
            // Throwing here stops the wizard from advancing while the servo is on. Moving back, or
            // an aborted run, skips the check.
            if (!movingBack && Owner.Module.State.IsSON && !Owner.WasAborted)
                throw new ApplicationException(Properties.Localizable.StrWarningServoOn);

            base.OnLeave(movingBack);
        }
    }

    class State_Setup : FunctionState<SwitchTuningMode>
    {
        public State_Setup(SwitchTuningMode owner)
            : base(owner)
        {
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnOwnerPropertyChanged(sender, e);

            // A new tuning mode can change the result of CanMoveNext, so listeners are told to
            // read it again.
            if (e.PropertyName == "NewTuningMode")
                NotifyPropertyChanged("CanMoveNext");
        }

        public override bool CanMoveNext
        {
            get { return base.CanMoveNext && !string.IsNullOrWhiteSpace(Owner.NewTuningMode); }
        }

        public override void OnLeave(bool movingBack)
        {
            if (!movingBack && !Owner.WasAborted)
            {
                // When the switch returns false, no reset is done and the settings are re-read
                // instead.
                if (Owner.Tuning.SwitchTuningMode(Owner.NewTuningMode))
                {
                    Owner.DriveReset();
                }
                else
                {
                    Owner.Tuning.ReadDriveSettings();
                }
            }
        }
    }

    class State_Reconnect : AutoBackgroundFunctionState<SwitchTuningMode>
    {
        public State_Reconnect(SwitchTuningMode owner)
            : base(owner)
        {
        }

        protected override void BackgroundProcedure(ICommunicationsContext oc)
        {
            // No reconnect is attempted unless DriveWasReset is set.
            if (Owner.DriveWasReset != null)
            {
                try
                {
                    Owner.Module.Drive.CtlReconnect(oc);
                }
                finally
                {
                    // Clearing in finally means a failed reconnect leaves no pending reset to act
                    // on later.
                    Owner.DriveWasReset = null;
                }
            }
        }
    }

    class State_Done : FunctionState<SwitchTuningMode>
    {
        public State_Done(SwitchTuningMode owner)
            : base(owner)
        {
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            if (!movingBack)
            {
                try
                {
                    Component_Tuning tuningModule = Owner?.Tuning;
                    if (tuningModule != null)
                    {
                        tuningModule.ReadDriveSettings();
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading settings are logged rather than rethrown, so entering
                    // the done state still completes.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
    }
}
