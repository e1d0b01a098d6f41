using System.Xml.Serialization;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Data model base of ModbusTcpServer and ModbusSerialSlave: the register ranges it serves and
    /// the value bindings onto them.
    /// </summary>
    [XmlInclude(typeof(ModbusTcpServer))]
    [XmlInclude(typeof(ModbusSerialSlave))]
    public abstract class ModbusServer : ModbusDevice
    {
        public ModbusRegisterRanges RegRanges { get; set; }

        public ModbusValueBinding[] Bindings { get; set; }
    }
}
