/*
 * Holds the library's version, build and splash-screen details as compile-time constants, so they
 * are built into any assembly that reads them. The numeric parts and the dotted strings are
 * separate constants, so a version change has to be made in each of them by hand.
 */
namespace Jalvador.CustomControlsLib {
    public static class EllaRen {
        // Current version
        public const string MPMajorDotMinor = "5.6";
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 601;

        // Official and build information
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 09;
        public const int BuildDay = 11;
        public const int BuildHour = 01;
        public const int BuildMinute = 01;
        public const long BuildSecondsSince1970UTC = 1757592076;

        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 601";
        /// <summary>
        /// A blank line separates each feature from the next. The whole concatenation is still a
        /// constant because every part is a literal.
        /// </summary>
        public const string SplashFeatures = "Advanced LD editor" + "\n\n" +
                                             "Unicode support in IEC programming" + "\n\n" +
                                             "Action sub-programs for all IEC languages" + "\n\n" +
                                             "Global data types and global variables for IEC" + "\n\n" +
                                             "ST 'execute' block in LD";
        public const string SplashLink = "vendor.example";

        public const string DevBuildWarning = "";
    }
}
