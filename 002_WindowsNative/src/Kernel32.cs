using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Windows.Native
{
    /// <summary>
    /// Entry points of kernel32.dll: threads, short paths, global memory, system messages.
    /// </summary>
    public static class Kernel32
    {
        public const uint _GMEM_MOVEABLE = 0x0002;
        public const uint _GMEM_ZEROINIT = 0x0040;

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// Returns the length of the short (8.3) path, 0 on failure, or the size needed when the
        /// buffer is too small (the buffer then stays empty).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalAlloc(uint uFlags, uint dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// The system's text for an error code (a Win32 error or an HRESULT).
        /// </summary>
        public static string GetSystemMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }

        /// <summary>
        /// The platform the process runs on.
        /// </summary>
        public static PlatformID GetPlatform()
        {
            return Environment.OSVersion.Platform;
        }
    }
}
