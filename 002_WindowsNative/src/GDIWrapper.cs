using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Windows.Native
{
    /// <summary>
    /// Entry points of gdi32.dll, and a screen capture of a WPF element through GDI.
    /// </summary>
    public static class GDIWrapper
    {
        private const int SRCCOPY = 0x00CC0020;

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, int rop);

        /// <summary>
        /// GetObject for a bitmap handle: fills bitmapInfo and returns the bytes written.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetObject")]
        public static extern int GetBitmapInformation(IntPtr hgdiobj, int cbBuffer, ref BITMAP bitmapInfo);

        /// <summary>
        /// Copies the screen pixels under the element to the clipboard as an image. The screen
        /// is read, so whatever covers the element is copied too. Returns false when the element
        /// is not on screen or has no size.
        /// </summary>
        public static bool TakeSnapshotUsingGDI(FrameworkElement element)
        {
            if (element == null || PresentationSource.FromVisual(element) == null)
                return false;

            // Both corners are converted, so the size comes out in device pixels at any DPI.
            Point topLeft = element.PointToScreen(new Point(0, 0));
            Point bottomRight = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
            int width = (int)Math.Round(bottomRight.X - topLeft.X);
            int height = (int)Math.Round(bottomRight.Y - topLeft.Y);
            if (width <= 0 || height <= 0)
                return false;

            IntPtr dcScreen = User32.GetDC(IntPtr.Zero);
            IntPtr dcMemory = CreateCompatibleDC(dcScreen);
            IntPtr hBitmap = CreateCompatibleBitmap(dcScreen, width, height);
            IntPtr hOld = SelectObject(dcMemory, hBitmap);
            try
            {
                if (!BitBlt(dcMemory, 0, 0, width, height, dcScreen, (int)Math.Round(topLeft.X), (int)Math.Round(topLeft.Y), SRCCOPY))
                    return false;
                // The bitmap must be deselected before WPF reads it.
                SelectObject(dcMemory, hOld);
                hOld = IntPtr.Zero;
                BitmapSource image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                Clipboard.SetImage(image);
                return true;
            }
            finally
            {
                if (hOld != IntPtr.Zero)
                    SelectObject(dcMemory, hOld);
                DeleteObject(hBitmap);
                DeleteDC(dcMemory);
                User32.ReleaseDC(IntPtr.Zero, dcScreen);
            }
        }
    }
}
