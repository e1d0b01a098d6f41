/*
 * Address notations. XmlEnum writes _4d and _5d to XML as "4d" and "5d".
 */
using System.Xml.Serialization;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public enum ModbusAddressingMode
    {
        PDU,
        [XmlEnum("4d")] _4d,
        [XmlEnum("5d")] _5d,
        Hex
    }
}
