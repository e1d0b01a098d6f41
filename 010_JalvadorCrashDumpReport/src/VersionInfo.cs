/*
 * Holds compile-time version numbers, an official-build flag and the build time, given both as
 * separate calendar fields and as Unix-epoch seconds.
 */
namespace Jalvador.CrashDumpReport
{
	internal static class VersionInfo
	{
		public const string MPMajorDotMinor = "4.4";
		public const int Major = 2;
		public const int Minor = 4;
		public const int Build = 1;
		public const int Revision = 17884;
		public const bool IsOfficial = true;
		public const int BuildYear = 2020;
		public const int BuildMonth = 2;
		public const int BuildDay = 24;
		public const int BuildHour = 1;
		public const int BuildMinute = 4;
		/// <summary>
		/// Counts seconds since the Unix epoch, in UTC.
		/// </summary>
		public const long BuildSecondsSince1970UTC = 1582549486;
	}
}
