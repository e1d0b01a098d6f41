using System.Xml.Linq;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The ENI editor's result of this kind, in the EC_EXTEND item's content model.
    /// </summary>
    internal class EC_EXTEND_FindReplaceResultAttributeName : ENI_FindReplaceResultAttributeName, EC_EXTEND_FindReplaceResultBase
    {
        public EC_EXTEND_FindReplaceResultAttributeName(EC_EXTENDContentModel.FindRelpaceIterator iterator, XAttribute xAttrib, IFindReplaceTextParams search, TextSegment match)
            : base(iterator, xAttrib, search, match)
        {
        }
    }
}
