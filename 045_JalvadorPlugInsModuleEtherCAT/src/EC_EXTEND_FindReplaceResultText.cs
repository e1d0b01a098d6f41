using System.Xml.Linq;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The ENI editor's result of this kind, in the EC_EXTEND item's content model.
    /// </summary>
    internal sealed class EC_EXTEND_FindReplaceResultText : ENI_FindReplaceResultText, EC_EXTEND_FindReplaceResultBase
    {
        public EC_EXTEND_FindReplaceResultText(EC_EXTENDContentModel.FindRelpaceIterator iterator, XText xText, IFindReplaceTextParams search, TextSegment match)
            : base(iterator, xText, search, match)
        {
        }
    }
}
