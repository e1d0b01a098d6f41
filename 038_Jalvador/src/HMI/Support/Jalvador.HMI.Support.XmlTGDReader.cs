/*
 * Adapts a System.Xml XmlReader to IJalvadorXmlReader and forwards each navigation call to it
 * unchanged. Each constructor uses settings that drop comments and whitespace. It then moves onto
 * the first content node, normally the root element, so parsing can begin at once.
 */
using System;
using System.IO;
using System.Xml;

namespace Jalvador.HMI.Support
{
    internal class XmlTGDReader : IJalvadorXmlReader, IDisposable
    {
        private XmlReader _reader;
        private Stream _inStream;
        /// <summary>
        /// FileShare.None makes any other attempt to open the file fail while this reader holds it.
        /// </summary>
        public XmlTGDReader(string file) : this(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) { }
        public XmlTGDReader(Stream input)
        {
            _inStream = input;
            _reader = XmlReader.Create(_inStream, CreateSettings());
            _reader.MoveToContent();
        }
        private static XmlReaderSettings CreateSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // With CloseInput set, closing the XmlReader also closes the stream or TextReader
            // beneath it.
            settings.CloseInput = true;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            return settings;
        }
        /// <summary>
        /// No stream is kept here, so Close relies on the XmlReader's CloseInput to close the
        /// TextReader.
        /// </summary>
        public XmlTGDReader(TextReader input)
        {
            _reader = XmlReader.Create(input, CreateSettings());
            _reader.MoveToContent();
        }
        public bool MoveToFirstAttribute() => _reader.MoveToFirstAttribute();
        public bool MoveToNextAttribute() => _reader.MoveToNextAttribute();
        public XmlNodeType MoveToContent() => _reader.MoveToContent();
        public bool Read() => _reader.Read();
        public bool IsEmptyElement => _reader.IsEmptyElement;
        public string Name => _reader.Name;
        public string Value => _reader.Value;
        public XmlNodeType NodeType => _reader.NodeType;
        public string ReadString() => _reader.ReadString();
        public void Skip() => _reader.Skip();
        public bool MoveToAttribute(string name) => _reader.MoveToAttribute(name);
        public int Depth => _reader.Depth;
        public void Close()
        {
            _reader.Close();
            if (_inStream != null)
            {
                _inStream.Close();
                _inStream = null;
            }
        }
        public void Dispose()
        {
            // Close runs first, releasing the reader and any kept stream, and then the reader is
            // disposed.
            Close();
            (_reader as IDisposable)?.Dispose();
        }
    }
}
