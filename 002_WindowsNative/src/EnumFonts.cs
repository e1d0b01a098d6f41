using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Lists the fonts of a device context through EnumFontFamiliesEx.
    /// </summary>
    public static class EnumFonts
    {
        public enum FontCharSet : byte
        {
            DEFAULT = 1,
        }

        [Flags]
        public enum FontPitchAndFamily : byte
        {
            DEFAULT_PITCH = 0,
            FIXED_PITCH = 1,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public FontCharSet lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public FontPitchAndFamily lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string FaceName;
        }

        private delegate int EnumFontExDelegate(IntPtr lpelfe, IntPtr lpntme, int FontType, IntPtr lParam);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int EnumFontFamiliesEx(IntPtr hdc, [In] LOGFONT lpLogfont, EnumFontExDelegate lpEnumFontFamExProc, IntPtr lParam, uint dwFlags);

        /// <summary>
        /// Every font face (one entry per face and script) matching the face name (empty for
        /// all), the character set and the pitch. The pitch is a request, not a filter.
        /// </summary>
        public static IEnumerable<LOGFONT> Enumerate(IntPtr hdc, string faceName, FontCharSet charSet, FontPitchAndFamily pitchAndFamily)
        {
            var fonts = new List<LOGFONT>();
            var request = new LOGFONT { FaceName = faceName ?? string.Empty, lfCharSet = charSet, lfPitchAndFamily = pitchAndFamily };
            // The LOGFONT is at the start of the ENUMLOGFONTEX the callback receives.
            EnumFontExDelegate callback = (lpelfe, lpntme, fontType, lParam) =>
            {
                fonts.Add((LOGFONT)Marshal.PtrToStructure(lpelfe, typeof(LOGFONT)));
                return 1;
            };
            EnumFontFamiliesEx(hdc, request, callback, IntPtr.Zero, 0);
            GC.KeepAlive(callback);
            return fonts;
        }
    }
}
