/*
 * Creates or opens a Windows CE named mutex without taking ownership and tells the caller whether
 * the name already existed. Close and Dispose release the handle at most once, because Close sets
 * it back to zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.HMI.Support
{
    public class NamedMutex
    {
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern Int32 CreateMutex(
                                IntPtr lpMutexAttributes,
                                bool bInitiaOwner, string lpName);

        [DllImport("coredll.dll")]
        public static extern Int32 GetLastError();

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr handle);

        private const Int32 ERROR_ALREADY_EXISTS = 183;

        private IntPtr _handle = IntPtr.Zero;

        public NamedMutex(string name, out bool alreadyExists)
        {
            _handle = new IntPtr(CreateMutex(IntPtr.Zero, false, name));
            // SetLastError = true on CreateMutex lets GetLastWin32Error read the code from that
            // call. ERROR_ALREADY_EXISTS means another holder created the name first.
            alreadyExists =
            (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS);
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                CloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
