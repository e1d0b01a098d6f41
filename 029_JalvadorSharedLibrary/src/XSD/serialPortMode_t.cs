namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum serialPortMode_t {

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("No handshake")]
    No_handshake,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("XON/XOFF handshake")]
    XON_XOFF_handshake,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Break ON")]
    Break_On,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Break OFF")]
    Break_Off,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("MODBUS 16 bit Int")]
    MODBUS_16_bit_Int,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Hostlink Slave")]
    Hostlink_Slave,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Hostlink Master")]
    Hostlink_Master,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("MODBUS 32 bit IEEE float")]
    MODBUS_32_bit_IEEE_float,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Jalvador REMOTE")]
    Jalvador_REMOTE,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("MODBUS 32 bit int")]
    MODBUS_32_bit_int,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeXONXOFFInactive = No_handshake,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeXONXOFFActive = XON_XOFF_handshake,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeBreakON = Break_On,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeBreakOFF = Break_Off,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeModbusSysIntArea = MODBUS_16_bit_Int,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeHostlinkSlave = Hostlink_Slave,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeHostlinkMaster = Hostlink_Master,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeModbusRealArea = MODBUS_32_bit_IEEE_float,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeRemoteClient = Jalvador_REMOTE,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialPortModeModbusDintArea = MODBUS_32_bit_int,
}
}
