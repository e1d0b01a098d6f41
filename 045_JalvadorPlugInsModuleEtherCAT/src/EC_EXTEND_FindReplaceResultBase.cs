using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// A find/replace result in the EC_EXTEND item's content model: the ENI editor's results
    /// (NewStack's ENI_FindReplaceResult*), built on the EC_EXTEND model's iterator, which gives
    /// them the item's name and icon and lets the guided editor show them. The line the match is
    /// on (zero based; null when unknown) and the replacement of the match are what the EC_EXTEND
    /// item and editors use.
    /// </summary>
    internal interface EC_EXTEND_FindReplaceResultBase : IFindReplaceResult
    {
        int? Line { get; }

        void Replace();
    }
}
