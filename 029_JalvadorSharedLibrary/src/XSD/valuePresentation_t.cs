namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum valuePresentation_t {

    /// <remarks/>
    binary,

    /// <remarks/>
    hexadecimal,

    /// <remarks/>
    @decimal,

    /// <remarks/>
    custom,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    hex = hexadecimal,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    dec = @decimal,
}
}
