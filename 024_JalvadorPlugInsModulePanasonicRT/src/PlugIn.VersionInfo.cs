namespace Jalvador.PlugIns.ModulePanasonicRTEX;

/// <summary>
/// Do not modify. This file has been generated automatically.
/// </summary>
public static class EllaRen
{
	/// <summary>
	/// Major version number and minor version number separated by a dot
	/// </summary>
	public const string MPMajorDotMinor = "5.6";

	/// <summary>
	/// Major version number
	/// </summary>
	public const int Major = 5;

	/// <summary>
	/// Minor version number
	/// </summary>
	public const int Minor = 6;

	/// <summary>
	/// Build number
	/// </summary>
	public const int Build = 1;

	/// <summary>
	/// Revision number
	/// </summary>
	public const int Revision = 0x7B83;

	/// <summary>
	/// True if this build is not produced on Windows using <c>--set-version</c> option
	/// </summary>
	public const bool IsOfficial = true;

	/// <summary>
	/// Target build type
	/// </summary>
	public const string BuildType = "MajorRelease";

	/// <summary>
	/// Build year, UTC
	/// </summary>
	public const int BuildYear = 2025;

	/// <summary>
	/// 1-based build month, UTC
	/// </summary>
	public const int BuildMonth = 9;

	/// <summary>
	/// Build day, UTC
	/// </summary>
	public const int BuildDay = 11;

	/// <summary>
	/// Build hour, UTC
	/// </summary>
	public const int BuildHour = 12;

	/// <summary>
	/// Build minute, UTC
	/// </summary>
	public const int BuildMinute = 59;

	/// <summary>
	/// Assembly generation time in seconds since Unix epoch, UTC
	/// </summary>
	public const long BuildSecondsSince1970UTC = 1757591953L;

	/// <summary>
	/// Version (major, minor, maintenance) for the splash screen
	/// </summary>
	public const string SplashVersion = "5.6.1";

	/// <summary>
	/// Build incremental number for the splash screen
	/// </summary>
	public const string SplashBuild = "Build 31619";

	/// <summary>
	/// Main features to be listed on the splash screen
	/// </summary>
	public const string SplashFeatures =
"Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";

	/// <summary>
	/// Web link to be shown the splash screen
	/// </summary>
	public const string SplashLink = "controlsvendor.example";

	/// <summary>
	/// Any special warning related to using this build
	/// </summary>
	public const string DevBuildWarning = "";
}
