/*
 * Lists installed fonts by enumerating face names through a native device-context helper and
 * matching them against WPF's system font families by their Source name. One set holds every face,
 * and another holds only those whose pitch flags include fixed pitch. The lookup helpers pick a
 * font family from either set, falling back to the localized default fixed pitch name and then to
 * the first family found. Enumeration failures are logged as warnings and give an empty sequence.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using _tr=Jalvador.SharedLibrary.Properties.Localizable;
using Jalvador.SharedLibrary;

using Windows.Native;

namespace Jalvador.SharedLibrary
{
    public static class EnumSystemFonts
    {
        /// <summary>
        /// Keeps only the WPF families whose Source matches one of the enumerated face names
        /// exactly, because List.Contains compares case-sensitively.
        /// </summary>
        public static IEnumerable<FontFamily> AllFonts => Fonts.SystemFontFamilies.Where(ff => AllFontNames.Contains(ff.Source));

        public static IEnumerable<string> AllFontNames
        {
            get
            {
                try
                {
                    using (var dch = new DCHelper(IntPtr.Zero, false))
                    {
                        string []names = EnumFonts.Enumerate(dch.Handle, string.Empty, EnumFonts.FontCharSet.DEFAULT, EnumFonts.FontPitchAndFamily.DEFAULT_PITCH).Select(lf => lf.FaceName).ToArray();

                        //remove duplicates
                        var faceNames = new List<string>();
                        var prevName = String.Empty;
                        // A name is dropped only when it equals, ignoring case, the name just
                        // before it, so repeats are removed where the enumeration returns them
                        // side by side.
                        foreach (var name in names)
                        {
                            if (string.Compare(name, prevName, true) == 0)
                                continue;
                            prevName = name;
                            faceNames.Add(prevName);
                        }

                        return faceNames;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<FontFamily> FixedPitchFonts
        {
            get
            {
                try
                {
                    using (var dch = new DCHelper(IntPtr.Zero, false))
                    {
                        // The request asks for fixed pitch faces, and the Where keeps only records
                        // whose pitch-and-family flags have the fixed pitch bit set.
                        string[] names = EnumFonts.Enumerate(dch.Handle, string.Empty, EnumFonts.FontCharSet.DEFAULT, EnumFonts.FontPitchAndFamily.FIXED_PITCH)
                            .Where(lf => (lf.lfPitchAndFamily & EnumFonts.FontPitchAndFamily.FIXED_PITCH) != 0)
                            .Select(lf => lf.FaceName).ToArray();

                        //remove duplicates
                        var faceNames = new List<string>();
                        var prevName = String.Empty;
                        foreach (var name in names)
                        {
                            if (string.Compare(name, prevName, true) == 0)
                                continue;
                            prevName = name;
                            faceNames.Add(prevName);
                        }

                        // The returned query is lazy but reads only the faceNames list, so it
                        // stays usable after the device-context helper is disposed.
                        return Fonts.SystemFontFamilies.Where(ff => faceNames.Contains(ff.Source));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
                return Enumerable.Empty<FontFamily>();
            }
        }


        public static string[] KnownFixedPitchFonts = {
            "Consolas", "Courier New", "Lucida Console", "MS Gothic", "SimSun-ExtB", "Libration Mono", "DejaVu Sans Mono", "Source Code Pro"
        };

        /// <summary>
        /// Gets new value if new fontFamily name is found in font list, otherwise, for a known fixed pitch font name,
        /// the new value if it is an installed fixed pitch font or else the first installed fixed pitch font.
        /// </summary>
        /// <returns>new value, a fixed pitch font or null</returns>
        public static object FontFamilyOrDefault(string newFontName, object newValue)
        {
            //check is it valid font existing in system otherwise assign default value
            if (AllFontNames.FirstOrDefault((f) => string.Compare(f, newFontName, true) == 0) != null)
                return newValue;
            else if (KnownFixedPitchFonts.FirstOrDefault((_f) => string.Compare(_f, newFontName, true) == 0) != null)
            {
                // Example: newFontName "Consolas" is not installed but is in the known list, so
                // newValue is kept when an installed fixed pitch family has a Source equal to
                // newValue.ToString(). Otherwise the first installed fixed pitch family is
                // returned, or null when there is none. A name in neither list gives null.
                var fonts = EnumSystemFonts.FixedPitchFonts;
                if (fonts.FirstOrDefault(f => f.Source == newValue.ToString()) != null)
                    return newValue;
                return fonts.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Picks from all fonts or only fixed pitch fonts, depending on the AllowNonFixedPitchFonts
        /// setting. It tries the requested name first, then DefaultFixedPitchFontFamilyName, both
        /// compared ignoring case in the current culture, and then the first family of the set; an
        /// empty set yields null.
        /// </summary>
        public static FontFamily FixedPitchFontFamilyByNameOrDefault(string fontFamilyName)
        {
            var fontFamilies = Properties.EditorSettings.Default.AllowNonFixedPitchFonts ? AllFonts : FixedPitchFonts;
            if (!string.IsNullOrEmpty(fontFamilyName))
            {
                FontFamily result = fontFamilies.FirstOrDefault(f => String.Equals(f.Source, fontFamilyName, StringComparison.CurrentCultureIgnoreCase));
                if (result != null)
                    return result;
            }

            FontFamily defaut = fontFamilies.FirstOrDefault(f => String.Equals(f.Source, DefaultFixedPitchFontFamilyName, StringComparison.CurrentCultureIgnoreCase));
            if (defaut != null)
                return defaut;

            return fontFamilies.FirstOrDefault();
        }

        public static string DefaultFixedPitchFontFamilyName
        {
            get
            {
                return _tr.DefaultFixedPitchFontFamilyName;
            }
        }
    }
}
