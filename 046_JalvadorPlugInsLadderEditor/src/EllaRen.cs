namespace Jalvador.PlugIns.LadderEditor
{
    /// <summary>
    /// Defines version information that is generated at build time.
    /// </summary>
    public static class EllaRen
    {
        /// <summary>
        /// Major and Minor combined as text; must match Major and Minor below.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";
        public const int Major = 5;
        public const int Minor = 6;
        /// <summary>
        /// SplashVersion is Major.Minor.Build and SplashBuild names Revision; edit these together.
        /// </summary>
        public const int Build = 1;
        public const int Revision = 599;
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";

        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 58;
        /// <summary>
        /// Unix time of the build, kept alongside the broken-down date fields above.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591923L;

        /// <summary>
        /// One splash title line only please, the splash window is too small to accommodate everything in splash title if we added branch info.
        /// </summary>
        public const string SplashVersion = "5.6.1";

        /// <summary>
        /// One splash title line only please, the splash window is too small to accommodate everything in splash title if we added branch info.
        /// </summary>
        public const string SplashBuild = "Build 599";

        /// <summary>
        /// A blank line separates each feature: every item after the first begins with two
        /// newlines, while the first is followed by one newline plus the next item's own newline.
        /// </summary>
        public const string SplashFeatures =
              "Advanced LD editor\n"
            + "\nUnicode support in IEC programming"
            + "\n\nAction sub-programs for all IEC languages"
            + "\n\nGlobal data types and global variables for IEC"
            + "\n\nST 'execute' block in LD";

        public const string SplashLink = "vendor.example";
        public const string DevBuildWarning = "";
    }
}
