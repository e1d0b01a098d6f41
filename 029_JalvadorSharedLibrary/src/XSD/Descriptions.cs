/*
 * Maps description elements for XML serialization: anyDescription_t holds either a plain text
 * string or an html element, and xhtmlDescription_t keeps that element's children as raw
 * XmlElement nodes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [Serializable]
    [XmlType(Namespace = "belladex:refschemas")]
    public class xhtmlDescription_t
    {
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:refschemas")]
    public class anyDescription_t
    {
        [XmlElement("html", typeof(xhtmlDescription_t))]
        [XmlElement("text", typeof(string))]
        public object Item { get; set; }
    }
}
