namespace Jalvador.RemoteDeviceLib
{
    /// <summary>
    /// Version data for this release as compile-time constants; being const, values are copied into
    /// referencing assemblies at their build, so those assemblies need rebuilding after a change
    /// here.
    /// </summary>
    public static class EllaRen
    {
        // Major.Minor version.
        public const string MPMajorDotMinor = "5.6";

        // Full version components.
        public const int Major = 5;
        public const int Minor = 6;
        /// <summary>
        /// Revision matches the number in SplashBuild; change both together.
        /// </summary>
        public const int Build = 1;
        public const int Revision = 32285;

        public const bool IsOfficial = true;

        public const string BuildType = "MajorRelease";

        // Compile-time build timestamp components.
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        public const long BuildSecondsSince1970UTC = 1757591983L;

        // Splash screen branding.
        public const string SplashVersion = "5.6.1";

        // Platform build number + feature string shown on the splash screen.
        public const string SplashBuild = "Build 32285";
        /// <summary>
        /// Each feature is separated by a blank line, two newline characters.
        /// </summary>
        public const string SplashFeatures =
            "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink = "vendor.example";

        // Pre-release / dev-build warning text; empty for official releases.
        public const string DevBuildWarning =
            "";
    }
}
