/*
 * Compile-time constants for the library's version numbers and build stamp, visible only inside
 * this assembly; because they are const, their values are copied into any code that reads them
 * when it compiles.
 */
namespace Jalvador.ProfilesLib
{
    internal static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.4";
        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 19438;
        public const bool IsOfficial = true;
        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 3;
        public const long BuildSecondsSince1970UTC = 1582549412;
    }

}
