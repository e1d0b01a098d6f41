/*
 * Compile-time version constants: a major.minor string, four numeric version parts, an
 * official-build flag, and the build time both as calendar parts and as UTC seconds since 1970.
 */
namespace Jalvador.PlugIns.RoboTool
{
	static class VersionInfo
	{
		public const string MPMajorDotMinor = "4.4";

		public const int Major = 2;
		public const int Minor = 4;
		public const int Build = 1;
		public const int Revision = 19479;

		public const bool IsOfficial = true;

		public const int BuildYear       = 2020;
		public const int BuildMonth      = 2;
		public const int BuildDay        = 24;
		public const int BuildHour       = 1;
		public const int BuildMinute     = 3;
		public const long BuildSecondsSince1970UTC = 1582549413;

	}
}
