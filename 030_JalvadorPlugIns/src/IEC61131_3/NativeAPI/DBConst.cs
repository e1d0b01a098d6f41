// Stand-in for constants of DBSrv.dll, the native project database of the IEC engine (see DBSrv.cs).
// IEC_OK is the success code that every DBSrv call returns.
using System;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class DBConst
    {
        /// <summary>
        /// Operation was successful
        /// </summary>
        public const uint IEC_OK = 0;
    }
}
