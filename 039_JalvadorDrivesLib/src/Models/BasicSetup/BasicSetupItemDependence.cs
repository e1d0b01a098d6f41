using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    /// <summary>
    /// Describes condition to control when and how and where an item of user interface
    /// is shown to the user.
    /// </summary>
    [System.Serializable]
    public class BasicSetupItemDependence
    {
        /// <summary>
        /// Selects the effect (accessible, accessible with value N/A, or visible) that Conditions
        /// control.
        /// </summary>
        [XmlAttribute("Type")]
        public DependenceType TypeOfDependency { get; set; }

        [XmlArray("Conditions")]
        [XmlArrayItem("Condition")]
        public Collection<BasicSetupCondition> Conditions { get; } = new Collection<BasicSetupCondition>();

        public enum DependenceType
        {
            [XmlEnum("Accessible")]
            Accessible,

            [XmlEnum("AccessibleValueNA")]
            AccessibleValueNA,

            [XmlEnum("Visible")]
            Visible,
        }
    }
}
