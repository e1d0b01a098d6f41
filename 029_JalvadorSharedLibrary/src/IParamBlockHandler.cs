/*
 * Allocates parameter blocks from an items list. It reports block and parameter limits, the number
 * of free blocks and whether it is initialised, and exposes SyncRoot for callers to lock on.
 */
namespace Jalvador.SharedLibrary
{
    public interface IParamBlockHandler
    {
        bool NotInitialised { get; }
        int MaxBlocks { get; }
        int MaxParams { get; }
        int FreeBlocks { get; }
        IParamBlock AllocateBlock(Jalvador.CommunicationsLibrary.PRMBLK.ItemsList_t items, Jalvador.CommunicationsLibrary.ICommunicationsContext context);
        object SyncRoot { get; }
    }
}
