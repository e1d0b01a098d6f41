namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public enum analogueInput_t {

    /// <remarks/>
    None,

    /// <remarks/>
    Unipolar10Bit,

    /// <remarks/>
    Bipolar10Bit,

    /// <remarks/>
    Unipolar12Bit,

    /// <remarks/>
    Bipolar12Bit,

    /// <remarks/>
    Unipolar16Bit,

    /// <remarks/>
    Bipolar16Bit,
}
}
