namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
    /// <summary>
    /// Compile-time constants only; other assemblies referencing these get the values baked in at
    /// their own build, so changing them requires rebuilding every consumer.
    /// </summary>
    static class VersionInfo
    {
        public const string TitleVersion = "4.4.1 (19638)";
        public const string AppLocalSubFolder = @"BellaDex\MotionPerfectV4.4";  // The Windows sub-folder that MotionPerfect is installed to.
        public const string MPMajorDotMinor = "4.4";
        /// <summary>
        /// Major/Minor describe the setup itself and differ from MPMajorDotMinor; TitleVersion
        /// combines the product version with Revision in parentheses.
        /// </summary>
        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 19638;
        public const bool IsOfficial = true;

        public const int BuildYear = 2020;                      // The Local year of the build
        public const int BuildMonth = 2;                        // The Local month date of the build (1-12)
        public const int BuildDay = 24;                         // The Local day date of the build (1-31)
        public const int BuildHour = 1;                         // The Local hour of the build (0-23)
        public const int BuildMinute = 4;                       // The Local minute of the build (0-59)
        /// <summary>
        /// Unix-time twin of the local Build* fields above; keep both in step when changing the
        /// build moment.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1582549489L;
    }
}
