using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// The Windows GDI, user and kernel calls the controls, the renderer and the poller make, with
    /// the structures and constants they pass. The events of CreateEvent/SetEvent/
    /// WaitForMultipleObjects are kept as managed wait handles, so the poller also runs where no
    /// kernel32 exists.
    /// </summary>
    public static partial class Win32
    {
        /// <summary>
        /// The native calls are made on Windows only. Elsewhere (Mono on Linux) the window calls
        /// that WinForms can answer are answered from it, and the drawing calls do nothing and
        /// return zero: the design's own (GDI) drawing is not shown there.
        /// </summary>
        static readonly bool s_IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.WinCE;

        const string GDI = "gdi32.dll";
        const string USER = "user32.dll";
        const string KERNEL = "kernel32.dll";
        const string ADVAPI = "advapi32.dll";
        const string MSIMG = "msimg32.dll";

        #region Constants

        public const int WM_PAINT = 0x000F;
        public const int WM_ERASEBKGND = 0x0014;
        public const uint ETO_OPAQUE = 0x0002;
        public const int STD_OUTPUT_HANDLE = -11;
        public static readonly IntPtr STD_DEFAULT_OUTPUT_HANDLE = new IntPtr(7);

        public enum WM : int
        {
            PAINT = 0x000F,
            ERASEBKGND = 0x0014,
            SETFOCUS = 0x0007,
            KILLFOCUS = 0x0008,
        }

        [Flags]
        public enum ETO : uint
        {
            ETO_OPAQUE = 0x0002,
            ETO_CLIPPED = 0x0004,
            OPAQUE = ETO_OPAQUE,
            CLIPPED = ETO_CLIPPED,
        }

        public enum BkMode : int
        {
            TRANSPARENT = 1,
            OPAQUE = 2,
        }

        public enum BK : int
        {
            TRANSPARENT = 1,
            OPAQUE = 2,
        }

        [Flags]
        public enum TA : uint
        {
            NOUPDATECP = 0,
            LEFT = 0,
            TOP = 0,
            UPDATECP = 1,
            RIGHT = 2,
            CENTER = 6,
            BOTTOM = 8,
            BASELINE = 24,
        }

        public enum PenStyle : int
        {
            PS_SOLID = 0,
            PS_DASH = 1,
            PS_DOT = 2,
            PS_NULL = 5,
            PS_INSIDEFRAME = 6,
        }

        public enum StockObjects : int
        {
            WHITE_BRUSH = 0,
            BLACK_BRUSH = 4,
            NULL_BRUSH = 5,
            WHITE_PEN = 6,
            BLACK_PEN = 7,
            NULL_PEN = 8,
            DC_BRUSH = 18,
            DC_PEN = 19,
        }

        public enum ObjectType : uint
        {
            OBJ_PEN = 1,
            OBJ_BRUSH = 2,
            OBJ_FONT = 6,
            OBJ_BITMAP = 7,
        }

        public enum DrawFrameControlTypes : uint
        {
            DFC_CAPTION = 1,
            DFC_MENU = 2,
            DFC_SCROLL = 3,
            DFC_BUTTON = 4,
        }

        [Flags]
        public enum DrawFrameControlStates : uint
        {
            DFCS_SCROLLUP = 0x0000,
            DFCS_SCROLLDOWN = 0x0001,
            DFCS_SCROLLLEFT = 0x0002,
            DFCS_SCROLLRIGHT = 0x0003,
            DFCS_BUTTONPUSH = 0x0010,
            DFCS_INACTIVE = 0x0100,
            DFCS_PUSHED = 0x0200,
            DFCS_CHECKED = 0x0400,
            DFCS_FLAT = 0x4000,
        }

        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020,
        }

        [Flags]
        public enum SW : uint
        {
            SCROLLCHILDREN = 0x0001,
            INVALIDATE = 0x0002,
            ERASE = 0x0004,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            IgnoreResize = 0x0001,
            IgnoreMove = 0x0002,
            IgnoreZOrder = 0x0004,
            DoNotActivate = 0x0010,
            ShowWindow = 0x0040,
            HideWindow = 0x0080,
        }

        public enum ShowWindowCommands : int
        {
            Hide = 0,
            Normal = 1,
            Show = 5,
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_CHILD = 0x40000000,
            WS_VISIBLE = 0x10000000,
            WS_DISABLED = 0x08000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_CLIPCHILDREN = 0x02000000,
        }

        [Flags]
        public enum WindowStylesEx : uint
        {
            WS_EX_NONE = 0,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TRANSPARENT = 0x00000020,
        }

        [Flags]
        public enum FileAccess : uint
        {
            FILE_READ_DATA = 0x0001,
            FILE_WRITE_DATA = 0x0002,
            FILE_APPEND_DATA = 0x0004,
            FILE_READ_EA = 0x0008,
            FILE_WRITE_EA = 0x0010,
            FILE_READ_ATTRIBUTES = 0x0080,
            FILE_WRITE_ATTRIBUTES = 0x0100,
            ReadControl = 0x00020000,
            Synchronize = 0x00100000,
        }

        [Flags]
        public enum FileAttributes : uint
        {
            ReadOnly = 0x0001,
            Hidden = 0x0002,
            System = 0x0004,
            Archive = 0x0020,
            Normal = 0x0080,
        }

        #endregion

        #region Structures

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

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            public RECT(Rectangle r)
                : this(r.Left, r.Top, r.Right, r.Bottom)
            {
            }

            public void InitializeFrom(Rectangle r)
            {
                Left = r.Left;
                Top = r.Top;
                Right = r.Right;
                Bottom = r.Bottom;
            }

            public int X
            {
                get { return Left; }
                set { Right += value - Left; Left = value; }
            }

            public int Y
            {
                get { return Top; }
                set { Bottom += value - Top; Top = value; }
            }

            public int Width
            {
                get { return Right - Left; }
                set { Right = Left + value; }
            }

            public int Height
            {
                get { return Bottom - Top; }
                set { Bottom = Top + value; }
            }

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }

            public static implicit operator Rectangle(RECT r)
            {
                return r.ToRectangle();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WindowPos
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public SetWindowPosFlags flags;
        }

        public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WNDCLASS
        {
            public uint style;
            public IntPtr lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREATESTRUCT
        {
            public IntPtr lpCreateParams;
            public IntPtr hInstance;
            public IntPtr hMenu;
            public IntPtr hwndParent;
            public int cy;
            public int cx;
            public int y;
            public int x;
            public int style;
            public IntPtr lpszName;
            public IntPtr lpszClass;
            public uint dwExStyle;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public Int16 Year;
            public Int16 Month;
            public Int16 DayOfWeek;
            public Int16 Day;
            public Int16 Hour;
            public Int16 Minute;
            public Int16 Second;
            public Int16 Milliseconds;

            public SYSTEMTIME(DateTime dt)
            {
                Year = (Int16)dt.Year;
                Month = (Int16)dt.Month;
                DayOfWeek = (Int16)dt.DayOfWeek;
                Day = (Int16)dt.Day;
                Hour = (Int16)dt.Hour;
                Minute = (Int16)dt.Minute;
                Second = (Int16)dt.Second;
                Milliseconds = (Int16)dt.Millisecond;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER
        {
            public static readonly uint MySize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));

            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFO
        {
            public BITMAPINFOHEADER bmiHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public uint[] bmiColors;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;

            /// <summary>Per-pixel alpha, source over destination.</summary>
            public static readonly BLENDFUNCTION WithAlpha = new BLENDFUNCTION { BlendOp = 0, BlendFlags = 0, SourceConstantAlpha = 255, AlphaFormat = 1 };
        }

        #endregion

        #region GDI object wrappers

        /// <summary>
        /// Owns a GDI object handle and deletes it on Dispose.
        /// </summary>
        public class GdiObject : IDisposable
        {
            public IntPtr Handle { get; set; }

            public void Dispose()
            {
                if (Handle != IntPtr.Zero)
                {
                    DeleteObject(Handle);
                    Handle = IntPtr.Zero;
                }
            }
        }

        public class Pen : GdiObject
        {
            public Pen(int style, int width, Color color)
            {
                Handle = CreatePen(style, width, Color2COLORREF(color));
            }
        }

        public class SolidBrush : GdiObject
        {
            public SolidBrush(Color color)
            {
                Handle = CreateSolidBrush(Color2COLORREF(color));
            }
        }

        /// <summary>
        /// Selects an object into a DC and selects the previous one back on Dispose.
        /// </summary>
        public class SelectGdiObject : IDisposable
        {
            private IntPtr _hdc;
            private IntPtr _previous;

            public SelectGdiObject(IntPtr hdc, IntPtr obj)
            {
                _hdc = hdc;
                _previous = SelectObject(hdc, obj);
            }

            public void Dispose()
            {
                if (_hdc != IntPtr.Zero)
                {
                    SelectObject(_hdc, _previous);
                    _hdc = IntPtr.Zero;
                }
            }
        }

        #endregion

        /// <summary>
        /// A GDI COLORREF: 0x00BBGGRR.
        /// </summary>
        public static uint Color2COLORREF(Color color)
        {
            return (uint)(color.R | (color.G << 8) | (color.B << 16));
        }

        #region gdi32

        [DllImport(GDI, EntryPoint = "SelectObject")] static extern IntPtr NativeSelectObject(IntPtr hdc, IntPtr h);
        public static IntPtr SelectObject(IntPtr hdc, IntPtr h)
        {
            if (s_IsWindows) return NativeSelectObject(hdc, h);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "DeleteObject")] static extern bool NativeDeleteObject(IntPtr h);
        public static bool DeleteObject(IntPtr h)
        {
            if (s_IsWindows) return NativeDeleteObject(h);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "GetStockObject")] static extern IntPtr NativeGetStockObject(StockObjects obj);
        public static IntPtr GetStockObject(StockObjects obj)
        {
            if (s_IsWindows) return NativeGetStockObject(obj);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "GetCurrentObject")] static extern IntPtr NativeGetCurrentObject(IntPtr hdc, ObjectType type);
        public static IntPtr GetCurrentObject(IntPtr hdc, ObjectType type)
        {
            if (s_IsWindows) return NativeGetCurrentObject(hdc, type);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "CreatePen")] static extern IntPtr NativeCreatePen(int style, int width, uint color);
        public static IntPtr CreatePen(int style, int width, uint color)
        {
            if (s_IsWindows) return NativeCreatePen(style, width, color);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "CreateSolidBrush")] static extern IntPtr NativeCreateSolidBrush(uint color);
        public static IntPtr CreateSolidBrush(uint color)
        {
            if (s_IsWindows) return NativeCreateSolidBrush(color);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "SetBkColor")] static extern uint NativeSetBkColor(IntPtr hdc, uint color);
        public static uint SetBkColor(IntPtr hdc, uint color)
        {
            if (s_IsWindows) return NativeSetBkColor(hdc, color);
            return default(uint);
        }
        [DllImport(GDI, EntryPoint = "SetBkMode")] static extern int NativeSetBkMode(IntPtr hdc, int mode);
        public static int SetBkMode(IntPtr hdc, int mode)
        {
            if (s_IsWindows) return NativeSetBkMode(hdc, mode);
            return default(int);
        }
        [DllImport(GDI, CharSet = CharSet.Unicode, EntryPoint = "ExtTextOutW")] static extern bool NativeExtTextOut(IntPtr hdc, int x, int y, uint options, ref RECT rect, string text, uint count, int[] dx);
        public static bool ExtTextOut(IntPtr hdc, int x, int y, uint options, ref RECT rect, string text, uint count, int[] dx)
        {
            if (s_IsWindows) return NativeExtTextOut(hdc, x, y, options, ref rect, text, count, dx);
            return default(bool);
        }
        public static bool ExtTextOut(IntPtr hdc, int x, int y, ETO options, ref RECT rect, string text, uint count, int[] dx)
        {
            return ExtTextOut(hdc, x, y, (uint)options, ref rect, text, count, dx);
        }
        [DllImport(GDI, EntryPoint = "SetTextAlign")] static extern TA NativeSetTextAlign(IntPtr hdc, TA align);
        public static TA SetTextAlign(IntPtr hdc, TA align)
        {
            if (s_IsWindows) return NativeSetTextAlign(hdc, align);
            return default(TA);
        }
        [DllImport(GDI, EntryPoint = "SetTextColor")] static extern uint NativeSetTextColor(IntPtr hdc, uint color);
        public static uint SetTextColor(IntPtr hdc, uint color)
        {
            if (s_IsWindows) return NativeSetTextColor(hdc, color);
            return default(uint);
        }
        [DllImport(GDI, EntryPoint = "SetPixel")] static extern uint NativeSetPixel(IntPtr hdc, int x, int y, uint color);
        public static uint SetPixel(IntPtr hdc, int x, int y, uint color)
        {
            if (s_IsWindows) return NativeSetPixel(hdc, x, y, color);
            return default(uint);
        }
        [DllImport(GDI, CharSet = CharSet.Unicode, EntryPoint = "GetTextExtentExPointW")] static extern bool NativeGetTextExtentExPoint(IntPtr hdc, string text, int count, int maxExtent, out int fit, IntPtr dx, out SIZE size);
        public static bool GetTextExtentExPoint(IntPtr hdc, string text, int count, int maxExtent, out int fit, IntPtr dx, out SIZE size)
        {
            if (s_IsWindows) return NativeGetTextExtentExPoint(hdc, text, count, maxExtent, out fit, dx, out size);
            fit = default(int);
            size = default(SIZE);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "RoundRect")] static extern bool NativeRoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height);
        public static bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height)
        {
            if (s_IsWindows) return NativeRoundRect(hdc, left, top, right, bottom, width, height);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "Ellipse")] static extern bool NativeEllipse(IntPtr hdc, int left, int top, int right, int bottom);
        public static bool Ellipse(IntPtr hdc, int left, int top, int right, int bottom)
        {
            if (s_IsWindows) return NativeEllipse(hdc, left, top, right, bottom);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "Arc")] static extern bool NativeArc(IntPtr hdc, int left, int top, int right, int bottom, int xStart, int yStart, int xEnd, int yEnd);
        public static bool Arc(IntPtr hdc, int left, int top, int right, int bottom, int xStart, int yStart, int xEnd, int yEnd)
        {
            if (s_IsWindows) return NativeArc(hdc, left, top, right, bottom, xStart, yStart, xEnd, yEnd);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "Polygon")] static extern bool NativePolygon(IntPtr hdc, POINT[] points, int count);
        public static bool Polygon(IntPtr hdc, POINT[] points, int count)
        {
            if (s_IsWindows) return NativePolygon(hdc, points, count);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "Polyline")] static extern bool NativePolyline(IntPtr hdc, POINT[] points, int count);
        public static bool Polyline(IntPtr hdc, POINT[] points, int count)
        {
            if (s_IsWindows) return NativePolyline(hdc, points, count);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "MoveToEx")] static extern bool NativeMoveToEx(IntPtr hdc, int x, int y, IntPtr previous);
        public static bool MoveToEx(IntPtr hdc, int x, int y, IntPtr previous)
        {
            if (s_IsWindows) return NativeMoveToEx(hdc, x, y, previous);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "LineTo")] static extern bool NativeLineTo(IntPtr hdc, int x, int y);
        public static bool LineTo(IntPtr hdc, int x, int y)
        {
            if (s_IsWindows) return NativeLineTo(hdc, x, y);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "CreateRectRgn")] static extern IntPtr NativeCreateRectRgn(int left, int top, int right, int bottom);
        public static IntPtr CreateRectRgn(int left, int top, int right, int bottom)
        {
            if (s_IsWindows) return NativeCreateRectRgn(left, top, right, bottom);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "GetClipRgn")] static extern int NativeGetClipRgn(IntPtr hdc, IntPtr hrgn);
        public static int GetClipRgn(IntPtr hdc, IntPtr hrgn)
        {
            if (s_IsWindows) return NativeGetClipRgn(hdc, hrgn);
            return default(int);
        }
        [DllImport(GDI, EntryPoint = "SelectClipRgn")] static extern int NativeSelectClipRgn(IntPtr hdc, IntPtr hrgn);
        public static int SelectClipRgn(IntPtr hdc, IntPtr hrgn)
        {
            if (s_IsWindows) return NativeSelectClipRgn(hdc, hrgn);
            return default(int);
        }
        [DllImport(GDI, EntryPoint = "OffsetRgn")] static extern int NativeOffsetRgn(IntPtr hrgn, int x, int y);
        public static int OffsetRgn(IntPtr hrgn, int x, int y)
        {
            if (s_IsWindows) return NativeOffsetRgn(hrgn, x, y);
            return default(int);
        }
        [DllImport(GDI, EntryPoint = "IntersectClipRect")] static extern int NativeIntersectClipRect(IntPtr hdc, int left, int top, int right, int bottom);
        public static int IntersectClipRect(IntPtr hdc, int left, int top, int right, int bottom)
        {
            if (s_IsWindows) return NativeIntersectClipRect(hdc, left, top, right, bottom);
            return default(int);
        }
        [DllImport(GDI, EntryPoint = "SetViewportOrgEx")] static extern bool NativeSetViewportOrgEx(IntPtr hdc, int x, int y, out POINT previous);
        public static bool SetViewportOrgEx(IntPtr hdc, int x, int y, out POINT previous)
        {
            if (s_IsWindows) return NativeSetViewportOrgEx(hdc, x, y, out previous);
            previous = default(POINT);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "CreateCompatibleDC")] static extern IntPtr NativeCreateCompatibleDC(IntPtr hdc);
        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            if (s_IsWindows) return NativeCreateCompatibleDC(hdc);
            return default(IntPtr);
        }
        [DllImport(GDI, EntryPoint = "DeleteDC")] static extern bool NativeDeleteDC(IntPtr hdc);
        public static bool DeleteDC(IntPtr hdc)
        {
            if (s_IsWindows) return NativeDeleteDC(hdc);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "BitBlt")] static extern bool NativeBitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, TernaryRasterOperations rop);
        public static bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, TernaryRasterOperations rop)
        {
            if (s_IsWindows) return NativeBitBlt(hdcDest, x, y, width, height, hdcSrc, xSrc, ySrc, rop);
            return default(bool);
        }
        [DllImport(GDI, EntryPoint = "CreateDIBSection")] static extern IntPtr NativeCreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint usage, out IntPtr bits, IntPtr section, uint offset);
        public static IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint usage, out IntPtr bits, IntPtr section, uint offset)
        {
            if (s_IsWindows) return NativeCreateDIBSection(hdc, ref bmi, usage, out bits, section, offset);
            bits = default(IntPtr);
            return default(IntPtr);
        }
        [DllImport(MSIMG, EntryPoint = "AlphaBlend")] static extern bool NativeAlphaBlend(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, BLENDFUNCTION blend);
        public static bool AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, BLENDFUNCTION blend)
        {
            if (s_IsWindows) return NativeAlphaBlend(hdcDest, xDest, yDest, wDest, hDest, hdcSrc, xSrc, ySrc, wSrc, hSrc, blend);
            return default(bool);
        }

        #endregion

        #region user32

        [DllImport(USER, EntryPoint = "FillRect")] static extern int NativeFillRect(IntPtr hdc, ref RECT rect, IntPtr brush);
        public static int FillRect(IntPtr hdc, ref RECT rect, IntPtr brush)
        {
            if (s_IsWindows) return NativeFillRect(hdc, ref rect, brush);
            return default(int);
        }
        [DllImport(USER, EntryPoint = "DrawFocusRect")] static extern bool NativeDrawFocusRect(IntPtr hdc, ref RECT rect);
        public static bool DrawFocusRect(IntPtr hdc, ref RECT rect)
        {
            if (s_IsWindows) return NativeDrawFocusRect(hdc, ref rect);
            return default(bool);
        }
        [DllImport(USER, EntryPoint = "DrawFrameControl")] static extern bool NativeDrawFrameControl(IntPtr hdc, ref RECT rect, DrawFrameControlTypes type, DrawFrameControlStates state);
        public static bool DrawFrameControl(IntPtr hdc, ref RECT rect, DrawFrameControlTypes type, DrawFrameControlStates state)
        {
            if (s_IsWindows) return NativeDrawFrameControl(hdc, ref rect, type, state);
            return default(bool);
        }
        [DllImport(USER, EntryPoint = "GetDC")] static extern IntPtr NativeGetDC(IntPtr hwnd);
        [DllImport(USER, EntryPoint = "ReleaseDC")] static extern int NativeReleaseDC(IntPtr hwnd, IntPtr hdc);

        static readonly Dictionary<IntPtr, Graphics> s_DcGraphics = new Dictionary<IntPtr, Graphics>();

        /// <summary>
        /// The DC of a window (of the screen for IntPtr.Zero). Where Windows' user32 is missing
        /// (Mono on Linux) the DC comes from System.Drawing, which then also takes it back.
        /// </summary>
        public static IntPtr GetDC(IntPtr hwnd)
        {
            if (s_IsWindows)
                return NativeGetDC(hwnd);
            Graphics g = Graphics.FromHwnd(hwnd);
            IntPtr hdc = g.GetHdc();
            lock (s_DcGraphics)
                s_DcGraphics[hdc] = g;
            return hdc;
        }

        public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
        {
            if (s_IsWindows)
                return NativeReleaseDC(hwnd, hdc);
            Graphics g;
            lock (s_DcGraphics)
            {
                if (!s_DcGraphics.TryGetValue(hdc, out g))
                    return 0;
                s_DcGraphics.Remove(hdc);
            }
            g.ReleaseHdc(hdc);
            g.Dispose();
            return 1;
        }
        [DllImport(USER, EntryPoint = "GetForegroundWindow")] static extern IntPtr NativeGetForegroundWindow();
        public static IntPtr GetForegroundWindow()
        {
            if (s_IsWindows) return NativeGetForegroundWindow();
            Form f = Form.ActiveForm; return f != null ? f.Handle : IntPtr.Zero;
        }
        [DllImport(USER, EntryPoint = "GetFocus")] static extern IntPtr NativeGetFocus();
        public static IntPtr GetFocus()
        {
            if (s_IsWindows) return NativeGetFocus();
            Form f = Form.ActiveForm; Control c = f != null ? f.ActiveControl : null; while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) c = ((ContainerControl)c).ActiveControl; return c != null ? c.Handle : IntPtr.Zero;
        }
        [DllImport(USER, EntryPoint = "GetCaretPos")] static extern bool NativeGetCaretPos(out Point pt);
        public static bool GetCaretPos(out Point pt)
        {
            if (s_IsWindows) return NativeGetCaretPos(out pt);
            pt = default(Point);
            return default(bool);
        }
        [DllImport(USER, EntryPoint = "SetCaretPos")] static extern bool NativeSetCaretPos(int x, int y);
        public static bool SetCaretPos(int x, int y)
        {
            if (s_IsWindows) return NativeSetCaretPos(x, y);
            return default(bool);
        }
        [DllImport(USER, EntryPoint = "GetClientRect")] static extern bool NativeGetClientRect(IntPtr hwnd, out RECT rect);
        public static bool GetClientRect(IntPtr hwnd, out RECT rect)
        {
            if (s_IsWindows) return NativeGetClientRect(hwnd, out rect);
            Control c = Control.FromHandle(hwnd); rect = c != null ? new RECT(c.ClientRectangle) : new RECT(); return c != null;
        }
        [DllImport(USER, EntryPoint = "SendMessage")] static extern IntPtr NativeSendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        public static IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (s_IsWindows) return NativeSendMessage(hwnd, msg, wParam, lParam);
            return default(IntPtr);
        }
        [DllImport(USER, EntryPoint = "PostMessage")] static extern bool NativePostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        public static bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (s_IsWindows) return NativePostMessage(hwnd, msg, wParam, lParam);
            return default(bool);
        }
        [DllImport(USER, EntryPoint = "GetWindowLong")] static extern int NativeGetWindowLong(IntPtr hwnd, int index);
        public static int GetWindowLong(IntPtr hwnd, int index)
        {
            if (s_IsWindows) return NativeGetWindowLong(hwnd, index);
            return default(int);
        }
        [DllImport(USER, EntryPoint = "SetWindowLong")] static extern IntPtr NativeSetWindowLong(IntPtr hwnd, int index, IntPtr value);
        public static IntPtr SetWindowLong(IntPtr hwnd, int index, IntPtr value)
        {
            if (s_IsWindows) return NativeSetWindowLong(hwnd, index, value);
            return default(IntPtr);
        }
        [DllImport(USER, EntryPoint = "EnableWindow")] static extern bool NativeEnableWindow(IntPtr hwnd, bool enable);
        public static bool EnableWindow(IntPtr hwnd, bool enable)
        {
            if (s_IsWindows) return NativeEnableWindow(hwnd, enable);
            Control c = Control.FromHandle(hwnd); bool was = c != null && !c.Enabled; if (c != null) c.Enabled = enable; return was;
        }
        [DllImport(USER, EntryPoint = "ScrollWindowEx")] static extern int NativeScrollWindowEx(IntPtr hwnd, int dx, int dy, ref RECT scroll, ref RECT clip, IntPtr hrgnUpdate, IntPtr update, SW flags);
        public static int ScrollWindowEx(IntPtr hwnd, int dx, int dy, ref RECT scroll, ref RECT clip, IntPtr hrgnUpdate, IntPtr update, SW flags)
        {
            if (s_IsWindows) return NativeScrollWindowEx(hwnd, dx, dy, ref scroll, ref clip, hrgnUpdate, update, flags);
            return default(int);
        }
        [DllImport(USER, EntryPoint = "InvalidateRect")] static extern bool NativeInvalidateRectPtrNull(IntPtr hwnd, IntPtr rect, bool erase);
        public static bool InvalidateRectPtrNull(IntPtr hwnd, IntPtr rect, bool erase)
        {
            if (s_IsWindows) return NativeInvalidateRectPtrNull(hwnd, rect, erase);
            Control c = Control.FromHandle(hwnd); if (c != null) c.Invalidate(); return c != null;
        }
        [DllImport(USER, EntryPoint = "SetParent")] static extern IntPtr NativeSetParent(IntPtr child, IntPtr parent);
        public static IntPtr SetParent(IntPtr child, IntPtr parent)
        {
            if (s_IsWindows) return NativeSetParent(child, parent);
            return default(IntPtr);
        }
        [DllImport(USER, EntryPoint = "ShowWindow")] static extern bool NativeShowWindow(IntPtr hwnd, ShowWindowCommands cmd);
        public static bool ShowWindow(IntPtr hwnd, ShowWindowCommands cmd)
        {
            if (s_IsWindows) return NativeShowWindow(hwnd, cmd);
            Control c = Control.FromHandle(hwnd); bool was = c != null && c.Visible; if (c != null) c.Visible = cmd != ShowWindowCommands.Hide; return was;
        }
        [DllImport(USER, EntryPoint = "DestroyWindow")] static extern bool NativeDestroyWindow(IntPtr hwnd);
        public static bool DestroyWindow(IntPtr hwnd)
        {
            if (s_IsWindows) return NativeDestroyWindow(hwnd);
            return default(bool);
        }
        [DllImport(USER, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "RegisterClassW")] static extern ushort NativeRegisterClassW(ref WNDCLASS cls);
        public static ushort RegisterClassW(ref WNDCLASS cls)
        {
            if (s_IsWindows) return NativeRegisterClassW(ref cls);
            return default(ushort);
        }
        [DllImport(USER, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateWindowExW")] static extern IntPtr NativeCreateWindowExW(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
        public static IntPtr CreateWindowExW(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param)
        {
            if (s_IsWindows) return NativeCreateWindowExW(exStyle, className, windowName, style, x, y, width, height, parent, menu, instance, param);
            return default(IntPtr);
        }
        [DllImport(USER, EntryPoint = "DefWindowProcW")] static extern IntPtr NativeDefWindowProcW(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        public static IntPtr DefWindowProcW(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (s_IsWindows) return NativeDefWindowProcW(hwnd, msg, wParam, lParam);
            return default(IntPtr);
        }

        #endregion

        #region kernel32 / advapi32

        [DllImport(KERNEL, EntryPoint = "AllocConsole")] static extern bool NativeAllocConsole();
        public static bool AllocConsole()
        {
            if (s_IsWindows) return NativeAllocConsole();
            return default(bool);
        }
        [DllImport(KERNEL, EntryPoint = "GetStdHandle")] static extern IntPtr NativeGetStdHandle(int handle);
        public static IntPtr GetStdHandle(int handle)
        {
            if (s_IsWindows) return NativeGetStdHandle(handle);
            return default(IntPtr);
        }
        [DllImport(KERNEL, EntryPoint = "SetStdHandle")] static extern bool NativeSetStdHandle(int handle, IntPtr value);
        public static bool SetStdHandle(int handle, IntPtr value)
        {
            if (s_IsWindows) return NativeSetStdHandle(handle, value);
            return default(bool);
        }
        [DllImport(KERNEL, EntryPoint = "GetSystemTime")] static extern void NativeGetSystemTime(out SYSTEMTIME time);
        public static void GetSystemTime(out SYSTEMTIME time)
        {
            if (s_IsWindows) { NativeGetSystemTime(out time); return; }
            time = new SYSTEMTIME(DateTime.UtcNow);
        }
        [DllImport(KERNEL, EntryPoint = "SetSystemTime")] static extern bool NativeSetSystemTime(ref SYSTEMTIME time);
        public static bool SetSystemTime(ref SYSTEMTIME time)
        {
            if (s_IsWindows) return NativeSetSystemTime(ref time);
            return default(bool);
        }
        [DllImport(KERNEL, CharSet = CharSet.Unicode, EntryPoint = "SetFileAttributes")] static extern bool NativeSetFileAttributes(string fileName, FileAttributes attributes);
        public static bool SetFileAttributes(string fileName, FileAttributes attributes)
        {
            if (s_IsWindows) return NativeSetFileAttributes(fileName, attributes);
            File.SetAttributes(fileName, (System.IO.FileAttributes)attributes); return true;
        }
        [DllImport(KERNEL, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFile")] static extern IntPtr NativeCreateFile(string fileName, FileAccess access, FileShare share, UIntPtr security, FileMode mode, uint flags, UIntPtr template);
        public static IntPtr CreateFile(string fileName, FileAccess access, FileShare share, UIntPtr security, FileMode mode, uint flags, UIntPtr template)
        {
            if (s_IsWindows) return NativeCreateFile(fileName, access, share, security, mode, flags, template);
            return default(IntPtr);
        }
        [DllImport(KERNEL, SetLastError = true, EntryPoint = "DeviceIoControl")] static extern bool NativeDeviceIoControl(IntPtr device, uint code, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, ref uint returned, IntPtr overlapped);
        public static bool DeviceIoControl(IntPtr device, uint code, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, ref uint returned, IntPtr overlapped)
        {
            if (s_IsWindows) return NativeDeviceIoControl(device, code, inBuffer, inSize, outBuffer, outSize, ref returned, overlapped);
            return default(bool);
        }
        [DllImport(KERNEL, EntryPoint = "CloseHandle")] static extern bool NativeCloseHandle(IntPtr handle);
        public static bool CloseHandle(IntPtr handle)
        {
            lock (s_Events)
            {
                EventWaitHandle ev;
                if (s_Events.TryGetValue(handle, out ev))
                {
                    s_Events.Remove(handle);
                    ev.Close();
                    return true;
                }
            }
            if (s_IsWindows) return NativeCloseHandle(handle);
            return default(bool);
        }
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        [DllImport(ADVAPI, CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyEx")] static extern uint NativeRegOpenKeyEx(uint hKey, string subKey, uint options, uint samDesired, out uint result);
        public static uint RegOpenKeyEx(uint hKey, string subKey, uint options, uint samDesired, out uint result)
        {
            if (s_IsWindows) return NativeRegOpenKeyEx(hKey, subKey, options, samDesired, out result);
            result = default(uint);
            return default(uint);
        }
        [DllImport(ADVAPI, EntryPoint = "RegCloseKey")] static extern uint NativeRegCloseKey(uint hKey);
        public static uint RegCloseKey(uint hKey)
        {
            if (s_IsWindows) return NativeRegCloseKey(hKey);
            return default(uint);
        }
        [DllImport(ADVAPI, EntryPoint = "RegFlushKey")] static extern uint NativeRegFlushKey(uint hKey);
        public static uint RegFlushKey(uint hKey)
        {
            if (s_IsWindows) return NativeRegFlushKey(hKey);
            return default(uint);
        }
        static extern uint RegQueryValueEx(uint hKey, string name, IntPtr reserved, out uint type, byte[] data, ref uint size);
        static extern uint RegSetValueEx(uint hKey, string name, uint reserved, uint type, byte[] data, uint size);

        const uint REG_SZ = 1;
        const uint REG_DWORD = 4;

        /// <summary>
        /// Writes a DWORD value unless it already holds that value; true when it was written.
        /// </summary>
        public static bool RegUpdateValueEx(uint hKey, string name, uint value)
        {
            return RegUpdate(hKey, name, REG_DWORD, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes a string value unless it already holds that value; true when it was written.
        /// </summary>
        public static bool RegUpdateValueEx(uint hKey, string name, string value)
        {
            return RegUpdate(hKey, name, REG_SZ, System.Text.Encoding.Unicode.GetBytes((value ?? string.Empty) + "\0"));
        }

        static bool RegUpdate(uint hKey, string name, uint type, byte[] data)
        {
            byte[] old = new byte[data.Length];
            uint size = (uint)old.Length;
            uint oldType;
            if (RegQueryValueEx(hKey, name, IntPtr.Zero, out oldType, old, ref size) == 0 && oldType == type && size == data.Length)
            {
                bool same = true;
                for (int i = 0; i < data.Length && same; i++)
                    same = old[i] == data[i];
                if (same)
                    return false;
            }
            return RegSetValueEx(hKey, name, 0, type, data, (uint)data.Length) == 0;
        }

        #endregion

        #region Events

        static readonly Dictionary<IntPtr, EventWaitHandle> s_Events = new Dictionary<IntPtr, EventWaitHandle>();
        static int s_NextEvent;

        /// <summary>
        /// A named or unnamed event; the handle is valid for SetEvent, ResetEvent,
        /// WaitForMultipleObjects and CloseHandle of this class.
        /// </summary>
        public static IntPtr CreateEvent(IntPtr security, bool manualReset, bool initialState, string name)
        {
            EventWaitHandle ev = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
            lock (s_Events)
            {
                IntPtr handle = new IntPtr(0x4000 + ++s_NextEvent);
                s_Events[handle] = ev;
                return handle;
            }
        }

        static EventWaitHandle GetEvent(IntPtr handle)
        {
            lock (s_Events)
            {
                EventWaitHandle ev;
                return s_Events.TryGetValue(handle, out ev) ? ev : null;
            }
        }

        public static bool SetEvent(IntPtr handle)
        {
            EventWaitHandle ev = GetEvent(handle);
            return ev != null && ev.Set();
        }

        public static bool ResetEvent(IntPtr handle)
        {
            EventWaitHandle ev = GetEvent(handle);
            return ev != null && ev.Reset();
        }

        public const int WAIT_TIMEOUT = 0x102;
        public const int WAIT_FAILED = -1;
        public const uint INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// Returns the index of the signalled event (waitAll false), 0 when all are (waitAll true),
        /// WAIT_TIMEOUT or WAIT_FAILED.
        /// </summary>
        public static int WaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, uint milliseconds)
        {
            WaitHandle[] waits = new WaitHandle[count];
            for (int i = 0; i < count; i++)
            {
                waits[i] = GetEvent(handles[i]);
                if (waits[i] == null)
                    return WAIT_FAILED;
            }
            int timeout = milliseconds == INFINITE ? Timeout.Infinite : (int)Math.Min(milliseconds, int.MaxValue);
            if (waitAll)
                return WaitHandle.WaitAll(waits, timeout) ? 0 : WAIT_TIMEOUT;
            int index = WaitHandle.WaitAny(waits, timeout);
            return index == WaitHandle.WaitTimeout ? WAIT_TIMEOUT : index;
        }

        #endregion
    }
}
