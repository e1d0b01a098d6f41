/*
 * Holds fixed version and build-stamp constants for the library. Because they are internal const
 * fields, only this assembly can use them, and their values are copied into each place that
 * references them when compiled.
 */
namespace Jalvador.MathLib {
  internal static class VersionInfo {
    public const string MPMajorDotMinor = "4.4";
    public const int Major = 2;
    public const int Minor = 4;
    public const int Build = 1;
    public const int Revision = 19435;
    public const bool IsOfficial = true;
    public const int BuildYear = 2020;
    public const int BuildMonth = 2;
    public const int BuildDay = 24;
    public const int BuildHour = 1;
    public const int BuildMinute = 3;
    public const long BuildSecondsSince1970UTC = (long)1582549400;
  }
}
