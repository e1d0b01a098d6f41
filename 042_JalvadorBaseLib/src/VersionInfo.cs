/*
 * Declares an interface for objects exposing a name, plus constants holding this library's version
 * numbers.
 */
namespace Jalvador.BaseLib {
    public interface INamed {
        string Name { get; }
    }

    static class VersionInfo {
        public const int Major = 2;
        public const int Minor = 2;
        public const int Build = 1;
        public const int Revision = 13540;

        public const string MPMajorDotMinor = "4.2";
    }
}
