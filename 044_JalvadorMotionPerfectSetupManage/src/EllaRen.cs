namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
    /// <summary>Holds version information for this release. This is the only place a human is expected to edit version information!</summary>
    static public class EllaRen
    {
        /// <summary>
        /// The true version number that appears on the release title
        /// </summary>
        public const string TitleVersion = MPMajorDotMinor + ".1 (32404)";

        // SERIOUSLY: Don't change this unless you KNOW what you are doing!!!!
        public const string AppLocalSubFolder = "BellaDex\\MotionPerfectV" + MPMajorDotMinor;

        /// <summary>
        /// Feeds TitleVersion and AppLocalSubFolder, so changing it also moves the local settings
        /// subfolder; "5.6" gives "5.6.1 (32404)" and a folder ending "MotionPerfectV5.6".
        /// </summary>
        public const string MPMajorDotMinor = "5.6";      // Two part version number for registration and the splash screens
        /// <summary>
        /// Kept by hand to match MPMajorDotMinor.
        /// </summary>
        public const int    Major = 5;          // Major version of product.
        public const int    Minor = 6;          // latest minor version of product.

        /// <summary>
        /// Build and Revision also appear as plain text in TitleVersion, SplashVersion and
        /// SplashBuild, so change all of them together.
        /// </summary>
        public const int Build = 1;     // Service Pack release number.
        public const int Revision = 32404;

        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        public const long BuildSecondsSince1970UTC = 1757591971;
        /// <summary>
        /// Spells out "5.6" instead of using MPMajorDotMinor, so it does not follow that constant.
        /// </summary>
        public const string SplashVersion	= "5.6" + ".1";		// e.g. "5.00a"
        public const string SplashBuild	    = "Build 32404";		// e.g. "Build 4320"
        public const string SplashFeatures  =
"Advanced LD editor\n" +
"\n" +
"Unicode support in IEC programming\n" +
"\n" +
"Action sub-programs for all IEC languages\n" +
"\n" +
"Global data types and global variables for IEC\n" +
"\n" +
"ST 'execute' block in LD";	    // for latest features
        public const string SplashLink      = "vendor-site.example";

        /// <summary>Always summarise the changes since the last custom version.</summary>
        public const string DevBuildWarning = "";
    }
}
