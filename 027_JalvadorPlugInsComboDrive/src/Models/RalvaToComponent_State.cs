using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.DrivesLib.Models;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    /// <summary>
    /// Maps the drive's status word onto ModuleState: servo on, alarm, ready, disabled and
    /// parameter restore, plus the optional restart-needed flag.
    /// </summary>
    public class RalvaToComponent_State : Component_State
    {
        /// <summary>
        /// Bit layout of the 16-bit status word; most members are single-bit masks, but
        /// ServoStateMachineOffset is a shift count, not a mask.
        /// </summary>
        public enum DriveStateMask : ushort
        {
            /// <summary>
            /// Indicates that an alarm is present.
            /// </summary>
            HasAlarm = 0x1 << 15,

            /// <summary>
            /// Indicates that the main power has been applied.
            /// </summary>
            MainPower = 0x1 << 5,

            /// <summary>
            /// Indicates that the drive finds itself in state Ready.
            /// </summary>
            ServoReady = 0x1 << 8,

            /// <summary>
            /// Indicates that the amplifier is restoring the parameters from Flash ROM to RAM.
            /// </summary>
            RestoringParametersBusy = 0x1 << 9,

            /// <summary>
            /// Indicates that the amplifier finds itself in state Running.
            /// </summary>
            SON = 0x1 << 10,

            /// <summary>
            /// The position counter associated with the Rotary Encoder and Control Encoder functions.
            /// </summary>
            ClearPulseCounter = 0x1 << 3,

            /// <summary>
            /// Indicates a +direction overrun prohibition detection condition 
            /// while the +limit switch (POT) is enabled.
            /// </summary>
            POT = 0x1 << 0,
            NOT = 0x1 << 1,

            /// <summary>
            /// Bit offset of the servo state machine value.
            /// </summary>
            ServoStateMachineOffset = 11,

            /// <summary>
            /// Bits holding the servo state machine value.
            /// </summary>
            ServoStateMachineMask = 0xF << 11,
        }

        /// <summary>
        /// Values of the 4-bit state field at bits 11 to 14 of the status word; only
        /// SwitchOnDisabled is acted on here.
        /// </summary>
        public enum ServoStateMachine
        {
            NotReady = 0x0,
            SwitchOnDisabled = 0x1,
            Ready = 0x2,
            Run = 0x3,
            QuickStop = 0x4,
            MainPowerOffStop = 0x5,
            FaultReactionActive = 0x6,
            Fault = 0x7,
            FaultInNRDY = 0x8,
            STO = 0x9
        }

        #region Fields
        private ModuleState _state;
        #endregion

        #region Constructor and destructor
        public RalvaToComponent_State(Drive drive, ModuleState state, int pollMonitorTimeoutMS)
            : base(drive, new IInfoField[] { new InfoField(drive, RalvaToMonitorConstants.DRIVE_STATE) }, LoadNeedRestart(drive), pollMonitorTimeoutMS, drive.AsyncHelper)
        {
            _state = state;
        }
        #endregion

        #region Private members
        /// <summary>
        /// The restart-needed field is optional; if it cannot be built, null is passed to the base
        /// and the restart flag is never updated.
        /// </summary>
        private static InfoField LoadNeedRestart(Drive drive)
        {
            try
            {
                return new InfoField(drive, RalvaToMonitorConstants.DRIVE_NEED_RESTART_STATE);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates)
        {
            //drive state
            IInfoField driveState = driveStates.FirstOrDefault(s => s.Id == (uint)RalvaToMonitorConstants.DRIVE_STATE);
            if (driveState != null)
            {
                // Throws if the formatted value is not a plain unsigned 16-bit number, so the
                // formatter must return decimal text.
                var valueInt = ushort.Parse(driveState.Formatter.ParseValue(driveState.Value));
                var v = (DriveStateMask)valueInt;

                bool isServoOn = (v & DriveStateMask.SON) == DriveStateMask.SON;
                _state.UpdateServoON(isServoOn);

                bool hasAlarm = (v & DriveStateMask.HasAlarm) == DriveStateMask.HasAlarm;
                // The alarm is reported as level 2 when set and 0 when clear; no other level is
                // produced here.
                _state.UpdateAlarmStatus(hasAlarm ? 2 : 0);

                bool isServoReady = (v & DriveStateMask.ServoReady) == DriveStateMask.ServoReady;
                // Ready is reported only while the servo is off and there is no alarm, even if the
                // ready bit is set.
                _state.UpdateIsReady(isServoReady && !isServoOn && !hasAlarm);

                // Mask first, then shift, e.g. 0x0800 gives 0x0800 >> 11 = 1, which is
                // SwitchOnDisabled.
                int machineState = (int)valueInt & (int)DriveStateMask.ServoStateMachineMask;
                machineState = machineState >> (int)DriveStateMask.ServoStateMachineOffset;
                _state.UpdateIsDisabled(machineState == 1);

                // True when the busy bit is set, so the flag passed on follows the
                // busy bit.
                bool restoringParameters = (v & DriveStateMask.RestoringParametersBusy) == DriveStateMask.RestoringParametersBusy;
                _state.UpdateRestoringParameters(restoringParameters);
            }
        }

        protected override void UpdateNeedRestartState(IInfoField needRestartState)
        {
            if (needRestartState != null)
            {
                var valueInt = ushort.Parse(needRestartState.Formatter.ParseValue(needRestartState.Value));
                // Only the exact value 1 counts as restart needed; any other number is false.
                _state.UpdateNeedRestart(valueInt == 1);
            }
        }
        #endregion
    }
}
