/*
 * Holds compile-time constants describing the product build: the numeric version parts, release
 * flags, a build timestamp split into fields and as Unix seconds, and the texts and feature list
 * shown on a splash screen.
 */
namespace Jalvador.PlugIns.RecipeSupport
{
	/// <summary>
	/// EllaRen : description of the product version
	/// </summary>
	public static class EllaRen
	{
		/// <summary>
		/// Kept by hand in step with Major and Minor; as const values they are copied into every
		/// assembly that reads them, so a change needs those callers rebuilt too.
		/// </summary>
		public const string MPMajorDotMinor = "5.6";
		public const int Major = 5;
		public const int Minor = 6;
		public const int Build = 1;
		public const int Revision = 32316;

		public const bool IsOfficial = true;
		public const string BuildType = "MajorRelease";
		public const int BuildYear = 2025;
		public const int BuildMonth = 9;
		public const int BuildDay = 11;
		public const int BuildHour = 12;
		public const int BuildMinute = 59;
		public const long BuildSecondsSince1970UTC = 1757591949;

		/// <summary>
		/// Joins Major, Minor and Build as 5.6.1, and SplashBuild below carries the Revision value
		/// 32316.
		/// </summary>
		public const string SplashVersion = "5.6.1";
		public const string SplashBuild = "Build 32316";
		public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
		public const string SplashLink = "vendor.example";
		public const string DevBuildWarning = "";
	}
}
