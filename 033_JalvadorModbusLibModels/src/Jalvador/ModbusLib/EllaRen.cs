/*
 * Compile-time constants describing the library's build: version numbers, build type, build
 * timestamp parts and text for a splash screen.
 */
namespace Jalvador.ModbusLib
{
    public static class EllaRen
    {
        /// <summary>
        /// Same major and minor as the Major and Minor constants, as text.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";

        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;

        public const int Revision = 31946;

        public const bool IsOfficial = true;

        public const string BuildType = "MajorRelease";

        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;

        /// <summary>
        /// Build moment as seconds since 1970 UTC, alongside the separate calendar fields.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591983L;

        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 31946";
        /// <summary>
        /// Feature lines separated by blank lines written with \n.
        /// </summary>
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink = "vendor.example";

        public const string DevBuildWarning = "";
    }
}
