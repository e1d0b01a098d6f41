namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The online (debug) connection of a project as the editors see it: its breakpoints.
    /// </summary>
    public interface IDebuggingManager
    {
        BreakpointManager BreakpointManager { get; }
    }
}
