/*
 * Compile-time constants for the build's version numbers, release kind, build timestamp and
 * splash-screen text. Being const, these values are copied into any assembly that references them,
 * so a change only takes effect there once that assembly is rebuilt.
 */
using System.Windows;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class EllaRen
    {
        /// <summary>
        /// Nothing derives this string from Major and Minor, so it must be edited together with
        /// them.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";

        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 32381;

        public const bool IsOfficial = true;

        public const string BuildType = "MajorRelease";

        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 1;
        public const int BuildMinute = 0;

        // Seconds since 1970 in UTC
        public const long BuildSecondsSince1970UTC = 1757592005;

        /// <summary>
        /// Holds Major.Minor.Build written out by hand, just as SplashBuild repeats Revision.
        /// </summary>
        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 32381";
        /// <summary>
        /// A blank line separates each feature because the entries are joined with two newlines.
        /// </summary>
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink = "belladex.com";

        public const string DevBuildWarning = "";
    }
}
