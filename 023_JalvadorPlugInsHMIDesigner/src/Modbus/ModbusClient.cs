using System.Xml.Serialization;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Data model base of ModbusTcpClient and ModbusSerialMaster; clients carry no bindings.
    /// </summary>
    [XmlInclude(typeof(ModbusTcpClient))]
    [XmlInclude(typeof(ModbusSerialMaster))]
    public abstract class ModbusClient : ModbusDevice
    {
    }
}
