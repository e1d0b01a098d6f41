// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The values are the property indexes that this plug-in's callers read and write.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Indexes of program and type properties
    /// </summary>
    public enum DBProps : uint
    {
        /// <summary>
        /// Kind of a complex type ("Union", struct); the index IECObjectUnion writes as PROP_TYPE
        /// </summary>
        TYPE_DESC = 4,
        /// <summary>
        /// Library that an imported program or type comes from (PROPLIBRARY)
        /// </summary>
        LIBRARY_NAME = 9,
    }
}
