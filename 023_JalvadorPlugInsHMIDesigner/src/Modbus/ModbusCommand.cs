/*
 * Access kinds, written to XML as the lowercase XmlEnum names, such as "read-write".
 */
using System.Xml.Serialization;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public enum ModbusCommand
    {
        [XmlEnum("invalid")] Invalid,
        [XmlEnum("read")] Read,
        [XmlEnum("write")] Write,
        [XmlEnum("read-write")] ReadWrite
    }
}
