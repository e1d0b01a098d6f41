// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// IS_INPUT and IS_OUTPUT are the bits that IECObjectVariable tests (8, 16); IS_INPUT_OUTPUT is this build's own bit.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Flags of a variable (DBSrv.GetVarDesc / SetVarDesc / CreateVar)
    /// </summary>
    [Flags]
    public enum VarFlag : uint
    {
        /// <summary>
        /// Input parameter
        /// </summary>
        IS_INPUT = 8,
        /// <summary>
        /// Output parameter
        /// </summary>
        IS_OUTPUT = 16,
        /// <summary>
        /// Input and output parameter, together with IS_INPUT
        /// </summary>
        IS_INPUT_OUTPUT = 32,
    }
}
