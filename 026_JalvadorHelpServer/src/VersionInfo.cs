/*
 * Holds version and build-time values as compile-time constants, so their values are built
 * directly into any code that reads them.
 */
namespace Jalvador.HelpServer {

	internal static class VersionInfo {

		public const string MPMajorDotMinor = "4.4";
		public const int Major = 2;
		public const int Minor = 4;
		public const int Build = 1;
		public const int Revision = 16453;
		public const bool IsOfficial = true;

		public const int BuildYear = 2020;
		public const int BuildMonth = 2;
		public const int BuildDay = 24;
		public const int BuildHour = 1;
		public const int BuildMinute = 3;
		/// <summary>
		/// Build moment as a Unix timestamp, in seconds, kept apart from the separate date fields
		/// above.
		/// </summary>
		public const long BuildSecondsSince1970UTC = 1582549412;

	}

}
