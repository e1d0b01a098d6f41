/*
 * A named filter: a FilterId and the list of conditions read from XML under it, kept in a
 * collection that is never null.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupValueFilter
    {
        [XmlAttribute("FilterId")]
        public string FilterId { get; set; }

        [XmlArray("Conditions")]
        [XmlArrayItem("Condition")]
        public Collection<BasicSetupCondition> Conditions { get; } = new Collection<BasicSetupCondition>();
    }
}
