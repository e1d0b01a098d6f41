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
    /// A match in a comment.
    /// </summary>
    internal sealed class EC_EXTEND_FindReplaceResultComment : EC_EXTEND_FindReplaceResult<XComment>
    {
        private string _oldValue, _newValue;

        public EC_EXTEND_FindReplaceResultComment(EC_EXTENDContentModel.FindRelpaceIterator iterator, XComment xComment, IFindReplaceTextParams search, TextSegment match) : base(iterator, xComment, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            return new TextSegment("<!--" + match.Text + "-->", match.SegmentPos + 4, match.SegmentLength);
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }
            Obj.Value = _newValue;
            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            Obj.Value = _oldValue;
            base.ReplaceUndo();
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append("<!--");
            sb.Append(Obj.Value);
            sb.Append("-->");
        }
    }
}
