using System;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An IXmlSerializable made of the two methods of the control whose settings it saves: toXml
    /// builds the element under the name the caller chooses, fromXml restores from it.
    /// </summary>
    public class DocumentControlSettingsSerializer : IXmlSerializable
    {
        private readonly Action<XElement> _fromXml;
        private readonly Func<string, XElement> _toXml;

        public DocumentControlSettingsSerializer(Action<XElement> fromXml, Func<string, XElement> toXml)
        {
            if (fromXml == null)
                throw new ArgumentNullException("fromXml");
            if (toXml == null)
                throw new ArgumentNullException("toXml");
            _fromXml = fromXml;
            _toXml = toXml;
        }

        public void FromXml(XElement element)
        {
            _fromXml(element);
        }

        public XElement ToXml(string elementName)
        {
            return _toXml(elementName);
        }
    }
}
