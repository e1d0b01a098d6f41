namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum deviceType_t {

    /// <remarks/>
    RTEX,

    /// <remarks/>
    SERCOS,

    /// <remarks/>
    EtherCAT,

    /// <remarks/>
    PulseAndDir,

    /// <remarks/>
    Profinet,

    /// <remarks/>
    MSBus,

    /// <remarks/>
    IEC61800_Drive_EtherCAT,
}
}
