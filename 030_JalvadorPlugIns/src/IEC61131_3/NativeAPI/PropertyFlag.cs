// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The value is this build's own property index; IECProperty.PROPERTY_JALVADOR_GLOBAL names the same property.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Indexes of project-wide variable properties
    /// </summary>
    public enum PropertyFlag : uint
    {
        /// <summary>
        /// The variable is a controller global ("True"/"False")
        /// </summary>
        PROPPROJ_TRIOGLOBAL = 4099,
    }
}
