/*
 * Imports Winsock's WSAIoctl so managed code can send an I/O control code to a socket handle.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    public class Winsock
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report failures; each size argument must fit
        /// its buffer.
        /// </summary>
        [DllImport("Ws2_32.dll", EntryPoint = "WSAIoctl", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SocketError WSAIoctl(
              [In] IntPtr socketHandle,
              [In] uint ioControlCode,
              [In, Optional] byte[] inBuffer,
              [In] int inBufferSize,
              [Out, Optional] byte[] outBuffer,
              [In] int outBufferSize,
              [Out] out int bytesTransferred,
              [In] IntPtr overlapped,
              [In] IntPtr completionRoutine
            );

        /// <summary>
        /// Control code for the ioControlCode argument.
        /// </summary>
        public const uint SIO_TCP_SET_ACK_FREQUENCY = 0x98000017;
    }
}
