using System;

namespace Windows.Native
{
    /// <summary>
    /// Special window handles passed as hWndInsertAfter to SetWindowPos or as a parent, and the
    /// classic path length limit.
    /// </summary>
    public static class NativeConstants
    {
        public static readonly IntPtr HWND_TOP = new IntPtr(0);
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        /// <summary>
        /// Parent of a message-only window: it is never shown and receives no broadcasts.
        /// </summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public const int MAX_PATH = 260;
    }
}
