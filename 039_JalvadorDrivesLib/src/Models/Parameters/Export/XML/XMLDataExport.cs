namespace Jalvador.DrivesLib.Models.Parameters.Export.XML
{
    using System.Xml.Linq;

    /// <summary>
    /// IDataExport over one XML element, the counterpart of XMLDataImport: a child exporter is a
    /// child element named by its key, and values are attributes.
    /// </summary>
    internal class XMLDataExport : IDataExport
    {
        private readonly XElement _xmlElement;

        public XMLDataExport(string rootName)
        {
            _xmlElement = new XElement(rootName);
        }

        private XMLDataExport(XElement xmlElement)
        {
            _xmlElement = xmlElement;
        }

        public IDataExport CreateExporter(string key)
        {
            var element = new XElement(key);
            _xmlElement.Add(element);
            return new XMLDataExport(element);
        }

        public string GetExportedData()
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null), _xmlElement).Declaration + System.Environment.NewLine + _xmlElement.ToString();
        }

        /// <summary>
        /// A null value writes nothing, as an absent attribute reads back as null.
        /// </summary>
        public void AddValue(string key, string value)
        {
            if (value != null)
            {
                _xmlElement.SetAttributeValue(key, value);
            }
        }

        public void AddComment(string comment)
        {
            _xmlElement.Add(new XComment(comment));
        }

        public void Dispose()
        {
        }
    }
}
