namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
public enum paramDataType_t {

    /// <remarks/>
    @bool,

    /// <remarks/>
    @byte,

    /// <remarks/>
    @sbyte,

    /// <remarks/>
    @short,

    /// <remarks/>
    @ushort,

    /// <remarks/>
    @int,

    /// <remarks/>
    @uint,

    /// <remarks/>
    @long,

    /// <remarks/>
    @ulong,

    /// <remarks/>
    @string,

    /// <remarks/>
    @float,

    /// <remarks/>
    @double,

    /// <remarks/>
    intList,

    /// <remarks/>
    stringList,

    /// <remarks/>
    enumList,

    /// <remarks/>
    unknown = -1,
}
}
