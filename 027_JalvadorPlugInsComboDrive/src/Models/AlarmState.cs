namespace Jalvador.PlugIns.ComboDrive.Models
{
    /// <summary>
    /// The name the PJog uses for the module alarm state levels (ModuleAlarmState).
    /// </summary>
    public class AlarmState : ModuleAlarmState
    {
    }
}
