using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// A match in an element name; replacing renames the element.
    /// </summary>
    internal sealed class EC_EXTEND_FindReplaceResultElementName : EC_EXTEND_FindReplaceResult<XElement>
    {
        private XName _oldName, _newName;

        public EC_EXTEND_FindReplaceResultElementName(EC_EXTENDContentModel.FindRelpaceIterator iterator, XElement xElement, IFindReplaceTextParams search, TextSegment match) : base(iterator, xElement, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            // Offsets shift by the length of the added prefix so the highlighted span still covers
            // the match: one character for '<', four for "<!--" and eight for "<[CDATA[".
            return new TextSegment('<' + match.Text + '>', match.SegmentPos + 1, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldName = Obj.Name;
                // The original namespace is kept and only the local name is replaced; the new name
                // is computed once, so redo reapplies the same value.
                _newName = _oldName.Namespace + ConstructReplacedString();
            }
            Obj.Name = _newName;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Name = _oldName;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append('<');
            sb.Append(Obj.Name.LocalName);
            sb.Append('>');
        }
    }
}
