/*
 * Internal version number constants, plus one string constant named MPMajorDotMinor.
 */
namespace Jalvador.Lib3D
{
    static class VersionInfo
    {
        public const int Major = 2;
        public const int Minor = 2;
        public const int Build = 1;
        public const int Revision = 13393;
        public const string MPMajorDotMinor = "4.2";
    }
}
