using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// A point in pixels, laid out as the native POINT (two 32-bit integers). Also used for sizes
    /// where the native call takes a SIZE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
