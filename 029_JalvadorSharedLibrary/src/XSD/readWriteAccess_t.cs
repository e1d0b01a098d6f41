namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum readWriteAccess_t {

    /// <remarks/>
    all,

    /// <remarks/>
    read,

    /// <remarks/>
    write,

    /// <remarks/>
    none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    ReadOnly = read,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    readOnly = read,
}
}
