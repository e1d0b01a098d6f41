/*
 * Reads import data from XML text. The public constructor parses the text and keeps its root
 * element. GetImporData wraps each direct child with the given name in its own reader, so nested
 * data is walked one level at a time. Values are read from the attributes of the current element.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    internal class XMLDataImport : IDataImport
    {
        XElement _xmlElement;
        public XMLDataImport(string xml)
        {
            try
            {
                using (var stringReader = new StringReader(xml))
                {
                    _xmlElement = XElement.Load(stringReader);
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML becomes an ApplicationException with a localized message, and the
                // parse error is kept as its inner exception.
                throw new System.ApplicationException(Properties.Localizable.StrFormatIsNotValid, ex);
            }
        }

        XMLDataImport(XElement xmlElement)
        {
            _xmlElement = xmlElement;
        }

        public IEnumerable<IDataImport> GetImporData(string key)
        {
            // An element without children yields an empty sequence. Because the method yields
            // lazily, elements are wrapped only as the caller enumerates them.
            if (_xmlElement.HasElements)
            {
                var elements = _xmlElement.Elements(key);
                
                foreach (var item in elements)
                {
                    yield return new XMLDataImport(item);
                }
            }
        }

        public string GetValue(string key)
        {
            var attributes = _xmlElement.Attributes(key);
            // A missing attribute returns null instead of throwing.
            if (attributes.Any())
                return attributes.First().Value;
            else
                return null;
        }

        public IDictionary<string, string> GetValues()
        {
            var result = new Dictionary<string, string>();

            foreach (var att in _xmlElement.Attributes())
	        {
                // Keys are local names only, without any namespace.
                result.Add(att.Name.LocalName, att.Value);
	        }

            return result;
        }

    }
}
