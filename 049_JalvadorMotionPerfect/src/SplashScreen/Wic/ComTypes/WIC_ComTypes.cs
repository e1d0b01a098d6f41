//---------------------------------------------------------------------------
//
//  Description: This file contains all WIC specifics Marshaled COM interface user defined types
//
//---------------------------------------------------------------------------

using System;
using System.Runtime.InteropServices;

namespace Jalvador.MotionPerfect.SplashScreen.Wic.ComTypes
{
    /// <summary>
    /// Rectangle in integers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Int32Rect
    {
        /// <summary>
        /// X coordinate of the upper-left corner.
        /// </summary>
        internal int _x;
        /// <summary>
        /// Y coordinate of the upper-left corner.
        /// </summary>
        internal int _y;
        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        internal int _width;
        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        internal int _height;

        /// <summary>
        /// Sequential layout and the field order x, y, width, height must match the native WICRect,
        /// because CopyPixels receives this struct by reference. Reordering fields breaks the call.
        /// </summary>
        public Int32Rect(int x, int y, int w, int h)
        {
            _x = x;
            _y = y;
            _width = w;
            _height = h;
        }
    };

    /// <summary>
    /// WIC pixel format GUIDs
    /// </summary>
    internal static class WICPixelFormatGUIDs
    {
        /// <summary>
        /// 32 bits per pixel in blue, green, red, alpha byte order. A row takes width * 4 bytes, so
        /// a 600 pixel row uses a 2400 byte stride.
        /// </summary>
        internal static readonly Guid WICPixelFormat32bppBGRA = new Guid(0x6fddc324, 0x4e03, 0x4bfe, 0xb1, 0x85, 0x3d, 0x77, 0x76, 0x8d, 0xc9, 0x0f);
    }

    /// <summary>
    /// IWICBitmapSource
    /// </summary>
    internal class WICBitmapSource
    {
        /// <summary>
        /// [IWICBitmapSource::GetSize(...)]
        /// </summary>
        [DllImport(MilDllNames.WindowsCodecs, EntryPoint = "IWICBitmapSource_GetSize_Proxy")]
        internal static extern int GetSize( 
            [In]                                IntPtr    THIS_PTR,      // IWICBitmapSource *
            [Out]                               out uint puiWidth,
            [Out]                               out uint puiHeight);

        /// <summary>
        /// [IWICBitmapSource::CopyPixels(...)]
        /// </summary>
        [DllImport(MilDllNames.WindowsCodecs, EntryPoint = "IWICBitmapSource_CopyPixels_Proxy")]
        internal static extern int CopyPixels(
            [In]                                IntPtr    THIS_PTR,      // IWICBitmapSource *
            [In, Optional]                      ref Int32Rect sourceRect,
            [In]                                uint      cbStride,
            [In]                                uint      cbPixelsSize,
            [Out]                               IntPtr    pvPixels);
    }


    /// <summary>
    /// IWICBitmapDecoder
    /// </summary>
    internal class WICBitmapDecoder
    {
        /// <summary>
        /// [IWICBitmapDecoder::GetFrameCount(...)]
        /// </summary>
        [DllImport(MilDllNames.WindowsCodecs, EntryPoint = "IWICBitmapDecoder_GetFrameCount_Proxy")]
        internal static extern int GetFrameCount(
            [In]                    IntPtr THIS_PTR,      // IWICBitmapDecoder *
            [Out]                   out uint pFrameCount
            );


        /// <summary>
        /// [IWICBitmapDecoder::GetFrame(...)]
        /// </summary>
        [DllImport(MilDllNames.WindowsCodecs, EntryPoint = "IWICBitmapDecoder_GetFrame_Proxy")]
        internal static extern int GetFrame(
            [In]                IntPtr THIS_PTR,      // IWICBitmapDecoder *
            uint index,
            [Out]               out IntPtr ppIFrameDecode
            );
    }
}
