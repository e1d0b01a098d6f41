namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// The values of the controller's AXIS_ENABLE for an axis.
    /// </summary>
    public enum AxisEnableStates
    {
        Off = 0
    }
}
