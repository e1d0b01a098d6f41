/*
 * Holds script settings from XML: a ClassName, a ReferencedAssemblies attribute string, and the
 * Source code as a child element's text.
 */
using System;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    [Serializable]
    public class BasicSetupScript
    {
        [XmlAttribute("ClassName")]
        public string ClassName { get; set; }

        [XmlAttribute("ReferencedAssemblies")]
        public string ReferencedAssemblies { get; set; }

        [XmlElement("Source")]
        public string Source { get; set; }
    }
}
