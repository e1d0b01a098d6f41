namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// The named Modbus configurations of a design and the name of the active one.
    /// </summary>
    public class ModbusConfigs
    {
        public ModbusConfig[] Configs { get; set; }

        /// <summary>
        /// Name of the active configuration, matched case-insensitively on load.
        /// </summary>
        public string ActiveConfig { get; set; }
    }
}
