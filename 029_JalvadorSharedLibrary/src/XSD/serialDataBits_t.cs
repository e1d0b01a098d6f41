namespace Jalvador.SharedLibrary.XSD
{
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
 public enum serialDataBits_t {

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("7")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Mapping")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "7", Justification = "Mapping")]
    _7 = 7,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Mapping")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "8", Justification = "Mapping")]
    _8 = 8,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    dataBits7 = _7,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    dataBits8 = _8,
}
}
