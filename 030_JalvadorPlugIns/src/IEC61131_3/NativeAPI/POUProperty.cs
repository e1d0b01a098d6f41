// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The value is the property index that IECObjectUnion writes as PROP_TYPE.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Indexes of program properties
    /// </summary>
    public enum POUProperty : uint
    {
        /// <summary>
        /// Generic type of a program that is a complex type ("UNION" or a structure)
        /// </summary>
        POUPropGenericType = 4,
    }
}
