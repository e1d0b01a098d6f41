/*
 * Keeps the module's need-restart flag in step with the drive by watching one drive-state info
 * field. Drive-state updates are ignored, and only the need-restart value is passed into the
 * shared ModuleState.
 */
using System.Collections.Generic;
using Jalvador.DrivesLib.Models;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    internal class JalvadorDX1DriveComponent_DriveState : Component_State
    {
        private ModuleState _state;

        public JalvadorDX1DriveComponent_DriveState(Module module, ModuleState state, int pollMonitorTimeoutMS)
            : base(module, null, new InfoField(module, RalvaToMonitorConstants.iDrvState, null, null, 0), pollMonitorTimeoutMS, module.AsyncHelper)
        {
            _state = state;
        }

        protected override void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates)
        {
            
        }

        protected override void UpdateNeedRestartState(IInfoField needRestartState)
        {
            if (needRestartState != null)
            {
                // The formatter turns the raw value into text, which is then parsed as a ushort.
                // Only exactly 1 marks a restart as needed; 0 or any other number clears it. Text
                // that is not a number makes ushort.Parse throw.
                ushort state = ushort.Parse(needRestartState.Formatter.ParseValue(needRestartState.Value));
                _state.UpdateNeedRestart(state == 1);
            }

        }
    }

}
