namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum moduleType_t {

    /// <remarks/>
    Generic,

    /// <remarks/>
    Drive,

    /// <remarks/>
    Motor,

    /// <remarks/>
    IO,

    /// <remarks/>
    Encoder,

    /// <remarks/>
    None,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    drive = Drive,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    motor = Motor,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    io = IO,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    encoderMaster = Encoder,
}
}
