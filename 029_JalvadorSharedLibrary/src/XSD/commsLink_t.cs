namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum commsLink_t {

    /// <remarks/>
    Ethernet,

    /// <remarks/>
    Serial,

    /// <remarks/>
    USB,

    /// <remarks/>
    PCI,
}
}
