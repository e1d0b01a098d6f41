// Stand-in for the object-kind constants of DBSrv.dll, the native project database of the IEC engine.
// The values are this build's own: they only tell the kinds apart (see DBSrv.cs); LD_FFLD is the
// code the free-form ladder unit passes to CreateProgram (IECObjectPOU_FFLD).
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Kinds of objects kept by the project database: the languages of programs and the kinds of types
    /// and groups. The values are this build's own identifiers.
    /// </summary>
    public enum DBConstants : uint
    {
        /// <summary>
        /// Sequential function chart program
        /// </summary>
        LD_SFC = 1,
        /// <summary>
        /// Structured text program
        /// </summary>
        LD_ST = 2,
        /// <summary>
        /// Instruction list program
        /// </summary>
        LD_IL = 3,
        /// <summary>
        /// Function block diagram program
        /// </summary>
        LD_FBD = 4,
        /// <summary>
        /// Ladder diagram program
        /// </summary>
        LD_LD = 5,
        /// <summary>
        /// Free form ladder diagram program (the code IECObjectPOU_FFLD creates its units with)
        /// </summary>
        LD_FFLD = 1024,
        /// <summary>
        /// Enumerated data type
        /// </summary>
        LD_ENUMDATATYPE = 0x40,
        /// <summary>
        /// Group of variables
        /// </summary>
        LD_GROUPTYPE = 0x80,
    }
}
