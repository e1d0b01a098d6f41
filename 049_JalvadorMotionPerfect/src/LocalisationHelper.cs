using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Helper for enumerating available cultures
    /// </summary>
    public static class LocalisationHelper
    {
        /// <summary>
        /// The default culture to use
        /// </summary>
        public const string DefaultCulture = "en-GB";
        /// <summary>
        /// Holds the list of available cultures
        /// </summary>
        private static readonly List<CultureInfoEx> s_AvailableCultures;
        /// <summary>
        /// Holds the list of known cultures
        /// </summary>
        private static readonly List<CultureInfoEx> s_KnownCultures;

        // Original culture
        public static CultureInfo OriginalCulture { get; private set; }

        /// <summary>
        /// Static constructor - builds list of available cultures
        /// </summary>
        static LocalisationHelper()
        {
            // Initialise
            s_AvailableCultures = new List<CultureInfoEx>();
            // Only the default and the two Chinese entries are known; any other culture is built
            // from its satellite directory.
            s_KnownCultures = new List<CultureInfoEx>();

            // Save original culture
            OriginalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            
            // Populate known cultures
            CultureInfoEx ciex_default = new CultureInfoEx(DefaultCulture, DefaultCulture);
            // The same instance goes into both lists. An en-GB satellite folder resolves to this
            // object through GetKnownCulture, so the Contains check below does not add it twice.
            s_KnownCultures.Add(ciex_default);
            // The legacy "zh-CHS"/"zh-CHT" ids map to the specific zh-CN/zh-TW cultures. Their
            // parent neutral cultures are what a neutral satellite folder is matched against.
            s_KnownCultures.Add(new CultureInfoEx("zh-CHS", "zh-CN", StringTable.StrChineseSimplifiedNative, StringTable.StrChineseSimplifiedEnglish));
            s_KnownCultures.Add(new CultureInfoEx("zh-CHT", "zh-TW", StringTable.StrChineseTraditionalNative, StringTable.StrChineseTraditionalEnglish));

            // Default culture should always exist as it will have a resource stream because it was built into the application
            // assembly. Other cultures may have an empty resources collection if translations have not been provided...
            s_AvailableCultures.Add(ciex_default);

            // Use the location of the assembly to check for satellite assemblies
            Assembly curr_assembly = Assembly.GetAssembly(typeof(LocalisationHelper));
            string basepath = Path.GetDirectoryName(curr_assembly.Location);
            // Satellite file name derived from the main assembly, e.g. "App.exe" gives
            // "App.resources.dll".
            string assemblyFileName = Path.ChangeExtension(Path.GetFileName(curr_assembly.Location), "resources.dll");
            foreach (string dirname in Directory.GetDirectories(basepath))
            {
                // We must be able to make a valid culture from the directory name
                CultureInfo ci;
                // CultureInfo.GetCultureInfo throws CultureNotFoundException, an
                // ArgumentException, for folder names that are not cultures.
                try
                {
                    // Check that an assembly exists.
                    if (!File.Exists(Path.Combine(dirname, assemblyFileName)))
                    {
                        continue;
                    }
                    ci = CultureInfo.GetCultureInfo(Path.GetFileName(dirname));
                }
                catch (ArgumentException)
                {
                    // Not a valid culture
                    continue;
                }

                // Check that there is a satellite assembly for the directory
                try
                {
                    // The returned assembly is unused. Only the FileNotFoundException on a missing
                    // satellite matters.
                    curr_assembly.GetSatelliteAssembly(ci);

                    // Get the extended info
                    CultureInfoEx ciex = GetKnownCulture(ci);
                    // A neutral folder counts only when a known entry maps it. Unknown neutral
                    // cultures are skipped.
                    if (ciex == null && !ci.IsNeutralCulture)
                    {
                        // Unknown cultures are only added when they are specific cultures
                        ciex = new CultureInfoEx(ci);
                    }
                    // Add if successful
                    if (ciex != null && !s_AvailableCultures.Contains(ciex))
                    {
                        s_AvailableCultures.Add(ciex);
                    }
                }
                catch (FileNotFoundException)
                {
                    // No resources found
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns a known culture instance when given a culture info
        /// </summary>
        /// <param name="ci"></param>
        /// <returns></returns>
        private static CultureInfoEx GetKnownCulture(CultureInfo ci)
        {
            // Neutral cultures are matched against each entry's parent culture, specific ones
            // against the specific culture, both by LCID.
            bool wholeCulture = ci.IsNeutralCulture;
            int lcid = ci.LCID;
            if (!wholeCulture)
            {
                return s_KnownCultures.FirstOrDefault((ciex) => { return ciex.SpecificCultureInfo.LCID == lcid; });
            }
            else
            {
                return s_KnownCultures.FirstOrDefault((ciex) => { return ciex.NeutralCultureInfo.LCID == lcid; });
            }
        }
        
        /// <summary>
        /// Retrieves all available cultures
        /// </summary>
        public static IEnumerable<CultureInfoEx> AvailableCultures
        {
            get
            {
                // This is the live list: default first, then the order Directory.GetDirectories
                // returned.
                return s_AvailableCultures;
            }
        }

        /// <summary>
        /// Change the culture for the thread.
        /// </summary>
        /// <param name="cultureName">Culture name (only the name part, not the ID)</param>
        public static void SetCurrentCulture(string cultureName)
        {
            // Null or empty falls back to en-GB.
            if (string.IsNullOrEmpty(cultureName))
            {
                // Use the default culture
                cultureName = DefaultCulture;
            }
            // Try to set the culture.
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            if (!string.IsNullOrEmpty(cultureName))
            {
                // Case-insensitive match on Id, so "ZH-chs" finds the zh-CHS entry. An unmatched
                // name leaves the current thread culture in place.
                CultureInfoEx ciex = s_AvailableCultures.FirstOrDefault((ciex_) => { return cultureName.Equals(ciex_.Id, StringComparison.InvariantCultureIgnoreCase); });
                if (ciex != null)
                {
                    try
                    {
                        // The chained assignment makes the UI culture set below follow the culture
                        // chosen here.
                        System.Threading.Thread.CurrentThread.CurrentCulture = ci = ciex.SpecificCultureInfo;
                        CultureInfo.DefaultThreadCurrentCulture = ci;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Set the culture - ui culture MUST match otherwise we revert back to the default language
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            // Threads created after this call also pick up the culture.
            CultureInfo.DefaultThreadCurrentUICulture = ci;

            // Set the language for dependency properties that require it (e.g. XmlLanguage)
            XmlLanguage lang = XmlLanguage.GetLanguage(ci.IetfLanguageTag);
            // Changes the default Language of every FrameworkElement, so WPF bindings format with
            // this culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(lang));
        }
        /// <summary>
        /// Extended culture info which can be sorted / grouped by display name for best language
        /// </summary>
        public class CultureInfoEx
        {
            /// <summary>
            /// Simplified culture info
            /// </summary>
            public CultureInfo NeutralCultureInfo { get; private set; }
            /// <summary>
            /// Specific culture info
            /// </summary>
            public CultureInfo SpecificCultureInfo { get; private set; }
            /// <summary>
            /// Culture ID
            /// </summary>
            public string Id { get; private set; }
            // localised name
            private string _displayName;
            /// <summary>
            /// Display name
            /// </summary>
            public string DisplayName
            {
                get
                {
                    // Null or whitespace means no name was supplied, so it is derived once from
                    // the native name, title-cased with the neutral culture's rules.
                    if (string.IsNullOrWhiteSpace(_displayName))
                    {
                        _displayName = NeutralCultureInfo.TextInfo.ToTitleCase(NeutralCultureInfo.NativeName);
                    }
                    return _displayName;
                }
            }

            // English name 
            private string _englishName;
            /// <summary>
            /// English name
            /// </summary>
            public string EnglishName
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_englishName))
                    {
                        _englishName = NeutralCultureInfo.EnglishName;
                    }
                    return _englishName;
                }
            }
           
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="id">The culture ID</param>
            /// <param name="cultureName">The specific culture name</param>
            /// <param name="displayName">Optional display name</param>
            /// <param name="englishName">Optional English name</param>
            public CultureInfoEx(string id, string cultureName, string displayName = null, string englishName = null){
                Id = id;
                SpecificCultureInfo = CultureInfo.GetCultureInfo(cultureName);
                // The parent of a specific culture is its neutral one, e.g. zh-CN gives zh-Hans.
                NeutralCultureInfo = SpecificCultureInfo.Parent;
                _displayName = displayName;
                _englishName = englishName;
            }
            /// <summary>
            /// Names are left null here, so DisplayName and EnglishName derive them on first read.
            /// </summary>
            public CultureInfoEx(CultureInfo ci)
            {
                // Set culture
                Id = ci.Name;
                SpecificCultureInfo = ci;
                NeutralCultureInfo = ci.Parent;
            }
         }
    }

}
