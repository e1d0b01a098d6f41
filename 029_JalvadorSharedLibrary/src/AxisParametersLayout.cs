using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Serializeable structure and XML parser of AxisParametersLayout.xml.
    /// </summary>
    [Serializable]
    [XmlRootAttribute(Namespace = "belladex:axisparameterslayout")]
    public class AxisParametersLayout
    {
        [Serializable]
        public enum DisplayAs
        {
            Double,
            Int32,
            UInt32,
            Int64,
            UInt64,
            String,
            Bool,
            // the axis watch entry's display types: no display type given (shown as a
            // float), hexadecimal, binary text and a single bit
            None,       // this build's own value
            Hex,        // this build's own value
            Binary,     // this build's own value
            Bit         // this build's own value
        }

        [Serializable]
        public class Group : INamed
        {
            [XmlArrayItem("Param", IsNullable = false)]
            public Param[] Params { get; set; }

            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool ShowTitle { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool IsVisible { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool IsEnabled { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool IsExpanded { get; set; }

            /// <summary>
            /// The constructor sets the same values that DefaultValue declares, because
            /// XmlSerializer omits an attribute equal to its DefaultValue and then never assigns it
            /// on read. If the two disagree, a missing attribute would not round-trip.
            /// </summary>
            public Group()
            {
                ShowTitle = true;
                IsVisible = true;
                IsEnabled = true;
                IsExpanded = true;
            }
        }

        [Serializable]
        public class Param : INamed
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute, DefaultValue(DisplayAs.Double)]
            public DisplayAs DisplayAs { get; set; }

            [XmlAttribute, DefaultValue(false)]
            public bool IsReadOnly { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool IsVisible { get; set; }

            [XmlAttribute, DefaultValue(true)]
            public bool IsEnabled { get; set; }

            [XmlAttribute, DefaultValue(0)]
            public int SortIndex { get; set; }

            /// <summary>
            /// These must match the DefaultValue attributes above for the same reason. An omitted
            /// attribute keeps whatever the constructor set.
            /// </summary>
            public Param()
            {
                DisplayAs = DisplayAs.Double;
                IsReadOnly = false;
                IsVisible = true;
                IsEnabled = true;
                SortIndex = 0;
            }
        }

        [XmlArrayItem("Group", IsNullable = false)]
        public Group[] Groups { get; set; }

        private static AxisParametersLayout _instance;
        public static AxisParametersLayout Instance => _instance;

        /// <summary>
        /// The layout is read once, on first access to the type. Any exception thrown by ReadLayout
        /// surfaces as a TypeInitializationException and makes the type unusable for the rest of
        /// the process.
        /// </summary>
        static AxisParametersLayout()
        {
            // This is a relative path, so ParameterRepository resolves it against the program's
            // XMLData folder (FullXMLDataFolder), not the process current directory.
            const string fileName = @"AxisParametersLayout\AxisParametersLayout.xml";
            ReadLayout(fileName, out _instance);
        }

        public static void ReadLayout(string fileName, out AxisParametersLayout layout)
        {
            // This names the schema resource used to validate the file. It must stay in step with
            // the XSD resource name in this assembly.
            const string FuncNs = "Jalvador.SharedLibrary.XMLData.AxisParametersLayout.AxisParametersLayout.xsd";

            ParameterRepository.DeserializeFromXMLFile(fileName, FuncNs, out layout);
        }
    }
}
