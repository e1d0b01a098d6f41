/*
 * Caches GDI+ Font objects by size, face name and style so repeated requests reuse one instance,
 * holding each only through a weak reference. Font files loaded from folders by InstallFonts go
 * into a private collection, and CreateFont looks there before falling back to a family name that
 * MapFontFamily may swap for a generic platform family. The static constructor sets the DPI used
 * by the point/pixel conversions, builds the substitution map and gets a reflection getter for a
 * Font's native handle, which GetFont uses to spot unusable cached fonts. Clear drops every entry
 * not flagged to survive it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace Jalvador.HMI.Support
{
    public static class FontCache
    {
        private const int POINTS_PER_INCH = 72;
        /// <summary>
        /// Holds fonts added by InstallFonts; CreateFont searches its families before asking the
        /// system by name.
        /// </summary>
        private static PrivateFontCollection s_privateFontCollection = new PrivateFontCollection();
        /// <summary>
        /// Upper-cased names of private and system families, filled only by InstallFonts; until
        /// then MapFontFamily finds nothing installed and never substitutes.
        /// </summary>
        private static List<string> s_installedFontFamilies = new List<string>();
        /// <summary>
        /// Starts at 72 so the conversions are identity, but the static constructor overwrites it
        /// with the screen DPI before any other member can be used.
        /// </summary>
        public static float VerticalDpi = POINTS_PER_INCH;

        private static MethodInfo _NativeFont_Access;

        public static readonly bool NeedFontReference = false;

        internal static System.Drawing.Text.FontCollection UniplayFontCollection
        {
            get
            {
                return s_privateFontCollection;
            }
        }

        /// <summary>
        /// Weak reference plus a flag that Clear reads to decide whether the entry survives.
        /// </summary>
        private class FontReference : WeakReference, IDisposable
        {
            public bool fixFontReference;

            public FontReference(object o, bool fixFontReference) : base(o) { this.fixFontReference = fixFontReference; }
            ~FontReference() { Dispose(); }
            public void Dispose()
            {
                if (Target != null)
                {
                    Target = null;
                }
            }
        }

        private class CachedFont
        {
            public string FaceName;
            public FontStyle Style;
            public FontReference _fontRef;
            public static FontReference CreateFontReference(Font font, bool fixFontReference)
            {
                return new FontReference(font, fixFontReference);
            }

            public CachedFont(string faceName, FontStyle style, Font font, bool fixFontReference)
            {
                FaceName = faceName;
                Style = style;
                _fontRef = CreateFontReference(font, fixFontReference);
            }
        }

        /// <summary>
        /// Keyed by the exact float size, so 12f and 12.0001f get separate lists; each list is
        /// searched linearly by face and style.
        /// </summary>
        private static Dictionary<float, List<CachedFont>> s_FontsCache = new Dictionary<float, List<CachedFont>>(16);

        static FontCache()
        {
            // GetDC with a zero window handle gives the screen DC; it is released right after the
            // Graphics is disposed.
            IntPtr dc = Win32.GetDC(IntPtr.Zero);
            using (Graphics graphics = Graphics.FromHdc(dc))
            {
                VerticalDpi = graphics.DpiX;
            }
            Win32.ReleaseDC(IntPtr.Zero, dc);

            // The map must exist before any font is created, since CreateFont may call
            // MapFontFamily.
            InitFontFamilyMap();

            // Get access to the NativeFont Property
            // The property is NativeFont in the .NET Framework and NativeObject in Mono.
            PropertyInfo pi = typeof(Font).GetProperty(@"NativeFont", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? typeof(Font).GetProperty(@"NativeObject", BindingFlags.Instance | BindingFlags.NonPublic);
            _NativeFont_Access = pi.GetGetMethod(true);
        }

        public delegate void LogMessageHandler(string msg);

        /// <summary>
        /// Folders that do not exist are skipped silently; a file that fails to load is logged and
        /// skipped, so one bad file does not stop the rest.
        /// </summary>
        public static void InstallFonts(string[] fontFolders, LogMessageHandler logger)
        {
            int count = 0;
            foreach (string folder in fontFolders)
            {
                if (Directory.Exists(folder))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(folder);
                    FileInfo[] fileInfos = dirInfo.GetFiles();

                    foreach (FileInfo file in fileInfos)
                    {
                        try
                        {
                            s_privateFontCollection.AddFontFile(file.FullName);
                            ++count;
                            if (logger != null) logger(string.Format("Installed: {0}", file.FullName));
                        }
                        catch (Exception ex)
                        {
                            if (logger != null) logger(string.Format("Font load failed: {0}, error: {1}", file.FullName, ex.Message));
                        }
                    }
                }
            }

            // Family names are upper-cased here so MapFontFamily can test membership by
            // upper-casing its input.
            foreach (FontFamily family in s_privateFontCollection.Families)
            {
                s_installedFontFamilies.Add(family.Name.ToUpper());
            }

            // Add installed fonts (normally we should not need this, but installing fonts is not working well)
            InstalledFontCollection collection = new InstalledFontCollection();
            foreach (FontFamily family in collection.Families)
            {
                s_installedFontFamilies.Add(family.Name.ToUpper());
            }
        }

        /// <summary>
        /// A hit needs the same size key, a case-insensitive face match and an equal style; on a
        /// hit the entry keeps the surviveClear flag it was first created with.
        /// </summary>
        public static Font GetFont(string faceName, float sizeInPoints, FontStyle style, bool surviveClear)
        {
            List<CachedFont> cachedFonts = null;
            Font font = null;

            if (s_FontsCache.ContainsKey(sizeInPoints))
            {
                cachedFonts = s_FontsCache[sizeInPoints];
                foreach (CachedFont fontCache in cachedFonts)
                {
                    if (string.Compare(fontCache.FaceName, faceName, StringComparison.OrdinalIgnoreCase) == 0 && fontCache.Style == style)
                    {
                        // The target may have been collected, or cleared by Dispose, so liveness
                        // is checked before the cast.
                        if (fontCache._fontRef.IsAlive)
                        {
                            font = fontCache._fontRef.Target as Font;
                            if (font != null)
                            {
                                IntPtr nativeFont = (IntPtr)_NativeFont_Access.Invoke(font, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null);
                                // A cached font whose native handle reads as zero is treated as
                                // unusable and recreated.
                                if (nativeFont == IntPtr.Zero)
                                {
                                    font = null;
                                }
                            }
                        }

                        if (font == null)
                        {
                            // The same entry is reused for the new font, so the list never holds
                            // two entries for one face and style.
                            fontCache._fontRef.Target = null;
                            fontCache._fontRef.Target = font = CreateFont(faceName, sizeInPoints, style);
                        }
                        return font;
                    }
                }
            }

            // Reached on a miss; cachedFonts is still null only when this size had no list yet.
            if (cachedFonts == null)
            {
                cachedFonts = new List<CachedFont>(4);
                s_FontsCache[sizeInPoints] = cachedFonts;
            }

            font = CreateFont(faceName, sizeInPoints, style);
            CachedFont cachedFont = new CachedFont(faceName, style, font, surviveClear);
            cachedFonts.Add(cachedFont);

            return font;
        }

        public static float GetFontPixelSize(Font font)
        {
            // Returns Size unchanged; fonts from CreateFont are built with GraphicsUnit.Pixel, so
            // that value is already in pixels.
            float pixelSize = font.Size;

            return pixelSize;
        }

        public static float PointsToPixels(float points)
        {
            // At 96 DPI, 12 points gives 12 * 96 / 72 = 16 pixels.
            return points * VerticalDpi / POINTS_PER_INCH;
        }

        public static float PixelsToPoints(float pixels)
        {
            // Inverse of PointsToPixels: at 96 DPI, 16 pixels gives 16 * 72 / 96 = 12 points.
            return pixels * POINTS_PER_INCH / VerticalDpi;
        }

        public static void Clear()
        { 
            // Keys are copied first because removing from the dictionary while enumerating its
            // Keys would throw.
            float[] keys = new float[s_FontsCache.Keys.Count];
            s_FontsCache.Keys.CopyTo(keys, 0);
            foreach (float ptSize in keys)
            {
                float key = (float)ptSize;
                List<CachedFont> cachedFonts = s_FontsCache[key];
                cachedFonts.RemoveAll(delegate(CachedFont item)
                {
                    return !item._fontRef.fixFontReference;
                });
                    
                // Empty lists are dropped so the next GetFont for that size builds a fresh list.
                if (cachedFonts.Count == 0)
                {
                    s_FontsCache.Remove(key);
                }
            }
 
            // Resetting the field makes the next access call GetFont again; that entry was created
            // with surviveClear true, so it returns the same font if still alive.
            s_DefaultButtonFont = null;
        }

        private static Dictionary<string, string> s_mapFontFamilies;

        private static System.Drawing.Font s_DefaultButtonFont;
        
        public static System.Drawing.Font DefaultButtonFont
        {
             get
            {
                if (s_DefaultButtonFont == null)
                {
                    s_DefaultButtonFont = GetFont(FontFamily.GenericSansSerif.Name, 20.0f, FontStyle.Regular, true);
                }
                return s_DefaultButtonFont;
            }
        }

        #region Font Family Maping Functions
        private static void InitFontFamilyMap()
        {
            s_mapFontFamilies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each generic name falls back to a fixed family name when the platform gives no
            // generic family.
            string sansSerif = FontFamily.GenericSansSerif != null ? FontFamily.GenericSansSerif.Name : "Tahoma";
            s_mapFontFamilies["DejaVu Sans"] = sansSerif;
            s_mapFontFamilies["Bitstream Vera Sans"] = sansSerif;

            string serif = FontFamily.GenericSerif != null ? FontFamily.GenericSerif.Name : "Times New Roman";
            s_mapFontFamilies["DejaVu Serif"] = serif;
            s_mapFontFamilies["Bitstream Vera Serif"] = serif;

            string monospace = FontFamily.GenericMonospace != null ? FontFamily.GenericMonospace.Name : "Courier New";
            s_mapFontFamilies["DejaVu Sans Mono"] = monospace;
            s_mapFontFamilies["Bitstream Vera Sans Mono"] = monospace;
        }

        private static string MapFontFamily(string faceName)
        {
            string platformName;
            // Substitutes only when the requested face is not installed, the map has a replacement
            // and that replacement is installed; for example a missing "DejaVu Sans" becomes the
            // generic sans-serif name if that family is installed, otherwise the name is returned
            // as given.
            if (!s_installedFontFamilies.Contains(faceName.ToUpper()) && s_mapFontFamilies.TryGetValue(faceName, out platformName) && s_installedFontFamilies.Contains(platformName.ToUpper()))
            {
                return platformName;
            }
            else
            {
                return faceName;
            }
        }
        #endregion

        /// <summary>
        /// The size is passed with GraphicsUnit.Pixel, so it is taken as pixels whatever the
        /// caller's unit; a private family with a matching name wins over any system family.
        /// </summary>
        private static Font CreateFont(string faceName, float sizeInPixels, FontStyle style)
        {
            foreach (FontFamily fontFamily in s_privateFontCollection.Families)
            {
                if (string.Compare(fontFamily.Name, faceName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return new Font(fontFamily, sizeInPixels, style, GraphicsUnit.Pixel);
                }
            }

            return new Font(MapFontFamily(faceName), sizeInPixels, style, GraphicsUnit.Pixel);
        }
    }
}
