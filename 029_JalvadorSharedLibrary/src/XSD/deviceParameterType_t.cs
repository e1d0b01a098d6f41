namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum deviceParameterType_t {

    /// <remarks/>
    parameter,

    /// <remarks/>
    monitor,

    /// <remarks/>
    alarm,

    /// <remarks/>
    info,

    /// <remarks/>
    function,

    /// <remarks/>
    scope,

    /// <remarks/>
    pdo,

    /// <remarks/>
    group,

    /// <remarks/>
    Direct,

    /// <remarks/>
    Variable,

    /// <remarks/>
    Program,

    /// <remarks/>
    ClassA,

    /// <remarks/>
    ClassB,

    /// <remarks/>
    ClassC,

    /// <remarks/>
    Register,

    /// <remarks/>
    Status,

    /// <remarks/>
    dptInteger,

    /// <remarks/>
    write,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    Parameter = parameter,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    Monitor = monitor,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    Info = info,
}
}
