/*
 * Describes one parameter shown in the basic setup UI: its group, a Presentation element, flags
 * for merging values and a graphics header, plus three lists read from XML: selectable Values,
 * ValuesFilters each holding conditions under a FilterId, and Graphics.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameter : BasicSetupParameterBase
    {
        [XmlAttribute("GroupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// Presentation has no default instance, and AddParameterNameTextBlock reads it directly,
        /// so it must be present in the XML for that call.
        /// </summary>
        [XmlElement("Presentation")]
        public BasicSetupParameterPresentation Presentation { get; set; }

        [XmlAttribute("MergeValues")]
        public bool MergeValues { get; set; }

        [XmlAttribute("GraphicsHeader")]
        public string GraphicsHeader { get; set; }

        [XmlArray("Values")]
        [XmlArrayItem("Value")]
        public Collection<BasicSetupParameterValue> Values { get; } = new Collection<BasicSetupParameterValue>();

        [XmlArray("ValuesFilters")]
        [XmlArrayItem("Filter")]
        public Collection<BasicSetupValueFilter> ValuesFilters { get; } = new Collection<BasicSetupValueFilter>();

        [XmlArray("Graphics")]
        [XmlArrayItem("Graphic")]
        public Collection<BasicSetupGraphic> Graphics { get; } = new Collection<BasicSetupGraphic>();
    }
}
