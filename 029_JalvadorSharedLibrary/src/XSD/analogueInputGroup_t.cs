namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum analogueInputGroup_t {

    /// <remarks/>
    None,

    /// <remarks/>
    Base,

    /// <remarks/>
    Daughter,

    /// <remarks/>
    External,
}
}
