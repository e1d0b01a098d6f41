/*
 * Compile-time build constants: version numbers, build time parts, release flags and splash-screen
 * text.
 */
namespace Jalvador.PlugIns.TableViewer
{
    public static class EllaRen
    {
        /// <summary>
        /// A literal and not built from Major and Minor, so it must be edited together with them.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 595;
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 1;
        public const int BuildMinute = 0;
        /// <summary>
        /// Seconds since the Unix epoch in UTC, a single value for the same build moment as the
        /// separate year to minute fields.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757592002L;
        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 595";
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink = "vendor.example";
        public const string DevBuildWarning = "";
    }
}
