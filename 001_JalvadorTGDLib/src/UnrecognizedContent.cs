/*
 * Keeps XML attributes and elements that were not understood during reading. Each is tagged with
 * the name of the item it followed, so it can be written back in the same place. AddAttribute and
 * AddElement append to lists that are created on first use, in arrival order. Writer groups these
 * items by anchor name, storing a null anchor as "". WriteAttribsAfter and WriteElementsAfter
 * write every item for one anchor and then forget it, so each group is written at most once per
 * Writer. Elements are kept as XML text and parsed again when written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Jalvador.TGDLib
{
    public class UnrecognizedContent
    {
        // Level 0: insertAfter = null
        //          insertAfter = ""
        public List<Tuple<string, Tuple<string, string>>> _attributes;

        // Level 0: insertAfter = null
        //          insertAfter = ""
        public List<Tuple<string, string>> _elements;

        public void AddAttribute(string insertAfter, string name, string value)
        {
            if (_attributes == null)
                _attributes = new List<Tuple<string, Tuple<string, string>>>();

            // The anchor is stored as given, so it may be null here. Writer normalizes it later.
            _attributes.Add(new Tuple<string, Tuple<string, string>>(insertAfter, new Tuple<string, string>(name, value)));
        }

        public void AddElement(string insertAfter, string content)
        {
            if (_elements == null)
                _elements = new List<Tuple<string, string>>();

            _elements.Add(new Tuple<string, string>(insertAfter, content));
        }

        public class Writer
        {
            Dictionary<string, List<Tuple<string, string>>> _attributesLevel_0;
            Dictionary<string, List<string>> _elementsLevel_0;

            /// <summary>
            /// A null source, or one with nothing stored, leaves both dictionaries null. The write
            /// methods then write nothing.
            /// </summary>
            public Writer(UnrecognizedContent src)
            {
                if (src != null)
                {
                    if (src._attributes != null)
                    {
                        foreach (Tuple<string, Tuple<string, string>> attr in src._attributes)
                        {
                            if (_attributesLevel_0 == null)
                                _attributesLevel_0 = new Dictionary<string, List<Tuple<string, string>>>();

                            List<Tuple<string, string>> l;
                            // Attributes sharing the same insertAfter key keep the order in which
                            // they were added. A null key is stored as "".
                            if (!_attributesLevel_0.TryGetValue(attr.Item1 ?? "", out l))
                            {
                                l = new List<Tuple<string, string>>();
                                _attributesLevel_0.Add(attr.Item1 ?? "", l);
                            }
                            l.Add(attr.Item2);
                        }
                    }

                    if (src._elements != null)
                    {
                        foreach (Tuple<string, string> elem in src._elements)
                        {
                            if (_elementsLevel_0 == null)
                                _elementsLevel_0 = new Dictionary<string, List<string>>();

                            List<string> l;
                            if (!_elementsLevel_0.TryGetValue(elem.Item1 ?? "", out l))
                            {
                                l = new List<string>();
                                _elementsLevel_0.Add(elem.Item1 ?? "", l);
                            }
                            l.Add(elem.Item2);
                        }
                    }
                }
            }

            public void WriteAttribsAfter(TGDXmlWriter writer, string after)
            {
                List<Tuple<string, string>> l;
                // Normalizes null to "" so it matches the keys built in the constructor. Passing
                // null or "" writes the items anchored at the start.
                after = after ?? "";
                if (_attributesLevel_0 != null && _attributesLevel_0.TryGetValue(after, out l))
                {
                    foreach (Tuple<string, string> attr in l)
                    {
                        writer.WriteAttributeString(attr.Item1, attr.Item2);
                    }
                    // Removing the group makes a repeated call for the same anchor write nothing.
                    _attributesLevel_0.Remove(after);
                }
            }

            public void WriteElementsAfter(TGDXmlWriter writer, string after)
            {
                List<string> l;
                after = after ?? "";
                if (_elementsLevel_0 != null && _elementsLevel_0.TryGetValue(after, out l))
                {
                    foreach (string elem in l)
                    {
                        XmlDocument d = new XmlDocument();
                        // LoadXml throws XmlException if the stored text is not one well-formed
                        // element.
                        d.LoadXml(elem);
                        XmlElement e = d.DocumentElement;
                        WriteElement(writer, e);
                    }
                    _elementsLevel_0.Remove(after);
                }
            }

            void WriteElement(TGDXmlWriter writer, XmlElement element)
            {
                // The namespace is passed only when present. Any prefix stays part of
                // element.Name.
                if (!string.IsNullOrEmpty(element.NamespaceURI))
                    writer.WriteStartElement(element.Name, element.NamespaceURI);
                else
                    writer.WriteStartElement(element.Name);

                foreach (XmlAttribute attr in element.Attributes)
                {
                    writer.WriteAttributeString(attr.Name, attr.Value);
                }

                // Child elements, text, CDATA and comments are copied in their order.
                foreach (XmlNode child in element.ChildNodes)
                {
                    // CDATA and comments are tested before XmlCharacterData because both derive
                    // from it. The remaining character data, such as text, is written as a value.
                    // Processing instructions are not character data and are skipped.
                    if (child is XmlElement)
                        WriteElement(writer, (XmlElement)child);
                    else if (child is XmlCDataSection)
                        writer.WriteCData(child.Value);
                    else if (child is XmlComment)
                        writer.WriteComment(child.Value);
                    else if (child is XmlCharacterData)
                        writer.WriteValue(child.Value);
                }

                writer.WriteEndElement();
            }
        }
    }
}
