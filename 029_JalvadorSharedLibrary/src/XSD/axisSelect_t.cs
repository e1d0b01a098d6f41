namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:axisData")]
public enum axisSelect_t {

    /// <remarks/>
    None,

    /// <remarks/>
    Local,

    /// <remarks/>
    CANDrive,

    /// <remarks/>
    CANopenDrive,

    /// <remarks/>
    SLMDrive,

    /// <remarks/>
    PLMDrive,

    /// <remarks/>
    SercosDrive,

    /// <remarks/>
    MechatrolinkDrive,

    /// <remarks/>
    RTEXDrive,

    /// <remarks/>
    RTEXDriveNA,

    /// <remarks/>
    EtherCATDrive,

    /// <remarks/>
    G5Drive,
}
}
