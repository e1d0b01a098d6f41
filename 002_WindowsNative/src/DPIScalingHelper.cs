using System;
using System.Windows;

namespace Windows.Native
{
    /// <summary>
    /// Converts between WPF logical units (1/96 inch) and device pixels of the screen.
    /// </summary>
    public static class DPIScalingHelper
    {
        private static double? _scale;

        /// <summary>
        /// Device pixels per logical unit: 1.0 at 96 DPI, 1.5 at 144 DPI. Read once from the
        /// screen DC.
        /// </summary>
        public static double ScaleToDevicePixels
        {
            get
            {
                if (_scale == null)
                {
                    double scale = 1.0;
                    IntPtr dc = User32.GetDC(IntPtr.Zero);
                    if (dc != IntPtr.Zero)
                    {
                        int dpi = GDIWrapper.GetDeviceCaps(dc, DeviceCap.LOGPIXELSX);
                        User32.ReleaseDC(IntPtr.Zero, dc);
                        if (dpi > 0)
                            scale = dpi / 96.0;
                    }
                    _scale = scale;
                }
                return _scale.Value;
            }
        }

        /// <summary>
        /// Logical units to device pixels.
        /// </summary>
        public static Point L2D(Point logical)
        {
            return new Point(logical.X * ScaleToDevicePixels, logical.Y * ScaleToDevicePixels);
        }

        /// <summary>
        /// Device pixels to logical units.
        /// </summary>
        public static Point D2L(Point device)
        {
            return new Point(device.X / ScaleToDevicePixels, device.Y / ScaleToDevicePixels);
        }
    }
}
