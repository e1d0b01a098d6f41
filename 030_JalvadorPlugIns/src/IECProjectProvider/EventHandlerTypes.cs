/*
 * Declares delegate signatures for debug status text, breakpoint notifications and single log
 * lines.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    public delegate void DebugStatusEventHandler(string status);

    public delegate void BreakpointEventHandler(object sender, BreakpointEventArgs e);

    internal delegate void LogLineCallback(string line);
}
