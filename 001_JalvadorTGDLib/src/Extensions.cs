using System;
using System.Collections.Generic;
using System.Xml;

namespace Jalvador.TGDLib
{
    public static class Extensions
    {
        public delegate XmlNodeReadResult ReadAttributeDelegate(string name, string value);

        public delegate XmlNodeReadResult ReadChildNodeDelegate(XmlReader reader);

        public static void ReadXmlNode(this XmlReader reader, Extensions.ReadAttributeDelegate attributeParser, Extensions.ReadChildNodeDelegate nodeParser)
        {
            ReadXmlNode(reader, attributeParser, nodeParser, textNodeHandler: null);
        }

        public static void ReadXmlNode(this XmlReader reader, ReadAttributeDelegate attributeParser, ReadChildNodeDelegate nodeParser, Action<string> textNodeHandler)
        {
            if (attributeParser != null)
            {
                if (reader.MoveToFirstAttribute())
                {
                    do
                    {
                        // Cancel stops attribute reading only; child elements are still processed.
                        if (attributeParser(reader.Name, reader.Value) == XmlNodeReadResult.Cancel)
                        {
                            break;
                        }
                    }
                    while (reader.MoveToNextAttribute());
                }
            }

            // After the attribute loop the reader sits on an attribute, so this returns it to the
            // element before IsEmptyElement is checked.
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.MoveToContent();
            }

            // For some reason, XmlReader.Skip doesn't move onto the next sibling node
            // when called with an empty element..

            // Elements that don't contain child nodes in their
            // XML declaration (e.g. <Location x="5" y="32" />)
            // are considered "empty" elements.
            if (reader.IsEmptyElement)
            {
                // An empty element has no end tag, so one Read moves past it.
                reader.Read();
                return;
            }

            if (nodeParser == null)
            {
                reader.Skip();
                return;
            }

            bool cancel = false;

            string startNode = reader.Name;
            int startDepth = reader.Depth;
            bool moreContent = reader.Read();
            // Stops once the reader climbs above the starting element's depth or input ends.
            while (moreContent && startDepth <= reader.Depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // After a cancel, remaining children are skipped but the loop still runs to
                    // the closing tag so the reader ends after this element.
                    if (cancel == true)
                    {
                        // Don't parse nested elements if cancel request earlier.
                        reader.Skip();
                        continue;
                    }
                    XmlNodeReadResult result = nodeParser(reader);
                    // A Parsed handler must have already moved the reader past its element;
                    // otherwise the same element is handed to it again.
                    if (result == XmlNodeReadResult.Parsed)
                    {
                        // Be careful here not to fall into the below Skip() call.
                        continue;
                    }
                    else if (result == XmlNodeReadResult.Unknown)
                    {
                        reader.Skip();
                        continue;
                    }
                    else if (result == XmlNodeReadResult.Cancel)
                    {
                        // Read to end of element content.
                        cancel = true;
                        continue;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text && textNodeHandler != null)
                {
                    textNodeHandler(reader.Value);
                }
                else if (reader.NodeType == XmlNodeType.EndElement && startNode == reader.Name && reader.Depth == startDepth)
                {
                    reader.Read();
                    return;
                }

                // Have to manually call Skip when recursing past start of element in read loop.
                // Skipping beneath the parent node Read loop causes deadlock.
                if (reader.Depth > (startDepth + 1))
                {
                    reader.Skip();
                }
                else
                {
                    moreContent = reader.Read();
                }
            }
        }

        public static string ReadXmlNodeText(this XmlReader reader)
        {
            // Returns null for an element with no text, or when its first child is not text, such
            // as a comment or child element.
            if (!reader.Read())
            {
                return null;
            }
            if (reader.NodeType == XmlNodeType.Text)
            {
                string retVal = reader.Value;
                reader.Read();
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// A null list is ignored instead of throwing.
        /// </summary>
        public static void SafeAdd(this IList<string> lst, string str)
        {
            if (lst != null)
            {
                lst.Add(str);
            }
        }
    }
}
