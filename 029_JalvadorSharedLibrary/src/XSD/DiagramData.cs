/*
 * Describes diagram geometry for XML serialization in the diagramData namespace: geometry_t lists
 * parts as X/Y offsets and connectors, and each connector carries a name, an index and an offset.
 */
using System;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [Serializable]
    [XmlType(Namespace = "belladex:diagramData")]
    public class size_t
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:diagramData")]
    public class offset_t
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:diagramData")]
    public class connectorInfo_t
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public offset_t Offset { get; set; }

        public connectorInfo_t()
        {
            // Index starts at -1, so a connector read from XML with no Index element keeps -1
            // rather than 0.
            Index = -1;
        }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:diagramData")]
    public class geometry_t
    {
        [XmlArrayItem("Part", IsNullable = false)]
        public offset_t[] Parts { get; set; }
        [XmlArrayItem("Connector", IsNullable = false)]
        public connectorInfo_t[] Connectors { get; set; }
    }
}
