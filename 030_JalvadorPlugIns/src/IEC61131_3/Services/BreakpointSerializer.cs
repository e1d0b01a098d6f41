/*
 * Writes Breakpoint models as IECBreakpoint XML elements through the base serializer with
 * IEC-prefixed attribute names, and adds an IECState attribute that records whether the breakpoint
 * is enabled.
 */
using System.Xml;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class BreakpointSerializer : CodeElementSerializer<Breakpoint>
    {
        const string s_keyState = "IECState";
        public const string s_keyBreakpoint = "IECBreakpoint";
        public BreakpointSerializer()
            : base(
                "IECProgramName",
                "IECProgramLine",
                "IECProgramLineBase",
                "IECProgramPos",
                "IsSFCChild",
                "SFCChildType",
                "SFCChildID",
                1,
                "NetworkID",
                "IsInHeader")
        {
        }

        /// <summary>
        /// Base attributes are written inside the element before IECState. IECState stores
        /// bool.ToString(), which is "True" or "False", so that bool.Parse can read it back.
        /// </summary>
        public override void SaveAsXml(Breakpoint data, XmlWriter xml)
        {
            xml.WriteStartElement(s_keyBreakpoint);
            base.SaveAsXml(data, xml);
            xml.WriteAttributeString(s_keyState, data.IsBkpEnabled.ToString());
            xml.WriteEndElement();
        }

        /// <summary>
        /// Any other element name returns false and leaves data untouched. A missing IECState keeps
        /// IsBkpEnabled as it was, and a non-boolean value makes bool.Parse throw.
        /// </summary>
        public override bool LoadFromXml(Breakpoint data, XmlElement xml)
        {
            if (string.Compare(xml.Name, s_keyBreakpoint) != 0)
                return false;
            base.LoadFromXml(data, xml);
            foreach (XmlAttribute attr in xml.Attributes)
            {
                if(attr.Name==s_keyState)
                {
                    data.IsBkpEnabled = bool.Parse(attr.Value);
                }
            }
            return true;
        }
    }
}
