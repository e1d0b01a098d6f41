using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// A rectangle laid out as the native RECT: left, top, right, bottom.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int _Left;
        public int _Top;
        public int _Right;
        public int _Bottom;
    }
}
