using System.Xml;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A bookmark on one line of a program.
    /// </summary>
    public class Bookmark : CodeLineElement
    {
        public const string _keyObjectName = "Bookmark";

        public Bookmark(int line)
        {
            _line = line;
        }

        public override void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyObjectName);
            base.SaveAsXml(sw);
            sw.WriteEndElement();
        }

        public static Bookmark FromXml(XmlElement element)
        {
            return new Bookmark(int.Parse(element.GetAttribute(_keyLine)));
        }
    }
}
