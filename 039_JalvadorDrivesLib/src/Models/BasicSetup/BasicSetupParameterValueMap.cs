/*
 * A parameter reference (Id, Index, Type) paired with a Value string.
 */
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterValueMap : BasicSetupParameterBase
    {
        [XmlAttribute("Value")]
        public string Value {get; set; }
    }
}
