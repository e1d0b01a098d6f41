namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// A periodic action of a Modbus timer: the client, command and server address it uses.
    /// </summary>
    public class ModbusPeriodicAction : ModbusValueRangeBase
    {
        public string ClientName { get; set; }

        public ModbusCommand Command { get; set; }

        public int ServerAddress { get; set; }
    }
}
