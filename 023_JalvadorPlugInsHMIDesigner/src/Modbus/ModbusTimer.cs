namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// A Modbus commands timer: its name, period and periodic actions.
    /// </summary>
    public class ModbusTimer
    {
        public string Name { get; set; }

        public int Period { get; set; }

        public ModbusPeriodicAction[] Actions { get; set; }
    }
}
