/*
 * Models an XML list of external references: the root element extobj holds lib elements, each with
 * a path attribute and obj child elements that carry a name attribute. Object references sort by
 * name and print as their name.
 */
using System;
using System.Xml.Serialization;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    [Serializable]
    public class ExternalObjectReference : IComparable
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            if (Name == null)
            {
                return 1;
            }

            // Compares against obj.ToString(); a null obj gives -1, and a null Name gives 1 when
            // obj is not null.
            return Name.CompareTo(obj.ToString());
        }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class ExternalLibraryReference
    {
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlElement("obj")]
        public ExternalObjectReference[] Objects { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "extobj", IsNullable = false)]
    public class ExternalReferenceList
    {
        [XmlElement("lib")]
        public ExternalLibraryReference[] Libraries { get; set; }
    }
}
