// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The value is the section mask that ManageExecutionOrder passes for the same list (7).
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Section masks of DBSrv.GetNbProgram / GetPrograms
    /// </summary>
    public enum ResourceType : uint
    {
        /// <summary>
        /// Programs that run in a task (sections 1, 2 and 4)
        /// </summary>
        RESTYPE_IEC_PROGRAM_INSTANCE = 7,
    }
}
