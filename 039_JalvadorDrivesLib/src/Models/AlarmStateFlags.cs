using System;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Bits of a module's alarm state (ModuleState.AlarmState): any value above 0 means an alarm.
    /// </summary>
    [Flags]
    public enum AlarmStateFlags : ushort
    {
        None = 0,
        AnyAlarm = 1,
    }
}
