/*
 * Reads state from an XElement and writes it out as one under a given element name.
 */
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
  public interface IXmlSerializable
  {
    void FromXml(XElement element);
    XElement ToXml(string elementName);
  }
}
