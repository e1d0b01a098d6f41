/*
 * Pushes a drive-status info field into a ModuleState shared with the caller. The field is created
 * when the component is constructed and handed to the base class. The base class then calls the
 * overrides below with field values, and they update ready, restoring-parameters, servo-on,
 * disabled, alarm and need-restart state on that object.
 */
using Jalvador.DrivesLib.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    internal class JalvadorDX1DriveComponent_MotorState : Component_State
    {
        private ModuleState _state;

        /// <summary>
        /// Builds the monitor field list. If creating the drive-status field throws, the exception
        /// is swallowed and an empty list is returned, so construction still succeeds without that
        /// field.
        /// </summary>
        private static IEnumerable<IInfoField> CreateStateObjects(Module module)
        {
            var list = new List<IInfoField>();

            try
            {
                list.Add(new InfoField(module, RalvaToMonitorConstants.DriveStatus));
            }
            catch (Exception)
            {
            }
            return list;
        }

        public JalvadorDX1DriveComponent_MotorState(Module module, ModuleState state, int pollMonitorTimeoutMS)
            : base(module, CreateStateObjects(module), null, pollMonitorTimeoutMS, module.AsyncHelper)
        {
            _state = state;
        }

        protected override void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates)
        {
            bool isReady = false;
            bool isServoON = false;
            bool isDisabled = false;

            int alarmState = 0;
            // The field is matched by Id against the drive-status constant. A missing field or an
            // empty value skips parsing.
            var driveStatus = driveStates.FirstOrDefault(s => s.Id == (uint)RalvaToMonitorConstants.DriveStatus);

            if (driveStatus != null && !string.IsNullOrEmpty(driveStatus.Value))
            {
                ushort.Parse(driveStatus.Formatter.ParseValue(driveStatus.Value));
            }

            _state.UpdateIsReady(isReady);
            // Restoring-parameters is cleared on every update.
            _state.UpdateRestoringParameters(false);
            _state.UpdateServoON(isServoON);
            _state.UpdateIsDisabled(isDisabled);

            _state.UpdateAlarmStatus(alarmState);
        }

        protected override void UpdateNeedRestartState(IInfoField needRestartState)
        {
            if (needRestartState != null)
            {
                // Need-restart becomes true only when the parsed value is exactly 1. 0 or any
                // other number clears it, a null field leaves the state unchanged, and
                // ushort.Parse throws on non-numeric or out-of-range text.
                var isNeedReset = ushort.Parse(needRestartState.Formatter.ParseValue(needRestartState.Value));
                _state.UpdateNeedRestart((isNeedReset == 1));
            }
        }

    }
}
