/*
 * Represents a find match on an XML attribute's name and performs its replace and undo. An
 * XAttribute's name cannot be changed in place, so the first replace rebuilds the parent's
 * attribute list with a renamed copy at the same index, keeping namespace, value and order. Both
 * the old and new lists are stored so that redo and undo can swap them back in.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    internal class ENI_FindReplaceResultAttributeName : ENI_FindReplaceResult<XAttribute>
    {
        private XAttribute[] _oldAttributes;
        private XAttribute[] _newAttributes;
        private XElement _parent;

        public ENI_FindReplaceResultAttributeName(IXmlFindReplaceIterator iterator, XAttribute xAttrib, IFindReplaceTextParams search, TextSegment match)
            : base(iterator, xAttrib, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            // adjust for leading @
            return new TextSegment("@" + match.Text, match.SegmentPos + 1, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                XName newName = Obj.Name.Namespace + ConstructReplacedString();

                // Get at current order of attributes
                var xAttribs = Obj.Parent.Attributes().ToArray();

                // get idx of replacing attribute in order
                int idx = Array.IndexOf(xAttribs, Obj);

                if (idx >= 0)
                {
                    _parent = Obj.Parent;
                    _newAttributes = xAttribs;
                    // The copy is taken before the rename because _newAttributes is the same array
                    // that the next line changes.
                    _oldAttributes = xAttribs.ToArray();
                    xAttribs[idx] = new XAttribute(newName, Obj.Value);
                }
            }

            // Later redo calls reuse the list built on the first call; when the attribute was not
            // found among its parent's attributes, the result is marked NotFound instead.
            if (_newAttributes != null)
            {
                Obj.Parent.ReplaceAttributes(_newAttributes);
                base.ReplaceDo(first);
            }
            else
            {
                Status = FindReplaceResultStatus.NotFound;
            }
        }

        protected override void ReplaceUndo()
        {
            if (_oldAttributes != null)
            {
                _parent.ReplaceAttributes(_oldAttributes);
            }

            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append("@");
            sb.Append(Obj.Name.LocalName);
        }
    }
}
