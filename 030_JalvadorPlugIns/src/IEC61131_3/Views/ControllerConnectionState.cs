using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Thresholds of the controller's connection states, which are compared by their values: from
    /// Connecting on, the controller answers.
    /// </summary>
    internal static class ControllerConnectionState
    {
        public const ConnectionState Connecting = ConnectionState.ConnDirect;
    }
}
