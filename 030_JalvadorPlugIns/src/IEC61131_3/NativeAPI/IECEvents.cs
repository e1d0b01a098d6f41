// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The values are this build's own bits.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Receivers of an event sent by DBSrv.DispatchEvent
    /// </summary>
    [Flags]
    public enum IECEvents : uint
    {
        /// <summary>
        /// Clients of other processes
        /// </summary>
        NOTIFY_REMOTE = 0x1,
        /// <summary>
        /// Clients of this process
        /// </summary>
        NOTIFY_LOCAL = 0x2,
        /// <summary>
        /// All projects
        /// </summary>
        NOTIFY_GLOBAL = 0x4,
        /// <summary>
        /// The global defines (equivalences) changed
        /// </summary>
        NOTIFY_PC_DEF = 0x8,
    }
}
