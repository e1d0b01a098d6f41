/*
 * Holds one XML-serialized condition: the kind of object tested (drive parameter values or
 * information encoder values), that object's ObjectId and ObjectIndex, a list of string Values,
 * and an And/Or/None operator. BasicSetupItemDependence and BasicSetupValueFilter collect these in
 * their Conditions lists.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupCondition
    {
        /// <summary>
        /// Type of the condition either represents a condition on drive parameters or
        /// operation of information encoder.
        /// </summary>
        [XmlAttribute("Type")]
        public ConditionType TypeOfCondition { get; set; }

        [XmlAttribute("ObjectId")]
        public string ObjectId { get; set; }

        [XmlAttribute("ObjectIndex")]
        public int ObjectIndex { get; set; }

        /// <summary>
        /// None is the enum's zero value, so an unset operator matches DefaultValue and is left out
        /// of the written XML.
        /// </summary>
        [XmlAttribute("LogicalOperator")]
        [DefaultValue(LogicalOperator.None)]
        public LogicalOperator Operator { get; set; }

        [XmlArray("Values")]
        [XmlArrayItem("Item")]
        public Collection<string> Values { get; } = new Collection<string>();

        public enum ConditionType
        {
            [XmlEnum("ParameterValues")]
            ParameterValues,

            [XmlEnum("InfoEncoderValues")]
            InfoEncoderValue,
        }

        public enum LogicalOperator
        {
            [XmlEnum("None")]
            None,

            [XmlEnum("And")]
            And,

            [XmlEnum("Or")]
            Or
        }
    }
}
