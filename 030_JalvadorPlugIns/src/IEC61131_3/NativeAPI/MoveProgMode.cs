// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The values are this build's own identifiers.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Direction of DBSrv.MoveProgram
    /// </summary>
    public enum MoveProgMode : uint
    {
        /// <summary>
        /// Earlier in the execution order
        /// </summary>
        MP_UP = 1,
        /// <summary>
        /// Later in the execution order
        /// </summary>
        MP_DOWN = 2,
    }
}
