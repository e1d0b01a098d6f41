namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum digitalIOConfiguration_t {

    /// <remarks/>
    Normal,

    /// <remarks/>
    IO_Linked,

    /// <remarks/>
    IO_Split,

    /// <remarks/>
    In,

    /// <remarks/>
    Out,
}
}
