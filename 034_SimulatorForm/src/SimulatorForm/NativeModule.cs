using System;
using System.Runtime.InteropServices;

/// <summary>
/// The module-level native functions of the simulator program: operator new, delete and delete[]
/// for the native cells and buffers its classes hold.
/// </summary>
internal static class NativeModule
{
    /// <summary>
    /// Allocates size bytes of native memory; NativeModule.delete frees it.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        return Marshal.AllocHGlobal((int)size).ToPointer();
    }

    /// <summary>
    /// Frees a cell of the given size from @new; a null pointer is ignored.
    /// </summary>
    internal static unsafe void delete(void* pointer, uint size)
    {
        if (pointer != null)
        {
            Marshal.FreeHGlobal((IntPtr)pointer);
        }
    }

    /// <summary>
    /// Frees an array from @new; a null pointer is ignored.
    /// </summary>
    internal static unsafe void delete_array(void* pointer)
    {
        if (pointer != null)
        {
            Marshal.FreeHGlobal((IntPtr)pointer);
        }
    }
}
