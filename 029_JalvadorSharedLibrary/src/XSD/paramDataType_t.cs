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
    [System.Xml.Serialization.XmlEnumAttribute("0")]
    _0,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    _1,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2")]
    _2,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("3")]
    _3,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("4")]
    _4,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("5")]
    _5,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("6")]
    _6,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("7")]
    _7,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("8")]
    _8,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("9")]
    _9,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("10")]
    _10,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("11")]
    _11,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("12")]
    _12,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("13")]
    _13,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("14")]
    _14,

    /// <remarks/>
    BOOL,

    /// <remarks/>
    BOOLEAN,

    /// <remarks/>
    BOOLType,

    /// <remarks/>
    ANYBIT,

    /// <remarks/>
    INT8,

    /// <remarks/>
    INT16,

    /// <remarks/>
    INT32,

    /// <remarks/>
    INT64,

    /// <remarks/>
    UINT8,

    /// <remarks/>
    UINT16,

    /// <remarks/>
    UINT32,

    /// <remarks/>
    UINT64,

    /// <remarks/>
    UINTBITFIELD8,

    /// <remarks/>
    REAL32,

    /// <remarks/>
    REAL32Type,

    /// <remarks/>
    REAL64Type,

    /// <remarks/>
    INT8Type,

    /// <remarks/>
    INT16Type,

    /// <remarks/>
    INT32Type,

    /// <remarks/>
    INT64Type,

    /// <remarks/>
    UINT8Type,

    /// <remarks/>
    UINT16Type,

    /// <remarks/>
    UINT32Type,

    /// <remarks/>
    UINT64Type,

    /// <remarks/>
    INTEGER8,

    /// <remarks/>
    INTEGER16,

    /// <remarks/>
    INTEGER32,

    /// <remarks/>
    INTEGER64,

    /// <remarks/>
    UNSIGNED8,

    /// <remarks/>
    UNSIGNED16,

    /// <remarks/>
    UNSIGNED32,

    /// <remarks/>
    UNSIGNED64,

    /// <remarks/>
    FLOAT32,

    /// <remarks/>
    FLOAT64,

    /// <remarks/>
    DT_BOOL,

    /// <remarks/>
    DT_SBYTE,

    /// <remarks/>
    DT_INT8,

    /// <remarks/>
    DT_INT16,

    /// <remarks/>
    DT_INT32,

    /// <remarks/>
    DT_INT64,

    /// <remarks/>
    DT_UINT16,

    /// <remarks/>
    DT_UINT32,

    /// <remarks/>
    DT_UINT64,

    /// <remarks/>
    DT_FP32,

    /// <remarks/>
    DT_FP64,

    /// <remarks/>
    Int16,

    /// <remarks/>
    Int32,

    /// <remarks/>
    Int64,

    /// <remarks/>
    UInt16,

    /// <remarks/>
    UInt32,

    /// <remarks/>
    UInt64,

    /// <remarks/>
    String,

    /// <remarks/>
    TEXT,

    /// <remarks/>
    str,

    /// <remarks/>
    sel,

    /// <remarks/>
    dt8,

    /// <remarks/>
    Item9,

    /// <remarks/>
    Longword,

    /// <remarks/>
    TYPE_DWORD,

    /// <remarks/>
    TYPE_STRING,

    /// <remarks/>
    enum_32bit,

    /// <remarks/>
    uint16,

    /// <remarks/>
    uint32_t,

    /// <remarks/>
    unit16_t,

    /// <remarks/>
    signed_char,

    /// <remarks/>
    unsigned_char,

    /// <remarks/>
    signed_short,

    /// <remarks/>
    unsigned_short,

    /// <remarks/>
    signed_int,

    /// <remarks/>
    unsigned_int,

    /// <remarks/>
    signed_long_long,

    /// <remarks/>
    unsigned_long_long,

    /// <remarks/>
    real,

    /// <remarks/>
    lreal,

    /// <remarks/>
    B_INT,

    /// <remarks/>
    W_INT,

    /// <remarks/>
    D_INT,

    /// <remarks/>
    B_FXP,

    /// <remarks/>
    W_FXP,

    /// <remarks/>
    D_FXP,

    /// <remarks/>
    UB_FXP,

    /// <remarks/>
    UW_FXP,

    /// <remarks/>
    UD_FXP,

    /// <remarks/>
    B_TIME,

    /// <remarks/>
    W_TIME,

    /// <remarks/>
    D_TIME,

    /// <remarks/>
    UB_TIME,

    /// <remarks/>
    UW_TIME,

    /// <remarks/>
    UD_TIME,

    /// <remarks/>
    B_INCREMENT,

    /// <remarks/>
    W_INCREMENT,

    /// <remarks/>
    D_INCREMENT,

    /// <remarks/>
    UB_INCREMENT,

    /// <remarks/>
    UW_INCREMENT,

    /// <remarks/>
    UD_INCREMENT,

    /// <remarks/>
    UB_HEX,

    /// <remarks/>
    UW_HEX,

    /// <remarks/>
    UD_HEX,

    /// <remarks/>
    unknown = -1,
}
}
