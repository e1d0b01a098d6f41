/*
 * Holds fixed version and build constants for the plugin, along with text strings for a splash
 * display. The static class has no behavior, so callers only read these values.
 */
using System;

namespace Jalvador.PlugIns.Slices
{
    public static class EllaRen
    {
        // Update this version manually whenever shipping a new plugin version for newer host releases
        public const string MPMajorDotMinor = "5.6";

        /// <summary>
        /// Major, Minor and Build are the same three numbers that SplashVersion spells out, and
        /// Revision is the number SplashBuild repeats. Each is a separate literal, so changing one
        /// does not change the others.
        /// </summary>
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 32285;

        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        public const long BuildSecondsSince1970UTC = 1757591947L;

        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 32285";
        /// <summary>
        /// Each feature entry ends with a double newline, which separates entries by a blank line.
        /// The last entry has none, so nothing trails it.
        /// </summary>
        public const string SplashFeatures = "Advanced LD editor\n\n" +
                                             "Unicode support in IEC programming\n\n" +
                                             "Action sub-programs for all IEC languages\n\n" +
                                             "Global data types and global variables for IEC\n\n" +
                                             "ST 'execute' block in LD";

        public const string SplashLink = "vendor-site.example";
        public const string DevBuildWarning = "";
    }
}
