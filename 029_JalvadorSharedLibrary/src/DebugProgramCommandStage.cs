/*
 * Stages a debug program command reports: Starting, Started or Failed.
 */
namespace Jalvador.SharedLibrary
{
    public enum DebugProgramCommandStage
    {
        Starting,
        Started,
        Failed
    }
}
