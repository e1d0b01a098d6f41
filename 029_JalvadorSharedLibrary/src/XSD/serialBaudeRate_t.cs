namespace Jalvador.SharedLibrary.XSD
{
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:controllers:commonData")]
    public enum serialBaudeRate_t
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1200")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "1200", Justification="Optical, mapping")]
        _1200 = 1200,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2400")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="2400", Justification="Optical, mapping")]
        _2400 = 2400,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("4800")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="4800", Justification="Optical, mapping")]
        _4800 = 4800,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("9600")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="9600", Justification="Optical, mapping")]
        _9600 = 9600,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("19200")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="19200", Justification="Optical, mapping")]
        _19200 = 19200,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("38400")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="38400", Justification="Optical, mapping")]
        _38400 = 38400,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud1200 = _1200,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud2400 = _2400,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud4800 = _4800,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud9600 = _9600,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud19200 = _19200,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    baud38400 = _38400,
    }
}
