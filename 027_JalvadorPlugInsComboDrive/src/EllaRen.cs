namespace Jalvador.PlugIns.ComboDrive
{
    /// <summary>
    /// strcutre and constants of the version
    /// </summary>
    public static class EllaRen
    {
        /// <summary>Major.Minor Version of MotionPerfect</summary>
        public const string MPMajorDotMinor = "5.6";
        
        /// <summary>
        /// The version number of MotionPerfect reported commonly as
        /// MotionPerfect Rev 5.6.0 Build 31552 and found in registry key "Build"
        /// intended for comparison refers to Revision
        /// </summary>
        public const int Major = 5;
        /// <summary>
        /// Must agree with MPMajorDotMinor and SplashVersion.
        /// </summary>
        public const int Minor = 6;
        public const int Build = 1;
        /// <summary>
        /// Revision is the number meant for comparison and must match the build in SplashBuild,
        /// 32393.
        /// </summary>
        public const int Revision = 32393;

        /// <summary>Should never be false for a release version of the assembly</summary>
        public const bool IsOfficial = true;

        /// <summary>the type of build (hidden typically)</summary>
        public const string BuildType = "MajorRelease";
        
        /// <summary>The year of the Build</summary>
        public const int BuildYear = 2025;

        /// <summary>The month of the Build</summary>
        public const int BuildMonth = 9;

        /// <summary>The day of the Build </summary>
        public const int BuildDay = 11;

        /// <summary>The hour of the Build </summary>
        public const int BuildHour = 12;

        /// <summary>The minute of the Build </summary>
        public const int BuildMinute = 59;
        
        /// <summary>
        /// Equivalent number of seconds since epoch (January 1 1970) in the UTC time zone.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591972;

        /// <summary>
        /// items for the splash screen of the alpha version only
        /// </summary>
        public const string SplashVersion = "5.6.1";

        /// <summary>
        /// Keep this in step with Revision.
        /// </summary>
        public const string SplashBuild = "Build 32393";

        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";

        public const string SplashLink = "product-site.example";

        public const string DevBuildWarning = @"";
    }
}
