// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): foldings of an XML text: one per element that spans
// lines, and one per comment that spans lines.
using System.Collections.Generic;
using System.IO;
using System.Xml;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class XmlFoldingStrategy : AbstractFoldingStrategy
    {
        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var foldings = new List<NewFolding>();
            var open = new Stack<KeyValuePair<int, string>>();   // start offset and name of open elements
            firstErrorOffset = -1;
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(document.Text), settings))
            {
                var info = (IXmlLineInfo)reader;
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (!reader.IsEmptyElement)
                                    open.Push(new KeyValuePair<int, string>(OffsetOf(document, info, 1), reader.Name));
                                break;
                            case XmlNodeType.EndElement:
                                if (open.Count > 0)
                                {
                                    KeyValuePair<int, string> start = open.Pop();
                                    // the end tag ends after its '>'
                                    int end = OffsetOf(document, info, 2) + 2 + reader.Name.Length + 1;
                                    Add(document, foldings, start.Key, end, "<" + start.Value + ">");
                                }
                                break;
                            case XmlNodeType.Comment:
                                {
                                    int start = OffsetOf(document, info, 4);
                                    Add(document, foldings, start, start + reader.Value.Length + 7, "<!--...-->");
                                }
                                break;
                        }
                    }
                }
                catch (XmlException ex)
                {
                    firstErrorOffset = ex.LineNumber >= 1 && ex.LineNumber <= document.LineCount
                        ? document.GetOffset(ex.LineNumber, ex.LinePosition)
                        : document.TextLength;
                }
            }
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return foldings;
        }

        /// <summary>The offset of the node's markup start: the reader reports the position after '&lt;', '&lt;/' or '&lt;!--'.</summary>
        static int OffsetOf(TextDocument document, IXmlLineInfo info, int markupLength)
        {
            return document.GetOffset(info.LineNumber, info.LinePosition) - markupLength;
        }

        static void Add(TextDocument document, List<NewFolding> foldings, int start, int end, string name)
        {
            if (start < 0 || end > document.TextLength || start >= end)
                return;
            if (document.GetLineByOffset(start).LineNumber == document.GetLineByOffset(end).LineNumber)
                return;
            foldings.Add(new NewFolding(start, end) { Name = name });
        }
    }
}
