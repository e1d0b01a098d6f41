using System;
using System.Collections.Generic;
using System.Xml;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Defines the result of a call to an XML node parser delegate.
    /// </summary>
    public enum XmlNodeReadResult
    {
        /// <summary>
        /// The node was recognized and parsed.
        /// </summary>
        Read,

        /// <summary>
        /// The node was not recognized and is skipped
        /// </summary>
        Unknown,

        /// <summary>
        /// The entire reading should stop
        /// </summary>
        Cancel,

        // Other names the readers of TGDLib and the HMI client use for the same three results.
        Parsed = Read,
        Done = Read,
        Ok = Read,
        OK = Read,
        Success = Read,
        NotFound = Unknown,
        NotRead = Unknown,
        ErrorUnknownAttributeOrElement = Unknown,
        /// <summary>
        /// Nothing was read: go on with the next node (the node is skipped).
        /// </summary>
        Continue = Unknown,
        StopParsing = Cancel,
        Undef = Unknown,
        NoError = Read,
        Stop = Cancel,
        /// <summary>The HMI designer's names: an attribute not consumed lets the reader proceed; one
        /// that denies the node's subnodes ends the read.</summary>
        Proceed = Unknown,
        DenySubnodes = Cancel
    }

    /// <summary>
    /// Extensions methods for some common framework classes.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Return Cancel to stop reading further attributes; any other result moves on to the next
        /// one.
        /// </summary>
        public delegate XmlNodeReadResult ReadAttributeDelegate(string name, string value);
        /// <summary>
        /// On Read the parser must leave the reader past the element it handled; Unknown skips the
        /// element; Cancel skips it and all later children.
        /// </summary>
        public delegate XmlNodeReadResult ReadChildNodeDelegate(XmlReader reader);

        /// <summary>
        /// Extension method for XmlReader, to fully and efficiently read all contents
        /// from a single node and all it's child nodes.
        /// </summary>
        public static void ReadXmlNode(this XmlReader reader,
                                       ReadAttributeDelegate attributeParser, ReadChildNodeDelegate nodeParser)
        {
            reader.ReadXmlNode(attributeParser, nodeParser, null);
        }

        /// <summary>
        /// Extension method for XmlReader, to fully and efficiently read all contents
        /// from a single node and all it's child nodes.
        /// </summary>
        public static void ReadXmlNode(this XmlReader reader,
                                       ReadAttributeDelegate attributeParser, ReadChildNodeDelegate nodeParser,
                                       Action<string> textNodeHandler)
        {
            // Attributes are read while the reader sits on the start tag; Cancel ends only this
            // loop, children are still read.
            if (attributeParser != null && reader.MoveToFirstAttribute())
            {
                while (attributeParser(reader.Name, reader.Value) != XmlNodeReadResult.Cancel)
                {
                    if (!reader.MoveToNextAttribute())
                    {
                        break;
                    }
                }
            }

            // After reading attributes the reader is on an attribute; MoveToContent returns it to
            // the element so IsEmptyElement and Depth refer to it.
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.MoveToContent();
            }
            // An empty element has no end tag, so one Read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Without a child parser the whole subtree, text included, is skipped.
            if (nodeParser == null)
            {
                reader.Skip();
                return;
            }

            // Name and depth of the start tag identify the matching end tag.
            bool cancel = false;
            string name = reader.Name;
            int depth = reader.Depth;

            bool ret = reader.Read();
            // Stops at end of input or once the reader leaves this element's subtree.
            while (ret && depth <= reader.Depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (cancel)
                    {
                        reader.Skip();
                        continue;
                    }
                    XmlNodeReadResult result = nodeParser(reader);

                    if (result == XmlNodeReadResult.Read)
                    {
                        // The parser has already moved the reader, so no Read happens here.
                        continue;
                    }
                    if (result == XmlNodeReadResult.Unknown)
                    {
                        reader.Skip();
                        continue;
                    }
                    if (result == XmlNodeReadResult.Cancel)
                    {
                        // On the next pass the same element is skipped, then every later sibling;
                        // the loop continues so the end tag is still consumed.
                        cancel = true;
                        continue;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    // Only Text nodes reach the handler; CDATA, whitespace and comments are
                    // stepped over.
                    if (textNodeHandler != null)
                    {
                        textNodeHandler(reader.Value);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && name == reader.Name && reader.Depth == depth)
                {
                    // Consuming the matching end tag leaves the caller's reader on the following
                    // node.
                    reader.Read();
                    return;
                }

                // Anything deeper than a direct child is skipped as a whole subtree.
                if (reader.Depth > depth + 1)
                {
                    reader.Skip();
                }
                else
                {
                    ret = reader.Read();
                }
            }
        }

        public static string ReadXmlNodeText(this XmlReader reader)
        {
            // Expects the reader on a start tag whose first child is text; otherwise returns null
            // with the reader already moved one node.
            if (!reader.Read() || reader.NodeType != XmlNodeType.Text)
            {
                return null;
            }
            string text = reader.Value;
            reader.Read();

            return text;
        }

        /// <summary>
        /// Add a string to the list ignoring null values
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="str"></param>
        public static void SafeAdd(this IList<string> lst, string str)
        {
            // A null list is ignored; null strings are still added.
            if (lst != null)
            {
                lst.Add(str);
            }
        }

        /// <summary>
        /// Adds the name, suffixed with the delimiter and a number above the highest existing
        /// suffix when taken, and returns the name actually added.
        /// </summary>
        public static string AddAndMakeUniqueName(this ICollection<string> names, string name, string delimiter = ".")
        {
            if (string.IsNullOrEmpty(name))
            {
                // A null or empty name falls back to NONAME.
                name = "NONAME";
            }
            if (delimiter == null)
            {
                delimiter = string.Empty;
            }
            if (names.Contains(name))
            {
                int l = name.Length;
                int sl = delimiter.Length;
                int maxIndex = 0;

                foreach (string n2 in names)
                {
                    // Only names shaped as name plus delimiter plus at least one more character
                    // count.
                    if (n2.Length <= l + sl || !n2.StartsWith(name) || string.CompareOrdinal(n2, l, delimiter, 0, sl) != 0)
                    {
                        continue;
                    }

                    int index = 0;
                    // Digits are read until the first non-digit, so "Box.3a" counts as 3 and
                    // "Box.a" as 0.
                    for (int i = l + sl; i < n2.Length; ++i)
                    {
                        if (!char.IsDigit(n2[i]))
                        {
                            break;
                        }
                        index = index * 10 + (n2[i] - '0');
                    }
                    if (maxIndex < index)
                    {
                        maxIndex = index;
                    }
                }
                // With Box, Box.1 and Box.4 present, adding Box returns Box.5; gaps are not
                // reused.
                name = string.Format("{0}{1}{2}", name, delimiter, ++maxIndex);
            }

            names.Add(name);

            return name;
        }

        /// <summary>
        /// Increments a trailing number or appends 1: Item9 gives Item10, Item gives Item1, 42
        /// gives 43, and A007 gives A8 because leading zeros are dropped.
        /// </summary>
        public static string GetNextName(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "1";
            }
            int len = name.Length;
            int i = len;
            do
            {
                --i;
            }
            while (i >= 0 && char.IsDigit(name[i]));
            // i now indexes the first digit of the trailing run, or equals len when there is none.
            ++i;
            if (i < len)
            {
                return string.Format("{0}{1}", name.Substring(0, i), int.Parse(name.Substring(i)) + 1);
            }
            return name + "1";
        }
    }
}
