using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Kernel32 file calls for the controller's device driver. CreateFile returns
    /// Win32API.INVALID_HANDLE_VALUE on failure (the reason is in Marshal.GetLastWin32Error); the
    /// other calls throw a Win32Exception when Windows reports a failure.
    /// </summary>
    internal static class PInvoke {
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeCreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes,
            int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern bool NativeReadFile(IntPtr file, byte[] buffer, int numberOfBytesToRead, out int numberOfBytesRead, IntPtr overlapped);

        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool NativeWriteFile(IntPtr file, IntPtr buffer, int numberOfBytesToWrite, out int numberOfBytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool NativeCloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool NativeDeviceIoControl(IntPtr device, uint ioControlCode, byte[] inBuffer, int inBufferSize,
            byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        public static IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, int creationDisposition, int flagsAndAttributes) {
            return NativeCreateFile(fileName, desiredAccess, shareMode, IntPtr.Zero, creationDisposition, flagsAndAttributes, IntPtr.Zero);
        }

        /// <summary>
        /// Reads up to bufferLength bytes into buffer from offset 0; bufferLength comes back as
        /// the count read.
        /// </summary>
        public static void ReadFile(IntPtr file, byte[] buffer, ref int bufferLength) {
            int read;
            if (!NativeReadFile(file, buffer, Math.Min(bufferLength, buffer.Length), out read, IntPtr.Zero)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            bufferLength = read;
        }

        public static void WriteFile(IntPtr file, byte[] buffer, int bufferOffset, int bufferLength, ref int bytesWritten) {
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try {
                if (!NativeWriteFile(file, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, bufferOffset), bufferLength, out bytesWritten, IntPtr.Zero)) {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally {
                pinned.Free();
            }
        }

        public static void CloseHandle(IntPtr handle) {
            NativeCloseHandle(handle);
        }

        /// <summary>
        /// outBuffer may be null when the request returns no data.
        /// </summary>
        public static void DeviceIoControl(IntPtr device, uint ioControlCode, byte[] inBuffer, ref byte[] outBuffer, ref int bytesReturned) {
            if (!NativeDeviceIoControl(device, ioControlCode, inBuffer, inBuffer == null ? 0 : inBuffer.Length,
                    outBuffer, outBuffer == null ? 0 : outBuffer.Length, out bytesReturned, IntPtr.Zero)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
