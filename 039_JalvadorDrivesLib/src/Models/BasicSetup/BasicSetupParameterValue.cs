/*
 * One selectable value of a parameter: its Id, Text and value group, an optional ValueMap element,
 * and a FilterId with a FilterValue flag.
 */
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterValue : BasicSetupObject
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("ValueGroup")]
        public string ValueGroup { get; set; }

        [XmlElement]
        public BasicSetupParameterValueMap ValueMap { get; set; }

        [XmlAttribute("FilterId")]
        public string FilterId { get; set; }

        [XmlAttribute("FilterValue")]
        public bool FilterValue { get; set; }
    }
}
