/*
 * Version constants for the library: a major.minor string and four numeric parts.
 */
namespace Jalvador.ProfilesLib
{
    static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.2";

        public const int Major = 2;
        public const int Minor = 2;
        public const int Build = 1;
        public const int Revision = 13692;
    }
}
