using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Win32 constants used with <see cref="PInvoke"/> to open the controller's device driver.
    /// </summary>
    internal static class Win32API {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;

        public const int OPEN_EXISTING = 3;
    }
}
