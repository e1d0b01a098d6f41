namespace Jalvador.PlugIns.ComboDrive.Models
{
    /// <summary>
    /// Levels of a module's alarm state (IModuleState.AlarmState): above NoAlarm the module has an alarm.
    /// </summary>
    public class ModuleAlarmState
    {
        public const int NoAlarm = 0;
    }
}
