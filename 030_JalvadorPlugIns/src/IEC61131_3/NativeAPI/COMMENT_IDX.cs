// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// The value is the comment index that DetailedTypeInfo reads as the short comment.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Indexes of comments (DBSrv.GetComment / SetComment)
    /// </summary>
    public enum COMMENT_IDX : uint
    {
        /// <summary>
        /// Short comment of a variable
        /// </summary>
        COMMENT_VAR = 2,
    }
}
