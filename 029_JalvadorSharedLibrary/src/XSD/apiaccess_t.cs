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
}
}
