/*
 * Wraps the subset of XmlWriter calls that ITGDValueHolder.WriteToXML needs, so that persistence
 * code writes elements, attributes and values through an interface. It is disposable and exposes
 * the System.Xml WriteState.
 */
using System;
using System.Xml;

namespace Jalvador.TGDLib
{
    public interface IXmlWriter : IDisposable
    {
        void WriteStartDocument();
        void WriteEndDocument();
        void WriteStartElement(string element, string name_space);
        void WriteStartElement(string element);
        void WriteElementString(string element, string value);
        void WriteEndElement();
        void WriteValue(string value);
        void WriteAttributeString(string attribute, string value);
        void WriteAttributeString(string prefix, string localName, string ns, string value);

        /// <summary>
        /// Uses the System.Xml WriteState enum, so callers can check where in the document the
        /// writer is.
        /// </summary>
        WriteState WriteState { get; }
        void Flush();
    }
}
