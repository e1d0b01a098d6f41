/*
 * XML-serializable enum of three drive kinds, with missing-documentation warning 1591 suppressed
 * throughout.
 */
#pragma warning disable 1591

namespace Jalvador.SharedLibrary.XSD
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public enum driveType_t {

        RTEX,

        SERCOS,

        EtherCAT,
    }
}

#pragma warning restore 1591
