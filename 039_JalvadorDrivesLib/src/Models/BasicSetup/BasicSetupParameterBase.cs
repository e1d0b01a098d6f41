/*
 * Base for parameter-like items identified by Id, Index and a parameter, information encoder or
 * monitor Type.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterBase : BasicSetupItem
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Index starts at -1 and has no DefaultValue, so it is always written; GetParameter skips
        /// the child lookup for negative indices.
        /// </summary>
        [XmlAttribute("Index")]
        public int Index { get; set; } = -1;

        [DefaultValue(typeof(ParameterType), "Parameter")]
        [XmlAttribute("Type")]
        public ParameterType Type { get; set; }

        public enum ParameterType
        {
            [XmlEnum("Parameter")]
            Parameter,

            [XmlEnum("InfoEncoder")]
            InfoEncoder,

            [XmlEnum("Monitor")]
            Monitor
        }
    }
}
