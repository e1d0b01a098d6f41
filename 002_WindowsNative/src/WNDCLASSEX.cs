using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Window class description for RegisterClassEx. It is a class so that it is passed by
    /// reference; cbSize is set here, so callers need not set it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class WNDCLASSEX
    {
        public int cbSize = Marshal.SizeOf(typeof(WNDCLASSEX));
        public int style;
        public User32.WindowProc lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public IntPtr hCursor;
        public IntPtr hbrBackground;
        public string lpszMenuName;
        public string lpszClassName;
        public IntPtr hIconSm;
    }
}
