using System.Xml.Serialization;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Data model base of a Modbus server or client: its name and connection parameters.
    /// </summary>
    [XmlInclude(typeof(ModbusServer))]
    [XmlInclude(typeof(ModbusClient))]
    public abstract class ModbusDevice
    {
        public string Name { get; set; }

        public ModbusConnParam[] Params { get; set; }
    }
}
