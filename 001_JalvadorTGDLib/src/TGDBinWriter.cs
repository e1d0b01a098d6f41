/*
 * Writes an XML-shaped document in a compact binary form through the IXmlWriter calls. Element and
 * attribute names go into one string table and text values into another, and each string gets a
 * 16-bit index on first use. The document body becomes a sequence of 16-bit codes, built from
 * those indexes plus flag bits and buffered in memory. Calls must begin with WriteStartDocument,
 * which writes the signature and reserves header space, and end with WriteEndDocument. That call
 * writes both tables, patches the body offset into the header and appends the codes, so the stream
 * must support seeking.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.TGDLib
{
    public class TGDBinWriter : IXmlWriter, IDisposable
    {
        private Stream _streamOut;

		/// <summary>
		/// Flag bits OR'ed onto a table index: element start, attribute name, and close. Values
		/// carry the close bit alone, and an element's closing code carries both the element and
		/// close bits, so index 3 gives 0x4003 to open and 0xC003 to close.
		/// </summary>
		const ushort BitClose = 0x8000; 		
        const ushort BitElement = 0x4000;
        const ushort BitAttribute = 0x2000;

        /// <summary>
        /// Maps strings to indexes assigned in order of first use; element and attribute names
        /// share _TagMap, and text values go to _ValueMap.
        /// </summary>
        private Dictionary<string, ushort> _TagMap = new Dictionary<string, ushort>();    
        private Dictionary<string, ushort> _ValueMap = new Dictionary<string, ushort>();
        
        /// <summary>
        /// File signature; in the stream it is followed by the reserved header bytes from
        /// WriteStartDocument.
        /// </summary>
        static byte[] s_Sig = new byte[] { 0x0E, (byte)'B', (byte)'T', (byte)'G', (byte)'D', 0x0, 0x0, 0x0, 0x0 };

        static byte[] s_SigTableElement = new byte[] { 0x0E, (byte)'E', (byte)'L', (byte)'M', 0x0, 0x0, 0x0, 0x0 };

        static byte[] s_SigTableValues = new byte[] { 0x0E, (byte)'V', (byte)'A', (byte)'L', 0x0, 0x0, 0x0, 0x0 };

        System.Collections.Generic.Stack<ushort> _elementStack;

        const int TableSigLen = 8;

        /// <summary>
        /// Body codes wait here until WriteEndDocument, because the tables they index are written
        /// ahead of them.
        /// </summary>
        MemoryStream _codesOut = new MemoryStream(16384); // To optimize memory operations - we do const size allocation here
        byte[] _byteBuff2 = new byte[2]; // Used just for writing out codes

        // NOTE:
        // Delay writing out attributes because we cannot write any element outside the root, hence, attributes need to be written when we encounter
        // following elements, text, or ending element.
        List<ushort> _attributeStack = new List<ushort>(8);

        string _xmlns = null;

        public TGDBinWriter(Stream stream)
        {
            _streamOut = stream;
            _elementStack = new Stack<ushort>(32);
        }

        /// <summary>
        /// Drops the references without closing the stream, so the caller still owns it and must
        /// close it.
        /// </summary>
        public void Dispose()
        {
            _streamOut = null;
            _elementStack = null;
        }

        /// <summary>
        /// Returns the string's existing index, or adds it with the next index, which is the
        /// current count; the first three distinct strings get 0, 1 and 2.
        /// </summary>
        static ushort GetTagCode(Dictionary <string, ushort> dictionary, string tagName)
        {
            ushort tagCode;
            if (!dictionary.TryGetValue(tagName, out tagCode))
            {
                tagCode = (ushort)dictionary.Count;
                dictionary[tagName] = tagCode;
            }
            return tagCode;
        }

        static ushort GetCloseCode(ushort code)
        {
            return (ushort)(code | BitClose);
        }

        static ushort GetElementCode(ushort code)
        {
            return (ushort)(code | BitElement);
        }

        static ushort GetAttributeCode(ushort code)
        {
            return (ushort)(code | BitAttribute);
        }

        /// <summary>
        /// Writes a code as two bytes, low byte first.
        /// </summary>
        void WriteCode(ushort code)
        {
            _byteBuff2[0] = (byte)code;
            _byteBuff2[1] = (byte)(code >> 8);
            _codesOut.Write(_byteBuff2, 0, 2);
        }

        /// <summary>
        /// Stores val as four bytes, low byte first.
        /// </summary>
        static void Int2Array(int val, byte[] buff, int index = 0)
        {
            buff[index] = (byte)((val) & 0xFF);
            buff[index + 1] = (byte)((val >> 8) & 0xFF);
            buff[index + 2] = (byte)((val >> 16) & 0xFF);
            buff[index + 3] = (byte)((val >> 24) & 0xFF);
        }

        /// <summary>
        /// Emits the queued attribute pairs, then the namespace pair from
        /// WriteStartElement(element, ns), so that pair follows the element's own attributes. Every
        /// method that adds a body code calls this first, which keeps attributes right after the
        /// start code of their element.
        /// </summary>
        void FlushAttributes()
        {
            if (_attributeStack.Count != 0)
            {
                for (int i = 0; i < _attributeStack.Count; ++i)
                {
                    WriteCode(_attributeStack[i]);
                }
                _attributeStack.Clear();
            }

            if (_xmlns != null)
            {
                WriteCode(GetAttributeCode(GetTagCode(_TagMap, "xmlns")));
                WriteCode(GetCloseCode(GetTagCode(_ValueMap, _xmlns)));
                _xmlns = null;
            }
        }

        /// <summary>
        /// The namespace is written as an xmlns attribute at the next flush.
        /// </summary>
        public void WriteStartElement(string element, string name_space)
        {
            WriteStartElement(element);
            _xmlns = name_space;
        }
        

        public void WriteStartElement(string element)
        {
            FlushAttributes();

            var elCode = GetElementCode(GetTagCode(_TagMap, element));
            // Pushed so WriteEndElement can emit the matching close code.
            _elementStack.Push(elCode);

            WriteCode(elCode);
        }

        /// <summary>
        /// Writes the open code, the value and the close code at once, without touching the element
        /// stack.
        /// </summary>
        public void WriteElementString(string element, string value)
        {
            FlushAttributes();

            var elCode = GetElementCode(GetTagCode(_TagMap, element));

            WriteCode(elCode);
            // The value is written with the close bit, as WriteValue and attribute values do.
            WriteCode(GetCloseCode(GetTagCode(_ValueMap, value)));
            WriteCode(GetCloseCode(elCode));
        }

        public void WriteEndElement()
        {
            FlushAttributes();
            // With no open element, Pop throws InvalidOperationException.
            WriteCode(GetCloseCode(_elementStack.Pop()));            
        }

        public void WriteValue(string value)
        {
            FlushAttributes();

            var tagCode = GetTagCode(_ValueMap, value);

            WriteCode(GetCloseCode(tagCode));
        }

        /// <summary>
        /// Header layout: the signature, then 16 zero bytes; WriteEndDocument fills the first four
        /// of them with the body offset.
        /// </summary>
        public void WriteStartDocument()
        {
            _streamOut.Write(s_Sig, 0, s_Sig.Length);

            // NOTE: Reserving space for tables start positions
            var table = new byte[TableSigLen * 2];
            _streamOut.Write(table, 0, table.Length);
        }

        /// <summary>
        /// Table layout: its 8-byte signature, the entry count as 4 bytes low first, then each
        /// string as a 2-byte length, low first, followed by its UTF-8 bytes. buff must hold the
        /// longest encoded string plus two bytes, and at least four bytes for the count.
        /// </summary>
        void WriteStringTable(Dictionary<string, ushort> map, byte[] signature, byte[] buff)
        {
            _streamOut.Write(signature, 0, signature.Length);
            Int2Array(map.Count, buff, 0);
            _streamOut.Write(buff, 0, 4);

            int idx = 0;
            foreach (var t in map)
            {
                var cbLen = Encoding.UTF8.GetBytes(t.Key, 0, t.Key.Length, buff, 2);
                buff[0] = (byte)cbLen;
                buff[1] = (byte)(cbLen >> 8);
                _streamOut.Write(buff, 0, cbLen + 2);
                idx++;
            }
        }

        /// <summary>
        /// The tables go at the current position after the header. The position after them is the
        /// body offset patched in at byte 9, after which the stream returns there and the buffered
        /// codes follow. For a stream starting at 0, a 25-byte header and 40 bytes of tables give
        /// offset 65, with the codes starting at byte 65.
        /// </summary>
        public void WriteEndDocument()
        {
            FlushAttributes();

            // An empty table counts as a longest string of length zero.
            var maxNameLen = Math.Max(_TagMap.Keys.Select(s => s.Length).DefaultIfEmpty(0).Max(), _ValueMap.Keys.Select(s => s.Length).DefaultIfEmpty(0).Max());
            var buff = new byte[Encoding.UTF8.GetMaxByteCount(maxNameLen) + 2];

            WriteStringTable(_TagMap, s_SigTableElement, buff);
            WriteStringTable(_ValueMap, s_SigTableValues, buff);

            var documentBodyOffset = _streamOut.Position;

            // Filling in document body end 
            _streamOut.Position = s_Sig.Length;
            Int2Array(((int)documentBodyOffset), buff, 0);
            _streamOut.Write(buff, 0, 4);

            // Restore previous output stream position
            _streamOut.Position = documentBodyOffset;

            // Writing all the encoded values now :)
            _codesOut.WriteTo(_streamOut);
        }

        /// <summary>
        /// Queued until the next flush; the name gets the attribute bit and the value the close
        /// bit.
        /// </summary>
        public void WriteAttributeString(string attribute, string value)
        {
            _attributeStack.Add(GetAttributeCode(GetTagCode(_TagMap, attribute)));
            _attributeStack.Add(GetCloseCode(GetTagCode(_ValueMap, value)));
        }

        /// <summary>
        /// Written as one "prefix:localName" attribute, plus an "xmlns:prefix" attribute when ns is
        /// given.
        /// </summary>
        public void WriteAttributeString(string prefix, string localName, string ns, string value)
        {
            WriteAttributeString(prefix + ":" + localName, value);
            if (ns != null)
                WriteAttributeString("xmlns:" + prefix, ns);
        }

        /// <summary>
        /// Always reports Element, whatever has been written.
        /// </summary>
        public System.Xml.WriteState WriteState
        {
            get { return WriteState.Element; }
        }

        /// <summary>
        /// Flushes only the output stream; the body codes stay in memory until WriteEndDocument.
        /// </summary>
        public void Flush()
        {
            _streamOut.Flush();
        }
    }
}
