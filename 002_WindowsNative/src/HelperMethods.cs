using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Small helpers over the window style bits and the display settings.
    /// </summary>
    public static class HelperMethods
    {
        private const int ENUM_CURRENT_SETTINGS = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// The window's GWL_STYLE bits.
        /// </summary>
        public static long GetWindowStyle(IntPtr hWnd)
        {
            return (long)User32.GetLongPtr(hWnd, GWL.STYLE) & 0xFFFFFFFFL;
        }

        public static bool HasVisibleStyle(IntPtr hWnd)
        {
            return (GetWindowStyle(hWnd) & (long)SetWindowLongParam.WS_VISIBLE) != 0;
        }

        /// <summary>
        /// Clears the bits of remove, then sets the bits of add, in the window's GWL_STYLE.
        /// Returns the old style.
        /// </summary>
        public static int ModifyWindowStyle(IntPtr hWnd, int remove, int add)
        {
            int style = User32.GetWindowLong(hWnd, (int)GWL.STYLE);
            int newStyle = (style & ~remove) | add;
            if (newStyle != style)
                User32.SetWindowLong(hWnd, (int)GWL.STYLE, newStyle);
            return style;
        }

        /// <summary>
        /// Clears the bits of remove, then sets the bits of add, in the window's GWL_EXSTYLE.
        /// Returns the old extended style.
        /// </summary>
        public static int ModifyWindowStyleEx(IntPtr hWnd, int remove, int add)
        {
            int style = User32.GetWindowLong(hWnd, (int)GWL.EXSTYLE);
            int newStyle = (style & ~remove) | add;
            if (newStyle != style)
                User32.SetWindowLong(hWnd, (int)GWL.EXSTYLE, newStyle);
            return style;
        }

        /// <summary>
        /// The refresh rate of the primary display in Hz, or null when the system does not tell
        /// it (0 and 1 mean "hardware default").
        /// </summary>
        public static int? GetDisplayFrequency()
        {
            var dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            if (EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm) && dm.dmDisplayFrequency > 1)
                return dm.dmDisplayFrequency;
            return null;
        }
    }
}
