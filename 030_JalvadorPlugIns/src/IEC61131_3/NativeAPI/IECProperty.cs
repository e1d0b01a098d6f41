// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The value is this build's own property index; PropertyFlag.PROPPROJ_TRIOGLOBAL names the same property.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Indexes of variable properties
    /// </summary>
    public enum IECProperty : uint
    {
        /// <summary>
        /// The variable is a controller global ("True"/"False")
        /// </summary>
        PROPERTY_JALVADOR_GLOBAL = 4099,
    }
}
