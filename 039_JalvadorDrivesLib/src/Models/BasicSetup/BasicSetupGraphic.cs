/*
 * Describes a graphic attached to a parameter, read from and written to XML attributes: a step or
 * curve switch, when it changes (never, on positive or on negative), axes display, initial and end
 * levels, a switch value, orientation and colour. It inherits Text and LocalizationId from
 * BasicSetupObject, and BasicSetupParameter holds these in its Graphics list.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupGraphic : BasicSetupObject
    {
        [XmlAttribute("Type")]
        public GraphicType TypeOfGraphic { get; set; }

        [XmlAttribute("Change")]
        public ChangeType Change { get; set; }

        /// <summary>
        /// ShowAxes, Orientation and Colour carry DefaultValue attributes equal to their zero
        /// values, so XmlSerializer omits them from output when they are unset.
        /// </summary>
        [XmlAttribute("ShowAxes")]
        [DefaultValue(false)]
        public bool ShowAxes { get; set; }

        [XmlAttribute("InitialLevel")]
        public int InitialLevel { get; set; }

        [XmlAttribute("EndLevel")]
        public int EndLevel { get; set; }

        [XmlAttribute("SwitchValue")]
        public int SwitchValue { get; set; }

        [XmlAttribute("Orientation")]
        [DefaultValue(GraphicOrientation.LeftToRight)]
        public GraphicOrientation Orientation { get; set; }

        [XmlAttribute("Colour")]
        [DefaultValue(GraphicColours.Standard)]
        public GraphicColours Colour { get; set; }

        public enum GraphicType
        {
            [XmlEnum("StepSwitch")]
            StepSwitch,

            [XmlEnum("CurveSwitch")]
            CurveSwitch,
        }

        public enum ChangeType
        {
            [XmlEnum("No")]
            No,

            [XmlEnum("WhenPositive")]
            WhenPositive,

            [XmlEnum("WhenNegative")]
            WhenNegative,
        }

        public enum GraphicOrientation
        {
            [XmlEnum("LeftToRight")]
            LeftToRight,

            [XmlEnum("RightToLeft")]
            RightToLeft,
        }

        public enum GraphicColours
        {
            Standard,
            Trigger
        }
    }
}
