using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Frees the global memory handles (DEVMODE, DEVNAMES) that the common dialogs hand back.
    /// </summary>
    public static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);
    }
}
