using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Enumerator of item ids returned by IShellFolder.EnumObjects. Next is the first method of
    /// the vtable; the later ones are not called.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    public interface IEnumIDList
    {
        /// <summary>
        /// 0 (S_OK) while items come; the caller frees each returned id.
        /// </summary>
        [PreserveSig]
        int Next(uint celt, out IntPtr rgelt, out int pceltFetched);
    }
}
