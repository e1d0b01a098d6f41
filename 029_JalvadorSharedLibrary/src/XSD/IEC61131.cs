/*
 * Configuration model for IEC 61131 support in controller firmware, rooted at the IEC61131
 * element. Separate Functions and Profiles lists each hold named features. Each feature has
 * version ranges and a HWDEF_FEATURES value.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [Serializable]
    [XmlType(Namespace = "belladex:firmware:iec61131")]
    public class iec61131Feature_t
    {
        public string Name { get; set; }
        /// <summary>
        /// XmlElement on an array writes each range as a sibling Version element with no wrapping
        /// element.
        /// </summary>
        [XmlElement(ElementName = "Version")]
        public versionRange_t[] Version { get; set; }
        public ulong HWDEF_FEATURES { get; set; }
    }
    
    [Serializable]
    [XmlType(Namespace = "belladex:firmware:iec61131")]
    public class iec61131FunctionConfig_t
    {
        [XmlElement(ElementName = "Function")]
        public iec61131Feature_t[] Function { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:firmware:iec61131")]
    public class iec61131ProfileConfig_t
    {
        [XmlElement(ElementName = "Profile")]
        public iec61131Feature_t[] Profile { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:firmware:iec61131")]
    [XmlRoot("IEC61131", Namespace = "belladex:firmware:iec61131", IsNullable = false)]
    public class iec61131Config_t
    {
        [XmlElement(ElementName = "Functions")]
        public iec61131FunctionConfig_t Functions { get; set; }

        [XmlElement(ElementName = "Profiles")]
        public iec61131ProfileConfig_t Profiles { get; set; }
    }
}
