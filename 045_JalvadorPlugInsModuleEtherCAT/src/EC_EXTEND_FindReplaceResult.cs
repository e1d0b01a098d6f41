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
    /// A match in one kind of XML node (TXObject).
    /// </summary>
    internal abstract class EC_EXTEND_FindReplaceResult<TXObject> : EC_EXTEND_FindReplaceResultBase where TXObject : XObject
    {
        public new TXObject Obj { get { return base.Obj as TXObject; } }

        public EC_EXTEND_FindReplaceResult(EC_EXTENDContentModel.FindRelpaceIterator iterator, TXObject xObj, IFindReplaceTextParams search, TextSegment match) : base(iterator, xObj, search, match)
        {
        }

        protected void DumpPath(StringBuilder sb)
        {
            // Path is null only if the constructor got a null object, and the constructor's null
            // checks already reject that.
            foreach (XElement xElem in Path) // may be null
            {
                sb.Append('<');
                sb.Append(xElem.Name.LocalName);
                sb.Append('>');
            }
        }

        protected abstract void DumpNode(StringBuilder sb);

        protected string DumpMe()
        {
            StringBuilder text = new StringBuilder(GetType().Name);
            text.Append(" (");
            text.Append(Line);
            text.Append(") :");
            DumpPath(text);
            DumpNode(text);
            return text.ToString();
        }
    }
}
