namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum serialLine_t {

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("RS-485, 4 wire")]
    RS_485_4_wire,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("RS-485, 2 wire")]
    RS_485_2_wire,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("RS-232")]
    RS_232 = 3,

    /// <remarks/>
    RS422 = 2,

    /// <remarks/>
    serialLineDontCare = 4,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialLine4WireRS485 = RS_485_4_wire,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    serialLine2WireRS485 = RS_485_2_wire,
}
}
