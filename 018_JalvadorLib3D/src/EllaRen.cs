/*
 * Compile-time version and build constants plus splash-screen texts. Because they are const
 * fields, their values are copied into every assembly that reads them, so a change only takes
 * effect once those assemblies are rebuilt.
 */
namespace Jalvador.Lib3D
{
	public static class EllaRen
	{
		/// <summary>
		/// This is Major and Minor joined by a dot, and SplashVersion adds Build, so keep all three
		/// in step.
		/// </summary>
		public const string MPMajorDotMinor = "5.6";
		public const int Major = 5;
		public const int Minor = 6;
		public const int Build = 1;
		public const int Revision = 32183;
		public const bool IsOfficial = true;
		public const string BuildType = "MajorRelease";
		public const int BuildYear = 2025;
		public const int BuildMonth = 9;
		public const int BuildDay = 11;
		public const int BuildHour = 1;
		public const int BuildMinute = 0;
		public const long BuildSecondsSince1970UTC = 1757592023L;
		public const string SplashVersion = "5.6.1";
		public const string SplashBuild = "Build 32183";
		public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
		public const string SplashLink = "vendor.example";
		public const string DevBuildWarning = "";
	}
}
