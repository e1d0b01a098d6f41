/*
 * Holds version and build information as C# constants, which are copied into any assembly that
 * uses them at compile time, so changing a value here takes effect elsewhere only after those
 * assemblies are rebuilt.
 */
namespace Jalvador.PlugIns.TagFileSupport
{
    public static class EllaRen
    {
        /// <summary>
        /// Typed by hand rather than built from Major and Minor, so 5 and 6 must be kept in step
        /// with "5.6".
        /// </summary>
        public const string MPMajorDotMinor = "5.6";
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 610;
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 1;
        public const int BuildMinute = 0;
        public const long BuildSecondsSince1970UTC = 1757592002;
        /// <summary>
        /// Repeats Major.Minor.Build as 5.6.1, and SplashBuild repeats Revision 610, so a version
        /// change must edit these strings too.
        /// </summary>
        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 610";
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink = "product-vendor.example";
        public const string DevBuildWarning = "";
    }
}
