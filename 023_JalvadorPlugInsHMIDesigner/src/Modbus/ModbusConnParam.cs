namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// A named connection parameter of a Modbus device.
    /// </summary>
    public class ModbusConnParam
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
