/*
 * Holds compile-time constants that identify this assembly's version and the moment it was built.
 */
namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Version information for this assembly.
    /// </summary>
    static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.4";
        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 18567;
        public const bool IsOfficial = true;
        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 4;
        /// <summary>
        /// The build time as seconds since the Unix epoch in UTC; the separate date and time fields
        /// above state no time zone.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1582549454;
    }
}
