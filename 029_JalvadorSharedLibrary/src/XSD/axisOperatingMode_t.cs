namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:axisData")]
public enum axisOperatingMode_t {

    /// <remarks/>
    Default,

    /// <remarks/>
    Position,

    /// <remarks/>
    Speed,

    /// <remarks/>
    Torque,

    /// <remarks/>
    Open,
}
}
