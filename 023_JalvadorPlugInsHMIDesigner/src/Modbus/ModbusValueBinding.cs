namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// A value binding of a Modbus server.
    /// </summary>
    public class ModbusValueBinding : ModbusValueRangeBase
    {
    }
}
