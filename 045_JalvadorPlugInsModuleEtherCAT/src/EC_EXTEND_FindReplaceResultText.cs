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
    /// A match in element text; replacing goes through the value entry that holds the text, where there is one.
    /// </summary>
    internal sealed class EC_EXTEND_FindReplaceResultText : EC_EXTEND_FindReplaceResult<XText>
    {
        private string _oldValue, _newValue;

        public EC_EXTEND_FindReplaceResultText(EC_EXTENDContentModel.FindRelpaceIterator iterator, XText xText, IFindReplaceTextParams search, TextSegment match) : base(iterator, xText, search, match)
        {
        }

        protected override TextSegment DecorateMatch(TextSegment match)
        {
            return match;
        }

        protected override void ReplaceDo(bool first)
        {
            if (first)
            {
                _oldValue = Obj.Value;
                _newValue = ConstructReplacedString();
            }

            SetValueToEntry(_newValue);

            base.ReplaceDo(first);
        }

        protected override void ReplaceUndo()
        {
            SetValueToEntry(_oldValue);
            base.ReplaceUndo();
        }

        private void SetValueToEntry(string newValue)
        {
            // When the model keeps a value entry for the parent element, the text is set through
            // that entry; otherwise the XText node is set directly.
            var entry = _iterator.Model.GetEntry(Obj.Parent) as XmlContentModel<EC_EXTENDContentModel>.IValueEntry;
            if (entry != null)
            {
                entry.Value = newValue;
                return;
            }
            Obj.Value = newValue;
        }

        protected override void DumpNode(StringBuilder sb)
        {
            sb.Append('"');
            sb.Append(Obj.Value);
            sb.Append('"');
        }
    }
}
