// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see
// stubs/DBSrv). The values are the type flag bits the callers test: 0x301 marks a simple type
// (elementary, enumeration, bit field), a bit of 0xF8 a block type; the bits are this build's own.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Flags of a type record (DBSrv.GetTypeDesc)
    /// </summary>
    [Flags]
    public enum PerseusBaseTypes : uint
    {
        /// <summary>
        /// Elementary type (BOOL, INT, REAL ...)
        /// </summary>
        BasicType = 0x1,
        /// <summary>
        /// Function block type
        /// </summary>
        BlockType = 0x8,
        /// <summary>
        /// Type made by a wizard of the workbench, offered whatever the controller supports
        /// </summary>
        WizardType = 0x80,
        /// <summary>
        /// Enumeration
        /// </summary>
        EnumType = 0x100,
        /// <summary>
        /// Bit field over an integer type
        /// </summary>
        BitFieldType = 0x200,
    }
}
