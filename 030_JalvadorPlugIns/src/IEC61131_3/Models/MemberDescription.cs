using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// One member of an exported type (a structure member, an enumeration value or a bit of a bit
    /// field): its name and the named values that describe it, written as the attributes of a
    /// "Member" element.
    /// </summary>
    public class MemberDescription
    {
        public MemberDescription(string name, IEnumerable<KeyValuePair<string, string>> values)
        {
            Name = name;
            Values = values != null ? values.ToList() : new List<KeyValuePair<string, string>>();
        }

        public string Name { get; private set; }

        public IList<KeyValuePair<string, string>> Values { get; private set; }

        /// <summary>
        /// The value stored under the key; null when there is none.
        /// </summary>
        public string this[string key]
        {
            get { return Values.Where(v => v.Key == key).Select(v => v.Value).FirstOrDefault(); }
        }

        public void SaveToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Member");
            writer.WriteAttributeString("Name", Name);
            foreach (var value in Values)
            {
                writer.WriteAttributeString(value.Key, value.Value);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Null for an element without a name.
        /// </summary>
        public static MemberDescription LoadFromXml(XmlElement element)
        {
            string name = element.GetAttribute("Name");
            if (string.IsNullOrEmpty(name))
                return null;
            return new MemberDescription(name, element.Attributes.OfType<XmlAttribute>()
                                                              .Where(a => a.Name != "Name")
                                                              .Select(a => new KeyValuePair<string, string>(a.Name, a.Value)));
        }
    }
}
