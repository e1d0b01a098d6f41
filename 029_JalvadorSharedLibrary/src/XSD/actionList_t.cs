namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum actionList_t {

    /// <remarks/>
    AddData,

    /// <remarks/>
    DeleData,

    /// <remarks/>
    UpdateDataBin,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    create = AddData,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    remove = DeleData,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    updateOrCreate = UpdateDataBin,
}
}
