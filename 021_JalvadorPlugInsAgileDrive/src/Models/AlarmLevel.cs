namespace Jalvador.PlugIns.AgileDrive.Models
{
    /// <summary>
    /// Levels of a module's alarm state (IModuleState.AlarmState), as the state components set it:
    /// 0 for none, 1 for a warning, 2 for a fault.
    /// </summary>
    public static class AlarmLevel
    {
        public const int Warning = 1;
    }
}
