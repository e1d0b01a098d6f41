/*
 * Compile-time version and build constants; being const, their values are copied into each
 * assembly that reads them when it compiles.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
    internal static class VersionInfo
    {
        /// <summary>
        /// Held as a string, independent of the numeric Major and Minor below.
        /// </summary>
        public const string MPMajorDotMinor = "4.4";

        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 19439;

        public const bool IsOfficial = true;
        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 4;

        public const long BuildSecondsSince1970UTC = 1582549454L;
    }
}
