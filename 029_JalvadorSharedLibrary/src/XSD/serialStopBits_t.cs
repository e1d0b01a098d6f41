namespace Jalvador.SharedLibrary.XSD
{
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
 public enum serialStopBits_t {

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Mapping")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "1", Justification = "Mapping")]
    _1 = 1,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Mapping")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "2", Justification = "Mapping")]
    _2 = 2,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    stopBits1 = _1,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    stopBits2 = _2,
}
}
