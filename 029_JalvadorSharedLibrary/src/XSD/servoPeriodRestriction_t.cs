namespace Jalvador.SharedLibrary.XSD
{
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:controllers:commonData")]
    public enum servoPeriodRestriction_t
    {

        /// <remarks/>
        All,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("250us")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="250", Justification="Optical")]
        Item250us,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("500us")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "500", Justification = "Optical")]
        Item500us,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1ms")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "1", Justification = "Optical")]
        Item1ms,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2ms")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "2", Justification = "Optical")]
        Item2ms,
    }
}
