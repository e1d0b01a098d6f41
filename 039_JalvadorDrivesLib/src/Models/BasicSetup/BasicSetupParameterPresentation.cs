/*
 * Describes how a parameter is displayed: a presentation kind, a units format string, an optional
 * tooltip and function call, and whether the parameter number is shown. BasicSetupFunctionCall
 * names a function and lists its arguments, each pointing at a parameter, information encoder or
 * monitor by ObjectId and ObjectIndex.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [System.Serializable]
    public class BasicSetupParameterPresentation
    {
        [XmlAttribute("Type")]
        public PresentationType Presentation { get; set; }

        [XmlAttribute("UnitsFormat")]
        public string UnitsFormat { get; set; }

        /// <summary>
        /// ToolTip and Function have no Xml attributes, so they are read from child elements named
        /// after the properties.
        /// </summary>
        public BasicSetupParameterToolTip ToolTip { get; set; }

        public BasicSetupFunctionCall Function { get; set; }

        /// <summary>
        /// This is initialised to true to match DefaultValue, so a missing attribute still shows
        /// the number, which AddParameterNameTextBlock then appends.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute("ShowParameterNumber")]
        public bool ShowParameterNumber { get; set; } = true;

        public enum PresentationType
        {
            [XmlEnum("RadioButtons")]
            RadioButtons,

            [XmlEnum("DirectNumber")]
            DirectNumber,

            [XmlEnum("DropDown")]
            DropDown,

            [XmlEnum("Graphic")]
            Graphic,

            [XmlEnum("Reserved")]
            Reserved,

            [XmlEnum("Label")]
            Label,

            [XmlEnum("FunctionEvaluation")]
            FunctionEvaluation
        }
    }

    //value functions
    //for showing "calculated" values e.g. show encoder selection "speed"

    [System.Serializable]
    public class BasicSetupFunctionCall
    {
        [XmlAttribute("FunctionName")]
        public string FunctionName { get; set; }

        [XmlArray("FunctionParameters")]
        [XmlArrayItem("Parameter")]
        public System.Collections.ObjectModel.Collection<BasicSetupFunctionParameter> Parameters { get; } =
            new System.Collections.ObjectModel.Collection<BasicSetupFunctionParameter>();
    }

    [System.Serializable]
    public class BasicSetupFunctionParameter
    {
        [DefaultValue(typeof(BasicSetupParameterBase.ParameterType), "Parameter")]
        [XmlAttribute("Type")]
        public BasicSetupParameterBase.ParameterType Type { get; set; }

        [XmlAttribute("ObjectId")]
        public string ObjectId { get; set; }

        /// <summary>
        /// Unlike BasicSetupCondition.ObjectIndex, this index is kept as a string.
        /// </summary>
        [XmlAttribute("ObjectIndex")]
        public string ObjectIndex { get; set; }
    }
}
