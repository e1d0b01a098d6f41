// Stand-in for the drawing settings of the IEC engine's native editors (the GDI entry points:
// fonts, colours, zoom and display properties by identifier), which this build cannot have. It
// keeps the fonts and colours it is set and answers from them; a colour never set reads as black, a size as 0.
using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class GDI
    {
        private static readonly object s_sync = new object();
        private static readonly Dictionary<uint, int> s_colors = new Dictionary<uint, int>();
        private static readonly Dictionary<uint, string> s_fontNames = new Dictionary<uint, string>();
        private static readonly Dictionary<uint, int> s_fontSizes = new Dictionary<uint, int>();
        private static readonly Dictionary<uint, int> s_fontZooms = new Dictionary<uint, int>();

        /// <summary>
        /// The drawing style of the editors, and of the free-form ladder editor: only the native
        /// editors draw with it, and nothing here reads it back.
        /// </summary>
        public static void SetStyle(int style)
        {
        }

        public static void SetFFLDStyle(int style)
        {
        }

        /// <summary>
        /// A colour as a Win32 COLORREF (0x00BBGGRR).
        /// </summary>
        public static void SetColor(uint id, int color)
        {
            lock (s_sync)
                s_colors[id] = color;
        }

        public static int GetColor(uint id)
        {
            lock (s_sync)
            {
                int color;
                return s_colors.TryGetValue(id, out color) ? color : 0;
            }
        }

        public static void SetFontName(uint id, string name)
        {
            lock (s_sync)
                s_fontNames[id] = name;
        }

        public static IntPtr GetFontName(uint id)
        {
            lock (s_sync)
            {
                string name;
                return DBSrv.ToBuffer(s_fontNames.TryGetValue(id, out name) ? name : string.Empty);
            }
        }

        public static void SetFontSize(uint id, int size)
        {
            lock (s_sync)
                s_fontSizes[id] = size;
        }

        public static int GetFontSize(uint id)
        {
            lock (s_sync)
            {
                int size;
                return s_fontSizes.TryGetValue(id, out size) ? size : 0;
            }
        }

        public static void SetFontZoom(uint id, int zoom)
        {
            lock (s_sync)
                s_fontZooms[id] = zoom;
        }

        /// <summary>
        /// A display property of the native editors; nothing here reads it back.
        /// </summary>
        public static void SetPropValue(uint id, uint value)
        {
        }
    }
}
