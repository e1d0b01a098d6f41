/*
 * Holds the library's version numbers as const fields of an internal static class, so each reader
 * compiles the values in and must be rebuilt after a change.
 */
namespace Jalvador.TGDLib
{
    /// <summary>
    /// Version Information.
    /// </summary>
    static class VersionInfo
    {
        /// <summary>
        /// A separate string, not built from Major and Minor, so the two can differ.
        /// </summary>
        public const string MPMajorDotMinor = "4.4";

        // required
        public const int Major = 2;
        public const int Minor = 4;

        public const int Build = 1;
        public const int Revision = 18600;
        public const bool IsOfficial = true;

        //deprecated
        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 4;
        public const long BuildSecondsSince1970UTC = 1582549454L;
    }
}
