/*
 * Describes a parameter group read from XML: its Id (held as GroupId), ParentGroupId, header and
 * separator flags, height and width share group names, and orientation.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterGroup : BasicSetupItem
    {
        [XmlAttribute("Id")]
        public string GroupId { get; set; }

        [XmlAttribute("ParentGroupId")]
        public string ParentGroupId { get; set; }

        [XmlAttribute("ShowPnInHeader")]
        public bool ShowParameterNumberInHeader { get; set; }

        /// <summary>
        /// Determines whether in a drive main window the separator line
        /// must be shown between parameter groups.
        /// </summary>
        [XmlAttribute("AddSeparators")]
        public bool AddSeparators { get; set; }

        [XmlAttribute("ShareHGroup")]
        public string ShareHeightGroup { get; set; }

        [XmlAttribute("ShareWGroup")]
        public string ShareWidthGroup { get; set; }

        /// <summary>
        /// Orientation is initialised to Vertical to match its DefaultValue, so a group without the
        /// attribute is vertical rather than the enum's zero value Horizontal, and a vertical group
        /// omits the attribute when written.
        /// </summary>
        [DefaultValue(typeof(GroupOrientation), "Vertical")]
        [XmlAttribute("Orientation")]
        public GroupOrientation Orientation { get; set; } = GroupOrientation.Vertical;

        public enum GroupOrientation
        {
            [XmlEnum("Horizontal")]
            Horizontal,
            [XmlEnum("Vertical")]
            Vertical
        } 
    }
}
