/*
 * Declares the handler signatures for breakpoint, debug status and project item events, plus an
 * internal callback that takes one log line.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public delegate void BreakpointEventHandler(object sender, BreakpointEventArgs e);
    public delegate void DebugStatusEventHandler(object sender, DebugStatusChangeEventArgs e);
    public delegate void ProjectItemEventHandler(IECObject sender, ProjectItemEventArgs args);
    internal delegate void LogLineCallback(string line);
}
