namespace Jalvador.Lib3D {
  /// <summary>Constant version information</summary>
  static class VersionInfo {
    // Basic VERSION Number
    public const string MPMajorDotMinor = "4.4";

    // Real numbers that make up the lib version
    public const int Major = 2;

    /// <summary>
    /// Being const, these values are copied into any assembly that reads them, so callers must be
    /// rebuilt to see a change.
    /// </summary>
    public const int Minor = 4;

    public const int Build = 1;

    public const int Revision = 19176;

    /// <summary>Is this an official build, or an internal developer build?</summary>
    public const bool IsOfficial = true;

    /// <summary>Build date (year month day)</summary>
    public const int BuildYear = 2020;

    /// <summary>
    /// Month and day are one-based calendar values, as DateTime expects.
    /// </summary>
    public const int BuildMonth = 2;
    public const int BuildDay = 24;

    /// <summary>Build time (hour minute)</summary>
    public const int BuildHour = 01;

    /// <summary>
    /// C# has no octal literals, so the leading zero changes nothing and this is decimal four.
    /// </summary>
    public const int BuildMinute = 04;

    /// <summary>Date/time (seconds since 1.1.1970)</summary>
    public const long BuildSecondsSince1970UTC = 1582549451;
  }
}
