using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Bitmap header filled by GetObject (GDIWrapper.GetBitmapInformation).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAP
    {
        public int bmType;
        public int bmWidth;
        public int bmHeight;
        public int bmWidthBytes;
        public ushort bmPlanes;
        public ushort bmBitsPixel;
        public IntPtr bmBits;
    }
}
