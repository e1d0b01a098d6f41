namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Data model root of the Modbus part of a design; HmiModbusModelVM converts to and from it.
    /// </summary>
    public class HmiModbusModelRoot
    {
        /// <summary>
        /// Null when the design holds no Modbus configurations.
        /// </summary>
        public ModbusConfigs Configs { get; set; }
    }
}
