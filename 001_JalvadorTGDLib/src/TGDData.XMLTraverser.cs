/*
 * Streams a TGD file with XmlReader and reports each element, attribute and text value to
 * caller-supplied delegates, while tracking the path of open elements. Run opens the file, checks
 * that the root is TGD, seeds the path with the root and hands control to ReadXmlNode together
 * with the traverser's handlers. The element delegate's return code decides whether an element's
 * content is read, skipped, or the whole traversal is stopped. Stopping throws
 * OperationCanceledException, which Run swallows. Path and the PathStartsWith and PathEndsWith
 * helpers let the delegates test the current position without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
    partial class TGDData
    {
        /// <summary>
        /// Skip leaves the element's content unread, Continue reads into it, and Cancel stops the
        /// whole traversal.
        /// </summary>
        public enum TGDTraverseCode
        {
            Skip,
            Continue,
            Cancel
        }
        // onAttribute name has the same referent as onElement name, or null for value handler.
        public delegate TGDTraverseCode TGDTraverseDelegate(XMLTraverser path, string name, string value);
        /// <summary>
        /// A new instance is made for each Run. The three delegates are set at creation, and _path
        /// grows and shrinks as elements are entered and left.
        /// </summary>
        public class XMLTraverser
        {
            private TGDTraverseDelegate onElement;
            private TGDTraverseDelegate onAttribute;
            private TGDTraverseDelegate onValue;

            /// <summary>
            /// Pushes the element's name before asking onElement and pops it in finally, so the
            /// path stays balanced even when Cancel throws. When there is no element handler it
            /// returns Continue without reading the content itself.
            /// </summary>
            private XmlNodeReadResult TraverseTGDNodeHandler(XmlReader reader)
            {
                try
                {
                    _path.Add(new Tuple<string, int>(reader.Name, reader.Name.Length));
                    if (null != onElement)
                    {
                        var code = onElement(this, reader.Name, null);
                        if (code == TGDTraverseCode.Continue)
                            reader.ReadXmlNode(TraverseTGDAttribHandler, TraverseTGDNodeHandler, OnTextValue);
                        else if (code == TGDTraverseCode.Cancel)
                            throw new OperationCanceledException();
                        // Continue has read the element; Skip leaves it to be skipped.
                        return code == TGDTraverseCode.Continue ? XmlNodeReadResult.Read : XmlNodeReadResult.Unknown;
                    }
                }
                finally
                {
                    _path.RemoveAt(_path.Count-1);
                }

                return XmlNodeReadResult.Continue;
            }

            /// <summary>
            /// Passes the attribute to onAttribute and converts the TGDTraverseCode result to
            /// XmlNodeReadResult by its underlying value.
            /// </summary>
            private XmlNodeReadResult TraverseTGDAttribHandler(string name, string value)
            {
                return (XmlNodeReadResult)onAttribute(this, name, value);
            }

            /// <summary>
            /// Text is reported with a null name. Only a Cancel result has any effect.
            /// </summary>
            private void OnTextValue(string text)
            {
                if (null != onValue && onValue(this, null, text) == TGDTraverseCode.Cancel)
                    throw new OperationCanceledException();
            }

            public bool PathEndsWith(Path p)
            {
                return p.CompareEnd(_path);
            }

            /// <summary>
            /// Compares the innermost element name, ignoring case. An empty path gives false.
            /// </summary>
            public bool PathEndsWith(string element)
            {
                return _path.Count > 0 && string.Compare(element, _path[_path.Count-1].Item1, StringComparison.OrdinalIgnoreCase) == 0;
            }

            public bool PathStartsWith(Path p)
            {
                return p.CompareStart(_path);
            }

            /// <summary>
            /// Compares the outermost element name, which is the root once Run has seeded the path.
            /// An empty path gives false.
            /// </summary>
            public bool PathStartsWith(string element)
            {
                return _path.Count > 0 && string.Compare(element, _path[0].Item1, StringComparison.OrdinalIgnoreCase) == 0;
            }

            /// <summary>
            /// Stack of open element names, each stored with its length. It starts with room for 16
            /// entries.
            /// </summary>
            List<Tuple<string, int>>     _path = new List<Tuple<string, int>>(16);

            /// <summary>
            /// Opens the file read-only with FileShare.Read and ignores whitespace. A root other
            /// than TGD throws before any delegate runs. A cancel from any handler ends the reading
            /// quietly, and Run then returns normally.
            /// </summary>
            public static void Run(string fullFileName,
                TGDTraverseDelegate onAttributeHandler, TGDTraverseDelegate onElementHandler, TGDTraverseDelegate onValueHandler)
            {
                using (Stream inFile = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreWhitespace = true;
                    using (XmlReader reader = XmlReader.Create(inFile, settings))
                    {
                        reader.MoveToContent();
                        // Quick sanity check. Not meant to catch all issues.
                        if (!reader.Name.Equals(_keyTGD))
                        {
                            throw new ApplicationException(Localizable.StrMissingXMLContent + _keyTGD);
                        }

                        XMLTraverser traverser = new XMLTraverser()
                        {
                            onAttribute = onAttributeHandler,
                            onElement = onElementHandler,
                            onValue = onValueHandler
                        };
                        // Add constant top-level node to path as there will be no elements or attribs at top level.
                        traverser._path.Add(new Tuple<string, int>(reader.Name, reader.Name.Length));
                        try
                        {
                            // Read the TGD file
                            reader.ReadXmlNode(traverser.TraverseTGDAttribHandler, traverser.TraverseTGDNodeHandler,
                                traverser.OnTextValue);
                        }
                        catch (OperationCanceledException)
                        {
                            // Hack for this to be a way to abort things.
                        }
                        inFile.Close();
                    }
                }
            }


            public class Path
            {
                /// <summary>
                /// The length follows the first null argument: Path(a, null, c) has one element and
                /// Path(a, b, null) has two.
                /// </summary>
                public Path(string elem0, string elem1, string elem2)
                {
                    int L = elem1 == null ? 1 : elem2 == null ? 2 : 3;
                    _elements = new string[L];
                    _elements[0] = elem0;
                    if (elem1 != null)
                        _elements[1] = elem1;
                    // The third slot receives elem2 when both elem1 and elem2 are set.
                    if (elem1 != null && elem2 != null) // Not because of L
                        _elements[2] = elem2; // No typo!
                }

                public Path(string elem0, string elem1)
                {
                    int L =  elem1 == null ? 1 : 2;
                    _elements = new string[L];
                    _elements[0] = elem0;
                    if (elem1 != null)
                        _elements[1] = elem1;
                }

                /// <summary>
                /// Splits on &gt;, so TGD&gt;form gives two elements. No trimming is done.
                /// </summary>
                public Path(string compositePath)
                {
                    _elements = compositePath.Split('>');
                }

                /// <summary>
                /// Compares this pattern with the tail of the traversal path, last element first,
                /// ignoring case. Example: Path(form, width) matches [TGD, form, width]. A pattern
                /// longer than the path gives false.
                /// </summary>
                public bool CompareEnd(List<Tuple<string, int>> path)
                {
                    if (path.Count < _elements.Length)
                        return false;
                    int j = _elements.Length - 1;
                    int i = path.Count - 1;
                    while (j >= 0)
                    {
                        if (string.Compare(path[i].Item1, _elements[j], StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            return false;
                        }
                        --j;
                        --i;
                    }
                    return true;
                }

                public bool CompareEnd(string element)
                {
                    return _elements.Length > 0 && string.Compare(element, _elements[_elements.Length-1], StringComparison.OrdinalIgnoreCase) == 0;
                }

                /// <summary>
                /// Compares this pattern with the head of the traversal path, ignoring case.
                /// Example: Path(TGD, form) matches [TGD, form, width] but not [TGD, components].
                /// </summary>
                public bool CompareStart(List<Tuple<string, int>> path)
                {
                    if (path.Count < _elements.Length)
                        return false;
                    for (int i = 0; i < _elements.Length; ++i)
                    {
                        if (string.Compare(path[i].Item1, _elements[i], StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                public bool CompareStart(string element)
                {
                    return _elements.Length > 0 && string.Compare(element, _elements[0], StringComparison.OrdinalIgnoreCase) == 0;
                }

                string[]    _elements;

                public int Depth
                {
                    get { return _elements.Length; }
                }
            }

            /// <summary>
            /// Counts the open elements including the root. A direct child of TGD therefore sees a
            /// depth of 2 inside onElement.
            /// </summary>
            public int Depth
            {
                get { return _path.Count; }
            }
        }
    }
}
