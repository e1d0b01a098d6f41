namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// One named Modbus configuration: servers (TCP servers, serial slaves), clients (TCP clients,
    /// serial masters) and the timers of periodic actions. Empty lists stay null.
    /// </summary>
    public class ModbusConfig
    {
        public string Name { get; set; }

        public ModbusServer[] Servers { get; set; }

        public ModbusClient[] Clients { get; set; }

        public ModbusTimer[] Timers { get; set; }
    }
}
