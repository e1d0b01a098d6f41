/*
 * Adds helpers over LINQ to XML: case-insensitive element and attribute lookups, estimates of a
 * node's depth and line as if every node sat on its own line, a search for the comments just
 * before a node, and XmlException helpers. SafeCalcLineNum works recursively, adding up
 * SafeCalcNumLines for every earlier sibling at each level up to the top.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    public static class XmlExtensions
    {
        public static XElement Element(this XContainer This, XName name, bool ignoreCase)
        {
            if (!ignoreCase)
                return This.Element(name);

            // Both namespace and local name are compared after ToLowerInvariant; the first match
            // in document order is returned, or null.
            return This.Elements().FirstOrDefault(e => e.Name.NamespaceName.ToLowerInvariant() == name.NamespaceName.ToLowerInvariant()
                                            && e.Name.LocalName.ToLowerInvariant() == name.LocalName.ToLowerInvariant());

        }

        public static IEnumerable<XElement> Elements(this XContainer This, XName name, bool ignoreCase)
        {
            if (!ignoreCase)
                return This.Elements(name);

            return This.Elements().Where(e => e.Name.NamespaceName.ToLowerInvariant() == name.NamespaceName.ToLowerInvariant()
                                            && e.Name.LocalName.ToLowerInvariant() == name.LocalName.ToLowerInvariant());
        }

        public static IEnumerable<XElement> Descendants(this XContainer This, XName name, bool ignoreCase)
        {
            if (!ignoreCase)
                return This.Descendants(name);

            return This.Descendants().Where(e => e.Name.NamespaceName.ToLowerInvariant() == name.NamespaceName.ToLowerInvariant()
                                            && e.Name.LocalName.ToLowerInvariant() == name.LocalName.ToLowerInvariant());
        }

        public static XAttribute Attribute(this XElement This, XName name, bool ignoreCase)
        {
            if (!ignoreCase)
                return This.Attribute(name);

            return This.Attributes().FirstOrDefault(a => a.Name.NamespaceName.ToLowerInvariant() == name.NamespaceName.ToLowerInvariant()
                                            && a.Name.LocalName.ToLowerInvariant() == name.LocalName.ToLowerInvariant());
        }

        public static IEnumerable<XAttribute> Attributes(this XElement This, XName name, bool ignoreCase)
        {
            if (!ignoreCase)
                return This.Attributes(name);

            return This.Attributes().Where(a => a.Name.NamespaceName.ToLowerInvariant() == name.NamespaceName.ToLowerInvariant()
                                            && a.Name.LocalName.ToLowerInvariant() == name.LocalName.ToLowerInvariant());
        }

        /// <summary>
        /// Counts ancestors, so the root element gives 0, its children 1, and a null element 0.
        /// </summary>
        public static int SafeCalcDepth(this XElement xeEntry)
        {
            int depth = 0;
            xeEntry = xeEntry?.Parent;
            while (xeEntry != null)
            {
                depth++;
                xeEntry = xeEntry.Parent;
            }

            return depth;
        }

        /// <summary>
        /// Estimates a 0-based line number, assuming one node per line and the declaration on its
        /// own line.
        /// </summary>
        public static int SafeCalcLineNum(this XNode node)
        {
            if (node == null)
            {
                return 0;
            }
            var parent = node.Parent;
            if (parent == null)
            {
                if (node.Document != null && node.Document.Declaration != null)
                {
                    return 1;
                }

                return 0;
            }
            // One line below the parent's opening tag, plus all lines of earlier siblings. With a
            // declaration, the root is on 1 and its first child on 2; if that child spans four
            // lines, the second child is on 6.
            var lineNum = parent.SafeCalcLineNum() + 1;
            for (var previousNode = node.PreviousNode; previousNode != null; previousNode = previousNode.PreviousNode)
            {
                lineNum += previousNode.SafeCalcNumLines();
            }

            return lineNum;
        }

        public static int SafeCalcNumLines(this XNode node)
        {
            if (node is XContainer container)
            {
                // if it's self-closing or has a single text node, it takes up only one line
                var firstChild = container.FirstNode;
                var lastChild = container.LastNode;
                // One line when there are no child nodes or a single text node, as in <a/> or
                // <a>x</a>.
                if (firstChild == null || firstChild == lastChild && firstChild.NodeType == XmlNodeType.Text)
                {
                    return 1;
                }
                // The opening and closing tag of a non self-closing tag each need their own line at minimum.
                // In addition any node within the container needs at least one extra line.
                // Since we know the container has more than just a text node, we begin with two lines.
                var lineCount = 2;
                // Adds each child's lines to the two tag lines: <a><b/><c>x</c></a> gives 2 + 1 +
                // 1 = 4.
                for (var n = container.FirstNode; n != null; n = n.NextNode)
                {
                    lineCount += n.SafeCalcNumLines();
                }

                return lineCount;
            }

            return 1;
        }

        public static void EnumChildren(this XContainer xcParent, Action<XNode> action)
        {
            // Does nothing when the container or the action is null; only direct children are
            // visited, in order.
            if (xcParent != null && action != null)
            {
                for (var xn = xcParent.FirstNode; xn != null; xn = xn.NextNode)
                {
                    action(xn);
                }
            }
        }

        public static XComment GetFirstCommentBeforeMe(this XNode xThis, out int totalLen)
        {
            totalLen = 0;
            XComment xc = null;
            // Walks siblings from the first up to xThis, keeping only the run of comments that
            // ends right before it.
            for (var prev = xThis?.Parent?.FirstNode; prev != null && prev != xThis; prev = prev.NextNode)
            {
                var comment = prev as XComment;
                if (comment != null)
                {
                    totalLen += comment.Value.Length;
                    if (xc == null)
                    {
                        xc = comment;
                    }
                    else
                    {
                        // Add 2 because instance puts \r\n in between the lines
                        totalLen += 2;
                    }
                    continue;
                }
                // Any other node, a text node included, ends the current run. Comment "ab", an
                // element, comment "cd", comment "efg", then xThis returns "cd" with totalLen 2 +
                // 3 + 2 = 7.
                xc = null;
                totalLen = 0;
            }

            return xc;
        }

        /// <param name="editorLineBase">The first line number of the editor that shows the error; without
        /// one (an error of a file read from disk) the line numbers stay as the reader gave them.</param>
        public static XmlException ConvertToEditorException(this XmlException exception, int editorLineBase = 1)
        {
            if (editorLineBase == 1)
                return exception;

            try
            {
                // XmlException exposes its line number read-only, so the exception is serialized
                // to XML, edited there and read back as a new instance.
                var ds = new DataContractSerializer(
                                                      typeof(XmlException),
                                                      new Type[] { typeof(string[]) });
                using (var ms = new MemoryStream())
                {
                    ds.WriteObject(ms, exception);
                    ms.Seek(0, SeekOrigin.Begin);
                    var doc = XDocument.Load(ms);
                    // The stored line number becomes one less than the original, so 5 becomes 4.
                    doc.Root.Element("lineNumber").Value = (exception.LineNumber - 1).ToString(CultureInfo.InvariantCulture);
                    doc.Root.Element("version").Remove();
                    // Empties the stream so the edited document replaces the serialized one
                    // instead of following it.
                    ms.SetLength(0);
                    doc.Save(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    return (XmlException)ds.ReadObject(ms);
                }
            }
            catch { }
            // Any failure in the round trip leads here, returning the original exception.
            return exception;
        }

        public static XmlException GetXmlExceptionIfExsist(this Exception exception)
        {
            Exception exc = exception;
            // Checks the exception itself first, then each inner exception in turn, and gives null
            // when none is an XmlException.
            while (exc != null)
            {
                if (exc is XmlException xmlExc)
                    return xmlExc;

                exc = exc.InnerException;
            }
            return null;
        }
    }
}
