namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum serialParity_t {

    /// <remarks/>
    none,

    /// <remarks/>
    odd,

    /// <remarks/>
    even,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    parityNone = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    parityOdd = odd,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    parityEven = even,
}
}
