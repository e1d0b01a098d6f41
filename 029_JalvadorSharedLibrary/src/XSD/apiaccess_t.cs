namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:global")]
public enum apiaccess_t : uint {

    /// <remarks/>
    none = 0,

    /// <remarks/>
    read = 1,

    /// <remarks/>
    write = 2,

    /// <remarks/>
    read_write = 3,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    NONE = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    None = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    na = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    apiaccess_none = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    disable = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    APIACCESS_NOACCESS = none,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    R = read,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    W = write,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    RW = read_write,
}
}
