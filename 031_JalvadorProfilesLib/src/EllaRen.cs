/*
 * Exposes fixed version, build and splash-screen values as compile-time constants; the class has
 * no behavior.
 */
namespace Jalvador.ProfilesLib
{
    public static class EllaRen
    {
        /// <summary>
        /// Must agree with Major and Minor below, because nothing derives one from the other.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";

        public const int Major = 5;

        public const int Minor = 6;

        // Release
        public const int Build = 1;

        // Revision: this is the build number
        public const int Revision = 32086;

        // Is official build
        public const bool IsOfficial = true;

        public const string BuildType = "MajorRelease";

        public const int BuildYear = 2025;

        public const int BuildMonth = 9;

        public const int BuildDay = 11;

        public const int BuildHour = 12;

        public const int BuildMinute = 59;

        /// <summary>
        /// Seconds since the Unix epoch in UTC, typed long so the count is not bound by the Int32
        /// limit.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591942;

        #region SplashScreen

        /// <summary>
        /// Repeats Major, Minor and Build as text, and SplashBuild repeats Revision, so these must
        /// be updated together.
        /// </summary>
        public const string SplashVersion = "5.6.1";

        public const string SplashBuild = "Build 32086";

        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n" +
            "\nAction sub-programs for all IEC languages\n" +
            "\nGlobal data types and global variables for IEC\n" +
            "\nST 'execute' block in LD";

        public const string SplashLink = "vendor-site.example";

        #endregion

        public const string DevBuildWarning = "";
    }
}
