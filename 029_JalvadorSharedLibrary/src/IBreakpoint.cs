/*
 * A breakpoint at a file and line, linked to its provider and toggled by IsBkpEnabled.
 */
namespace Jalvador.SharedLibrary
{
    public interface IBreakpoint
    {
        bool IsBkpEnabled { get; set; }
        string BkpFile { get; }
        int BkpLine { get; }
        IBreakpointProvider BkpProvider { get; }
        string DisplayLocation { get; }
    }
}
